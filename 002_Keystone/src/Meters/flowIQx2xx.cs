/*
 * Wraps a meter reached through the base module's shared communication object. Most methods open
 * the connection, issue one command and close it again. The constructor sets the basic frame
 * address, then builds four command helpers that all share that one communication object, so every
 * request uses the same link and address. The read methods follow one pattern: out values are
 * defaulted, the helper is called, and its Status goes to HandleStatus. Any exception is turned
 * into an error message, a stack trace and a false result, after closing. WriteEeprom differs: it
 * splits data into 64-byte writes and can leave the connection open.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Keystone.Protocol;
using Keystone.Protocol.Apl;
using Keystone.Utilities;
using Keystone.Utilities.Log;
using Keystone.Utilities.Registers;

#endregion

namespace Keystone.Meters
{
    public class flowIQx2xx : KeystoneBaseModule
    {
        protected HeatKmpCommands _heatKmp;
        protected FileDownloadKmpCommands _fileDownloadKmp;
        protected JsonToKmpCommands _jsonToKmp;
        protected CompressedLoggerReadoutKmpCommands _logCommands;
        public flowIQx2xx(string port, int BaudRate, uint Retries, int timeout, Func<Type, ILog> type = null)
            : base(port, BaudRate, Retries, timeout, type)
        {
            // Sets the basic frame address on the shared link before any helper can send; the bool
            // returned by SetBasicAddress is not checked here.
            _kmpCommunication.SetBasicAddress(0x3f);

            // All four helpers receive the same communication object, so they share one link and
            // its address.
            _heatKmp = new HeatKmpCommands(_kmpCommunication);
            _fileDownloadKmp = new FileDownloadKmpCommands(_kmpCommunication);
            _jsonToKmp = new JsonToKmpCommands(_kmpCommunication);
            _logCommands = new CompressedLoggerReadoutKmpCommands(_kmpCommunication);
        }

        /// <summary>
        /// Writes the data in blocks of at most 64 bytes, each at StartAddress plus 64 times the
        /// block index; with StayOpen true the connection is left open after the last block for
        /// further calls.
        /// </summary>
        public void WriteEeprom(ushort Password, ushort StartAddress, List<byte> EepromValues, bool StayOpen = false)
        {
            Open();
            // Ceiling of Count/64: 150 bytes give 1 + 149/64 = 3 blocks of 64, 64 and 22 bytes at
            // offsets 0, 64 and 128. An empty list gives 1 + 0 = 1 block, because -1/64 is 0 in
            // integer division, and so one zero-length write.
            int blocks = 1 + ((EepromValues.Count - 1) / 64);
            int left = EepromValues.Count;
            for (int i = 0; i < blocks; i++)
            {
                if (left >= 64)
                {
                    // The address is cast to ushort, so StartAddress plus the block offset wraps
                    // around past 0xFFFF.
                    Status stat = _generalKmpCommands.WriteEeprom(Password,
                                                                  (ushort) (StartAddress + (i*64)),
                                                                  EepromValues.GetRange(i*64, 64));
                    // Each block's status is passed to HandleStatus before the next block is
                    // written.
                    HandleStatus("WriteEeprom",stat);
                    left -= 64;

                }
                else
                {
                    // Only the last block can be shorter than 64 bytes; left then holds its exact
                    // length.
                    Status stat = _generalKmpCommands.WriteEeprom(Password, (ushort) (StartAddress + (i * 64)), EepromValues.GetRange(i * 64, left));
                    HandleStatus("WriteEeprom", stat);
                }
            }
            if (!StayOpen) Close();
            
        }

        public void GetRegister(flowIQx2xxRegisters registerId, out KmpRegister register)
        {
            // Casts the enum to its ushort register id and uses the base class overload.
            GetRegister((ushort)registerId, out register);
        }

        


        /// <summary>
        /// Sends a JSON request string through the JSON helper and returns its text answer together
        /// with success or failure.
        /// </summary>
        public bool GetData( string request, out string answer, out string ErrorMessage, out string StackTraceIfError)
        {

            // Pre-set so answer is definitely assigned when the catch path returns false.
            answer = "";
            bool success = false;
            try
            {
                Open();

                Status stat = _jsonToKmp.GetData(request, out answer);
                


                // On this path success, ErrorMessage and StackTraceIfError all come from
                // HandleStatus.
                success = HandleStatus("GetData", stat, out ErrorMessage, out StackTraceIfError);

                
                
                Close();

            }
            catch (Exception exc)
            {
                // The catch path also closes the connection, then reports the exception's message
                // and stack trace and returns false.
                Close();

               
                ErrorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;
        }

        public bool GetLogConfiguration(byte LoggerType, out byte dueDateFormat1, out ushort dueDate1, out byte dueDateFormat2, out ushort dueDate2, out byte maxIntervalRecordsFormat, out byte maxIntervalRecords,
            out byte intervalFormat, out byte interval, out ushort depth, out List<ushort> arrRegisterIds, out string errorMessage, out string StackTraceIfError)
        {
            // All out values are zeroed first so they are definitely assigned when the catch path
            // returns false.
            dueDateFormat1 = dueDateFormat2 = maxIntervalRecordsFormat= maxIntervalRecords= intervalFormat= interval = 0;
            dueDate1 = dueDate2 = depth = 0;
            arrRegisterIds = new List<ushort>();

            bool success = false;
            try
            {
                Open();

                Status stat = _logCommands.GetLogConfiguration(LoggerType, out dueDateFormat1, out dueDate1, out dueDateFormat2, out dueDate2, out maxIntervalRecordsFormat, out maxIntervalRecords,
            out intervalFormat, out interval, out depth, out arrRegisterIds);

                success = HandleStatus("GetLogConfiguration", stat, out errorMessage, out StackTraceIfError);

                
                
                Close();

            }
            catch (Exception exc)
            {
                Close();

               
                errorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;
        }

        /// <summary>
        /// Reads log entries starting at an absolute log id; the helper returns one list of
        /// registers per requested register id.
        /// </summary>
        public bool GetLogIdPastAbs(byte loggerType, List<ushort> arrRegisterIds, uint fromLogID, ushort numberOfEntriesToRead, out List<List<KmpRegister>> arrArrRegisters, out uint firstLogIDInResponse, out uint latestLogIDInLogger, out ushort info, out string errorMessage, out string StackTraceIfError)
        {

            arrArrRegisters = new List<List<KmpRegister>>();
            firstLogIDInResponse = latestLogIDInLogger = info = 0;

            bool success = false;
            try
            {
                Open();

                Status stat = _logCommands.GetLogIdPastAbs(loggerType, arrRegisterIds, fromLogID, numberOfEntriesToRead, out arrArrRegisters, out firstLogIDInResponse, out latestLogIDInLogger, out info);

                success = HandleStatus("GetLogIdPastAbs", stat, out errorMessage, out StackTraceIfError);

                
                
                Close();

            }
            catch (Exception exc)
            {
                Close();

               
                errorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;
        }
        

        
        /// <summary>
        /// Same as GetLogIdPastAbs, but the start is given as logEntryOffset rather than as a log
        /// id.
        /// </summary>
        public bool GetLogLastEntryPastAbs(byte loggerType, List<ushort> arrRegisterIds, ushort logEntryOffset, ushort numberOfEntriesToRead, out List<List<KmpRegister>> arrArrRegisters, out uint firstLogIDInResponse, out uint latestLogIDInLogger, out ushort info, out string errorMessage, out string StackTraceIfError)
        {

            arrArrRegisters = new List<List<KmpRegister>>();
            firstLogIDInResponse = latestLogIDInLogger = info = 0;

            bool success = false;
            try
            {
                Open();

                Status stat = _logCommands.GetLogLastEntryPastAbs(loggerType, arrRegisterIds, logEntryOffset, numberOfEntriesToRead, out arrArrRegisters, out firstLogIDInResponse, out latestLogIDInLogger, out info);

                success = HandleStatus("GetLogLastEntryPastAbs", stat, out errorMessage, out StackTraceIfError);

                
                
                Close();

            }
            catch (Exception exc)
            {
                Close();

               
                errorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;
        }

        /// <summary>
        /// Reads several registers by id in one request and splits the raw answer bytes into
        /// KmpRegister objects, only when HandleStatus reports success.
        /// </summary>
        public bool GetData(List<ushort> arrRegisterIds, out List<KmpRegister> arrRegisters, out string errorMessage,
            out string StackTraceIfError)
        {
            bool success = false;

            arrRegisters = new List<KmpRegister>();
            try
            {
                Open();

                List<byte> arrAnswer = new List<byte>();


                Status stat = _generalKmpCommands.GetRegister(arrRegisterIds, arrAnswer);

                success = HandleStatus("GetData", stat, out errorMessage, out StackTraceIfError);
                if( success == true)
                {
                    int index = 0;
                    while( index < arrAnswer.Count)
                    {
                        KmpRegister register = arrAnswer.ToRegister(index);
                        arrRegisters.Add(register);
                        // Each register takes 5 header bytes plus its value bytes: two registers
                        // with 4-byte values start at 0 and 9, and the loop ends at 18. An empty
                        // value still advances the index by 5.
                        index += 5 + register.RegisterValue.Count;
                    }
                }
                
                Close();

            }
            catch (Exception exc)
            {
                Close();

               
                errorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;
        }

        

        /// <summary>
        /// The out parameter named Status hides the Status type, so the local below must use the
        /// full name Keystone.Protocol.Status.
        /// </summary>
        public bool GetHistogramValues(out byte Profile, out byte Status, out DateTime StartTime, out DateTime LastUpdateTime, out List<KmpRegister> HistogramValues, out string errorMessage, out string StackTraceIfError)
        {
            
            Profile = Status = 0;
            StartTime = LastUpdateTime = new DateTime();
            HistogramValues = new List<KmpRegister>();

            bool success = false;
            try
            {
                Open();

                uint _startTime, _lastUpdateTime;

                // Reads histogram 0 from interval 0 for 12 intervals.
                Keystone.Protocol.Status stat = _logCommands.GetHistogramValues(0, 0, 12, out Profile, out Status, out _startTime, out _lastUpdateTime , out HistogramValues);

                success = HandleStatus("GetHistogramValues", stat, out errorMessage, out StackTraceIfError);

                // Meter times are seconds since 2000-01-01: 86400 gives 2000-01-02 00:00. This
                // runs even when HandleStatus reports failure, giving 2000-01-01 from the helper's
                // zero defaults.
                StartTime = new DateTime(2000, 1, 1).AddSeconds(_startTime);
                LastUpdateTime = new DateTime(2000, 1, 1).AddSeconds(_lastUpdateTime);
                Close();

            }
            catch (Exception exc)
            {
                Close();

               
                errorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;




        }

        public bool GetHistogramLimits(out byte Profile, out byte Status, out List<KmpRegister> HistogramValues, out string errorMessage, out string StackTraceIfError)
        {

            Profile = Status = 0;
            HistogramValues = new List<KmpRegister>();

            bool success = false;
            try
            {
                Open();

                // Reads the limits of histogram 0 from interval 0 for 13 intervals, one more than
                // GetHistogramValues requests.
                Keystone.Protocol.Status stat = _logCommands.GetHistogramLimits(0, 0, 13, out Profile, out Status, out HistogramValues);

                success = HandleStatus("GetHistogramLimits", stat, out errorMessage, out StackTraceIfError);


                Close();

            }
            catch (Exception exc)
            {
                Close();

               
                errorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;

        }

        public bool ClrHistogram(out string errorMessage, out string StackTraceIfError)
        {

            bool success = false;
            try
            {
                Open();

                // Clears histogram 0.
                Keystone.Protocol.Status stat = _logCommands.ClrHistogram(0);

                success = HandleStatus("ClrHistogram", stat, out errorMessage, out StackTraceIfError);


                Close();

            }
            catch (Exception exc)
            {
                Close();

               
                errorMessage = exc.Message;
                StackTraceIfError = exc.StackTrace;
                return false;
            }
            return success;

        }
    }
}
