/*
 * Defines the READy gateway's interval log: one Register table in which each reading holds meter
 * values next to gateway values, the latter named with the Gateway prefix. Text columns Info and
 * GatewayInfo have typed accessors; decimal columns are read by name.
 */
using System.Data;
using LogView.Common;

namespace LogView.READyGateway
{
  /// <summary>
  /// Interval log: one row per reading of the current registers of the meter and the gateway.
  /// </summary>
  public class LiveLogDataSet : LogDataSet
  {
    public LiveLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      /// <summary>
      /// Meter and gateway columns are mixed here, and UCData heads them by position, so reordering
      /// them needs the same change in HeaderList.
      /// </summary>
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("V1", typeof(decimal)),
        ("V1Reverse", typeof(decimal)),
        ("HourCounter", typeof(decimal)),
        ("GatewayHourCounter", typeof(decimal)),
        ("Info", typeof(string)),
        ("GatewayInfo", typeof(string)),
        ("GatewayTempAmbientInstant", typeof(decimal))) { }

      /// <summary>
      /// Create rows with NewRegisterRow and add them with AddRegisterRow.
      /// </summary>
      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
      public string Info { get => GetText("Info"); set => this["Info"] = value; }
      public string GatewayInfo { get => GetText("GatewayInfo"); set => this["GatewayInfo"] = value; }
    }
  }
}
