/*
 * A meter screen that lists tasks and, when one is selected, puts the matching view into
 * UserControlGrid. Each logger view is created the first time its entry is selected and kept in a
 * field, so going back to a tab reuses the same instance and whatever it holds. The meter details
 * view is a single shared instance from FrmMeterType.Instance(), so it is first detached from any
 * Grid that still holds it. LocalizeMe fills the task list from language strings and selects entry
 * 0.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LogView.MC801
{
    public partial class FrmSelectTask : UserControl
    {
        /// <summary>
        /// Cached views. Each is null until its task is first selected and is reused after that.
        /// </summary>
        private FrmIntervalLogger ucFrmIntervalLogger;
        private FrmDayLogger ucFrmDayLogger;
        private FrmMonthLogger ucFrmMonthLogger;
        private FrmYearLogger ucFrmYearLogger;

        private FrmInfoLogger ucFrmInfoLogger;
        /// <summary>
        /// The data logger and the KMP logger are both FrmKMPLogger views, built with different
        /// logger types, so each has its own field and instance.
        /// </summary>
        private FrmKMPLogger ucFrmDataLogger;
        private FrmKMPLogger ucFrmKMPLogger;

        #region Konstruktor
        public FrmSelectTask()
        {
            InitializeComponent();

            // LocalizeMe writes to named controls, so it must run after InitializeComponent has
            // created them.
            LocalizeMe();
        }
        #endregion

        #region Private-Funktionen
        /// <summary>
        /// Public so it can be called again; it clears the cached tab list so the list is rebuilt
        /// with the current language strings.
        /// </summary>
        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;

            btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter + "   ";

            // Setting the cache to null makes the TabDataSource getter build a new list rather
            // than return the old one.
            tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            // Index 0 is the meter details entry.
            lstTask.SelectedIndex = 0;
        }

        private List<LogView.Common.clsTab> tabDataSource = null;
        /// <summary>
        /// Built once and then cached. The order of the entries must match the switch in
        /// lstTask_SelectionChanged: 0 meter details, 1 data logger, 2 interval, 3 daily, 4
        /// monthly, 5 yearly, 6 info, 7 KMP. Adding or reordering an entry means changing both.
        /// </summary>
        private List<LogView.Common.clsTab> TabDataSource
        {
            get
            {
                if (tabDataSource == null)
                {
                    tabDataSource = new List<LogView.Common.clsTab>();

                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.MeterDetails));
                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.DataLogger));
                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.IntervalLog));
                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.DailyLog));
                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.MonthlyLog));
                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.YearlyLog));
                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.InfoLog));
                        tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.KmpLogger));
                }

                return tabDataSource;
            }
        }

        #endregion

        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. That and any index above 7 fall to the
            // default case, which leaves the grid empty.
            switch (lstTask.SelectedIndex)
            {
                case 0:
                    btnMeterDetails_Click();
                    break;
                case 1:
                    btnDataLogger_Click();
                    break;
                case 2:
                    btnIntervalLogger_Click();
                    break;
                case 3:
                    btnDayLogger_Click();
                    break;
                case 4:
                    btnMonthLogger_Click();
                    break;
                case 5:
                    btnYearLogger_Click();
                    break;
                case 6:
                    btnInfoLogger_Click();
                    break;
                case 7:
                    btnKMPLogger_Click();
                    break;
                default:
                    UserControlGrid.Children.Clear();
                    break;
            }
        }

        private void btnMeterDetails_Click()
        {
            // A WPF element can have only one logical parent, so the shared view must be removed
            // from its old Grid before it is added here. The cast expects that parent to be a
            // Grid.
            if (LogView.Common.FrmMeterType.Instance().Parent != null)
            {
                ((Grid)LogView.Common.FrmMeterType.Instance().Parent).Children.Remove(LogView.Common.FrmMeterType.Instance());
            }

            // Clear only detaches the current view; the cached instance stays in its field for
            // later reuse.
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(LogView.Common.FrmMeterType.Instance());
        }

        private void btnIntervalLogger_Click()
        {
            if (ucFrmIntervalLogger == null)
            {
                ucFrmIntervalLogger = new FrmIntervalLogger();
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmIntervalLogger);
        }

        private void btnDayLogger_Click()
        {
            if (ucFrmDayLogger == null)
            {
                ucFrmDayLogger = new FrmDayLogger();
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmDayLogger);
        }

        private void btnMonthLogger_Click()
        {
            if (ucFrmMonthLogger == null)
            {
                ucFrmMonthLogger = new FrmMonthLogger();
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmMonthLogger);
        }

        private void btnYearLogger_Click()
        {
            if (ucFrmYearLogger == null)
            {
                ucFrmYearLogger = new FrmYearLogger();
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmYearLogger);
        }

        private void btnInfoLogger_Click()
        {
            if (ucFrmInfoLogger == null)
            {
                ucFrmInfoLogger = new FrmInfoLogger();
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmInfoLogger);
        }

        private void btnDataLogger_Click()
        {
            if (ucFrmDataLogger == null)
            {
                // The data logger tab uses the _670B logger type, and the KMP tab below uses
                // _670022.
                ucFrmDataLogger = new FrmKMPLogger(FrmKMPLogger.eKMPLoggerType._670B);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmDataLogger);
        }

        private void btnKMPLogger_Click()
        {
            if (ucFrmKMPLogger == null)
            {
                ucFrmKMPLogger = new FrmKMPLogger(FrmKMPLogger.eKMPLoggerType._670022);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmKMPLogger);
        }

        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            // Hands over to the shared FrmMeter instance, which switches to the connect-to-meter
            // window.
            LogView.Common.FrmMeter.Instance().SelectNewWindow(LogView.Common.FrmMeter.enumWindow.ConnectToMeter);
        }

    }
}
