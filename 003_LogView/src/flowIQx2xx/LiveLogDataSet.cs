using System.Data;
using LogView.Common;

namespace LogView.flowIQx2xx
{
  /// <summary>
  /// Interval log: one row per reading of the current registers.
  /// </summary>
  public class LiveLogDataSet : LogDataSet
  {
    public LiveLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("V1", typeof(decimal)), ("V1Reverse", typeof(decimal)), ("Flow1", typeof(decimal)),
        ("TempMediaInstant", typeof(decimal)), ("TempAmbientInstant", typeof(decimal)), ("Hour", typeof(decimal)),
        ("WaterInfoBits", typeof(string)), ("InfoBitsHourCounter", typeof(string)), ("Info", typeof(string))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    /// <summary>
    /// The three text columns read null for DBNull, which the form tests before converting.
    /// </summary>
    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
      public string WaterInfoBits { get => (string)GetValue("WaterInfoBits"); set => this["WaterInfoBits"] = value; }
      public string InfoBitsHourCounter { get => (string)GetValue("InfoBitsHourCounter"); set => this["InfoBitsHourCounter"] = value; }
      public string Info { get => (string)GetValue("Info"); set => this["Info"] = value; }
    }
  }
}
