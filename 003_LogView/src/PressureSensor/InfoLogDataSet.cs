/*
 * Defines the pressure sensor's info log as one Registers table whose only register column, Info,
 * is text; the row's Info property reads through GetText and writes the cell directly.
 */
using System.Data;
using LogView.Common;

namespace LogView.PressureSensor
{
  /// <summary>
  /// Info log: one row per info event, dated by register 1003.
  /// </summary>
  public class InfoLogDataSet : LogDataSet
  {
    public InfoLogDataSet() { Registers = Init(new RegistersDataTable()); }

    public RegistersDataTable Registers { get; }

    public class RegistersDataTable : LogTable<RegistersRow>
    {
      /// <summary>
      /// The table is named Registers, unlike the Register table of the month and pressure logs.
      /// </summary>
      public RegistersDataTable() : base("Registers", b => new RegistersRow(b), ("Info", typeof(string))) { }

      public RegistersRow NewRegistersRow() => NewTypedRow();
      public void AddRegistersRow(RegistersRow row) => AddTypedRow(row);
    }

    public class RegistersRow : LogRow
    {
      internal RegistersRow(DataRowBuilder b) : base(b) { }
      public string Info { get => GetText("Info"); set => this["Info"] = value; }
    }
  }
}
