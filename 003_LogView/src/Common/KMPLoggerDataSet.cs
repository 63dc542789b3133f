using System.Data;
using LogView.Common;

namespace LogView
{
    /// <summary>
    /// Module logger of FrmKMPLogger: one row per logger record, raw register values.
    /// </summary>
    public class KMPLoggerDataSet : LogDataSet
    {
        public KMPLoggerDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        // Columns in the order of the form's header list (Id, Date, then the registers).
        public class RegisterDataTable : LogTable<RegisterRow>
        {
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("E1", typeof(decimal)),
                ("E3", typeof(decimal)),
                ("V1", typeof(decimal)),
                ("INA", typeof(decimal)),
                ("INB", typeof(decimal)),
                ("INFO", typeof(string))) { }

            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }
            public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
        }
    }
}
