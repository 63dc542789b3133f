/*
 * Builds logger and histogram request frames, sends each through one shared ICommunication with a
 * blocking GetData call, and decodes the reply parameters. Every method defaults its out values
 * first, and only an Ack reply is decoded; any other status is returned with those defaults. On
 * Ack the reply must echo the request's command and be long enough for its fixed header. Otherwise
 * a KeystoneException or ArgumentOutOfRangeException is thrown. The two log readers turn a
 * compressed table into one list per register: the table holds one full register per column,
 * followed by bare values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keystone.Utilities;
using Keystone.Utilities.Log;
using Keystone.Utilities.Registers;

namespace Keystone.Protocol.Apl
{
    public class CompressedLoggerReadoutKmpCommands
    {
        private static readonly ILog Logger = LogManager.GetLog(typeof (CompressedLoggerReadoutKmpCommands));

        private readonly ICommunication _kmpCommunication;

        public CompressedLoggerReadoutKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        /// <summary>
        /// Reads the configuration of one logger type: two due dates with their formats, interval
        /// settings, depth and the list of logged register ids.
        /// </summary>
        public Status GetLogConfiguration(byte loggerType, out byte dueDateFormat1, out ushort dueDate1, out byte dueDateFormat2, out ushort dueDate2, out byte maxIntervalRecordsFormat, out byte maxIntervalRecords, 
            out byte intervalFormat, out byte interval, out ushort depth, out List<ushort> arrRegisterIds)
        {
            dueDateFormat1 = dueDateFormat2 = maxIntervalRecordsFormat= maxIntervalRecords= intervalFormat= interval = 0;
            dueDate1 = dueDate2 = depth = 0;
            arrRegisterIds = new List<ushort>();

            var frame = new AplFrame(Command.GetLogConfiguration);
            frame.AddParameter(loggerType);

            AplFrame arrAnswer = _kmpCommunication.GetData(frame);


            if (arrAnswer.Status == Status.Ack)
            {
                if (arrAnswer.Command != Command.GetLogConfiguration) throw new KeystoneException("GetLogConfigurationID error");
                // The fixed header is 14 bytes. It holds the logger type at 0, format 1 at 1, due
                // date 1 at 2-3, format 2 at 4 and due date 2 at 5-6. Max interval records format
                // and value follow at 7 and 8, interval format and value at 9 and 10, depth at
                // 11-12 and the register count at 13.
                if (arrAnswer.Parameters.Count < 14) throw new ArgumentOutOfRangeException("arrAnswer too short");
                // The reply must be for the logger type that was asked for.
                if (arrAnswer.Parameters[0] != loggerType) throw new KeystoneException("LoggerType error");
                dueDateFormat1 = arrAnswer.Parameters[1];
                dueDate1 = arrAnswer.Parameters.ToUShort(2);
                dueDateFormat2 = arrAnswer.Parameters[4];
                dueDate2 = arrAnswer.Parameters.ToUShort(5);
                maxIntervalRecordsFormat = arrAnswer.Parameters[7]; 
                maxIntervalRecords = arrAnswer.Parameters[8]; 
                intervalFormat = arrAnswer.Parameters[9]; 
                interval= arrAnswer.Parameters[10];
                depth = arrAnswer.Parameters.ToUShort(11);
                byte noOfRegs = arrAnswer.Parameters[13];

                // Register ids follow as 2-byte values from offset 14: with 18 parameter bytes,
                // ids are read at 14 and 16.
                int indexList = 14;
                while (indexList < arrAnswer.Parameters.Count)
                {
                    arrRegisterIds.Add(arrAnswer.Parameters.ToUShort(indexList));
                    indexList += 2;
                }

                // The count byte at offset 13 must equal the number of ids actually read; this is
                // checked only after all of them are read.
                if (noOfRegs != arrRegisterIds.Count) throw new KeystoneException("NoOfRegisters error");
            }

            return arrAnswer.Status;
        }

        /// <summary>
        /// Requests numberOfEntriesToRead log entries starting at log id fromLogID for the given
        /// register ids, and returns them as one list per register in request order.
        /// </summary>
        public Status GetLogIdPastAbs(byte loggerType, List<ushort> arrRegisterIds, uint fromLogID, ushort numberOfEntriesToRead, out List<List<KmpRegister>> arrArrRegisters, out uint firstLogIDInResponse, out uint latestLogIDInLogger, out ushort info)
        {

            arrArrRegisters = new List<List<KmpRegister>>();
            firstLogIDInResponse = latestLogIDInLogger = info = 0;


            var frame = new AplFrame(Command.GetLogIdPastsAbs);
            frame.AddParameter(loggerType);
            frame.AddParameter(fromLogID);
            frame.AddParameter(numberOfEntriesToRead);
            // The number of ids is sent as a single byte ahead of the ids themselves.
            frame.AddParameter((byte)arrRegisterIds.Count());
            frame.AddParameter(arrRegisterIds);

            
            AplFrame arrAnswer = _kmpCommunication.GetData(frame);




            if (arrAnswer.Status == Status.Ack)
            {
                if (arrAnswer.Command != Command.GetLogIdPastsAbs) throw new KeystoneException("GetLogIdPastsAbs error");
                // The header holds the logger type at 0, table size at 1-2 and register count at
                // 3. Then come the first log id in this reply at 4-7, the latest log id in the
                // logger at 8-11 and info at 12-13. Register data starts at 14.
                if (arrAnswer.Parameters.Count < 14) throw new ArgumentOutOfRangeException("arrAnswer too short");
                if (arrAnswer.Parameters[0] != loggerType) throw new KeystoneException("LoggerType error");
                ushort tableSize = arrAnswer.Parameters.ToUShort(1);
                byte noOfRegs = arrAnswer.Parameters[3];
                firstLogIDInResponse = arrAnswer.Parameters.ToUInt(4);
                latestLogIDInLogger = arrAnswer.Parameters.ToUInt(8);
                info = arrAnswer.Parameters.ToUShort(12);

                
                int indexList = 14;
                int iterator = 0;

                // First pass: the first row holds noOfRegs full registers, each a 5-byte header
                // plus Length value bytes. Each one starts its own column list and serves as the
                // template for that column.
                while (indexList < arrAnswer.Parameters.Count && iterator < noOfRegs)
                {
                    KmpRegister tempReg = arrAnswer.Parameters.ToRegister(indexList);
                    arrArrRegisters.Add(new List<KmpRegister>());
                    arrArrRegisters[iterator].Add(tempReg);
                    indexList += 5 + tempReg.Length;
                    iterator++;
                }

                iterator = 0;

                // Second pass: the remaining bytes are bare values, each the template Length of
                // its column, handed to the columns in turn. With two columns of 4 and 2 bytes,
                // the first row ends at 14 + 9 + 7 = 30. Then 4 bytes go to column 0, 2 bytes to
                // column 1, and so on until the data ends.
                while (indexList < arrAnswer.Parameters.Count)
                {
                    // Bare values carry no header, so each one takes the length, id, unit and
                    // SignExponent of its column's first register.
                    KmpRegister tempReg = arrAnswer.Parameters.ToRegister(indexList, arrArrRegisters[iterator][0].Length, arrArrRegisters[iterator][0].RegisterId, arrArrRegisters[iterator][0].Unit, arrArrRegisters[iterator][0].SignExponent);
                    arrArrRegisters[iterator].Add(tempReg);
                    indexList += tempReg.Length;
                    iterator++;
                    if (iterator >= noOfRegs) iterator = 0;
                }

                // The reply must have one column per requested id, in the order the ids were
                // requested; otherwise a KeystoneException is thrown.
                if (arrArrRegisters.Count != arrRegisterIds.Count) throw new KeystoneException("returnedRegisterIds.Count error");
                for (int i = 0; i < arrRegisterIds.Count; i++)
                {
                    if (arrRegisterIds[i] != arrArrRegisters[i][0].RegisterId) throw new KeystoneException("arrRegisterIds[" + i + "] != returnedRegisterIds[" + i + "] error");
                }
            }


            return arrAnswer.Status;
        }


        /// <summary>
        /// Same request and reply layout as GetLogIdPastAbs, except the start is given as the
        /// ushort logEntryOffset instead of a 4-byte log id.
        /// </summary>
        public Status GetLogLastEntryPastAbs(byte loggerType, List<ushort> arrRegisterIds, ushort logEntryOffset, ushort numberOfEntriesToRead, out List<List<KmpRegister>> arrArrRegisters, out uint firstLogIDInResponse, out uint latestLogIDInLogger, out ushort info)
        {

            arrArrRegisters = new List<List<KmpRegister>>();
            firstLogIDInResponse = latestLogIDInLogger = info = 0;


            var frame = new AplFrame(Command.GetLogLastEntryPastAbs);
            frame.AddParameter(loggerType);
            frame.AddParameter(logEntryOffset);
            frame.AddParameter(numberOfEntriesToRead);
            frame.AddParameter((byte)arrRegisterIds.Count());
            frame.AddParameter(arrRegisterIds);


            AplFrame arrAnswer = _kmpCommunication.GetData(frame);




            if (arrAnswer.Status == Status.Ack)
            {
                if (arrAnswer.Command != Command.GetLogLastEntryPastAbs) throw new KeystoneException("GetLogLastEntryPastAbs error");
                if (arrAnswer.Parameters.Count < 14) throw new ArgumentOutOfRangeException("arrAnswer too short");
                if (arrAnswer.Parameters[0] != loggerType) throw new KeystoneException("LoggerType error");
                ushort tableSize = arrAnswer.Parameters.ToUShort(1);
                byte noOfRegs = arrAnswer.Parameters[3];
                firstLogIDInResponse = arrAnswer.Parameters.ToUInt(4);
                latestLogIDInLogger = arrAnswer.Parameters.ToUInt(8);
                info = arrAnswer.Parameters.ToUShort(12);


                int indexList = 14;
                int iterator = 0;

                // Same two-pass decoding as GetLogIdPastAbs: a full first row sets each column's
                // template, then bare values are spread over the columns in turn.
                while (indexList < arrAnswer.Parameters.Count && iterator < noOfRegs)
                {
                    KmpRegister tempReg = arrAnswer.Parameters.ToRegister(indexList);
                    arrArrRegisters.Add(new List<KmpRegister>());
                    arrArrRegisters[iterator].Add(tempReg);
                    indexList += 5 + tempReg.Length;
                    iterator++;
                }

                iterator = 0;

                while (indexList < arrAnswer.Parameters.Count)
                {
                    KmpRegister tempReg = arrAnswer.Parameters.ToRegister(indexList, arrArrRegisters[iterator][0].Length, arrArrRegisters[iterator][0].RegisterId, arrArrRegisters[iterator][0].Unit, arrArrRegisters[iterator][0].SignExponent);
                    arrArrRegisters[iterator].Add(tempReg);
                    indexList += tempReg.Length;
                    iterator++;
                    if (iterator >= noOfRegs) iterator = 0;
                }

                if (arrArrRegisters.Count != arrRegisterIds.Count) throw new KeystoneException("returnedRegisterIds.Count error");
                for (int i = 0; i < arrRegisterIds.Count; i++)
                {
                    if (arrRegisterIds[i] != arrArrRegisters[i][0].RegisterId) throw new KeystoneException("arrRegisterIds[" + i + "] != returnedRegisterIds[" + i + "] error");
                }
            }


            return arrAnswer.Status;
        }

        /// <summary>
        /// Reads numberOfIntervals histogram values of histogram histID, starting at interval
        /// firstIntervalIndex.
        /// </summary>
        public Status GetHistogramValues(byte histID, byte firstIntervalIndex, byte numberOfIntervals, out byte profile, out byte status, out uint startTime, out uint lastUpdateTime, out List<KmpRegister> histogramValues)
        {

            profile = status = 0;
            startTime = lastUpdateTime = 0;
            histogramValues = new List<KmpRegister>();


            var frame = new AplFrame(Command.GetHistogramValues);
            frame.AddParameter(histID);
            frame.AddParameter(firstIntervalIndex);
            frame.AddParameter(numberOfIntervals);

            AplFrame arrAnswer = _kmpCommunication.GetData(frame);

            if (arrAnswer.Status == Status.Ack)
            {
                if (arrAnswer.Command != Command.GetHistogramValues) throw new KeystoneException("GetHistogramValues error");
                // The header holds profile at 0, status at 1, start time at 2-5 and last update
                // time at 6-9. The unit at 10 and the format at 11 apply to every value.
                if (arrAnswer.Parameters.Count < 12) throw new ArgumentOutOfRangeException("arrAnswer too short");
                profile = arrAnswer.Parameters[0];
                status = arrAnswer.Parameters[1];
                startTime = arrAnswer.Parameters.ToUInt(2);
                lastUpdateTime = arrAnswer.Parameters.ToUInt(6);
                byte valueUnit = arrAnswer.Parameters[10];
                byte valueFormat = arrAnswer.Parameters[11];

                int indexList = 12;
                ushort iterator = 0;

                // Values are 4 bytes each from offset 12; trailing bytes too few for a whole value
                // are skipped. A 60-byte reply gives 12 values.
                while (indexList + 4 <= arrAnswer.Parameters.Count)
                {
                    KmpRegister tempReg = arrAnswer.Parameters.ToRegister(indexList, 4, iterator, valueUnit, valueFormat);
                    histogramValues.Add(tempReg);
                    indexList += 4;
                }

            }


            return arrAnswer.Status;
        }

        /// <summary>
        /// Reads histogram limits; the header is only profile, status, unit and format, so limits
        /// start at offset 4.
        /// </summary>
        public Status GetHistogramLimits(byte histID, byte firstIntervalIndex, byte numberOfIntervals, out byte profile, out byte status, out List<KmpRegister> histogramLimits)
        {

            profile = status = 0;
            histogramLimits = new List<KmpRegister>();


            var frame = new AplFrame(Command.GetHistogramLimits);
            frame.AddParameter(histID);
            frame.AddParameter(firstIntervalIndex);
            frame.AddParameter(numberOfIntervals);

            AplFrame arrAnswer = _kmpCommunication.GetData(frame);

            if (arrAnswer.Status == Status.Ack)
            {
                if (arrAnswer.Command != Command.GetHistogramLimits) throw new KeystoneException("GetHistogramLimits error");
                if (arrAnswer.Parameters.Count < 4) throw new ArgumentOutOfRangeException("arrAnswer too short");
                profile = arrAnswer.Parameters[0];
                status = arrAnswer.Parameters[1];
                byte valueUnit = arrAnswer.Parameters[2];
                byte valueFormat = arrAnswer.Parameters[3];

                int indexList = 4;
                ushort iterator = 0;

                // Limits are 4 bytes each as in GetHistogramValues: a 56-byte reply gives 13
                // limits, and a short tail is skipped.
                while (indexList + 4 <= arrAnswer.Parameters.Count)
                {
                    KmpRegister tempReg = arrAnswer.Parameters.ToRegister(indexList, 4, iterator, valueUnit, valueFormat);
                    histogramLimits.Add(tempReg);
                    indexList += 4;
                }

            }


            return arrAnswer.Status;
        }

        /// <summary>
        /// Sends a clear command for one histogram; an Ack reply is only checked for the echoed
        /// command.
        /// </summary>
        public Status ClrHistogram(byte histID)
        {

            var frame = new AplFrame(Command.ClrHistogram);
            frame.AddParameter(histID);

            AplFrame arrAnswer = _kmpCommunication.GetData(frame);

            if (arrAnswer.Status == Status.Ack)
            {
                if (arrAnswer.Command != Command.ClrHistogram) throw new KeystoneException("ClrHistogram error");
            }


            return arrAnswer.Status;
        }




    }
}
