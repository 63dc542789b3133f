using System;
using System.Collections.Generic;
using Mideno.Heat.PressureMeterCommunication;
using LogView.Properties;

namespace LogView.READyGateway
{
  /// <summary>
  /// Single shared holder of the progress values, and the static wrappers through which the forms
  /// reach the meter and the READy gateway on the optical head. Both answer KMP, each at its own
  /// destination address.
  /// </summary>
  class clsMain
  {
    /// <summary>
    /// KMP destination addresses. A register whose column name starts with "Gateway" is read from
    /// the gateway, every other register from the meter.
    /// </summary>
    public enum enumDestinationAddress : byte
    {
      Meter = 0x3F,
      Gateway = 0x7F
    }

    private static clsMain mainControl = null;
    private static string m_programName = "Mideno READyGateway";
    private static string m_programNameShort = "READyGateway";
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\READyGateway";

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

    private static string currentComPort = "x";
    private static Functions m_meterFunctions = new Functions();
    private static Functions meterFunctions
    {
      get
      {
        // A changed port setting is applied before the next call, as in PressureSensor.
        if (currentComPort != Settings.Default.AutodetectCOMPort)
        {
          currentComPort = Settings.Default.AutodetectCOMPort;
          m_meterFunctions.SetComPort(currentComPort);
        }

        return m_meterFunctions;
      }
    }

    public static bool GetHistHourData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistHourData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistDayData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistDayData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistMonthData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return meterFunctions.GetHistInfoData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetData(enumDestinationAddress Destination, List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return meterFunctions.GetData((byte)Destination, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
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

    /// <summary>
    /// Reads register 1001 of the destination as whole-number text; "" when false is returned.
    /// A failed first read is followed by one wake-up call and one more read.
    /// </summary>
    public static bool ReadSerialNo(enumDestinationAddress Destination, out string SerialNo)
    {
      SerialNo = "";

      try
      {
        List<ushort> arrRegisters = new List<ushort> { 1001 };
        List<double> arrValues;
        List<byte> arrUnits;
        string ErrorMessage = "";

        bool bOk = GetData(Destination, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
        if (!bOk)
        {
          meterFunctions.OpticaleEyeWakeUpCall(ref ErrorMessage);
          bOk = GetData(Destination, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
        }

        if (bOk)
        {
          SerialNo = Convert.ToString(Convert.ToUInt32(arrValues[0]));
          return true;
        }
      }
      catch { }

      return false;
    }
  }
}
