/*
 * Defines the pressure sensor's interval log: one Registers table with six decimal columns per
 * reading plus an INFO text column, and a row class whose only typed accessor is INFO.
 */
using System.Data;
using LogView.Common;

namespace LogView.PressureSensor
{
  /// <summary>
  /// Interval log: one row per reading of the current pressure registers.
  /// </summary>
  public class LiveLogDataSet : LogDataSet
  {
    public LiveLogDataSet() { Registers = Init(new RegistersDataTable()); }

    public RegistersDataTable Registers { get; }

    public class RegistersDataTable : LogTable<RegistersRow>
    {
      /// <summary>
      /// UCData hides a column only when a RegisterInUse column of the same name holds false, so
      /// these names must match the selection table's.
      /// </summary>
      public RegistersDataTable() : base("Registers", b => new RegistersRow(b),
        ("P1Avg", typeof(decimal)), ("P1Min", typeof(decimal)), ("P1Max", typeof(decimal)),
        ("P1Variance", typeof(decimal)), ("P1Skewness", typeof(decimal)), ("HourCounter", typeof(decimal)),
        ("INFO", typeof(string))) { }

      public RegistersRow NewRegistersRow() => NewTypedRow();
      public void AddRegistersRow(RegistersRow row) => AddTypedRow(row);
    }

    public class RegistersRow : LogRow
    {
      internal RegistersRow(DataRowBuilder b) : base(b) { }
      /// <summary>
      /// The decimal columns are read by name.
      /// </summary>
      public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
    }
  }
}
