/*
 * Builds the typed DataSets for meter logs from two pieces. LogTable<TRow> is a main table with an
 * auto-numbered Id and a Date ahead of the caller's columns, and LogDataSet.Init adds that table
 * plus four side tables to the DataSet. RegisterUnit and RegisterInUse copy the main table's
 * column names at Init time, so columns added to the main table later get no counterpart. SerialNo
 * and CustomerNo each hold one text row written through SetText. Both table bases take a row
 * factory, so DataTable yields the caller's row class and the typed indexers can cast to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LogView.Common
{
    /// <summary>
    /// Shared base of the families' typed log DataSets. A family DataSet declares only its main
    /// table and passes it to Init; the four side tables follow that table's columns.
    /// </summary>
    public abstract class LogDataSet : DataSet
    {
        /// <summary>
        /// Null until Init runs; the private setters mean only Init assigns these four properties.
        /// </summary>
        public RegisterUnitDataTable RegisterUnit { get; private set; }
        public RegisterInUseDataTable RegisterInUse { get; private set; }
        public SerialNoDataTable SerialNo { get; private set; }
        public CustomerNoDataTable CustomerNo { get; private set; }

        // Adds the main table, then RegisterUnit and RegisterInUse with one column per register
        // column of the main table (all but Id and Date), then SerialNo and CustomerNo.
        protected T Init<T>(T mainTable) where T : DataTable
        {
            // Added first, so Tables[0] is the main table. Calling Init a second time throws,
            // because the table or the side-table names are already in the collection.
            Tables.Add(mainTable);
            // Id and Date are the two columns LogTable puts in every main table; the rest are the
            // registers. For a main table with Id, Date, E1, V1 the names are E1, V1.
            List<string> names = mainTable.Columns.Cast<DataColumn>()
                .Select(c => c.ColumnName).Where(n => n != "Id" && n != "Date").ToList();
            RegisterUnit = new RegisterUnitDataTable(names);
            RegisterInUse = new RegisterInUseDataTable(names);
            SerialNo = new SerialNoDataTable();
            CustomerNo = new CustomerNoDataTable();
            Tables.Add(RegisterUnit);
            Tables.Add(RegisterInUse);
            Tables.Add(SerialNo);
            Tables.Add(CustomerNo);
            // Returned so that a derived constructor can build, register and keep its typed table
            // in one expression.
            return mainTable;
        }

        //------------------------------------------------
        public class RegisterUnitDataTable : LogSideTable<RegisterUnitRow>
        {
            public RegisterUnitDataTable() : base("RegisterUnit", b => new RegisterUnitRow(b)) { }

            internal RegisterUnitDataTable(IEnumerable<string> names) : this()
            {
                // One byte column per register, with default 0, so a new row holds 0 for every
                // register until it is set.
                foreach (string name in names)
                    Columns.Add(name, typeof(byte)).DefaultValue = (byte)0;
            }

            public RegisterUnitRow NewRegisterUnitRow() => NewTypedRow();
            public void AddRegisterUnitRow(RegisterUnitRow row) => Rows.Add(row);
        }

        public class RegisterUnitRow : DataRow
        {
            internal RegisterUnitRow(DataRowBuilder b) : base(b) { }
        }

        //------------------------------------------------
        public class RegisterInUseDataTable : LogSideTable<RegisterInUseRow>
        {
            public RegisterInUseDataTable() : base("RegisterInUse", b => new RegisterInUseRow(b)) { }

            internal RegisterInUseDataTable(IEnumerable<string> names) : this()
            {
                // Same names as RegisterUnit but bool, with default false: a fresh row marks no
                // register as in use.
                foreach (string name in names)
                    Columns.Add(name, typeof(bool)).DefaultValue = false;
            }

            public RegisterInUseRow NewRegisterInUseRow() => NewTypedRow();
            public void AddRegisterInUseRow(RegisterInUseRow row) => Rows.Add(row);
        }

        public class RegisterInUseRow : DataRow
        {
            internal RegisterInUseRow(DataRowBuilder b) : base(b) { }
        }

        //------------------------------------------------
        public class SerialNoDataTable : LogSideTable<SerialNoRow>
        {
            public SerialNoDataTable() : base("SerialNo", b => new SerialNoRow(b))
            {
                Columns.Add("SerialNo", typeof(string)).DefaultValue = "";
            }

            // "" while the table is empty.
            public string GetSerialNo() => Count == 0 || this[0].IsNull("SerialNo") ? "" : (string)this[0]["SerialNo"];

            // The table holds at most one row.
            public void SetSerialNo(string serialNo) => SetText("SerialNo", serialNo);
        }

        public class SerialNoRow : DataRow
        {
            internal SerialNoRow(DataRowBuilder b) : base(b) { }
        }

        //------------------------------------------------
        public class CustomerNoDataTable : LogSideTable<CustomerNoRow>
        {
            public CustomerNoDataTable() : base("CustomerNo", b => new CustomerNoRow(b))
            {
                Columns.Add("CustomerNo", typeof(string)).DefaultValue = "";
            }

            /// <summary>
            /// Returns "" both for an empty table and for a DBNull value; otherwise it returns the
            /// first row's text, as GetSerialNo does.
            /// </summary>
            public string GetCustomerNo() => Count == 0 || this[0].IsNull("CustomerNo") ? "" : (string)this[0]["CustomerNo"];

            /// <summary>
            /// null is stored as "", and a second call overwrites the first row instead of adding a
            /// new one.
            /// </summary>
            public void SetCustomerNo(string customerNo) => SetText("CustomerNo", customerNo);
        }

        public class CustomerNoRow : DataRow
        {
            internal CustomerNoRow(DataRowBuilder b) : base(b) { }
        }

        //------------------------------------------------
        public abstract class LogSideTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            /// <summary>
            /// The factory from the constructor; NewRowFromBuilder uses it, so every row DataTable
            /// creates for this table is a TRow.
            /// </summary>
            readonly Func<DataRowBuilder, TRow> newRow;

            protected LogSideTable(string tableName, Func<DataRowBuilder, TRow> newRow)
            {
                TableName = tableName;
                this.newRow = newRow;
            }

            public int Count => Rows.Count;
            public TRow this[int index] => (TRow)Rows[index];

            // as System.Data.DataTableExtensions.AsDataView, also where that namespace is not imported
            public DataView AsDataView() => new DataView(this);

            /// <summary>
            /// The row is detached and has every column at its default until it is added to Rows.
            /// </summary>
            protected TRow NewTypedRow() => (TRow)NewRow();

            // Sets the single text row's column, adding the row when the table is empty.
            protected void SetText(string column, string value)
            {
                // On an empty table, makes and adds the single row; otherwise overwrites the
                // column of row 0, so this method never grows the table past one row.
                if (Count == 0)
                {
                    TRow row = NewTypedRow();
                    row[column] = value ?? "";
                    Rows.Add(row);
                }
                else
                    this[0][column] = value ?? "";
            }

            /// <summary>
            /// DataTable calls this whenever it creates a row, which is what makes the rows typed.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => newRow(builder);
            protected override Type GetRowType() => typeof(TRow);
        }
    }

    //------------------------------------------------
    /// <summary>
    /// Main table of a family DataSet: Id (auto-increment) and Date first, then the given columns
    /// in order; string columns default to "".
    /// </summary>
    public abstract class LogTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        readonly Func<DataRowBuilder, TRow> newRow;

        protected LogTable(string tableName, Func<DataRowBuilder, TRow> newRow, params (string Name, Type Type)[] columns)
        {
            TableName = tableName;
            this.newRow = newRow;
            // Seed 1 with the default step of 1: the first row created from this table gets Id 1,
            // the next gets 2, and so on.
            DataColumn id = Columns.Add("Id", typeof(int));
            id.AutoIncrement = true;
            id.AutoIncrementSeed = 1;
            // Date has no default, so it is DBNull until it is set, and LogRow.Date throws if it
            // is read before then.
            Columns.Add("Date", typeof(DateTime));
            // Columns follow Id and Date in the order given; a name that repeats Id, Date or
            // another column makes Columns.Add throw.
            foreach ((string Name, Type Type) column in columns)
            {
                DataColumn c = Columns.Add(column.Name, column.Type);
                // Only string columns get a default: for the columns ("V1", double) and ("Note",
                // string), a new row has V1 as DBNull and Note as "".
                if (column.Type == typeof(string))
                    c.DefaultValue = "";
            }
        }

        public int Count => Rows.Count;
        public TRow this[int index] => (TRow)Rows[index];

        // as System.Data.DataTableExtensions.AsDataView, also where that namespace is not imported
        public DataView AsDataView() => new DataView(this);

        protected TRow NewTypedRow() => (TRow)NewRow();
        protected void AddTypedRow(TRow row) => Rows.Add(row);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => newRow(builder);
        protected override Type GetRowType() => typeof(TRow);
    }

    //------------------------------------------------
    /// <summary>
    /// Row of a LogTable.
    /// </summary>
    public class LogRow : DataRow
    {
        protected LogRow(DataRowBuilder b) : base(b) { }

        /// <summary>
        /// Casts the stored value directly; AutoIncrement fills Id when the row is created.
        /// </summary>
        public int Id { get => (int)this["Id"]; set => this["Id"] = value; }
        public DateTime Date { get => (DateTime)this["Date"]; set => this["Date"] = value; }

        // "" for DBNull.
        protected string GetText(string column) => IsNull(column) ? "" : (string)this[column];

        // null for DBNull.
        protected object GetValue(string column) => IsNull(column) ? null : this[column];
    }
}
