using System;
using System.Collections.Generic;
using System.Globalization;
using Keystone.Utilities.Registers;
using LogView.Templates;

namespace LogView.Common
{
    /// <summary>
    /// Conversions of register values, units and info codes for display.
    /// </summary>
    public static class clsUtils
    {
        #region Units
        //------------------------------------------------
        /// <summary>
        /// The KMP unit code as text for a column header, e.g. "[kWh]"; "" for units that have no
        /// text (none, number, dates, times, bit fields).
        /// </summary>
        public static string UnitsForRegisters2(byte unit)
        {
            string text;
            if (!UnitTexts.TryGetValue(unit, out text))
            {
                // other known units show their KMP name
                text = Enum.IsDefined(typeof(RegisterUnit), unit) ? ((RegisterUnit)unit).ToString() : "";
            }
            return text == "" ? "" : "[" + text + "]";
        }

        static readonly Dictionary<byte, string> UnitTexts = new Dictionary<byte, string>
        {
            { (byte)RegisterUnit.NoUnit, "" }, { (byte)RegisterUnit.number, "" }, { (byte)RegisterUnit.ASCII, "" },
            { (byte)RegisterUnit.Bitfield, "" }, { (byte)RegisterUnit.clock, "" }, { (byte)RegisterUnit.dato1, "" },
            { (byte)RegisterUnit.dato2, "" }, { (byte)RegisterUnit.dato3, "" }, { (byte)RegisterUnit.RTC, "" },
            { (byte)RegisterUnit.RTCQ, "" }, { (byte)RegisterUnit.Datetime, "" }, { (byte)RegisterUnit.TimeHHMM, "" },
            { (byte)RegisterUnit.Time_PRIVITIA, "" }, { (byte)RegisterUnit.QualerexDateTime, "" },
            { (byte)RegisterUnit.IPv4, "" }, { (byte)RegisterUnit.IPv6, "" },
            { (byte)RegisterUnit.j, "J" }, { (byte)RegisterUnit.kj, "kJ" }, { (byte)RegisterUnit.Mj, "MJ" }, { (byte)RegisterUnit.Gj, "GJ" },
            { (byte)RegisterUnit.C, "°C" }, { (byte)RegisterUnit.K, "K" }, { (byte)RegisterUnit.I, "l" },
            { (byte)RegisterUnit.m3, "m³" }, { (byte)RegisterUnit.lh, "l/h" }, { (byte)RegisterUnit.m3h, "m³/h" },
            { (byte)RegisterUnit.m3xC, "m³×°C" }, { (byte)RegisterUnit.tonh, "ton/h" }, { (byte)RegisterUnit.m3x10, "m³×10" },
            { (byte)RegisterUnit.tonx10, "ton×10" }, { (byte)RegisterUnit.GJx10, "GJ×10" }, { (byte)RegisterUnit.Minutes, "min" },
            { (byte)RegisterUnit.Seconds, "s" }, { (byte)RegisterUnit.mSeconds, "ms" }, { (byte)RegisterUnit.Days, "days" },
            { (byte)RegisterUnit.impL, "imp/l" }, { (byte)RegisterUnit.Limp, "l/imp" }, { (byte)RegisterUnit.Degree, "°" },
            { (byte)RegisterUnit.Precent, "%" }, { (byte)RegisterUnit.USgal, "US gal" }, { (byte)RegisterUnit.USgalmin, "US gal/min" },
            { (byte)RegisterUnit.ft3, "ft³" }, { (byte)RegisterUnit.degF, "°F" }, { (byte)RegisterUnit.m3_imp, "m³/imp" },
            { (byte)RegisterUnit.Wh_imp, "Wh/imp" }, { (byte)RegisterUnit.kWh_imp, "kWh/imp" },
        };
        #endregion

        #region Register values
        //------------------------------------------------
        /// <summary>
        /// The value to store in a log table: a DateTime for a Date register (or a value in unit
        /// 0x30, YYMMDD), DBNull.Value for a zero or invalid date, else the decimal itself.
        /// </summary>
        public static object GetRegisterValue(decimal raw, byte unit, UCRegisterCheckBox.ERegisterType registerType)
        {
            if (registerType == UCRegisterCheckBox.ERegisterType.Date || unit == (byte)RegisterUnit.dato1)
            {
                int yymmdd = (int)raw;
                int year = 2000 + yymmdd / 10000, month = yymmdd / 100 % 100, day = yymmdd % 100;
                if (yymmdd <= 0 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
                    return DBNull.Value;
                return new DateTime(year, month, day);
            }
            return raw;
        }

        //------------------------------------------------
        /// <summary>
        /// An average temperature for display, to two decimals.
        /// </summary>
        public static decimal TemperatureCalculation(decimal temperature)
        {
            return Math.Round(temperature, 2, MidpointRounding.AwayFromZero);
        }
        #endregion

        #region Info codes
        //------------------------------------------------
        // An info code is a sum of bit values, each bit one event or error of the meter. It is
        // shown as the code and the bit values it holds, e.g. "1032 = 8 + 1024", which the meter's
        // documentation explains. "" stays "", and a text that is no number (already converted,
        // e.g. after a load) stays as it is.
        static string InfoBits(string code, int bits)
        {
            if (string.IsNullOrEmpty(code))
                return "";
            decimal value;
            if (!decimal.TryParse(code, NumberStyles.Number, CultureInfo.CurrentCulture, out value) &&
                !decimal.TryParse(code, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                return code;
            if (value < 0 || value != decimal.Truncate(value) || value >= (decimal)Math.Pow(2, bits))
                return code;

            ulong info = (ulong)value;
            if (info == 0)
                return "0";
            List<string> parts = new List<string>();
            for (int bit = 0; bit < bits; bit++)
            {
                if ((info & (1UL << bit)) != 0)
                    parts.Add((1UL << bit).ToString());
            }
            return parts.Count == 1 ? info.ToString() : info + " = " + string.Join(" + ", parts);
        }

        /// <summary>
        /// Info code of the MULTICAL 60x, 402, 801 heat meters (16 bits).
        /// </summary>
        public static string InfoCodeToString(string code) { return InfoBits(code, 16); }

        /// <summary>
        /// Info code of the MULTICAL 21 / flowIQ water meters (16 bits).
        /// </summary>
        public static string MC21InfoCodeToString(string code) { return InfoBits(code, 16); }

        /// <summary>
        /// Info code of the MULTICAL 302 (16 bits).
        /// </summary>
        public static string MC302InfoCodeToString(string code) { return InfoBits(code, 16); }

        /// <summary>
        /// Info code of the pressure sensor (16 bits, as its events carry it).
        /// </summary>
        public static string PressureMeterInfoCodeToString(string code) { return InfoBits(code, 16); }

        /// <summary>
        /// Info of the MAG8000 behind a READy gateway (32 bits).
        /// </summary>
        public static string MAG8000Info(string code) { return InfoBits(code, 32); }

        /// <summary>
        /// Info of the READy gateway itself (32 bits).
        /// </summary>
        public static string READyGatewayInfo(string code) { return InfoBits(code, 32); }

        /// <summary>
        /// flowIQ x2xx info register (99), 16 bits.
        /// </summary>
        public static string flowIQx2xxInfoToString(string code) { return InfoBits(code, 16); }

        /// <summary>
        /// flowIQ x2xx water info bits (458), 32 bits.
        /// </summary>
        public static string flowIQx2xxWaterInfoBitsToString(string code) { return InfoBits(code, 32); }

        /// <summary>
        /// flowIQ x2xx info bits hour counter (409): the hours with info bits set, e.g. "12 h".
        /// </summary>
        public static string flowIQx2xxInfoBitsHourCounterToString(string code)
        {
            decimal hours;
            if (string.IsNullOrEmpty(code) ||
                !decimal.TryParse(code, NumberStyles.Number, CultureInfo.CurrentCulture, out hours))
                return code ?? "";
            return hours + " h";
        }
        #endregion
    }
}
