using System;
using System.Collections.Generic;
using Mideno.Heat.PressureMeterCommunication;
using LogView.Properties;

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
    private static clsMain mainControl = null;
    private static string m_programName = "Mideno MULTICAL 302";
    private static string m_programNameShort = "MC302";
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

    private const byte MeterDeviceId = 63;

    private static string currentComPort = "x";
    private static Functions m_meterFunctions = new Functions();
    private static Functions meterFunctions
    {
      get
      {
        // The setting is checked on every access, so a changed port is applied before the next
        // meter call.
        if (currentComPort != Settings.Default.AutodetectCOMPort)
        {
          currentComPort = Settings.Default.AutodetectCOMPort;
          m_meterFunctions.SetComPort(currentComPort);
        }

        return m_meterFunctions;
      }
    }

    private delegate bool HistReader(byte device, ushort registerId, ushort startRecord, byte count, List<double> values, out byte unit, out string error);

    // Reads through the given logger command and adds the values, as decimal, to the caller's
    // list. False on a lost connection or an empty reply.
    private static bool GetHist(HistReader reader, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      List<double> values = new List<double>();
      bool ok = reader(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, values, out UnitId, out ErrorMessage);
      foreach (double v in values)
      {
        arrValues.Add((decimal)v);
      }
      return ok;
    }

    public static bool GetHistDayData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(meterFunctions.GetHistDayData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(meterFunctions.GetHistMonthData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistYearData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(meterFunctions.GetHistYearData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(meterFunctions.GetHistInfoData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistHourData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(meterFunctions.GetHistHourData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistConfigData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<decimal> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return GetHist(meterFunctions.GetHistConfigData, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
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
      // SerialNo stays empty whenever false is returned.
      SerialNo = "";

      try
      {
        List<ushort> arrRegisters = new List<ushort>();
        List<double> arrValues;
        List<byte> arrUnits;

        arrRegisters.Add(1001);

        string ErrorMessage = "";

        bool bErrorNr1 = meterFunctions.GetData(MeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);

        // One wake-up call through the optical head and one more attempt, which decides.
        if (!bErrorNr1)
        {
          meterFunctions.OpticaleEyeWakeUpCall(ref ErrorMessage);
          bErrorNr1 = meterFunctions.GetData(MeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
        }

        if (bErrorNr1)
        {
          // Register 1001 as whole-number text, e.g. 12345678.0 gives "12345678".
          SerialNo = Convert.ToString(Convert.ToUInt32(arrValues[0]));
          return true;
        }
      }
      catch{}

      return false;
    }
  }
}
