using System.Data;
using LogView.Common;

namespace LogView.MC402
{
    /// <summary>
    /// Day log of FrmDayLogger: one row per day record, raw register values.
    /// </summary>
    public class DayLogDataSet : LogDataSet
    {
        public DayLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        // Columns in the order of the form's header list (Id, Date, then the registers).
        public class RegisterDataTable : LogTable<RegisterRow>
        {
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("E1", typeof(decimal)),
                ("E3", typeof(decimal)),
                ("E8", typeof(decimal)),
                ("E9", typeof(decimal)),
                ("T1", typeof(decimal)),
                ("T2", typeof(decimal)),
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
