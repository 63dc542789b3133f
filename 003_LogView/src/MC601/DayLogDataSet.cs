using System;
using System.Data;
using LogView.Common;

namespace LogView.MC601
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
        ("INA", typeof(decimal)), ("INB", typeof(decimal)), ("M1", typeof(decimal)), ("M2", typeof(decimal)),
        ("INFO", typeof(string))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }

      public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
    }
  }
}
