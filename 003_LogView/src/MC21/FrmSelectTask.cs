/*
 * Shows a list of task tabs for the connected meter and swaps the matching view into
 * UserControlGrid whenever the selection changes. The constructor stores the meter type in the
 * shared clsMain before LocalizeMe runs, and LocalizeMe then builds the tab list and selects the
 * first entry. The logger views are created on first use and reused, while the meter-details view
 * is a shared instance that is moved here from whatever grid held it before. The order of entries
 * in TabDataSource must match the indices handled in lstTask_SelectionChanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LogView.Common;

namespace LogView.MC21
{
    /// <summary>
    /// Interaction logic for FrmSelectTask.xaml
    /// </summary>
    public partial class FrmSelectTask : UserControl
    {
        /// <summary>
        /// Cached tab list; null means TabDataSource rebuilds it on its next read.
        /// </summary>
        List<clsTab> tabDataSource = null;
        /// <summary>
        /// Each logger view is created on first selection and then kept, so its contents survive
        /// switching between tabs.
        /// </summary>
        FrmIntervalLogger ucFrmIntervalLogger;
        FrmDayLogger ucFrmDayLogger;
        FrmMonthLogger ucFrmMonthLogger;
        FrmYearLogger ucFrmYearLogger;
        FrmInfoLogger ucFrmInfoLogger;
        public FrmSelectTask(FrmSelectTask.MC21MeterType mc21MeterType)
        {
            InitializeComponent();
            // Stored before LocalizeMe, which reads clsMain.MeterName and clsMain.ShowYearLog.
            clsMain.MeterType = mc21MeterType;
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;
            btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter + "   ";
            // Dropping the cache forces the list to be rebuilt with the current language strings
            // and the current ShowYearLog setting.
            tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            // Selecting the first entry makes lstTask_SelectionChanged show the meter-details
            // view.
            lstTask.SelectedIndex = 0;
        }
        private List<clsTab> TabDataSource
        {
            get
            {
                if ((tabDataSource == null))
                {
                    tabDataSource = new List<clsTab>();
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MeterDetails));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.IntervalLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.DailyLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MonthlyLog));
                    // With the yearly tab the list has six entries; without it there are five, and
                    // Info moves from index 5 to index 4.
                    if (clsMain.ShowYearLog)
                    {
                        tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.YearlyLog));
                    }
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.InfoLog));
                }
                return tabDataSource;
            }
        }

        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indices follow the TabDataSource order. For example, when ShowYearLog is false,
            // index 4 is the Info tab, so case 4 checks the flag before choosing a view.
            switch ((lstTask.SelectedIndex))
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
                    if (clsMain.ShowYearLog)
                    {
                        btnYearLogger_Click();
                    }
                    else
                    {
                        btnInfoLogger_Click();
                    }
                    break;
                case 5:
                    btnInfoLogger_Click();
                    break;
                default:
                    // Reached for -1 (no selection), which empties the view area.
                    UserControlGrid.Children.Clear();
                    break;
            }
        }

        private void btnMeterDetails_Click()
        {
            // A WPF element can have only one parent, so the shared instance is detached from its
            // previous grid before Add. The cast assumes that parent is a Grid.
            if (!ReferenceEquals(FrmMeterType.Instance().Parent, null))
            {
                ((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());
            }
            // Clear only detaches the previous view; cached instances stay alive in their fields.
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(FrmMeterType.Instance());

        }

        private void btnIntervalLogger_Click()
        {
            if ((ucFrmIntervalLogger == null))
            {
                ucFrmIntervalLogger = new FrmIntervalLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmIntervalLogger);
        }

        private void btnDayLogger_Click()
        {
            if ((ucFrmDayLogger == null))
            {
                ucFrmDayLogger = new FrmDayLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmDayLogger);
        }

        private void btnMonthLogger_Click()
        {
            if ((ucFrmMonthLogger == null))
            {
                ucFrmMonthLogger = new FrmMonthLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmMonthLogger);
        }

        private void btnYearLogger_Click()
        {
            if ((ucFrmYearLogger == null))
            {
                ucFrmYearLogger = new FrmYearLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmYearLogger);
        }

        private void btnInfoLogger_Click()
        {
            if ((ucFrmInfoLogger == null))
            {
                ucFrmInfoLogger = new FrmInfoLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmInfoLogger);
        }

        void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            // Navigation to the connect screen is left to the shared FrmMeter instance.
            FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.ConnectToMeter);
        }

        /// <summary>
        /// Passed to the constructor and stored in clsMain.MeterType; the numeric values are fixed
        /// explicitly.
        /// </summary>
        public enum MC21MeterType
        {
            flowIQ2100 = 0,
            flowIQ2100Encoded = 1,
            flowIQ2101 = 2,
            flowIQ2101WiredMBus = 3,
            flowIQ2102 = 4,
            flowIQ2103 = 5,
            flowIQ3100 = 6,
            flowIQ3100WiredMBus = 7,
            flowIQ3101 = 8,
            flowIQ3101Encoded = 9,
            MC21 = 10
        }
    }
}
