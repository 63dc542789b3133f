/*
 * Defines the typed data set for the MC302 hour log, with the same E1, E3, V1 and Info columns as
 * the day log; the two layouts are declared separately, so a change to one does not reach the
 * other.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC302
{
    /// <summary>
    /// Hour log of FrmHourLogger; Date holds the hour's date and time.
    /// </summary>
    public class HourLogDataSet : LogDataSet
    {
        public HourLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        public class RegisterDataTable : LogTable<RegisterRow>
        {
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("E1", typeof(decimal)), ("E3", typeof(decimal)), ("V1", typeof(decimal)),
                ("Info", typeof(string))) { }

            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }

            /// <summary>
            /// Info is the only typed accessor; code sets the decimal columns by name through the
            /// row indexer.
            /// </summary>
            public string Info { get => GetText("Info"); set => this["Info"] = value; }
        }
    }
}
