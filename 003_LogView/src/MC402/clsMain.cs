using System;
using System.Collections.Generic;
using Mideno.Heat.PressureMeterCommunication;
using LogView.Properties;

namespace LogView.MC402
{
  /// <summary>
  /// Single shared holder of the progress values. The forms' background readers and their UI
  /// timers reach it through Instance(), and every meter request goes through the static wrappers
  /// below.
  /// </summary>
  class clsMain
  {
    private static clsMain mainControl = null;
    private static string m_programName = "MULTICAL® 402";
    private static string m_programNameShort = "MC402";
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\MC402";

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

    private static string currentComPort = "x";
    private static Functions m_meterFunctions = new Functions();
    private static Functions meterFunctions
    {
      get
      {
        // The port setting is applied again whenever it has changed since the last meter call.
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

    // The history readers add to the caller's list and return false on a lost connection or an
    // empty reply.
    public static bool GetHistDayData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistDayData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistMonthData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistYearData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistYearData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistInfoData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    /// <summary>
    /// Current values of the registers (at most 8 per call from the interval logger).
    /// </summary>
    public static bool GetData(List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return meterFunctions.GetData(MeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
    }

    public static bool OpticaleEyeWakeUpCall(out string ErrorMessage)
    {
      ErrorMessage = "";
      return meterFunctions.OpticaleEyeWakeUpCall(ref ErrorMessage);
    }

    public static bool ReadCustomerNo(out string CustomerNo)
    {
      // CustomerNo stays empty whenever false is returned.
      CustomerNo = "";

      try
      {
        List<ushort> arrRegisters = new List<ushort>();
        List<double> arrValues;
        List<byte> arrUnits;

        arrRegisters.Add(1010);
        arrRegisters.Add(112);

        string ErrorMessage = "";

        bool bOK = meterFunctions.GetData(MeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);

        // One wake-up call through the optical head and one retry, which alone decides the result.
        if (!bOK)
        {
          meterFunctions.OpticaleEyeWakeUpCall(ref ErrorMessage);
          bOK = meterFunctions.GetData(MeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
        }

        if (bOK)
        {
          // The customer number is register 1010 (high part) followed by register 112 (low 8
          // digits, zero-padded); with 1010 = 0 it is 112 alone. A missing register throws and
          // the catch turns that into false.
          ulong high = Convert.ToUInt64(arrValues[0]);
          ulong low = Convert.ToUInt64(arrValues[1]);
          CustomerNo = high == 0 ? low.ToString() : high.ToString() + low.ToString("D8");
          return true;
        }
      }
      catch{}

      return false;
    }
  }
}
