using System;
using System.Data;
using LogView.Common;

namespace LogView.MC601
{
  /// <summary>
  /// Typed DataSet of the LiveLog form: the main table Registers (Id, Date, then the register columns
  /// in the order of the form's header list) plus the side tables of LogDataSet.
  /// </summary>
  public class LiveLogDataSet : LogDataSet
  {
    public LiveLogDataSet() { Registers = Init(new RegistersDataTable()); }

    public RegistersDataTable Registers { get; }

    public class RegistersDataTable : LogTable<RegistersRow>
    {
      public RegistersDataTable() : base("Registers", b => new RegistersRow(b),
        ("E1", typeof(decimal)), ("E2", typeof(decimal)), ("E3", typeof(decimal)), ("E4", typeof(decimal)),
        ("E5", typeof(decimal)), ("E6", typeof(decimal)), ("E7", typeof(decimal)), ("E8", typeof(decimal)),
        ("E9", typeof(decimal)), ("TA2", typeof(decimal)), ("TA3", typeof(decimal)), ("V1", typeof(decimal)),
        ("V2", typeof(decimal)), ("INA", typeof(decimal)), ("INB", typeof(decimal)), ("M1", typeof(decimal)),
        ("M2", typeof(decimal)), ("T1", typeof(decimal)), ("T2", typeof(decimal)), ("T3", typeof(decimal)),
        ("T4", typeof(decimal)), ("T1_T2", typeof(decimal)), ("P1", typeof(decimal)), ("P2", typeof(decimal)),
        ("FLOW1", typeof(decimal)), ("FLOW2", typeof(decimal)), ("EFFECT1", typeof(decimal)), ("Hour", typeof(decimal))) { }

      public RegistersRow NewRegistersRow() => NewTypedRow();
      public void AddRegistersRow(RegistersRow row) => AddTypedRow(row);
    }

    public class RegistersRow : LogRow
    {
      internal RegistersRow(DataRowBuilder b) : base(b) { }
    }
  }
}
