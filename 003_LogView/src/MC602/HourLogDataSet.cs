using System;
using System.Data;
using LogView.Common;

namespace LogView.MC602
{
  /// <summary>
  /// Typed DataSet of the HourLog form: the main table Register (Id, Date, then the register columns
  /// in the order of the form's header list) plus the side tables of LogDataSet.
  /// </summary>
  public class HourLogDataSet : LogDataSet
  {
    public HourLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("E1", typeof(decimal)), ("E2", typeof(decimal)), ("E3", typeof(decimal)), ("E4", typeof(decimal)),
        ("E5", typeof(decimal)), ("E6", typeof(decimal)), ("E7", typeof(decimal)), ("V1", typeof(decimal)),
        ("V2", typeof(decimal)), ("INA", typeof(decimal)), ("INB", typeof(decimal)), ("M1", typeof(decimal)),
        ("M2", typeof(decimal)), ("T1", typeof(decimal)), ("T2", typeof(decimal)), ("T3", typeof(decimal)),
        ("P1", typeof(decimal)), ("P2", typeof(decimal)), ("INFO", typeof(string))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }

      public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }

      // The form converts these in every row, read or not, so an empty cell reads 0.
      public decimal T1 { get => IsNull("T1") ? 0m : (decimal)this["T1"]; set => this["T1"] = value; }
      public decimal T2 { get => IsNull("T2") ? 0m : (decimal)this["T2"]; set => this["T2"] = value; }
      public decimal T3 { get => IsNull("T3") ? 0m : (decimal)this["T3"]; set => this["T3"] = value; }
    }
  }
}
