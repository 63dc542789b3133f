/*
 * Gives the pressure-sensor screens one entry point to the meter. A lazily created singleton holds
 * progress values shared with the UI. Static methods pass a fixed device id to one shared
 * Functions instance, apart from GetPressureEvents, which passes none. Before each call, that
 * instance is pointed at the COM port currently in Settings.AutodetectCOMPort.
 */
using System;
using System.Collections.Generic;
using Mideno.Heat.PressureMeterCommunication;
using LogView.Properties;

namespace LogView.PressureSensor
{
  class clsMain
  {
    /// <summary>
    /// Created on first call to Instance; the constructor is private, so Instance is the only way
    /// to get it.
    /// </summary>
    private static clsMain mainControl = null;
    private static string m_programName = "Mideno PressureSensor";
    private static string m_programNameShort = "PressureSensor";
    /// <summary>
    /// Machine-wide application data folder used for saved log files.
    /// </summary>
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\PressureSensor";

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

    private const byte PressureMeterDeviceId = 63;

    /// <summary>
    /// Starts as a value unlikely to match the setting, so the first access calls SetComPort.
    /// </summary>
    private static string currentComPort = "x";
    private static Functions m_pressureMeterFunctions = new Functions();
    /// <summary>
    /// Compares the stored port with Settings.Default.AutodetectCOMPort on every access and calls
    /// SetComPort only when it changed. A port change made in settings therefore takes effect at
    /// the next meter call.
    /// </summary>
    private static Functions pressureMeterFunctions
    {
      get
      {
        if (currentComPort != Settings.Default.AutodetectCOMPort)
        {
          currentComPort = Settings.Default.AutodetectCOMPort;
          m_pressureMeterFunctions.SetComPort(currentComPort);
        }

        return m_pressureMeterFunctions;
      }
    }

    public static bool GetHistMonthData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return pressureMeterFunctions.
        GetHistMonthData(PressureMeterDeviceId,
                         RegisterId,
                         StartRecord,
                         NumberOfRecords,
                         arrValues,
                         out UnitId,
                         out ErrorMessage);
    }

    /// <summary>
    /// Returns the values of one register for NumberOfRecords info-log entries starting at
    /// StartRecord, appended to arrValues, plus the register's unit id.
    /// </summary>
    public static bool GetHistInfoData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return pressureMeterFunctions.
        GetHistInfoData(PressureMeterDeviceId,
                        RegisterId,
                        StartRecord,
                        NumberOfRecords,
                        arrValues,
                        out UnitId,
                        out ErrorMessage);
    }

    public static bool GetData(List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return pressureMeterFunctions.
        GetData(PressureMeterDeviceId,
                (byte)arrRegisters.Count,
                arrRegisters,
                out arrValues,
                out arrUnits,
                out ErrorMessage);
    }

    public static bool GetPressureEvents(byte FromRecord, out byte ControlCode, out DateTime Clock, out ushort shoInfo, out double Avg_Pmax, out double Avg_Pmin, out double Amp_Pmax, out double Amp_Pmin, out double Avg_VarSkew, out double Avg_AmpVar, out List<ushort> samples, out string ErrorMessage)
    {
      return pressureMeterFunctions.GetPressureEvents(FromRecord, out ControlCode, out Clock, out shoInfo, out Avg_Pmax, out Avg_Pmin, out Amp_Pmax, out Amp_Pmin, out Avg_VarSkew, out Avg_AmpVar, out samples, out ErrorMessage);
    }

    /// <summary>
    /// Plain storage; the UI reads these values, and FrmInfoLogger's worker thread writes them.
    /// </summary>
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

    /// <summary>
    /// Reads register 1001 and returns its value as an integer string. If the first request fails,
    /// OpticaleEyeWakeUpCall is sent and the request is tried once more.
    /// </summary>
    public static bool ReadSerialNo(out string SerialNo)
    {
      SerialNo = "";

      try
      {
        List<ushort> arrRegisters = new List<ushort>();
        List<double> arrValues;
        List<byte> arrUnits;

        arrRegisters.Add(1001);

        string ErrorMessage = "";

        bool bSuccess = pressureMeterFunctions.GetData(PressureMeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);

        if (!bSuccess)
        {
          pressureMeterFunctions.OpticaleEyeWakeUpCall(ref ErrorMessage);
          // The retry reuses the same register list, so the second attempt asks for exactly what
          // the first did.
          bSuccess = pressureMeterFunctions.GetData(PressureMeterDeviceId, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
        }

        if (bSuccess)
        {
          // The value comes back as a double; Convert.ToUInt32 rounds it to a whole number before
          // it becomes text.
          SerialNo = Convert.ToString(Convert.ToUInt32(arrValues[0]));
          return true;
        }
      }
      catch{}

      return false;
    }
  }
}
