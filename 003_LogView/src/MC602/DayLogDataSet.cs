using System;
using System.Data;
using LogView.Common;

namespace LogView.MC602
{
  /// <summary>
  /// Typed DataSet of the DayLog form: the main table Register (Id, Date, then the register columns
  /// in the order of the form's header list) plus the side tables of LogDataSet.
  /// </summary>
  public class DayLogDataSet : LogDataSet
  {
    public DayLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("E1", typeof(decimal)), ("E2", typeof(decimal)), ("E3", typeof(decimal)), ("E4", typeof(decimal)),
        ("E5", typeof(decimal)), ("E6", typeof(decimal)), ("E7", typeof(decimal)), ("E8", typeof(decimal)),
        ("E9", typeof(decimal)), ("T1Avr", typeof(decimal)), ("T2Avr", typeof(decimal)), ("T3Avr", typeof(decimal)),
        ("P1Avr", typeof(decimal)), ("P2Avr", typeof(decimal)), ("V1", typeof(decimal)), ("V2", typeof(decimal)),
        ("VA", typeof(decimal)), ("VB", typeof(decimal)), ("M1", typeof(decimal)), ("M2", typeof(decimal)),
        ("INFO", typeof(string))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }

      public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }

      // The form converts these in every row, read or not, so an empty cell reads 0.
      public decimal T1Avr { get => IsNull("T1Avr") ? 0m : (decimal)this["T1Avr"]; set => this["T1Avr"] = value; }
      public decimal T2Avr { get => IsNull("T2Avr") ? 0m : (decimal)this["T2Avr"]; set => this["T2Avr"] = value; }
      public decimal T3Avr { get => IsNull("T3Avr") ? 0m : (decimal)this["T3Avr"]; set => this["T3Avr"] = value; }
    }
  }
}
