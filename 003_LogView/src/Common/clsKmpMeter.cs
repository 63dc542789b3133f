using System;
using System.Collections.Generic;
using Mideno.Heat.PressureMeterCommunication;
using LogView.Properties;

namespace LogView.Common
{
    /// <summary>
    /// The one Functions through which the KMP family views (MC21, MC302, MC402, MC601, MC602,
    /// MC801, READyGateway) and FrmKMPLogger reach the meter, and the reads they share. Each family
    /// clsMain keeps its own wrappers and passes its device address.
    /// </summary>
    public static class clsKmpMeter
    {
        private static string currentComPort = "x";
        private static Functions m_meterFunctions = new Functions();

        /// <summary>
        /// As in PressureSensor: the setting is checked on every access, so a changed port is
        /// applied before the next meter call, and SetComPort runs only when the setting differs
        /// from the port last applied.
        /// </summary>
        public static Functions MeterFunctions
        {
            get
            {
                if (currentComPort != Settings.Default.AutodetectCOMPort)
                {
                    currentComPort = Settings.Default.AutodetectCOMPort;
                    m_meterFunctions.SetComPort(currentComPort);
                }

                return m_meterFunctions;
            }
        }

        /// <summary>
        /// Reads register 1001 of the device as whole-number text; false when the device does not
        /// answer.
        /// </summary>
        public static bool ReadSerialNo(byte device, out string SerialNo)
        {
            // SerialNo stays empty whenever false is returned.
            SerialNo = "";

            try
            {
                List<double> arrValues;
                if (GetDataAfterWakeUp(device, new List<ushort> { 1001 }, out arrValues))
                {
                    // Register 1001 as whole-number text, e.g. 12345678.0 gives "12345678".
                    SerialNo = Convert.ToString(Convert.ToUInt32(arrValues[0]));
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reads the customer number; false when the meter does not answer (the forms then report a
        /// lost connection).
        /// </summary>
        public static bool ReadCustomerNo(byte device, out string CustomerNo)
        {
            // CustomerNo stays empty whenever false is returned.
            CustomerNo = "";

            try
            {
                List<double> arrValues;
                if (GetDataAfterWakeUp(device, new List<ushort> { 1010, 112 }, out arrValues))
                {
                    // The customer number is register 1010 (high part) followed by register 112 (low 8
                    // digits, zero-padded), e.g. 12 and 345 give "1200000345"; with 1010 = 0 it is 112
                    // alone. A missing register throws and the catch turns that into false.
                    ulong high = Convert.ToUInt64(arrValues[0]);
                    ulong low = Convert.ToUInt64(arrValues[1]);
                    CustomerNo = high == 0 ? low.ToString() : high.ToString() + low.ToString("D8");
                    return true;
                }
            }
            catch { }

            return false;
        }

        // The serial and customer numbers are the first read of every logger read, so a failed
        // first attempt gets one wake-up call through the optical head and one retry, which alone
        // decides the result.
        private static bool GetDataAfterWakeUp(byte device, List<ushort> arrRegisters, out List<double> arrValues)
        {
            List<byte> arrUnits;
            string ErrorMessage = "";

            bool bOK = MeterFunctions.GetData(device, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
            if (!bOK)
            {
                MeterFunctions.OpticaleEyeWakeUpCall(ref ErrorMessage);
                bOK = MeterFunctions.GetData(device, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
            }
            return bOK;
        }

        #region Hour log (MC601, MC602)

        /// <summary>
        /// Adds the timestamps of one 24-hour window of the hour log, newest first (see
        /// HourLogWindow), to TimeStamps.
        /// </summary>
        public static bool GetHistoricalHourDataTimeStamps(byte device, ushort Ts1, ushort Ts2, List<DateTime> TimeStamps, out string ErrorMessage)
        {
            ushort startRecord;
            byte count;
            if (!HourLogWindow(device, Ts1, Ts2, out startRecord, out count, out ErrorMessage))
            {
                return false;
            }
            return HourLogTimeStamps(device, startRecord, count, TimeStamps, out ErrorMessage);
        }

        /// <summary>
        /// Adds one register's values for the same window as GetHistoricalHourDataTimeStamps, newest
        /// first, to arrValues.
        /// </summary>
        public static bool GetHistoricalHourData(byte device, ushort RegisterId, ushort Ts1, ushort Ts2, List<double> arrValues, out byte UnitId, out string ErrorMessage)
        {
            UnitId = 0;
            ushort startRecord;
            byte count;
            if (!HourLogWindow(device, Ts1, Ts2, out startRecord, out count, out ErrorMessage))
            {
                return false;
            }
            return HourLogValues(device, RegisterId, startRecord, count, arrValues, out UnitId, out ErrorMessage);
        }

        // Hour log registers giving each record's date (YYMMDD) and time (hhmmss).
        private const ushort HourLogDateRegister = 1003;
        private const ushort HourLogTimeRegister = 1002;
        private const int HoursInWindow = 24;
        // Records per GetHistHourData request.
        private const int MaxRecordsPerRequest = 16;

        /// <summary>
        /// Finds the hour-log records of the 24-hour window named by Ts1 = YY*256+MM and
        /// Ts2 = DD*256+HH: the record of that hour (start) and the 23 older records, one record per
        /// hour, record 1 being the newest. The forms walk back one day per call from 23:00, so each
        /// window is one day. Ts1 = Ts2 = 0xFFFF names the newest record. The record numbers are found
        /// from the newest record's timestamp; hours newer than the newest record are left out, so
        /// count may be below 24, and 0 when the window lies wholly after the newest record or the
        /// log is empty.
        /// </summary>
        private static bool HourLogWindow(byte device, ushort Ts1, ushort Ts2, out ushort startRecord, out byte count, out string ErrorMessage)
        {
            startRecord = 1;
            count = 0;
            List<DateTime> newest = new List<DateTime>();
            if (!HourLogTimeStamps(device, 1, 1, newest, out ErrorMessage))
            {
                return false;
            }
            if (newest.Count == 0)
            {
                return true;
            }

            int hoursBack = 0;
            if (Ts1 != 0xFFFF || Ts2 != 0xFFFF)
            {
                DateTime windowEnd = new DateTime(2000 + (Ts1 >> 8), Ts1 & 0xFF, Ts2 >> 8, Ts2 & 0xFF, 0, 0);
                hoursBack = (int)Math.Round((newest[0] - windowEnd).TotalHours);
            }
            int first = Math.Max(hoursBack, 0) + 1;
            int last = hoursBack + HoursInWindow;
            if (last >= first)
            {
                startRecord = (ushort)first;
                count = (byte)(last - first + 1);
            }
            return true;
        }

        /// <summary>
        /// Adds the timestamps of count hour records from startRecord on (newest first) to TimeStamps,
        /// stopping at the first empty record (date 0), i.e. at the end of the log.
        /// </summary>
        private static bool HourLogTimeStamps(byte device, ushort startRecord, byte count, List<DateTime> TimeStamps, out string ErrorMessage)
        {
            List<double> dates = new List<double>();
            List<double> times = new List<double>();
            byte unit;
            if (!HourLogValues(device, HourLogDateRegister, startRecord, count, dates, out unit, out ErrorMessage)
                || !HourLogValues(device, HourLogTimeRegister, startRecord, count, times, out unit, out ErrorMessage))
            {
                return false;
            }
            for (int i = 0; i < dates.Count && i < times.Count && dates[i] != 0; i++)
            {
                // YYMMDD and hhmmss, e.g. 261213 and 140000 give 2026-12-13 14:00:00.
                int date = Convert.ToInt32(dates[i]);
                int time = Convert.ToInt32(times[i]);
                TimeStamps.Add(new DateTime(2000 + date / 10000, date / 100 % 100, date % 100, time / 10000, time / 100 % 100, time % 100));
            }
            return true;
        }

        /// <summary>
        /// Adds one register's values of count hour records from startRecord on to arrValues, in
        /// requests of at most 16 records. False as soon as one request fails.
        /// </summary>
        private static bool HourLogValues(byte device, ushort RegisterId, ushort startRecord, byte count, List<double> arrValues, out byte UnitId, out string ErrorMessage)
        {
            UnitId = 0;
            ErrorMessage = "";
            for (int done = 0; done < count; done += MaxRecordsPerRequest)
            {
                byte n = (byte)Math.Min(MaxRecordsPerRequest, count - done);
                if (!MeterFunctions.GetHistHourData(device, RegisterId, (ushort)(startRecord + done), n, arrValues, out UnitId, out ErrorMessage))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
