using System;
using System.Collections.Generic;
using LogView.Common;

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
      return clsKmpMeter.MeterFunctions.GetHistYearData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return clsKmpMeter.MeterFunctions.GetHistMonthData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistDayData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return clsKmpMeter.MeterFunctions.GetHistDayData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return clsKmpMeter.MeterFunctions.GetHistInfoData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    /// <summary>
    /// The timestamps of one 24-hour window of the hour log, newest first (see clsKmpMeter.HourLogWindow).
    /// </summary>
    public static bool GetHistoricalHourDataTimeStamps(ushort Ts1, ushort Ts2, out List<DateTime> TimeStamps, out string ErrorMessage)
    {
      TimeStamps = new List<DateTime>();
      return clsKmpMeter.GetHistoricalHourDataTimeStamps(MeterDeviceId, Ts1, Ts2, TimeStamps, out ErrorMessage);
    }

    /// <summary>
    /// One register's values for the same window as GetHistoricalHourDataTimeStamps, newest first.
    /// </summary>
    public static bool GetHistoricalHourData(ushort RegisterId, ushort Ts1, ushort Ts2, out List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      arrValues = new List<double>();
      return clsKmpMeter.GetHistoricalHourData(MeterDeviceId, RegisterId, Ts1, Ts2, arrValues, out UnitId, out ErrorMessage);
    }

    /// <summary>
    /// The register count is sent as a byte, so the list must hold at most 255 registers.
    /// </summary>
    public static bool GetData(byte Address, List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetData(Address, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
    }

    public static bool ReadCustomerNo(out string CustomerNo)
    {
      return clsKmpMeter.ReadCustomerNo(MeterDeviceId, out CustomerNo);
    }
  }
}
