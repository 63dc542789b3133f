/*
 * Holds the MC21 year log in memory: the constructor builds one typed table and passes it through
 * the base class Init, and the table's base constructor gets a row factory plus the column list,
 * so every row it makes is a RegisterRow.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC21
{
    /// <summary>
    /// Year log of FrmYearLogger. Columns after Id and Date in the form's header order; the date extremes are DateTime. No info column.
    /// </summary>
    public class YearLogDataSet : LogDataSet
    {
        public YearLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        public class RegisterDataTable : LogTable<RegisterRow>
        {
            /// <summary>
            /// The max and min flow columns each pair with a DateTime column; GetRegisterValue
            /// gives DBNull.Value for a zero or invalid date.
            /// </summary>
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("V1", typeof(decimal)), ("V1R", typeof(decimal)), ("MaxFlow1DateYear", typeof(System.DateTime)),
                ("MaxFlow1Year", typeof(decimal)), ("MinFlow1DateYear", typeof(System.DateTime)), ("MinFlow1Year", typeof(decimal)),
                ("HourCounter", typeof(decimal)), ("TempAmbientMinYear", typeof(decimal)), ("TempAmbientMaxYear", typeof(decimal)),
                ("TempMediaMinYear", typeof(decimal)), ("TempMediaMaxYear", typeof(decimal))) { }

            /// <summary>
            /// Rows come from the table's factory, so they carry these columns.
            /// </summary>
            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }
        }
    }
}
