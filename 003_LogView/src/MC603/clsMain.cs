using System;
using System.Collections.Generic;
using Keystone.Meters;
using Keystone.Utilities.Registers;
using LogView.Common;

namespace LogView.MC603
{
  /// <summary>
  /// Single shared holder of the progress values. Every meter request goes through the static
  /// wrappers below, over Keystone's MC603 class (address 0x3F), which opens and closes the
  /// port on each call.
  /// </summary>
  public class clsMain
  {
    /// <summary>
    /// The values are the meter's logger type bytes (0..9) and index the select task's lists.
    /// </summary>
    public enum enumLoggerType
    {
      ConfigLog, InfoLog, YearLog, MonthLog, DayLog, HourLog, MinuteLog1, MinuteLog2, SuccessAuditLog, ProgressAuditLog
    }

    private static clsMain mainControl = null;
    private static string m_programName = "Mideno MULTICAL 603";
    private static string m_programNameShort = "MC603";
    private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\MC603";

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

    private static string currentComPort = "x";
    private static Keystone.Meters.MC603 m_meter = null;
    // Built on first use, so Instance() does no port work. A changed port setting is applied
    // before the next meter call.
    private static Keystone.Meters.MC603 meter
    {
      get { return clsKeystoneMeter.Meter(ref m_meter, ref currentComPort, () => new Keystone.Meters.MC603("COM1", 1200, 3, 2000)); }
    }

    /// <summary>
    /// The record count is the logger's depth. LoggerName and LoggerCode are the logger type's
    /// name and number.
    /// </summary>
    public static bool GetLogConfiguration(enumLoggerType LoggerType, out ushort NumberOfRecordsInLogger, out List<ushort> RegisterIds, out string LoggerName, out string LoggerCode)
    {
      byte dueDateFormat1, dueDateFormat2, maxIntervalRecordsFormat, maxIntervalRecords, intervalFormat, interval;
      ushort dueDate1, dueDate2;
      string errorMessage, stackTraceIfError;
      LoggerName = LoggerType.ToString();
      LoggerCode = ((byte)LoggerType).ToString();
      return meter.GetLogConfiguration((byte)LoggerType, out dueDateFormat1, out dueDate1, out dueDateFormat2, out dueDate2, out maxIntervalRecordsFormat, out maxIntervalRecords,
        out intervalFormat, out interval, out NumberOfRecordsInLogger, out RegisterIds, out errorMessage, out stackTraceIfError);
    }

    /// <summary>
    /// Entries back from the newest one (offset 0 = newest). One list per requested id, entry k
    /// of each list belonging to record k.
    /// </summary>
    public static bool GetLogLastEntryPastAbs(enumLoggerType LoggerType, List<ushort> RegisterIds, ushort Offset, ushort NumberOfEntries, out List<List<KmpRegister>> Registers, out uint FirstLogId, out uint LatestLogId, out string ErrorMessage, out string StackTraceIfError)
    {
      ushort info;
      return meter.GetLogLastEntryPastAbs((byte)LoggerType, RegisterIds, Offset, NumberOfEntries, out Registers, out FirstLogId, out LatestLogId, out info, out ErrorMessage, out StackTraceIfError);
    }

    /// <summary>
    /// Entries from the absolute log id FromLogId into the past, laid out as GetLogLastEntryPastAbs.
    /// </summary>
    public static bool GetLogIdPastAbs(enumLoggerType LoggerType, List<ushort> RegisterIds, uint FromLogId, ushort NumberOfEntries, out List<List<KmpRegister>> Registers, out uint FirstLogId, out uint LatestLogId, out string ErrorMessage, out string StackTraceIfError)
    {
      ushort info;
      return meter.GetLogIdPastAbs((byte)LoggerType, RegisterIds, FromLogId, NumberOfEntries, out Registers, out FirstLogId, out LatestLogId, out info, out ErrorMessage, out StackTraceIfError);
    }

    /// <summary>
    /// Values and units in the order of the requested ids. The meter leaves out an id it does not
    /// have, so a reply without every id counts as failed.
    /// </summary>
    public static bool GetData(List<ushort> RegisterIds, out List<decimal> Values, out List<byte> Units, out string ErrorMessage, out string StackTraceIfError)
    {
      return clsKeystoneMeter.GetData(meter.GetData, RegisterIds, out Values, out Units, out ErrorMessage, out StackTraceIfError);
    }

    /// <summary>
    /// Register 1001; on failure one wake-up and one retry.
    /// </summary>
    public static bool ReadSerialNo(out uint SerialNo)
    {
      return clsKeystoneMeter.ReadSerialNo(GetData, () => meter, (ushort)MC603Registers.RID_SerialNo, out SerialNo);
    }
  }
}
