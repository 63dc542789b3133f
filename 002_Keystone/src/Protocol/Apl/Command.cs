/*
 * Lists the application-layer command codes as enum values. The basic commands from GetType to
 * PutRegister use small codes from 0x0001 to 0x0011. Grouped commands share one low byte and
 * differ in the high byte: every FileUpload code ends in 0x1F, every FileDownload code in 0x47,
 * and every log command in 0xB8. So FileUploadOpenSession 0x011F and FileUploadAbort 0xFF1F differ
 * only in their top byte.
 */
namespace Keystone.Protocol.Apl
{
    public enum Command
    { 
        Unknown = 0x0000,
        GetType = 0x0001,
        GetSerialNo = 0x0002,
        WriteEeprom = 0x0003,
        ReadEeprom = 0x0004,
        ReadRam = 0x0005,
        WriteRam = 0x0006,
        Reset = 0x0007,
        ProductionInit = 0x0008,
        SetClock = 0x0009,
        WriteEepromExtended = 0x000a,
        ReadEepromExtended = 0x000b,
        GetInternalAdr = 0x000d,
        WriteEepromBlock = 0x000e,
        ReadEepromBlock = 0x000f,
        GetRegister = 0x0010,
        PutRegister = 0x0011,

        FileUploadOpenSession = 0x011F,
        FileUploadFirmwareData = 0x021F,
        FileUploadVerifyData = 0x101F,
        FileUploadExecuteSelfProgramming = 0x111F,
        FileUploadStatusProbe = 0xFE1F,
        FileUploadAbort = 0xFF1F,

        //extended kmp commands
        AutoIntegrate                    = 0x0022,
        /// <summary>
        /// HLCVoltageTest has the same low byte, 0x22, as AutoIntegrate, so codes cannot be told
        /// apart by their low byte alone and must be compared as full values.
        /// </summary>
        HLCVoltageTest                   = 0x9622,
        AutoIntegrateCalculation         = 0x0023,
        HighResUpdated                   = 0x0024,
        PowerTest                        = 0x0027,
        ProductionRest                   = 0x0028,


        //Test Package
        RfTestInitCalibrate              = 0x0141,
        /// <summary>
        /// The RF test package keeps the low byte 0x41 and numbers its sub-commands 0x01 to 0x04
        /// and 0x08 in the high byte.
        /// </summary>
        RfTestSendCarrier                = 0x0241,
        RfTestSendPulses                 = 0x0341,
        RfTestPowerDown                  = 0x0441,
        RfTestSendDataPackage            = 0x0841,

        //AdjustmentPackage
        FlowAdjustmentSetAdjustment           = 0x0142,
        FlowAdjustmentReadAdjustment          = 0x0242,
        FlowAdjustmentSetLegalEvent           = 0x0342,
        FlowAdjustmentReadLegelEvent          = 0x0442,

        //VerifikationPackage
        VerifikationPulseSetup                = 0x0143,
        VerifikationPulseValueSync            = 0x0243,
        VerifikationPulseValueAsync           = 0x0343,
        VerifikationGetRegisterImmediately    = 0x0443,
        VerifikationTempAutoAdjust            = 0x0543,
        VerifikationTempAutoPerfrom           = 0x0643,
        VerifikationCheckFlowCorrection       = 0x0743,
        VerifikationDefaultInit               = 0x0843,
        VerifikationSelfTest                  = 0x0943,
        VerifikationCalibrateMeterTemperature = 0x0a43,
        VerifikationPulseOutTest              = 0x0b43,
        VerifikationClearSWDownloadLogs       = 0x0C43,
        VerifikationWriteRam                  = 0x1043,


        //FileDownload Commands
        FileDownloadGetNonce           = 0x0147,
        FileDownloadAuthenticate       = 0x0247,
        FileDownloadFilePrepare        = 0x0347,
        FileDownloadFileWrite          = 0x0447,
        FileDownloadFileVerifyData     = 0x1047,
        FileDownloadFileExecuteProgramming = 0x1147,
        FileDownloadAbortDownload = 0xFF47,

        //HeatKmpCommand
        GetHistRegisters     = 0x0062,
        /// <summary>
        /// The heat commands are single-byte codes from 0x62 to 0x80 with gaps, for example nothing
        /// between 0x0069 and 0x006F and nothing between 0x007B and 0x007F.
        /// </summary>
        GetHistHourHour      = 0x0063,
        GetHistYearDate      = 0x0064,
        GetHistMonthData     = 0x0065,
        GetHistDayData       = 0x0066,
        GetHistInfoData      = 0x0067,
        SetXday              = 0x0068,
        Set2400Baud          = 0x0070,
        SetInA               = 0x0071,
        SetInB               = 0x0072,
        StartTemp            = 0x0074,
        SetDispCALL          = 0x0075,
        SetDispOK            = 0x0076,
        AutoInteg            = 0x0077,
        ReadAlarm            = 0x0078,
        SetP1P2              = 0x0079,
        GetRTC               = 0x007A,
        ClrAlarm             = 0x0080,

        //LogCommands
        GetLogConfiguration       = 0x05B8,
        GetLogIdPastsAbs          = 0x06B8,
        GetLogLastEntryPastAbs    = 0x07B8,
        GetLogId                  = 0x08B8,
        GetLogNextFormat          = 0x09B8,

        //HistogramKmpCommands
        GetHistogramValues  = 0x0148,
        GetHistogramLimits  = 0x0248,
        ClrHistogram        = 0x0348,
    }
}
