/*
 * Displays a four-column histogram table both as a bar chart and as a data grid, with caption
 * texts above it. The caller sets the public properties and then calls UpdateVisibilityAndHeaders.
 * That method fills the caption texts, unbinds and clears the grid, redraws the bars through
 * DrawBars, and then binds the grid to the view again. While the grid generates its columns,
 * dataGrid_AutoGeneratingColumn hides the Id column and takes each header from HeaderList by the
 * column's ordinal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LogView.Templates
{
    /// <summary>
    /// Shows a histogram table (Id, lower limit, upper limit, value) as bars and as a grid.
    /// </summary>
    public partial class UCHistogram : UserControl
    {
        public UCHistogram()
        {
            InitializeComponent();
            HeaderList = new List<string>();
            // Both formats default to "d", the short date pattern, so LastUpdateTime shows no time
            // until the caller sets a longer format.
            DateStringFormat = "d";
            DateTimeStringFormat = "d";
        }

        public DataView ItemsSource { get; set; }
        public List<string> HeaderList { get; set; }
        public string SerialNo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string XAxisLabel { get; set; }
        public string YAxisLabel { get; set; }

        /// <summary>
        /// Format of StartTime.
        /// </summary>
        public string DateStringFormat { get; set; }

        /// <summary>
        /// Format of LastUpdateTime.
        /// </summary>
        public string DateTimeStringFormat { get; set; }

        //------------------------------------------------
        /// <summary>
        /// Redraws texts, bars and grid from the properties.
        /// </summary>
        public void UpdateVisibilityAndHeaders()
        {
            txtSerialNo.Text = string.IsNullOrEmpty(SerialNo) ? "" : LogView.Common.Language.Language.Default.SerialNo + ": " + SerialNo;
            // A StartTime of DateTime.MinValue, which is also the value of an unset property,
            // hides the text. HistogramDataSet returns this value when its row or time is missing.
            txtStartTime.Text = StartTime == DateTime.MinValue ? "" : LogView.Common.Language.Language.Default.StartTime + ": " + StartTime.ToString(DateStringFormat);
            txtLastUpdateTime.Text = LastUpdateTime == DateTime.MinValue ? "" : LogView.Common.Language.Language.Default.LastUpdate + ": " + LastUpdateTime.ToString(DateTimeStringFormat);
            txtXAxisLabel.Text = XAxisLabel ?? "";
            txtYAxisLabel.Text = YAxisLabel ?? "";

            // The grid is unbound and its columns are removed before rebinding, so the columns are
            // generated again for the new view rather than kept from the previous table.
            dataGrid.ItemsSource = null;
            dataGrid.Columns.Clear();
            DrawBars();
            if (ItemsSource != null)
                dataGrid.ItemsSource = ItemsSource;
        }

        //------------------------------------------------
        // One bar per row, its height the row's value relative to the largest value, labelled
        // with the row's limits.
        void DrawBars()
        {
            barGrid.Children.Clear();
            barGrid.ColumnDefinitions.Clear();
            labelGrid.Children.Clear();
            labelGrid.ColumnDefinitions.Clear();
            // A table needs an Id column, two limit columns and a value column. With fewer than
            // four columns no bars are drawn, although the grid is still bound below.
            if (ItemsSource == null || ItemsSource.Table.Columns.Count < 4)
                return;

            DataColumnCollection columns = ItemsSource.Table.Columns;
            // The limits are taken by position 1 and 2, and the value from the last column. For
            // HistogramDataSet's Register table these are HistogramLimitMin, HistogramLimitMax and
            // HistogramValue.
            DataColumn min = columns[1], max = columns[2], value = columns[columns.Count - 1];

            // The maximum starts at 0, so if every value is 0 or empty it stays 0 and every bar is
            // drawn empty.
            double largest = 0;
            foreach (DataRowView row in ItemsSource)
                largest = Math.Max(largest, ToDouble(row[value.ColumnName]));

            for (int i = 0; i < ItemsSource.Count; i++)
            {
                DataRowView row = ItemsSource[i];
                double v = ToDouble(row[value.ColumnName]);
                barGrid.ColumnDefinitions.Add(new ColumnDefinition());
                labelGrid.ColumnDefinitions.Add(new ColumnDefinition());

                // the bar fills v / largest of its column's height
                Grid bar = new Grid { Margin = new Thickness(2, 0, 2, 0), ToolTip = Convert.ToString(row[value.ColumnName]) };
                // The two star rows split the bar's height. With largest 8 and v 2 the rows get 6*
                // and 2*, so the rectangle fills a quarter of the height. When largest is 0 the
                // rows are 1* and 0*.
                bar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(largest > 0 ? largest - v : 1, GridUnitType.Star) });
                bar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(largest > 0 ? v : 0, GridUnitType.Star) });
                Rectangle rectangle = new Rectangle { Fill = Brushes.SteelBlue };
                Grid.SetRow(rectangle, 1);
                bar.Children.Add(rectangle);
                Grid.SetColumn(bar, i);
                barGrid.Children.Add(bar);

                TextBlock label = new TextBlock
                {
                    Text = Convert.ToString(row[min.ColumnName]) + " - " + Convert.ToString(row[max.ColumnName]),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 10
                };
                // The bar and its label share the column index i, so each "min - max" text sits
                // under its own bar.
                Grid.SetColumn(label, i);
                labelGrid.Children.Add(label);
            }
        }

        static double ToDouble(object value)
        {
            // Null and DBNull count as 0 both when finding the maximum and when sizing a bar.
            return value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value);
        }

        //------------------------------------------------
        private void dataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // The string indexer returns null for a name the table does not have, and such columns
            // keep their generated header.
            DataColumn column = ItemsSource.Table.Columns[e.PropertyName];
            if (column == null)
                return;
            if (column.ColumnName == "Id")
            {
                e.Cancel = true;
                return;
            }
            // HeaderList is indexed by the column's ordinal, so entry 0 belongs to the hidden Id
            // column and entry 1 heads the lower-limit column.
            if (HeaderList != null && column.Ordinal < HeaderList.Count)
                e.Column.Header = HeaderList[column.Ordinal];
        }
    }
}
