/*
 * Defines the READy gateway's info log: one Register table pairing the meter's volumes with two
 * text columns, the meter's Info and the gateway's GatewayInfo, each with a typed accessor.
 */
using System.Data;
using LogView.Common;

namespace LogView.READyGateway
{
  /// <summary>
  /// Info log: one row per info event, dated by register 1003.
  /// </summary>
  public class InfoLogDataSet : LogDataSet
  {
    public InfoLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      /// <summary>
      /// Two separate text columns keep the meter's and the gateway's info apart in one row.
      /// </summary>
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("V1", typeof(decimal)),
        ("V1Reverse", typeof(decimal)),
        ("Info", typeof(string)),
        ("GatewayInfo", typeof(string))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
      public string Info { get => GetText("Info"); set => this["Info"] = value; }
      /// <summary>
      /// Reads through GetText, like Info.
      /// </summary>
      public string GatewayInfo { get => GetText("GatewayInfo"); set => this["GatewayInfo"] = value; }
    }
  }
}
