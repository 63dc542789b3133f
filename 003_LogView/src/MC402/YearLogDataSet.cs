/*
 * Defines the typed data set for the MC402 year log, laid out like the month log but with yearly
 * extremes. It holds the accumulated registers and the INFO text, then the maximum and minimum of
 * flow and of the Eff1 value, each as a DateTime followed by its decimal.
 */
using System;
using System.Data;
using LogView.Common;

namespace LogView.MC402
{
    /// <summary>
    /// Year log of FrmYearLogger: one row per year record.
    /// </summary>
    public class YearLogDataSet : LogDataSet
    {
        public YearLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        // Columns in the order of the form's header list (Id, Date, then the registers).
        public class RegisterDataTable : LogTable<RegisterRow>
        {
            /// <summary>
            /// The four extreme pairs end in Year where the month log uses Mdr; code that fills
            /// rows must use these exact names, because the row has a typed property only for INFO.
            /// </summary>
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("E1", typeof(decimal)),
                ("E3", typeof(decimal)),
                ("E8", typeof(decimal)),
                ("E9", typeof(decimal)),
                ("TA2", typeof(decimal)),
                ("TA3", typeof(decimal)),
                ("V1", typeof(decimal)),
                ("INA", typeof(decimal)),
                ("INB", typeof(decimal)),
                ("INFO", typeof(string)),
                ("MaxFlow1DateYear", typeof(DateTime)),
                ("MaxFlow1Year", typeof(decimal)),
                ("MinFlow1DateYear", typeof(DateTime)),
                ("MinFlow1Year", typeof(decimal)),
                ("MaxEff1DateYear", typeof(DateTime)),
                ("MaxEff1Year", typeof(decimal)),
                ("MinEff1DateYear", typeof(DateTime)),
                ("MinEff1Year", typeof(decimal))) { }

            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }
            /// <summary>
            /// The getter goes through GetText and the setter through the row indexer, both under
            /// the same column name.
            /// </summary>
            public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
        }
    }
}
