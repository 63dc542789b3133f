/*
 * Defines the typed data set for the MC402 interval log: a Registers table of nineteen decimal
 * columns, created once in the constructor through Init and exposed as Registers. Unlike this
 * meter's day, month and year logs, it has no INFO column. Its row type adds no typed accessors,
 * so code reads and writes every value by column name.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC402
{
    /// <summary>
    /// Interval log of FrmIntervalLogger: one row per reading of the current registers.
    /// </summary>
    public class LiveLogDataSet : LogDataSet
    {
        public LiveLogDataSet() { Registers = Init(new RegistersDataTable()); }

        public RegistersDataTable Registers { get; }

        // Columns in the order of the form's header list (Id, Date, then the registers).
        public class RegistersDataTable : LogTable<RegistersRow>
        {
            /// <summary>
            /// Every column here is decimal, Hour included, so any reading stored in one must be
            /// converted to decimal first.
            /// </summary>
            public RegistersDataTable() : base("Registers", b => new RegistersRow(b),
                ("E1", typeof(decimal)),
                ("E3", typeof(decimal)),
                ("E8", typeof(decimal)),
                ("E9", typeof(decimal)),
                ("TA2", typeof(decimal)),
                ("TA3", typeof(decimal)),
                ("V1", typeof(decimal)),
                ("INA", typeof(decimal)),
                ("INB", typeof(decimal)),
                ("T1", typeof(decimal)),
                ("T2", typeof(decimal)),
                ("T1_T2", typeof(decimal)),
                ("FLOW1", typeof(decimal)),
                ("EFFECT1", typeof(decimal)),
                ("T1AvgYTD", typeof(decimal)),
                ("T1AvgMTD", typeof(decimal)),
                ("T2AvgYTD", typeof(decimal)),
                ("T2AvgMTD", typeof(decimal)),
                ("Hour", typeof(decimal))) { }

            public RegistersRow NewRegistersRow() => NewTypedRow();
            public void AddRegistersRow(RegistersRow row) => AddTypedRow(row);
        }

        public class RegistersRow : LogRow
        {
            internal RegistersRow(DataRowBuilder b) : base(b) { }
        }
    }
}
