/*
 * Holds one histogram read from the meter in two tables. HistogramData holds a single row with the
 * serial number, the start and last-update times, and the limit and value unit codes. Register
 * holds one row per interval, with its lower and upper limit and its value. Both tables derive
 * from the shared side-table base with a typed-row factory. HistogramData's getters return blanks
 * when the row or the time is missing.
 */
using System;
using System.Data;
using LogView.Common;

namespace LogView.flowIQx2xx
{
  /// <summary>
  /// Histogram: one HistogramData row (serial number, times, units) and one Register row per
  /// interval. Its Register table has no Date column, so it is built on the side-table base.
  /// </summary>
  public class HistogramDataSet : DataSet
  {
    public HistogramDataSet()
    {
      // HistogramData is added first and Register second, which fixes their positions in Tables.
      HistogramData = new HistogramDataDataTable();
      Register = new RegisterDataTable();
      Tables.Add(HistogramData);
      Tables.Add(Register);
    }

    public HistogramDataDataTable HistogramData { get; }
    public RegisterDataTable Register { get; }

    public class HistogramDataDataTable : LogDataSet.LogSideTable<HistogramDataRow>
    {
      /// <summary>
      /// The base receives the table name and a factory, so NewTypedRow builds HistogramDataRow
      /// objects.
      /// </summary>
      public HistogramDataDataTable() : base("HistogramData", b => new HistogramDataRow(b))
      {
        Columns.Add("SerialNo", typeof(string)).DefaultValue = "";
        Columns.Add("StartTime", typeof(DateTime));
        Columns.Add("LastUpdateTime", typeof(DateTime));
        // A failed read leaves an empty row whose units are still read.
        Columns.Add("LimitUnit", typeof(byte)).DefaultValue = (byte)0;
        Columns.Add("ValueUnit", typeof(byte)).DefaultValue = (byte)0;
      }

      public HistogramDataRow NewHistogramDataRow() => NewTypedRow();
      public void AddHistogramDataRow(HistogramDataRow row) => Rows.Add(row);

      /// <summary>
      /// An empty table yields "", and the time getters yield new DateTime(). That equals
      /// DateTime.MinValue, which UCHistogram treats as "no text".
      /// </summary>
      public string GetSerialNo() => Count == 0 ? "" : this[0].SerialNo;
      public DateTime GetStartTime() => Count == 0 || this[0].IsNull("StartTime") ? new DateTime() : this[0].StartTime;
      public DateTime GetLastUpdateTime() => Count == 0 || this[0].IsNull("LastUpdateTime") ? new DateTime() : this[0].LastUpdateTime;
    }

    public class HistogramDataRow : DataRow
    {
      internal HistogramDataRow(DataRowBuilder b) : base(b) { }
      public string SerialNo { get => IsNull("SerialNo") ? "" : (string)this["SerialNo"]; set => this["SerialNo"] = value; }
      /// <summary>
      /// This getter casts the value directly, so a DBNull time throws here. GetStartTime and
      /// GetLastUpdateTime test for null first.
      /// </summary>
      public DateTime StartTime { get => (DateTime)this["StartTime"]; set => this["StartTime"] = value; }
      public DateTime LastUpdateTime { get => (DateTime)this["LastUpdateTime"]; set => this["LastUpdateTime"] = value; }
      public byte LimitUnit { get => IsNull("LimitUnit") ? (byte)0 : (byte)this["LimitUnit"]; set => this["LimitUnit"] = value; }
      public byte ValueUnit { get => IsNull("ValueUnit") ? (byte)0 : (byte)this["ValueUnit"]; set => this["ValueUnit"] = value; }
    }

    public class RegisterDataTable : LogDataSet.LogSideTable<RegisterRow>
    {
      public RegisterDataTable() : base("Register", b => new RegisterRow(b))
      {
        // Ids count up from 1 in the order the rows are added, numbering the intervals 1, 2, 3 and
        // so on.
        DataColumn id = Columns.Add("Id", typeof(int));
        id.AutoIncrement = true;
        id.AutoIncrementSeed = 1;
        // The order Id, min, max, value matches the positions UCHistogram reads, with the limits
        // at 1 and 2 and the value last.
        Columns.Add("HistogramLimitMin", typeof(decimal));
        Columns.Add("HistogramLimitMax", typeof(decimal));
        Columns.Add("HistogramValue", typeof(decimal));
      }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => Rows.Add(row);
    }

    public class RegisterRow : DataRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
      public int Id { get => (int)this["Id"]; set => this["Id"] = value; }
      public decimal HistogramLimitMin { get => (decimal)this["HistogramLimitMin"]; set => this["HistogramLimitMin"] = value; }
      public decimal HistogramLimitMax { get => (decimal)this["HistogramLimitMax"]; set => this["HistogramLimitMax"] = value; }
      public decimal HistogramValue { get => (decimal)this["HistogramValue"]; set => this["HistogramValue"] = value; }
    }
  }
}
