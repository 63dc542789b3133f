using System;
using System.Collections.Generic;
using LogView.Common;

namespace LogView.MC801
{
  /// <summary>
  /// Single shared holder of the progress values. The forms' background readers and their UI
  /// timers reach it through Instance(), and every meter request goes through the static wrappers
  /// below.
  /// </summary>
  class clsMain
  {
    private static clsMain mainControl = null;
    private static string m_programName = "MULTICAL® 801";
    private static string m_programNameShort = "MC801";
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\MC801";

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

    private const byte MeterDeviceId = 0x3F;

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

    // The history readers add to the caller's list and return false on a lost connection or an
    // empty reply.
    public static bool GetHistDayData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistDayData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistMonthData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistYearData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistYearData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistInfoData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    /// <summary>
    /// Current values of the registers (at most 8 per call from the interval logger) of the device
    /// at DeviceId; the interval logger passes the meter, 0x3F.
    /// </summary>
    public static bool GetData(byte DeviceId, List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetData(DeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
    }

    public static bool ReadCustomerNo(out string CustomerNo)
    {
      return clsKmpMeter.ReadCustomerNo(MeterDeviceId, out CustomerNo);
    }
  }
}
