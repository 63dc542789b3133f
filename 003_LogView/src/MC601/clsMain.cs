using System;
using System.Collections.Generic;
using Mideno.Heat.PressureMeterCommunication;
using LogView.Properties;

namespace LogView.MC601
{
  /// <summary>
  /// Single shared holder of the progress values, plus the static wrappers through which the
  /// MULTICAL® 601 forms reach the meter. Every list these wrappers return is an out parameter,
  /// a fresh list that is never null, so the forms may read its Count after a failed call.
  /// </summary>
  class clsMain
  {
    private static clsMain mainControl = null;
    private static string m_programName = "MULTICAL® 601";
    private static string m_programNameShort = "MC601";
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\MC601";

    public static clsMain Instance()
    {
      if (mainControl == null)
      {
        mainControl = new clsMain();
      }
      return mainControl;
    }

    private int m_ProgressBar = 0;
    private int m_ProgressBarMax = 0;

    private clsMain()
    {
    }

    /// <summary>
    /// FrmSelectTask sets it to "MULTICAL® 601" or "MULTICAL® 601+".
    /// </summary>
    public static string MeterName
    {
      get { return m_programName; }
      set { m_programName = value; }
    }

    public static string MeterNameShort
    {
      get { return m_programNameShort; }
    }

    public static string DataDir
    {
      get { return m_DataDir; }
    }

    private const byte MeterDeviceId = 63;

    private static string currentComPort = "x";
    private static Functions m_meterFunctions = new Functions();
    private static Functions meterFunctions
    {
      get
      {
        // As in PressureSensor: a changed port setting is applied before the next meter call.
        if (currentComPort != Settings.Default.AutodetectCOMPort)
        {
          currentComPort = Settings.Default.AutodetectCOMPort;
          m_meterFunctions.SetComPort(currentComPort);
        }

        return m_meterFunctions;
      }
    }

    public int ProgressBar
    {
      get { return m_ProgressBar; }
      set { m_ProgressBar = value; }
    }

    public int ProgressBarMax
    {
      get { return m_ProgressBarMax; }
      set { m_ProgressBarMax = value; }
    }

    public static bool GetHistYearData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return meterFunctions.GetHistYearData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return meterFunctions.GetHistMonthData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistDayData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return meterFunctions.GetHistDayData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return meterFunctions.GetHistInfoData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    /// <summary>
    /// The timestamps of one 24-hour window of the hour log, newest first (see HourLogWindow).
    /// </summary>
    public static bool GetHistoricalHourDataTimeStamps(ushort Ts1, ushort Ts2, out List<DateTime> TimeStamps, out string ErrorMessage)
    {
      TimeStamps = new List<DateTime>();
      ushort startRecord;
      byte count;
      if (!HourLogWindow(meterFunctions, MeterDeviceId, Ts1, Ts2, out startRecord, out count, out ErrorMessage))
      {
        return false;
      }
      return HourLogTimeStamps(meterFunctions, MeterDeviceId, startRecord, count, TimeStamps, out ErrorMessage);
    }

    /// <summary>
    /// One register's values for the same window as GetHistoricalHourDataTimeStamps, newest first.
    /// </summary>
    public static bool GetHistoricalHourData(ushort RegisterId, ushort Ts1, ushort Ts2, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      UnitId = 0;
      ushort startRecord;
      byte count;
      if (!HourLogWindow(meterFunctions, MeterDeviceId, Ts1, Ts2, out startRecord, out count, out ErrorMessage))
      {
        return false;
      }
      return HourLogValues(meterFunctions, MeterDeviceId, RegisterId, startRecord, count, arrValues, out UnitId, out ErrorMessage);
    }

    /// <summary>
    /// The register count is sent as a byte, so the list must hold at most 255 registers.
    /// </summary>
    public static bool GetData(byte Address, List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return meterFunctions.GetData(Address, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
    }

    public static bool ReadCustomerNo(out string CustomerNo)
    {
      return ReadCustomerNo(meterFunctions, MeterDeviceId, out CustomerNo);
    }

    #region Shared with MC602

    /// <summary>
    /// Reads the customer number; false when the meter does not answer (the forms then report a
    /// lost connection). CustomerNo stays empty whenever false is returned.
    /// </summary>
    internal static bool ReadCustomerNo(Functions functions, byte device, out string CustomerNo)
    {
      CustomerNo = "";

      try
      {
        List<ushort> arrRegisters = new List<ushort>();
        List<double> arrValues;
        List<byte> arrUnits;

        arrRegisters.Add(1010);
        arrRegisters.Add(112);

        string ErrorMessage = "";

        bool bOk = functions.GetData(device, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);

        // As ReadSerialNo in PressureSensor: the customer number is the first read of every
        // logger read, so a failed first attempt gets one wake-up call through the optical head
        // and one retry, which alone decides the result.
        if (!bOk)
        {
          functions.OpticaleEyeWakeUpCall(ref ErrorMessage);
          bOk = functions.GetData(device, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
        }

        if (bOk && arrValues.Count == 2)
        {
          // The customer number is register 1010 (high part) followed by register 112 (low 8
          // digits, zero-padded), e.g. 12 and 345 give "1200000345"; without a high part it is
          // register 112 alone.
          ulong high = Convert.ToUInt64(arrValues[0]);
          ulong low = Convert.ToUInt64(arrValues[1]);
          CustomerNo = high > 0 ? high.ToString() + low.ToString("D8") : low.ToString();
          return true;
        }
      }
      catch { }

      return false;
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
    internal static bool HourLogWindow(Functions functions, byte device, ushort Ts1, ushort Ts2, out ushort startRecord, out byte count, out string ErrorMessage)
    {
      startRecord = 1;
      count = 0;
      List<DateTime> newest = new List<DateTime>();
      if (!HourLogTimeStamps(functions, device, 1, 1, newest, out ErrorMessage))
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
    internal static bool HourLogTimeStamps(Functions functions, byte device, ushort startRecord, byte count, List<DateTime> TimeStamps, out string ErrorMessage)
    {
      List<double> dates = new List<double>();
      List<double> times = new List<double>();
      byte unit;
      if (!HourLogValues(functions, device, HourLogDateRegister, startRecord, count, dates, out unit, out ErrorMessage)
          || !HourLogValues(functions, device, HourLogTimeRegister, startRecord, count, times, out unit, out ErrorMessage))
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
    internal static bool HourLogValues(Functions functions, byte device, ushort RegisterId, ushort startRecord, byte count, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      UnitId = 0;
      ErrorMessage = "";
      for (int done = 0; done < count; done += MaxRecordsPerRequest)
      {
        byte n = (byte)Math.Min(MaxRecordsPerRequest, count - done);
        if (!functions.GetHistHourData(device, RegisterId, (ushort)(startRecord + done), n, arrValues, out UnitId, out ErrorMessage))
        {
          return false;
        }
      }
      return true;
    }

    #endregion
  }
}
