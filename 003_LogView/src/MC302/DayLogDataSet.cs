/*
 * Defines the typed data set for the MC302 day log: a Register table of the decimal E1, E3 and V1
 * plus the text Info. The constructor creates it through Init and exposes it as Register.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC302
{
    /// <summary>
    /// Day log of FrmDayLogger. Columns after Id and Date in the form's header order.
    /// </summary>
    public class DayLogDataSet : LogDataSet
    {
        public DayLogDataSet() { Register = Init(new RegisterDataTable()); }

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
            /// Only Info has a typed property; the decimal columns are set by name, and the setter
            /// writes under the same column name as the getter.
            /// </summary>
            public string Info { get => GetText("Info"); set => this["Info"] = value; }
        }
    }
}
