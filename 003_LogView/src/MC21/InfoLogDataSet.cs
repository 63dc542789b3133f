/*
 * Defines the typed data set for the MC21 info log: one Registers table whose only column beyond
 * those the base adds is the text Info, plus a typed row that reads and writes it.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC21
{
    /// <summary>
    /// Info log of FrmInfoLogger: the info code of each entry.
    /// </summary>
    public class InfoLogDataSet : LogDataSet
    {
        public InfoLogDataSet() { Registers = Init(new RegistersDataTable()); }

        public RegistersDataTable Registers { get; }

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

            /// <summary>
            /// The string here must match the column name passed to the table constructor, because
            /// both the getter and the setter look the column up by name.
            /// </summary>
            public string Info { get => GetText("Info"); set => this["Info"] = value; }
        }
    }
}
