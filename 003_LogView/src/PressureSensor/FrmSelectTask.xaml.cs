/*
 * Shows five task tabs for the connected meter and swaps the matching control into UserControlGrid
 * whenever the selection changes. The tab order built in TabDataSource must match the indices in
 * lstTask_SelectionChanged. Logger controls are created on first use and then kept, so a tab keeps
 * its read data when the user switches away and back. The meter details view is a shared singleton
 * instance.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using LogView.Common;

namespace LogView.PressureSensor
{
    public partial class FrmSelectTask : UserControl
    {        
        private List<clsTab> tabDataSource = null;

        public FrmSelectTask()
        {
            InitializeComponent();
            LocalizeMe();
        }

        /// <summary>
        /// Clears the cached tab list so its captions follow the current language, rebinds it, and
        /// selects the first tab; whenever this changes the selection, lstTask_SelectionChanged
        /// shows the meter details.
        /// </summary>
        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;
            btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter + "   ";

            tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            lstTask.SelectedIndex = 0;
        }
        /// <summary>
        /// Built lazily on first read; setting tabDataSource to null forces a rebuild.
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
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MonthlyLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.InfoLog));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.PressureLog));
                }
                return tabDataSource;
            }
        }

        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (lstTask.SelectedIndex)
            {

                case 0://Meter Details
                    btnMeterDetails_Click();
                    break;
                case 1://Interval
                    btnIntervalLogger_Click();
                    break;
                case 2://Month
                    btnMonthLogger_Click();
                    break;
                case 3://Info
                    btnInfoLogger_Click();
                    break;
                case 4://Pressure Log
                    btnPressureLogger_Click();
                    break;
                // Reached for -1 (no selection) or any index beyond the five tabs, leaving the
                // area empty.
                default:
                    UserControlGrid.Children.Clear();
                    break;

            }

        }
        #region "Button"
        /// <summary>
        /// The singleton may still be the child of another Grid. WPF allows an element only one
        /// parent, so it is detached before being added here.
        /// </summary>
        private void btnMeterDetails_Click()
        {
            if (FrmMeterType.Instance().Parent != null)
            {
                ((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(FrmMeterType.Instance());
        }
        private FrmIntervalLogger ucFrmIntervalLogger;
        /// <summary>
        /// Created once and reused on later selections, so its state survives tab switches; the
        /// month, info and pressure handlers below work the same way.
        /// </summary>
        private void btnIntervalLogger_Click()
        {
            if (ucFrmIntervalLogger == null)
            {
                ucFrmIntervalLogger = new FrmIntervalLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmIntervalLogger);
        }

        private FrmMonthLogger ucFrmMonthLogger;
        private void btnMonthLogger_Click()
        {
            if (ucFrmMonthLogger == null)
            {
                ucFrmMonthLogger = new FrmMonthLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmMonthLogger);
        }

        private FrmInfoLogger ucFrmInfoLogger;
        private void btnInfoLogger_Click()
        {
            if (ucFrmInfoLogger == null)
            {
                ucFrmInfoLogger = new FrmInfoLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmInfoLogger);
        }

        private FrmPressureLogger ucFrmPressureLogger;
        private void btnPressureLogger_Click()
        {
            if (ucFrmPressureLogger == null)
            {
                ucFrmPressureLogger = new FrmPressureLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmPressureLogger);
        }

        /// <summary>
        /// Asks the shared FrmMeter window to switch to its connect view.
        /// </summary>
        private void btnConnectNewMeter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LogView.Common.FrmMeter.Instance().SelectNewWindow(Common.FrmMeter.enumWindow.ConnectToMeter);
        }
        #endregion "Button"
    }
}
