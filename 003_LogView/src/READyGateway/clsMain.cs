using System;
using System.Collections.Generic;
using LogView.Common;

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

    public static bool GetHistHourData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistHourData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistDayData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistDayData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistMonthData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistMonthData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetHistInfoData(enumDestinationAddress Destination, ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetHistInfoData((byte)Destination, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
    }

    public static bool GetData(enumDestinationAddress Destination, List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      return clsKmpMeter.MeterFunctions.GetData((byte)Destination, (byte)arrRegisters.Count, arrRegisters, out arrValues, out arrUnits, out ErrorMessage);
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
      return clsKmpMeter.ReadSerialNo((byte)Destination, out SerialNo);
    }
  }
}
