/*
 * Shows a list of six localized tasks for the connected meter and, when one is selected, swaps the
 * matching view into UserControlGrid so only that view is shown. The list order sets the index
 * that lstTask_SelectionChanged maps to each view. The logger views are created on first selection
 * and kept in fields, so later selections reuse the same instances. The meter details view is the
 * shared FrmMeterType instance, taken out of whatever Grid holds it before being placed here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using LogView.Common.Language;
using LogView.Common;



namespace LogView.MC402
{
    public partial class FrmSelectTask : UserControl
    {
        /// <summary>
        /// Cached logger views, null until their task is first selected; once built they are reused
        /// rather than recreated.
        /// </summary>
        private FrmIntervalLogger ucFrmIntervalLogger;
        private FrmDayLogger ucFrmDayLogger;
        private FrmMonthLogger ucFrmMonthLogger;
        private FrmYearLogger ucFrmYearLogger;
        private FrmInfoLogger ucFrmInfoLogger;

        public FrmSelectTask()
        {
            InitializeComponent();
            LocalizeMe();
        }

        /// <summary>
        /// Rebuilds the captions in the current language. Nulling tabDataSource forces the getter
        /// to build a new list, and index 0 then selects the meter details task.
        /// </summary>
        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;
            btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter + "   ";

            tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            lstTask.SelectedIndex = 0;


        }

        private List<clsTab> tabDataSource = null;

        /// <summary>
        /// Built lazily from the language strings. Item order must match the case numbers in
        /// lstTask_SelectionChanged: 0 is meter details and 5 is the info log, so both must be
        /// reordered together.
        /// </summary>
        private List<clsTab> TabDataSource
        {
            get
            {
                if (tabDataSource == null)
                {
                    tabDataSource = new List<clsTab>();
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MeterDetails));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.IntervalLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.DailyLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MonthlyLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.YearlyLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.InfoLog));
                }
                return tabDataSource;
            }
        }
        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index outside 0 to 5, such as -1 when nothing is selected, reaches the default
            // case and leaves the grid empty.
            switch (lstTask.SelectedIndex)
            {
                case 0:
                    btnMeterDetails_Click();
                    break;

                case 1:
                    btnIntervalLogger_Click();
                    break;

                case 2:
                    btnDayLogger_Click();
                    break;

                case 3:
                    btnMonthLogger_Click();
                    break;

                case 4:
                    btnYearLogger_Click();
                    break;

                case 5:
                    btnInfoLogger_Click();
                    break;


                default:
                    UserControlGrid.Children.Clear();
                    break;
            }

        }
        private void btnMeterDetails_Click()
        {
            // The same instance may already sit in another Grid, and a WPF element can have only
            // one parent, so it is detached first. The cast expects that parent to be a Grid.
            if (FrmMeterType.Instance().Parent != null) ((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(FrmMeterType.Instance());
        }

        private void btnIntervalLogger_Click()
        {
            if (ucFrmIntervalLogger == null)
            {
                ucFrmIntervalLogger = new FrmIntervalLogger();
            }
            // Clear only detaches the previous view; it stays alive in its field for the next time
            // it is selected.
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucFrmIntervalLogger);
        }
        private void btnDayLogger_Click()
        {
            if (ucFrmDayLogger == null)
            {
                ucFrmDayLogger = new FrmDayLogger();
            }
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucFrmDayLogger);
        }
        private void btnMonthLogger_Click()
        {
            if (ucFrmMonthLogger == null)
            {
                ucFrmMonthLogger = new FrmMonthLogger();
            }
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucFrmMonthLogger);
        }
        private void btnYearLogger_Click()
        {
            if (ucFrmYearLogger == null)
            {
                ucFrmYearLogger = new FrmYearLogger();
            }
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucFrmYearLogger);
        }
        private void btnInfoLogger_Click()
        {
            if (ucFrmInfoLogger == null)
            {
                ucFrmInfoLogger = new FrmInfoLogger();
            }
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucFrmInfoLogger);
        }
        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            // Hands control to FrmMeter, which switches the main window to the connect-to-meter
            // screen.
            FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.ConnectToMeter);
        }

    }
}
