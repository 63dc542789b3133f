/*
 * Gives names to the numeric register IDs of one meter type and wraps the KMP command helpers in a
 * meter class built on KeystoneBaseModule. The constructor sets the basic address and hands the
 * same _kmpCommunication object to four helper objects, so every later call goes through that one
 * link. Each public operation opens the connection, issues one helper command, turns the returned
 * Status into a result with HandleStatus and closes again. The bool-returning operations also
 * catch exceptions, close, and pass the message and stack trace back through out parameters.
 * Display operations reuse the string-based GetData path with hex command strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Keystone.Protocol;
using Keystone.Protocol.Apl;
using Keystone.Protocol.Frame;
using Keystone.Utilities;
using Keystone.Utilities.Registers;
using Keystone.Utilities.Log;

namespace Keystone.Meters
{
    //----------------------------------------------------------------------------
    //  RegisterID control information for MC603
    //----------------------------------------------------------------------------
    public enum MC603Registers
    {
        /// <summary>
        /// Each member's value is the register ID sent to the meter, and the GetRegister overloads
        /// below cast it to ushort. The members are grouped only for reading, so their order has no
        /// effect on behaviour.
        /// </summary>
        RID_OpticalEyeStatus         = 244,
        RID_sequenceCurrent          = 395,
        RID_sequenceAdaptive         = 396,
        RID_sequenceBudget           = 531,
        RID_opticalEyeOnOff          = 532,
 
        RID_TemperatureOffset        = 345,  //INT16

        /// <summary>
        /// ResetDataLogger writes its fixed payload to this register.
        /// </summary>
        RID_ClearLogs                = 232,
        RID_LegalLock                = 237,
        RID_OperationState           = 1032,

        RID_ConfigChangeCnt          = 222,
        RID_IncConfigChangeCnt       = 231,

        RID_ShipMode                 = 288,
        RID_SetupAtShipMode          = 290,
        RID_SetupTimeLeft            = 282,
        RID_TestTimeLeft             = 289,
        RID_ConfigRecRemaining       = 291,


        /// <summary>
        /// Several names here also appear in flowIQx2xxRegisters with the same values, for example
        /// RID_ClearLogs 232, RID_V1 68 and RID_Clock 1002. Code shared by both meters should
        /// therefore match registers by value.
        /// </summary>
        RID_MeterNoInA1              = 114, //B5.44 addition
        RID_MeterNoInB1              = 104,
        RID_MeterNoInA2              = 226,
        RID_MeterNoInB2              = 227,
        RID_UniversalMeterID         = 279,
        RID_CheckSum1                = 154,
        RID_SWRevision               = 346,

        RID_UFEK2                    = 519,
        RID_UFEK1                    = 518,


        RID_GPK1                     = 249,
        RID_DEK                      = 248,


        RID_MBusAdrSecModule2        = 219,
        RID_MBusAdrPriModule2        = 218,

        RID_MBusAdrSecModule1        = 185,
        RID_MBusAdrPriModule1        = 184,

        RID_MBusAdrSecOnBoard        = 183,
        RID_MBusAdrPriOnBoard        = 182,

        RID_MBusSecAddrOfReqInterface = 392,
        RID_MBusPriAddrOfReqInterface = 391,


        RID_MeterNoCombined          = 347,
        RID_MeterNo2                 = 112,
        RID_MeterNo1                 = 1010,
        RID_SerialNo                 = 1001,  //B4.50 passierte ein Hack. (wurde von 114 auf 1001 geändert)
        RID_InternalNo               = 1030,


        RID_T5                       = 366,

        RID_TL4                      = 363,
        RID_TL3                      = 67,
        RID_TL2                      = 66,

        RID_COP_RunningAveragePeriod = 397,             // NEW 043

        RID_XDay_Year1               = 327,  // B8.60 IEC62056 for datalogger configuration has been changed
        RID_XDay_Month1              = 329,  // overhead /database too big
        RID_XDay_Year2               = 328,
        RID_XDay_Month2              = 330,

        RID_QPAvgTime                = 268,

        RID_ThetaHC                  = 269,      // B5.45

        RID_T2Preset                 = 403,      // u16

        RID_ConsumptionType          = 352, //B5.44 addition

        RID_MBusVersion              = 353, //B5.44 addition
        RID_InstallationType         = 354, //B5.44 addition

        RID_ConfigNo4                = 368,
        RID_ConfigNo3                = 228,
        RID_ConfigNo2                = 168, //B5.44 addition
        RID_ConfigNo1                = 153,
        RID_BCode                    = 271,
        RID_ACode                    = 270,

        RID_DynamicTypeNo            = 378,
        RID_TypeNo                   = 254,
        RID_MeterType                = 1005,
        RID_MeterMainSubType         = 404,   // B4.62
        RID_IntervalLoggerDataQuality= 338,

        RID_SWDOldSWRevision         = 374,
        RID_SWDStatusOfOperation     = 375,
        RID_SWDDownloadingPartyID    = 376,
        RID_LastConfigurationSource  = 394,

        RID_UnitResolution           = 514,
        RID_ConfigLogIndex           = 515,        // added 20.03.2014



        RID_TimeStampCalculation     = 349,
        RID_TimeStampCurrent         = 350,

        RID_ConfigCounter            = 341,
        RID_CallCounter              = 342,
        RID_IntegrationCounter       = 343,
        RID_LogCounter               = 344,

        RID_RFStatus                 = 238,

        RID_InB2_PulseFigure         = 481,
        RID_InA2_PulseFigure         = 480,
        RID_InB1_PulseFigure         = 235,
        RID_InA1_PulseFigure         = 234,

        RID_V1PulseFigure            = 257,
        RID_V1QP                     = 259,

        RID_InfoEvent                = 113,
        RID_Info                     = 99,
        RID_InfoBits                 = 369,          //INT32
        RID_InfoHR                   = 175,

        RID_HR                       = 1004,

        RID_Clock                    = 1002,
        RID_Date                     = 1003,
        RID_Time                     = 348,

        RID_P2AverageDay             = 506,
        RID_P1AverageDay             = 505,

        RID_P2AverageHour            = 508,
        RID_P1AverageHour            = 507,

        RID_P2                       = 92,
        RID_P1                       = 91,

        RID_ControlledOutputPulse_1  = 339,
        RID_ControlledOutputPulse_2  = 340,

        RID_COPYear                  = 355,
        RID_COPMonth                 = 367,
        RID_InB_POWER                = 372, //B5.44 addition
        RID_COP                      = 371,

        RID_InB2                     = 225,
        RID_InA2                     = 224,
        RID_InB1                     = 85,
        RID_InA1                     = 84,

        RID_T3_2Raw                  = 476,
        RID_T3_1Raw                  = 475,
        RID_T2_2Raw                  = 361,
        RID_T2_1Raw                  = 360,
        RID_T1_2Raw                  = 359,
        RID_T1_1Raw                  = 358,

        RID_TRefMaxRaw               = 356,
        RID_TRefMinRaw               = 357,

        RID_T2AvgYear               = 147,
        RID_T1AvgYear               = 146,

        RID_T2AvgMonth              = 150,
        RID_T1AvgMonth              = 149,
        RID_T3TimeAverageDay         = 477,   // NEW
        RID_T2TimeAverageDay         = 380,   // NEW
        RID_T1TimeAverageDay         = 379,

        RID_T3TimeAverageHour        = 478, // NEW....
        RID_T2TimeAverageHour        = 382,
        RID_T1TimeAverageHour        = 381,


        RID_deltaTDeciDegree         = 400,
        RID_T2DeciDegree             = 399,
        RID_T1DeciDegree             = 398,

        RID_T4                       = 122,

        RID_T3                       = 88,
        RID_dT1T2                    = 89,
        RID_T2                       = 87,
        RID_T1                       = 86,

        RID_Power1MaxDate_Month      = 142,
        RID_Power1MaxDate_Year       = 127,
        RID_Power1MinDate_Month      = 144,
        RID_Power1MinDate_Year       = 129,
                                    
        RID_Power1MaxTime_Month      = 389,
        RID_Power1MaxTime_Year       = 385,
        RID_Power1MinTime_Month      = 390,
        RID_Power1MinTime_Year       = 386,
                                    
        RID_Power1Max_Month          = 143,
        RID_Power1Max_Year           = 128,
        RID_Power1Min_Month          = 145,
        RID_Power1Min_Year           = 130,

        RID_Power1                   = 80,

        RID_Flow1MaxDate_Month       = 138,
        RID_Flow1MaxDate_Year        = 123,
        RID_Flow1MinDate_Month       = 140,
        RID_Flow1MinDate_Year        = 125,
                                    
        RID_Flow1MaxTime_Month       = 387,
        RID_Flow1MaxTime_Year        = 383,
        RID_Flow1MinTime_Month       = 388,
        RID_Flow1MinTime_Year        = 384,
                                    
        RID_Flow1Max_Month           = 139,
        RID_Flow1Max_Year            = 124,
        RID_Flow1Min_Month           = 141,
        RID_Flow1Min_Year            = 126,

        RID_Flow2                    = 75,   // NEW 031
        RID_Flow1                    = 74,

        RID_T2AvgAutoInt             = 230,
        RID_T1AvgAutoInt             = 229,

        RID_V1_AutoInt               = 337,

        RID_A2Autoint                = 402, //INT
        RID_A1Autoint                = 401, //INT

        RID_E3OutletHighRes_AutoInt  = 336,
        RID_E3InletHighRes_AutoInt   = 335,
        RID_E1OutletHighRes_AutoInt  = 334,
        RID_E1InletHighRes_AutoInt   = 333,

        RID_E1HighRes_AutoInt        = 331,
        RID_E3HighRes_AutoInt        = 332,

        RID_V1HighRes                = 239,
        RID_E3HighRes                = 267,
        RID_E1HighRes                = 266,

        RID_M2                       = 73,
        RID_M1                       = 72,
  
        RID_dV                       = 180,
        RID_cV                       = 181,
        RID_V2                       = 69,
        RID_TA4                      = 362,
        RID_TA3                      = 65,
        RID_TA2                      = 64,
        RID_dE                       = 178,
        RID_cE                       = 179,
        RID_E11                      = 474,
        RID_E10                      = 473,
        RID_E9                       = 110,
        RID_E8                       = 97,
        RID_E7                       = 96,
        RID_E6                       = 95,
        RID_E5                       = 62,
        RID_E4                       = 61,
        RID_E2                       = 94,
        RID_A2                       = 365,
        RID_A1                       = 364,
        RID_V1                       = 68,
        RID_E3                       = 63,
        RID_E1                       = 60,

        RID_DispSegTest              = 159,
        RID_LoopStop                 = 273,
        RID_EndSetup                 = 272,
        RID_Module                   = 370,
        RID_Module2                  = 457,

        RID_TypeApprovalRevisionMID  = 510,
        RID_TypeApprovalRevisionTS   = 511,
        RID_TypeApprovalRevisionNational   = 512,
    }








    /// <summary>
    /// Most methods close the connection before returning, so one call does not leave the port open
    /// for the next. WriteEeprom's StayOpen flag lets a caller keep the connection open across
    /// calls.
    /// </summary>
    public class MC603 : KeystoneBaseModule
    {
        /// <summary>
        /// Helpers are created once in the constructor over the base class's _kmpCommunication.
        /// _jsonToKmp serves the string GetData and display methods, and _logCommands serves the
        /// logger readout methods.
        /// </summary>
        protected HeatKmpCommands _heatKmp;
        protected FileDownloadKmpCommands _fileDownloadKmp;
        protected JsonToKmpCommands _jsonToKmp;
        protected CompressedLoggerReadoutKmpCommands _logCommands;

        /// <summary>
        /// Passes the port, baud rate, retry count, timeout and optional logger factory to the base
        /// class, then configures the link before building the helpers on it.
        /// </summary>
        public MC603(string port, int BaudRate, uint Retries, int timeout,Func<Type, ILog> type=null)
            : base(port, BaudRate, Retries, timeout,type)
        {
            // Sets the basic destination address on the shared link object, which every helper
            // created below uses for its commands.
            _kmpCommunication.SetBasicAddress(0x3f);
            _heatKmp = new HeatKmpCommands(_kmpCommunication);
            _fileDownloadKmp = new FileDownloadKmpCommands(_kmpCommunication);
            _jsonToKmp = new JsonToKmpCommands(_kmpCommunication);
            _logCommands = new CompressedLoggerReadoutKmpCommands(_kmpCommunication);
        }
        /// <summary>
        /// Splits EepromValues into blocks of at most 64 bytes and writes each block with its own
        /// WriteEeprom command at StartAddress plus 64 times the block index. Example for 150
        /// bytes: three blocks, with 64 bytes at StartAddress, 64 at StartAddress+64 and the last
        /// 22 at StartAddress+128. Each block's Status goes through HandleStatus before the next
        /// block is sent.
        /// </summary>
        public void WriteEeprom(ushort Password, ushort StartAddress, List<byte> EepromValues, bool StayOpen = false)
        {
            Open();
            // Integer ceiling division: 1 + (n - 1) / 64 gives 1 for 1 to 64 bytes and 2 for 65 to
            // 128. For an empty list, (-1)/64 truncates to 0, so one block of zero bytes is still
            // sent.
            int segments = 1 + (EepromValues.Count - 1) / 64;
            // Counts the bytes not yet written. Only full blocks decrease it, and the final
            // partial block uses its value as the length to copy.
            int left = EepromValues.Count;
            for (int i = 0; i < segments; i++)
            {
                if (left >= 64)
                {
                    // The address is computed in int and cast to ushort, so a sum past 0xFFFF
                    // wraps around by the usual unchecked conversion.
                    Status status = _generalKmpCommands.WriteEeprom(Password, (ushort)(StartAddress + i * 64), EepromValues.GetRange(i * 64, 64));
                    HandleStatus("WriteEeprom", status);
                    left -= 64;
                }
                else
                {
                    Status status = _generalKmpCommands.WriteEeprom(Password, (ushort)(StartAddress + i * 64), EepromValues.GetRange(i * 64, left));
                    HandleStatus("WriteEeprom", status);
                }
            }
            // When StayOpen is true the connection is left open so the caller can send further
            // commands on it, and the caller then has to close it.
            if (StayOpen == false) Close();
        }


        /// <summary>
        /// Casts the enum to the ushort register ID that the base class overload expects.
        /// </summary>
        public void GetRegister(MC603Registers registerId, out KmpRegister register)
        {
            base.GetRegister((ushort)registerId, out register);
        }


        /// <summary>
        /// Same cast, returning whatever success flag, message and stack trace the base overload
        /// reports.
        /// </summary>
        public bool GetRegister(MC603Registers registerId, out KmpRegister register, out string errorMessage, out string StackTraceIfError)
        {
            return base.GetRegister((ushort)registerId, out register, out errorMessage, out StackTraceIfError);
        }

        /// <summary>
        /// Sends a request string through the JSON helper and returns the answer string it
        /// produces. The answer stays empty if an exception occurs before the helper sets it.
        /// </summary>
        public bool GetData(string request, out string answer, out string ErrorMessage, out string StackTraceIfError)
        {
            answer = "";
            bool rslt = false;
            try
            {


                Open();

                Status status = _jsonToKmp.GetData(request, out answer);
                // HandleStatus maps the Status to the bool result and fills both error outputs.
                rslt = HandleStatus("GetData", status, out ErrorMessage, out StackTraceIfError);

                Close();

            }
            catch (Exception ex)
            {
                // Closes on any exception, including one thrown by Open or HandleStatus, so a
                // failed call does not leave the port open. The exception is not rethrown: its
                // message and stack trace go out through the parameters, and the method returns
                // false.
                Close();
                ErrorMessage = ex.Message;
                StackTraceIfError = ex.StackTrace;
                return false;
            }
            return rslt;
        }

        /// <summary>
        /// Clears the meter's logs by writing a fixed seven-byte value to RID_ClearLogs with
        /// PutRegister and password zero. This method has no catch block, so exceptions from Open,
        /// PutRegister or HandleStatus propagate to the caller.
        /// </summary>
        public bool ResetDataLogger(out string ErrorMessage, out string StackTraceIfError)
        {
            ushort password = 0x0000;
            ushort registerId = (ushort)MC603Registers.RID_ClearLogs;
            List<byte> value = new List<byte>();
            // The payload is these three bytes followed by four zero bytes, seven bytes in all.
            value.Add(0x33);
            value.Add(0x04);
            value.Add(0x00);
            value.AddRange(new List<byte>() { 0x00, 0x00, 0x00, 0x00 });

            bool rslt=false;

            Open();
            Status status = _generalKmpCommands.PutRegister(password, registerId, value);
            rslt = HandleStatus("ResetDataLogger", status, out ErrorMessage, out StackTraceIfError);

            Close();

            return rslt;
        }





        /// <summary>
        /// Reads the configuration of the logger chosen by LoggerType through the compressed logger
        /// helper, passes every field back through out parameters, and returns the HandleStatus
        /// result.
        /// </summary>
        public bool GetLogConfiguration(byte LoggerType, out byte dueDateFormat1, out ushort dueDate1, out byte dueDateFormat2, out ushort dueDate2, out byte maxIntervalRecordsFormat, out byte maxIntervalRecords, out byte intervalFormat, out byte interval, out ushort depth, out List<ushort> arrRegisterIds, out string errorMessage, out string StackTraceIfError)
        {
            // These defaults are needed because the catch branch returns before the helper has set
            // the outputs, and C# requires every out parameter to be assigned on each return path.
            dueDateFormat1 = 0;
            dueDate1 = 0;
            dueDateFormat2 = 0;
            dueDate2 = 0;
            maxIntervalRecordsFormat = 0;
            maxIntervalRecords = 0;
            intervalFormat = 0;
            interval = 0;
            depth = 0;
            arrRegisterIds = new List<ushort>();

            bool rslt = false;
            try
            {
                Open();
                Status status = _logCommands.GetLogConfiguration(LoggerType, out dueDateFormat1, out dueDate1, out dueDateFormat2, out dueDate2, out maxIntervalRecordsFormat, out maxIntervalRecords, out intervalFormat, out interval, out depth, out arrRegisterIds);
                rslt = HandleStatus("GetLogConfiguration", status, out errorMessage, out StackTraceIfError);

                Close();
            }
            catch (Exception ex)
            {
                Close();
                errorMessage = ex.Message;
                StackTraceIfError = ex.StackTrace;
                return false;
            }
            return rslt;
        }



        /// <summary>
        /// Asks the logger helper for numberOfEntriesToRead entries of the registers in
        /// arrRegisterIds, starting at log ID fromLogID. It passes back the nested register lists,
        /// the first log ID in the response, the latest log ID held by the logger and the info
        /// word, all as the helper returns them.
        /// </summary>
        public bool GetLogIdPastAbs(byte loggerType, List<ushort> arrRegisterIds, uint fromLogID, ushort numberOfEntriesToRead, out List<List<KmpRegister>> arrArrRegisters, out uint firstLogIDInResponse, out uint latestLogIDInLogger, out ushort info, out string errorMessage, out string StackTraceIfError)
        {
            arrArrRegisters = new List<List<KmpRegister>>();
            // A chained assignment sets both log IDs to zero, meeting the same out-parameter rule
            // for the catch path.
            latestLogIDInLogger = firstLogIDInResponse = 0;
            info = 0;

            bool rslt = false;
            try
            {

                Open();

                Status status = _logCommands.GetLogIdPastAbs(loggerType, arrRegisterIds, fromLogID, numberOfEntriesToRead, out arrArrRegisters, out firstLogIDInResponse, out latestLogIDInLogger, out info);

                rslt = HandleStatus("GetLogIdPastAbs", status, out errorMessage, out StackTraceIfError);

                Close();

            }
            catch (Exception ex)
            {
                Close();
                errorMessage = ex.Message;
                StackTraceIfError = ex.StackTrace;
                return false;
            }
            return rslt;
        }

        /// <summary>
        /// Follows the same pattern as GetLogIdPastAbs, except that it takes a ushort
        /// logEntryOffset where that method takes a uint log ID, and it calls
        /// GetLogLastEntryPastAbs on the helper.
        /// </summary>
        public bool GetLogLastEntryPastAbs(byte loggerType, List<ushort> arrRegisterIds, ushort logEntryOffset, ushort numberOfEntriesToRead, out List<List<KmpRegister>> arrArrRegisters, out uint firstLogIDInResponse, out uint latestLogIDInLogger, out ushort info, out string errorMessage, out string StackTraceIfError)
        {
            arrArrRegisters = new List<List<KmpRegister>>();
            firstLogIDInResponse = 0;
            latestLogIDInLogger = 0;
            info = 0;

            bool rslt = false;
            try
            {

                Open();

                Status status = _logCommands.GetLogLastEntryPastAbs(loggerType, arrRegisterIds, logEntryOffset, numberOfEntriesToRead, out arrArrRegisters, out firstLogIDInResponse, out latestLogIDInLogger, out info);
                rslt = HandleStatus("GetLogLastEntryPastAbs", status, out errorMessage, out StackTraceIfError);

                Close();

            }
            catch (Exception ex)
            {
                Close();
                errorMessage = ex.Message;
                StackTraceIfError = ex.StackTrace;
                return false;
            }
            return rslt;
        }

        /// <summary>
        /// Reads several registers with a single GetRegister command. The helper fills a flat byte
        /// buffer, which is then split into KmpRegister objects in response order.
        /// </summary>
        public bool GetData(List<ushort> arrRegisterIds, out List<KmpRegister> arrRegisters, out string errorMessage, out string StackTraceIfError)
        {
            bool rslt = false;
            arrRegisters = new List<KmpRegister>();
            try
            {
                 Open();

                 List<byte> registerBytes = new List<byte>();

                 // The helper fills registerBytes in place, which is why the list is created
                 // before the call.
                 Status status = _generalKmpCommands.GetRegister(arrRegisterIds, registerBytes);
                 
                 rslt = HandleStatus("GetData", status, out errorMessage, out StackTraceIfError);
                 // Parsing is skipped when HandleStatus reports failure, which leaves arrRegisters
                 // as the empty list created above.
                 if (rslt)
                 {
                     int indx = 0;
                     // Walks the buffer one record at a time, where each record takes five bytes
                     // plus its value bytes. A register with a 4-byte value therefore advances
                     // indx by 9, and the loop ends when indx reaches the buffer length.
                     while (indx < registerBytes.Count)
                     {
                         KmpRegister register = registerBytes.ToRegister(indx);
                         arrRegisters.Add(register);
                         indx += (5 + register.RegisterValue.Count);
                     }
                 }

                 Close();
                }
             catch (Exception ex)
             {
                Close();
                errorMessage = ex.Message;
                StackTraceIfError = ex.StackTrace;
                return false;
             }
            return rslt;
        }

        /// <summary>
        /// Sends the standby command "2700" through the string GetData path, discards the answer
        /// and returns only whether the exchange succeeded.
        /// </summary>
        public bool DisplaySetIntoStandby( out string ErrorMessage, out string StackTraceIfError)
        {
            string answer = "";
            return GetData("2700", out answer, out ErrorMessage, out StackTraceIfError);
        }

        /// <summary>
        /// Passes any display command string, such as a DisplayCommands constant, to GetData. The
        /// answer is discarded, so the result only tells whether the exchange succeeded.
        /// </summary>
        public bool DisplaySendCommand(string DisplayCommand, out string ErrorMessage, out string StackTraceIfError)
        {
            string answer = "";
            return GetData(DisplayCommand, out answer, out ErrorMessage, out StackTraceIfError);
        }

        /// <summary>
        /// Counterpart of DisplaySetIntoStandby, sending "2701" the same way.
        /// </summary>
        public bool DisplayReturnFromStandby(out string ErrorMessage, out string StackTraceIfError)
        {
            string answer = "";
            return GetData("2701", out answer, out ErrorMessage, out StackTraceIfError);
        }















        /// <summary>
        /// Ready-made command strings for DisplaySendCommand. SetIntoStandby and ReturnFromStandby
        /// equal the literals the two standby methods send, so changing one place without the other
        /// makes them differ.
        /// </summary>
        public static class DisplayCommands
        {
             public const string GetSerialNumber = "02";

             public const string SetIntoStandby = "2700";

             public const string ReturnFromStandby = "2701"; 

             /// <summary>
             /// All ElementsOn and ElementsOff strings share the same leading characters and differ
             /// only in the part after them.
             /// </summary>
             public const string ElementsOn_Light_half_seg = "431012344008a04020AA0AC0AAAA0AC0AAAA0AC0AAAA0AC0AAA1000000A1000000A1000000A1000000";
              
             public const string ElementsOn_Light_C0_C2 = "431012344008a04020FFFFFFFF00000000FFFFFFFF00000000FFFFFFFF00000000FFFFFFFF00000000";

             public const string ElementsOn_NoLight_half_seg = "431012344008a040205D0550BA5D0550BA5D0550BA5D0550BA43000000430000004300000043000000";

             public const string ElementsOn_NoLight_C0_C2 = "431012344008a04020FFFFFFFF00000000FFFFFFFF00000000FFFFFFFF00000000FFFFFFFF00000000";
             
             public const string ElementsOn_All = "431012344008a04020FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";

             public const string ElementsOff = "431012344008a040200000000000000000000000000000000000000000000000000000000000000000";

         }




    }

}
