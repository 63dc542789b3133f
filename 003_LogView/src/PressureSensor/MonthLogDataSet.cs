/*
 * Defines the pressure sensor's month log: one Register table holding an hour counter and three
 * ambient-temperature values per month, all decimal. The row class has no typed accessors.
 */
using System.Data;
using LogView.Common;

namespace LogView.PressureSensor
{
  /// <summary>
  /// Month log: one row per month record, dated by register 1003.
  /// </summary>
  public class MonthLogDataSet : LogDataSet
  {
    public MonthLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      /// <summary>
      /// Column positions index UCData's HeaderList, so a new column belongs at the end unless the
      /// header list changes with it.
      /// </summary>
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("HourCounter", typeof(decimal)), ("TempAmbientAvgMonth", typeof(decimal)),
        ("TempAmbientMinMonth", typeof(decimal)), ("TempAmbientMaxMonth", typeof(decimal))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
    }
  }
}
