using System;
using System.Collections.Generic;
using LogView.Common;

namespace LogView.MC21
{
  /// <summary>
  /// Single shared holder of the progress values and of the meter variant chosen in FrmSelectTask.
  /// The forms' background readers and UI timers reach it through Instance(), and every meter
  /// request goes through the static wrappers below.
  /// </summary>
  class clsMain
  {
    private static clsMain mainControl = null;
    private static string m_programNameShort = "MC21";
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\MC21";
    private static FrmSelectTask.MC21MeterType m_MeterType = FrmSelectTask.MC21MeterType.MC21;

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

    public static FrmSelectTask.MC21MeterType MeterType
    {
      get { return m_MeterType; }
      set { m_MeterType = value; }
    }

    /// <summary>
    /// The headline names the connected variant, e.g. "Mideno flowIQ3101".
    /// </summary>
    public static string MeterName
    {
      get { return m_MeterType == FrmSelectTask.MC21MeterType.MC21 ? "Mideno MULTICAL 21" : "Mideno " + m_MeterType.ToString(); }
    }

    // What each variant shows: the flowIQ 3100 series keeps a year log, and the Encoded
    // variants (encoder output) carry no temperatures; all others show both temperatures.
    public static bool ShowYearLog
    {
      get
      {
        switch (m_MeterType)
        {
          case FrmSelectTask.MC21MeterType.flowIQ3100:
          case FrmSelectTask.MC21MeterType.flowIQ3100WiredMBus:
          case FrmSelectTask.MC21MeterType.flowIQ3101:
          case FrmSelectTask.MC21MeterType.flowIQ3101Encoded:
            return true;
          default:
            return false;
        }
      }
    }

    public static bool ShowAmbientTemp
    {
      get { return m_MeterType != FrmSelectTask.MC21MeterType.flowIQ2100Encoded && m_MeterType != FrmSelectTask.MC21MeterType.flowIQ3101Encoded; }
    }

    public static bool ShowMediaTemp
    {
      get { return ShowAmbientTemp; }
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
    /// The register count is sent as a byte; the interval logger asks for at most 8 at a time.
    /// </summary>
    public static bool GetData(List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetData(MeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
    }

    public static bool OpticaleEyeWakeUpCall(out string ErrorMessage)
    {
      ErrorMessage = "";
      return clsKmpMeter.MeterFunctions.OpticaleEyeWakeUpCall(ref ErrorMessage);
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
