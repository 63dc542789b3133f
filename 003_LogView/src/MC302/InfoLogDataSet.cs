/*
 * Defines the typed data set for the MC302 info log: a Register table with one row per entry,
 * holding the decimal E1 and E3 values and the text INFO.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC302
{
    /// <summary>
    /// Info log of FrmInfoLogger; Date holds the entry's date and time.
    /// </summary>
    public class InfoLogDataSet : LogDataSet
    {
        public InfoLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        public class RegisterDataTable : LogTable<RegisterRow>
        {
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("E1", typeof(decimal)), ("E3", typeof(decimal)), ("INFO", typeof(string))) { }

            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }

            /// <summary>
            /// INFO is upper case here and in the column list, unlike the Info of the day and hour
            /// logs, so code that fills rows must use this spelling.
            /// </summary>
            public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
        }
    }
}
