/*
 * Holds the MC302 program's fixed names, its data folder and the shared progress counters. Every
 * meter request goes through static wrappers that address the meter by one fixed device id. All
 * history wrappers hand their logger command to one helper, GetHist. It reads into a private list
 * of doubles and then appends the values, converted to decimal, to the caller's list.
 */
using System;
using System.Collections.Generic;
using LogView.Common;

namespace LogView.MC302
{
  /// <summary>
  /// Single shared holder of the progress values. The forms' background readers and UI timers
  /// reach it through Instance(), and every meter request goes through the static wrappers below.
  /// The MC302 forms keep their values as decimal, so the history readers convert the meter's
  /// doubles.
  /// </summary>
  class clsMain
  {
    /// <summary>
    /// Created on the first Instance() call and reused after that; the constructor is private, so
    /// Instance() is the only way to get one.
    /// </summary>
    private static clsMain mainControl = null;
    private static string m_programName = "Mideno MULTICAL 302";
    private static string m_programNameShort = "MC302";
    /// <summary>
    /// Built once, when the type is initialised, from the machine-wide application data folder plus
    /// a fixed subpath.
    /// </summary>
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\MC302";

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

    public static string MeterName
    {
      get { return m_programName; }
    }

    public static string MeterNameShort
    {
      get { return m_programNameShort; }
    }

    public static string DataDir
    {
      get { return m_DataDir; }
    }

    /// <summary>
    /// Every request in this class addresses the meter as device 63.
    /// </summary>
    private const byte MeterDeviceId = 63;

    /// <summary>
    /// Matches the signature of the clsKmpMeter history functions, so each wrapper can pass its
    /// function to GetHist as a method group.
    /// </summary>
    private delegate bool HistReader(byte device, ushort registerId, ushort startRecord, byte count, List<double> values, out byte unit, out string error);

    // Reads through the given logger command and adds the values, as decimal, to the caller's
    // list. False on a lost connection or an empty reply.
    private static bool GetHist(HistReader reader, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      // A separate list is needed because the meter functions fill a List<double>, while callers
      // pass a List<decimal>.
      List<double> values = new List<double>();
      bool ok = reader(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, values, out UnitId, out ErrorMessage);
      // Values are appended even when the read returns false, so anything already received still
      // reaches the caller, and entries already in the caller's list are kept. Each explicit cast
      // throws OverflowException for NaN, infinity or magnitudes beyond decimal's range; a reading
      // of 21.35 becomes 21.35m.
      foreach (double v in values)
      {
        arrValues.Add((decimal)v);
      }
      return ok;
    }

    public static bool GetHistDayData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(clsKmpMeter.MeterFunctions.GetHistDayData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(clsKmpMeter.MeterFunctions.GetHistMonthData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistYearData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(clsKmpMeter.MeterFunctions.GetHistYearData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(clsKmpMeter.MeterFunctions.GetHistInfoData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistHourData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(clsKmpMeter.MeterFunctions.GetHistHourData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistConfigData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(clsKmpMeter.MeterFunctions.GetHistConfigData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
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

    public static bool ReadSerialNo(out string SerialNo)
    {
      return clsKmpMeter.ReadSerialNo(MeterDeviceId, out SerialNo);
    }
  }
}
