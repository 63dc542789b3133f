/*
 * Defines the READy gateway's hour log: one Register table with forward and reverse volume and an
 * Info text column, with a typed Info accessor on the row.
 */
using System.Data;
using LogView.Common;

namespace LogView.READyGateway
{
  /// <summary>
  /// Hour log: one row per hour record, dated by registers 1003 and 1002.
  /// </summary>
  public class HourLogDataSet : LogDataSet
  {
    public HourLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      /// <summary>
      /// Adding a column shifts the HeaderList position UCData uses for every column after it.
      /// </summary>
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("V1", typeof(decimal)),
        ("V1Reverse", typeof(decimal)),
        ("Info", typeof(string))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
      public string Info { get => GetText("Info"); set => this["Info"] = value; }
    }
  }
}
