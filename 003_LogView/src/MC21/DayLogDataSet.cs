/*
 * Defines the MC21 day log as a typed DataSet holding one table, Register, whose columns are
 * declared as name and type pairs and handed to LogTable. Callers create rows with NewRegisterRow,
 * fill them and append them with AddRegisterRow. INFO is the only column with its own typed
 * property on the row.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC21
{
    /// <summary>
    /// Day log of FrmDayLogger. Columns after Id and Date in the form's header order (the checkboxes' ColumnNumber).
    /// </summary>
    public class DayLogDataSet : LogDataSet
    {
        public DayLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        public class RegisterDataTable : LogTable<RegisterRow>
        {
            /// <summary>
            /// INFO is the one text column, so it can hold a converted info code such as "1032 = 8
            /// + 1024". Every other column holds a decimal.
            /// </summary>
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("V1", typeof(decimal)), ("Flow1Max", typeof(decimal)), ("Flow1Min", typeof(decimal)),
                ("HourCounter", typeof(decimal)), ("INFO", typeof(string)), ("TempAmbientAvgDay", typeof(decimal)),
                ("TempAmbientMinDay", typeof(decimal)), ("TempAmbientMaxDay", typeof(decimal)), ("TempMediaAvgDay", typeof(decimal)),
                ("TempMediaMinDay", typeof(decimal)), ("TempMediaMaxDay", typeof(decimal))) { }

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
