/*
 * Shows a list of six task tabs and puts the view that matches the selected tab into
 * UserControlGrid. Logger views are created on first selection and kept in fields, so their data
 * survives switching tabs; the meter details view is the shared FrmMeterType instance. The connect
 * button asks FrmMeter to switch to its connect window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.READyGateway
{
    public partial class FrmSelectTask : UserControl
    {
        /// <summary>
        /// Each stays null until its tab is first chosen, then is reused.
        /// </summary>
        private FrmIntervalLogger ucFrmIntervalLogger;
        private FrmHourLogger ucFrmHourLogger;
        private FrmDayLogger ucFrmDayLogger;
        private FrmMonthLogger ucFrmMonthLogger;
        private FrmInfoLogger ucFrmInfoLogger;

        /// <summary>
        /// Cached tab list; LocalizeMe sets it to null so the next read of TabDataSource rebuilds
        /// the captions.
        /// </summary>
        private List<clsTab> tabDataSource = null; 

        /// <summary>
        /// Default constructor
        /// </summary>
        public FrmSelectTask()
        {
            InitializeComponent();
            LocalizeMe();
        }

        /// <summary>
        /// Rebinds the tab list with captions in the current language, then selects the first tab.
        /// </summary>
        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;
            btnConnectNewMeter.Content = Language.Default.ConnectNewMeter + "   ";
            tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            lstTask.SelectedIndex = 0;
        }

        #region Tab data source

        /// <summary>
        /// The order of these tabs must match the indexes handled in lstTask_SelectionChanged.
        /// </summary>
        private List<clsTab> TabDataSource
        {
            get
            {
                if (tabDataSource == null)
                {
                    tabDataSource = new List<clsTab>();
                    tabDataSource.Add(new clsTab(Language.Default.MeterDetails));
                    tabDataSource.Add(new clsTab(Language.Default.IntervalLog));
                    tabDataSource.Add(new clsTab(Language.Default.HourlyLog));
                    tabDataSource.Add(new clsTab(Language.Default.DailyLog));
                    tabDataSource.Add(new clsTab(Language.Default.MonthlyLog));
                    tabDataSource.Add(new clsTab(Language.Default.InfoLog));
                }
                return tabDataSource;
            }
        }

        #endregion

        #region Tab functions

        private void lstTask_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index -1, meaning nothing is selected, or any unknown index falls to the default
            // case and empties the grid.
            switch (lstTask.SelectedIndex)
            {
                case 0: btnMeterType_Click(); break;
                case 1: btnIntervalLogger_Click(); break;
                case 2: btnHourLogger_Click(); break;
                case 3: btnDayLogger_Click(); break;
                case 4: btnMonthLogger_Click(); break;
                case 5: btnInfoLogger_Click(); break;
                default: UserControlGrid.Children.Clear(); break;
            }
        }

        private void btnMeterType_Click()
        {
            // The shared instance may still sit in another Grid, and a WPF element can have only
            // one logical parent, so it is detached first. The cast assumes that parent is a Grid.
            if (FrmMeterType.Instance().Parent != null)
            {
                ((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(FrmMeterType.Instance());
        }

        /// <summary>
        /// The same pattern is used for each logger below: create once, clear the grid, then add
        /// the cached view.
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

        private void btnHourLogger_Click()
        {
            if (ucFrmHourLogger == null)
            {
                ucFrmHourLogger = new FrmHourLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmHourLogger);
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

        private void btnInfoLogger_Click()
        {
            if (ucFrmInfoLogger == null)
            {
                ucFrmInfoLogger = new FrmInfoLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmInfoLogger);
        }

        #endregion

        /// <summary>
        /// Hands control to FrmMeter, which switches to its connect-to-meter window.
        /// </summary>
        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.ConnectToMeter);
        }
    }
}
