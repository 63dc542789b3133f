/*
 * Defines the typed data set for the MC302 year log. It has the same energy, V1, Info and
 * hour-counter columns as the month log, plus the year's maximum flow and maximum power, each as a
 * decimal value beside a DateTime column.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC302
{
    /// <summary>
    /// Year log of FrmYearLogger. Columns after Id and Date in the form's header order; the date extremes are DateTime.
    /// </summary>
    public class YearLogDataSet : LogDataSet
    {
        public YearLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        public class RegisterDataTable : LogTable<RegisterRow>
        {
            /// <summary>
            /// The layout matches the month log except for the _Year suffix on the four extreme
            /// columns; a change made to one layout is not applied to the other.
            /// </summary>
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("E1", typeof(decimal)), ("E3", typeof(decimal)), ("E8", typeof(decimal)),
                ("E9", typeof(decimal)), ("V1", typeof(decimal)), ("Info", typeof(string)),
                ("HourCnt", typeof(decimal)), ("InfoHourCnt", typeof(decimal)), ("Flow1MaxDate_Year", typeof(System.DateTime)),
                ("Flow1Max_Year", typeof(decimal)), ("Power1MaxDate_Year", typeof(System.DateTime)), ("Power1Max_Year", typeof(decimal))) { }

            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }

            public string Info { get => GetText("Info"); set => this["Info"] = value; }
        }
    }
}
