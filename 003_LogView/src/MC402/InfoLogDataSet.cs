using System.Data;
using LogView.Common;

namespace LogView.MC402
{
    /// <summary>
    /// Info log of FrmInfoLogger: one row per info record (date and time).
    /// </summary>
    public class InfoLogDataSet : LogDataSet
    {
        public InfoLogDataSet() { Registers = Init(new RegistersDataTable()); }

        public RegistersDataTable Registers { get; }

        // Columns in the order of the form's header list (Id, Date, then the registers).
        public class RegistersDataTable : LogTable<RegistersRow>
        {
            public RegistersDataTable() : base("Registers", b => new RegistersRow(b),
                ("Info", typeof(string))) { }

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
