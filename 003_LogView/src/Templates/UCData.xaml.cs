using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace LogView.Templates
{
    /// <summary>
    /// Shows a log table: one row per record, one column per register in use, headers from
    /// HeaderList (by column index). "Change view" turns the table so that each register is a row.
    /// </summary>
    public partial class UCData : UserControl
    {
        public UCData()
        {
            InitializeComponent();
            HeaderList = new List<string>();
            DateStringFormat = "d";
            DateTimeStringFormat = "d";
            btnChangeView.Content = LogView.Common.Language.Language.Default.ChangeView;
            SerialNo = "";
            CustomerNo = "";
        }

        /// <summary>
        /// The log table (Id, Date, then the register columns).
        /// </summary>
        public DataView ItemsSource { get; set; }

        /// <summary>
        /// RegisterInUse: one bool column per register column; false hides the column.
        /// </summary>
        public DataView ItemsSelection { get; set; }

        public List<string> HeaderList { get; set; }

        /// <summary>
        /// Format of the Date column, e.g. "d", "MMMM yyyy", "yyyy".
        /// </summary>
        public string DateStringFormat { get; set; }

        /// <summary>
        /// Format of the other DateTime columns.
        /// </summary>
        public string DateTimeStringFormat { get; set; }

        public string SerialNo
        {
            get { return serialNo; }
            set
            {
                serialNo = value ?? "";
                txtSerialNo.Text = serialNo == "" ? "" : LogView.Common.Language.Language.Default.SerialNo + ": " + serialNo;
            }
        }
        string serialNo;

        public string CustomerNo
        {
            get { return customerNo; }
            set
            {
                customerNo = value ?? "";
                txtCustomerNo.Text = customerNo == "" ? "" : LogView.Common.Language.Language.Default.CustomerNo + ": " + customerNo;
            }
        }
        string customerNo;

        public bool ChangeViewButtonVisible
        {
            get { return btnChangeView.Visibility == Visibility.Visible; }
            set
            {
                btnChangeView.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (!value && turned)
                {
                    turned = false;
                    UpdateVisibilityAndHeaders();
                }
            }
        }

        // true while the registers are shown as rows
        bool turned = false;

        //------------------------------------------------
        /// <summary>
        /// Rebuilds the grid from ItemsSource, ItemsSelection and HeaderList.
        /// </summary>
        public void UpdateVisibilityAndHeaders()
        {
            dataGrid.ItemsSource = null;
            dataGrid.Columns.Clear();
            if (ItemsSource == null)
                return;
            dataGrid.ItemsSource = turned ? TurnedTable().DefaultView : ItemsSource;
        }

        //------------------------------------------------
        private void dataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (turned)
            {
                // the turned table's columns carry their texts as captions
                e.Column.Header = ((DataView)dataGrid.ItemsSource).Table.Columns[e.PropertyName].Caption;
                return;
            }
            DataTable table = ItemsSource.Table;
            DataColumn column = table.Columns[e.PropertyName];
            if (column == null)
                return;

            if (!IsInUse(column.ColumnName))
            {
                e.Cancel = true;
                return;
            }
            e.Column.Header = HeaderText(column);

            if (column.DataType == typeof(DateTime) && e.Column is DataGridBoundColumn bound)
            {
                bound.Binding.StringFormat = column.ColumnName == "Date" ? DateStringFormat : DateTimeStringFormat;
            }
        }

        //------------------------------------------------
        private void btnChangeView_Click(object sender, RoutedEventArgs e)
        {
            turned = !turned;
            UpdateVisibilityAndHeaders();
        }

        //------------------------------------------------
        // Id is never shown, Date always; a register column is shown when its RegisterInUse flag is
        // true (or when there is no flag for it).
        bool IsInUse(string columnName)
        {
            if (columnName == "Id")
                return false;
            if (columnName == "Date")
                return true;
            if (ItemsSelection == null || ItemsSelection.Count == 0)
                return true;
            DataTable selection = ItemsSelection.Table;
            if (!selection.Columns.Contains(columnName))
                return true;
            object inUse = ItemsSelection[0][columnName];
            return !(inUse is bool) || (bool)inUse;
        }

        string HeaderText(DataColumn column)
        {
            int index = column.Ordinal;
            if (HeaderList != null && index < HeaderList.Count && !string.IsNullOrEmpty(HeaderList[index]))
                return HeaderList[index];
            return column.ColumnName;
        }

        string CellText(DataRowView row, DataColumn column)
        {
            object value = row[column.ColumnName];
            if (value == null || value == DBNull.Value)
                return "";
            if (value is DateTime date)
                return date.ToString(column.ColumnName == "Date" ? DateStringFormat : DateTimeStringFormat);
            return Convert.ToString(value);
        }

        //------------------------------------------------
        // One row per visible register, one column per record, headed by the record's date.
        DataTable TurnedTable()
        {
            DataTable source = ItemsSource.Table;
            DataTable turnedTable = new DataTable();
            DataColumn dateColumn = source.Columns["Date"];
            // plain column names, since dates hold characters a binding path can't take
            turnedTable.Columns.Add("c0", typeof(string)).Caption = dateColumn == null ? "" : HeaderText(dateColumn);
            for (int i = 0; i < ItemsSource.Count; i++)
            {
                turnedTable.Columns.Add("c" + (i + 1), typeof(string)).Caption =
                    dateColumn == null ? (i + 1).ToString() : CellText(ItemsSource[i], dateColumn);
            }
            foreach (DataColumn column in source.Columns)
            {
                if (column.ColumnName == "Date" || !IsInUse(column.ColumnName))
                    continue;
                DataRow row = turnedTable.NewRow();
                row[0] = HeaderText(column);
                for (int i = 0; i < ItemsSource.Count; i++)
                    row[i + 1] = CellText(ItemsSource[i], column);
                turnedTable.Rows.Add(row);
            }
            return turnedTable;
        }
    }
}
