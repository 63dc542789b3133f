/*
 * Defines the READy gateway's month log: one Register table with the meter's volumes, maximum
 * flow, hour counter and Info, followed by the gateway's average, minimum and maximum ambient
 * temperature for the month.
 */
using System.Data;
using LogView.Common;

namespace LogView.READyGateway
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
      /// Column names are matched against RegisterInUse columns in UCData; a name with no flag
      /// column there is always shown.
      /// </summary>
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("V1", typeof(decimal)),
        ("V1Reverse", typeof(decimal)),
        ("MaxFlow1Month", typeof(decimal)),
        ("HourCounter", typeof(decimal)),
        ("Info", typeof(string)),
        ("GatewayTempAmbientAvgMonth", typeof(decimal)),
        ("GatewayTempAmbientMinMonth", typeof(decimal)),
        ("GatewayTempAmbientMaxMonth", typeof(decimal))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
      /// <summary>
      /// Only Info has a typed accessor.
      /// </summary>
      public string Info { get => GetText("Info"); set => this["Info"] = value; }
    }
  }
}
