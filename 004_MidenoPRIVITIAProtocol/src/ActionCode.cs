namespace Mideno.PRIVITIA.Protocol
{
    /// <summary>
    /// KMP command ids (CID), sent as the byte after the destination address.
    /// </summary>
    public enum ActionCode : byte
    {
        GetType = 0x01,
        WriteEEPROM = 0x03,
        ReadEEPROM = 0x04,
        GetRegister = 0x10,

        /// <summary>
        /// Pressure event log of the PressureSensor: request rec(1), 1 = newest.
        /// </summary>
        GetPressureEvents = 0x61,

        /// <summary>
        /// Heat history loggers: request reg(2) start(2) n(1), start 1 = newest record.
        /// </summary>
        GetHistConfigData = 0x62,
        GetHistHourData = 0x63,
        GetHistYearData = 0x64,
        GetHistMonthData = 0x65,
        GetHistDayData = 0x66,
        GetHistInfoData = 0x67
    }
}
