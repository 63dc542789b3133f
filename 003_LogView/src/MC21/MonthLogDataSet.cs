/*
 * Defines the typed data set for the MC21 month log: one Register table built from name and type
 * pairs, and a typed row. The flow extremes are stored as pairs of a DateTime and its decimal
 * value. Only INFO has a typed accessor, so code reads and writes the other columns by name.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC21
{
    /// <summary>
    /// Month log of FrmMonthLogger. Columns after Id and Date in the form's header order; the date extremes are DateTime.
    /// </summary>
    public class MonthLogDataSet : LogDataSet
    {
        public MonthLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        public class RegisterDataTable : LogTable<RegisterRow>
        {
            /// <summary>
            /// The order of these pairs sets the column order, which the summary ties to the form's
            /// header order, so keep both in step when adding or moving a column.
            /// </summary>
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("V1", typeof(decimal)), ("V1R", typeof(decimal)), ("MaxFlow1DateMdr", typeof(System.DateTime)),
                ("MaxFlow1Mdr", typeof(decimal)), ("MinFlow1DateMdr", typeof(System.DateTime)), ("MinFlow1Mdr", typeof(decimal)),
                ("HourCounter", typeof(decimal)), ("INFO", typeof(string)), ("TempAmbientAvgMonth", typeof(decimal)),
                ("TempAmbientMinMonth", typeof(decimal)), ("TempAmbientMaxMonth", typeof(decimal)), ("TempMediaAvgMonth", typeof(decimal)),
                ("TempMediaMinMonth", typeof(decimal)), ("TempMediaMaxMonth", typeof(decimal))) { }

            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }

            /// <summary>
            /// The getter goes through GetText and the setter through the row indexer, both by the
            /// name INFO, which must match the column list above.
            /// </summary>
            public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
        }
    }
}
