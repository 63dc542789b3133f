using System;
using System.Data;
using LogView.Common;

namespace LogView.MC601
{
  /// <summary>
  /// Typed DataSet of the MonthLog form: the main table Register (Id, Date, then the register columns
  /// in the order of the form's header list) plus the side tables of LogDataSet.
  /// </summary>
  public class MonthLogDataSet : LogDataSet
  {
    public MonthLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("E1", typeof(decimal)), ("E2", typeof(decimal)), ("E3", typeof(decimal)), ("E4", typeof(decimal)),
        ("E5", typeof(decimal)), ("E6", typeof(decimal)), ("E7", typeof(decimal)), ("E8", typeof(decimal)),
        ("E9", typeof(decimal)), ("TA2", typeof(decimal)), ("TA3", typeof(decimal)), ("V1", typeof(decimal)),
        ("V2", typeof(decimal)), ("INA", typeof(decimal)), ("INB", typeof(decimal)), ("Hour", typeof(decimal)),
        ("INFO", typeof(string)), ("MaxFlow1DateMdr", typeof(DateTime)), ("MaxFlow1Mdr", typeof(decimal)), ("MinFlow1DateMdr", typeof(DateTime)),
        ("MinFlow1Mdr", typeof(decimal)), ("MaxEff1DateMdr", typeof(DateTime)), ("MaxEff1Mdr", typeof(decimal)), ("MinEff1DateMdr", typeof(DateTime)),
        ("MinEff1Mdr", typeof(decimal))) { }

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
