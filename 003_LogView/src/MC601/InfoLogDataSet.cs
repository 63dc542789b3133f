using System;
using System.Data;
using LogView.Common;

namespace LogView.MC601
{
  /// <summary>
  /// Typed DataSet of the InfoLog form: the main table Registers (Id, Date, then the register columns
  /// in the order of the form's header list) plus the side tables of LogDataSet.
  /// </summary>
  public class InfoLogDataSet : LogDataSet
  {
    public InfoLogDataSet() { Registers = Init(new RegistersDataTable()); }

    public RegistersDataTable Registers { get; }

    public class RegistersDataTable : LogTable<RegistersRow>
    {
      public RegistersDataTable() : base("Registers", b => new RegistersRow(b),
        ("E1", typeof(decimal)), ("INFO", typeof(string))) { }

      public RegistersRow NewRegistersRow() => NewTypedRow();
      public void AddRegistersRow(RegistersRow row) => AddTypedRow(row);
    }

    public class RegistersRow : LogRow
    {
      internal RegistersRow(DataRowBuilder b) : base(b) { }

      public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
    }
  }
}
