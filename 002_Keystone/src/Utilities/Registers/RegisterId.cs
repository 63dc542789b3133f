  namespace Keystone.Utilities.Registers {
	/// <summary>
	/// Meter register numbers. Each value is the number used in register requests, so values must
	/// stay as they are. Names may be reordered but not renumbered.
	/// </summary>
	public enum RegisterId : ushort {
		None = 0,
		Energy1=60,
        Energy4=61,
        Energy5=62,
        Energy3=63,
        TariffReg2=64,
        TariffReg3=65,
        TariffLimit2=66,
        TariffLimit3=67,
        Volume1=68,
        Volume2=69,
        Mass1=72,
        Mass2=73,
        Flow1=74,
        Flow2=75,
        Power1=80,
        InputA=84,
        InputB=85,
        Temp1=86,
        Temp2=87,
        Temp3=88,
        Temp1MinusTemp2=89,
        Pressure1=91,
        Pressure2=92,
        Energy2=94,
        Energy6=95,
        Energy7=96,
        Energy8=97,
        LogDaySetUp=98,
        InfoCode=99,
        MeterNoInputB=104,
        Energy9=110,
        MeterNoHigh=112,
        InfoEventCounter=113,
        MeterNoInputA=114,
        Temp4=122,

        /// <summary>
        /// The maximum and minimum flow and power registers pair a date register with a value
        /// register. For example, 123 holds the date and 124 holds the value.
        /// </summary>
        MaxFlow1DateYear = 123, //123
        MaxFlow1Year = 124, //124
        MinFlow1DateYear = 125, //125
        MinFlow1Year = 126, //126
        MaxPower1DateYear = 127, //127
        MaxPower1Year = 128, //128
        MinPower1DateYear = 129, //129
        MinPower1Year = 130, //130
        MaxFlow1DateMonth = 138, //138
        MaxFlow1Month = 139, //139
        MinFlow1DateMonth = 140, //140
        MinFlow1Month = 141, //141
        MaxPower1DateMonth = 142, //142
        MaxPower1Month = 143, //143
        MinPower1DateMonth = 144, //144
        MinPower1v = 145, //145
        AvrTemp1Year = 146, //146
        AvrTemp2Year = 147, //147

        AvrTemp1Month = 149, //149
        AvrTemp2Month = 150, //150

        ProgNo=152,
        ConfNo1=153,
        CheckSum=154,
        HighResEnergy=155,
        TopModuleId=157,
        BottomModuleId=158,
        ConfNo2=168,
        BottomModuleId2=171,
        ExtModuleId=172,
        ErrorHourCounter=175,
		DifferensEnergy=178,
        ControlEnergy = 179,
        DifferensVol = 180,
        ControlVol = 181,

        /// <summary>
        /// M-Bus display addresses come in primary and secondary pairs for each module position.
        /// </summary>
        MBusTopDispPriAddr = 182, 
        MBusTopDispSecAddr = 183,
        MBusBotDispPriAddr = 184,
        MBusBotDispSecAddr = 185,

        Timestamp1=186,
        Timestamp2=187,
        LogInterVal=199,
        LogStatus=200,
        AnalogSensorTypeA=201,
        AnalogSensorTypeB=202,
        AnalogInA=203,
        AnalogInB=204,
        MBusBot2DispPriAddr = 218,
        MBusBot2DispSecAddr = 219,
        MBusExtDispPriAddr = 220,
        MBusExtDispSecAddr = 221,
        ConfigChangedEventCount=222,
        HighResVolume=223,
        InputC=224,
        InputD=225,
        MeterNoInputC=226,
        MeterNoInputD=227,
        ConfNo3=228,
        AutoIntT1Averrage=229, // Passive Auto Logging Averrage interval for T1
        AutoIntT2Averrage=230, // Passive Auto Logging Averrage interval for T2
        IncrementConfigChangeEvetCount=231, // Increment the event counter every time the meter is configured
        ClearLogs=232, // Command - Clear logs from meter
        ClearStaticInfo=233, // Command - Clear max/min and averrage 
        /// <summary>
        /// Pulse counter registers may be 16 or 32 bits wide, according to this register's own
        /// comment.
        /// </summary>
        InAPrecounter=234, // #0-65535 Pulse counter input A. Either 16 or 32 bit #0-65535 pulses

        InBPrecounter=235, // #0-65535 Pulse counter input B. Either 16 or 32 bit #0-65535 pulses
        
        LegalLock = 237,
        RFStatus = 238,

        V1HighRes = 239,
        V1Resolution = 240,
        MaxFlow1Day=241,
        MinFlow1Day=242,
        V1Reverse= 243,
        OEStatus=244,

        UK1=245,  // Unknown 1
        UK2=246, // Unknown 2
        UK3=247, //  Unknown 3
        DEK=248, // Deadtime
        GPK1=249, // Unknown 1
        GPK2=250, // Unknown 2
        GPK3=251, // Unknown 3
        GPK4=252, // Unknown 4
        /// <summary>
        /// Register numbers 245 through 253 are consecutive.
        /// </summary>
        StatusControl=253, // Fremfløb Alarm
        
        TypeNummer=254, // TypeNummer

        DispBitMap=255, // Display Bitmaps

        /// <summary>
        /// From here on the numbers go above 255, so they no longer fit in one byte. The ushort
        /// base type allows up to 65535.
        /// </summary>
        PressureUpdateInterval=256,

        V1ImpTal=257,
        V2ImpTal = 258,

        V1QP = 259, // Installation Q pulse
        V2QP = 260, // Installation Q pulse

        PulseOutCtrl=261, // Pulse out setup
        PulseOutDiv1 = 262, // Pulse out division count
        PulseOutPeriod1 = 263, // Pulse out period in ms (1-65535)
        WMBusTypeConfig = 264, // WMBus type 

        ModuleInstallationReq=265, // Module Installation Request
        E1HighRes=266, // E1 High Res value
        E3HighRes=267, // E3 High Res value
        QPAvgTime=268, // Q Pulse Average Time
        ThetaHC = 269,
        /// <summary>
        /// The A and B codes are 12 digits in base 31, according to their comments.
        /// </summary>
        Acode=270, // 12 digit A code base 31
        Bcode=271, // 12 digit B code base 31
        FlowDeltaPhase=275, // Flow Delta Phase
        FlowPulsesRaw=276, // Flow Pulses Raw calibration
        FlowPulsesAdj=277, // Flow Pulses for External 3 wire, Mbus or M4 modules
        FlowCWater2=278,  // Flow Specific Heat Capacity of Water2
        UniversalMeterId = 279, // Universal Meter ID
        Tm=280, // Tm
        To=281, // To
        SetupTimeLeft=282, // Setup Time Left
        DispOffTimeLeft=283, // Displey off timer,
        E1InletHighRes=284, // E1 inlet, high res only
        E1OutletHighRes=285, // E1 outlet, high res only
        E3InletHighRes=286, // E3 inlet, high res only
        E3OutletHighRes=287, // E3 outlet, high res only
        ShipMode=288,  // Ship Mode
        TestTimeLeft=289, // Test time left
        SetupAtShipMode=290, // Register that set or clear ship mode
        ConfigRecRemaining=291, // Config Recovery, Remaining Time
        /// <summary>
        /// Temperature registers hold tenths of a degree C. For example, 215 means 21.5 degrees C.
        /// </summary>
        TempMediaInstant = 292, // Instantaneous temperature value (0.1 grad C)
        TempMediaMinMonth = 293, // Temperature min value for this month (0.1 grad C)
        TempMediaMaxMonth = 294, // Temperature max value for this month (0.1 grad C)
        TempMediaAvgMonth = 295, // Average value for this month (0.1 grad C)
        TempMediaMinDay = 296, // Minimum value this day (0.1 grad C)
        TempMediaMaxDay = 297, // Maximum value this day (0.1 grad C)
        TempMediaAvgDay = 298, // Average value this day (0.1 grad C)
        TempAmbientInstant = 299, // Instantaneous temperature value (0.1 grad C)
        TempAmbientMinMonth = 300, // Temperature min value for this month (0.1 grad C)
        TempAmbientMaxMonth = 301, // Temperature max value for this month (0.1 grad C)
        TempAmbientAvgMonth = 302, // Average value for this month (0.1 grad C)
        TempAmbientMinDay = 303, // Minimum value this day (0.1 grad C)
        TempAmbientMaxDay = 304, // Maximum value this day (0.1 grad C)
        TempAmbientAvgDay = 305, // Average value this day (0.1 grad C)
        RFIntervalWalkBy = 306, // RF Walk By Interval
        RFIntervalFixed = 307, // RF Fixed Interval
        RFPowerWalkBy = 308, // RF Walk By Power
        RFPowerFixed = 309, // RF Fixed Power
        RFNetworkCtrl = 310,
        EncodedOutputEnable = 311,          // Encoded Output
        EncodedOutputPackageType = 312,     // Encoded Output
        EncodedOutputPackageDivision = 313, // Encoded Output
        EncodedOutputEndpointId = 314, // Encoded Output
        FluidType = 315, // Fluid Type

        /// <summary>
        /// Numbers from 1001 up form a separate block, apart from the lower register range.
        /// </summary>
        SerialNumber=1001,
        Clock=1002,
        Date=1003,
        HourCounter = 1004,
        MeterType=1005,
        SWrev=1006,
        HWrev=1007,
        MeterNumberLow=1010,
        InternalNumber = 1030,
        OperationState = 1032,
    }
}
