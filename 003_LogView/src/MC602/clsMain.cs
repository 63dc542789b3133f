using System;
using System.Collections.Generic;
using LogView.Common;

namespace LogView.MC602
{
  /// <summary>
  /// Single shared holder of the progress values, plus the static wrappers through which the
  /// MULTICAL® 602 forms (and the MC62, MC6L2, MC6M2 and SVM S6 that share them) reach the meter.
  /// The history reads add to the caller's list, as in PressureSensor; GetData returns out lists.
  /// </summary>
  class clsMain
  {
    private static clsMain mainControl = null;
    private static string m_programName = "MULTICAL® 602";
    private static string m_programNameShort = "MC602";
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\MC602";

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
    /// FrmSelectTask sets both names for the meter type chosen.
    /// </summary>
    public static string MeterName
    {
      get { return m_programName; }
      set { m_programName = value; }
    }

    public static string MeterNameShort
    {
      get { return m_programNameShort; }
      set { m_programNameShort = value; }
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

    public static bool GetHistYearData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistYearData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistMonthData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistDayData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistDayData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistInfoData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    /// <summary>
    /// The timestamps of one 24-hour window of the hour log, newest first (see clsKmpMeter.HourLogWindow).
    /// </summary>
    public static bool GetHistoricalHourDataTimeStamps(ushort Ts1, ushort Ts2, List<DateTime> TimeStamps, out string ErrorMessage)
    {
      return clsKmpMeter.GetHistoricalHourDataTimeStamps(MeterDeviceId, Ts1, Ts2, TimeStamps, out ErrorMessage);
    }

    /// <summary>
    /// One register's values for the same window as GetHistoricalHourDataTimeStamps, newest first.
    /// </summary>
    public static bool GetHistoricalHourData(ushort RegisterId, ushort Ts1, ushort Ts2, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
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
