/*
 * Shows a chosen meter model's task list and swaps the matching child view into UserControlGrid
 * whenever the list selection changes. The constructor stores the model and writes the shared
 * clsMain.MeterName and MeterNameShort before LocalizeMe reads them for the headline. LocalizeMe
 * rebuilds the task list and selects its first entry, which shows the meter details view through
 * the selection handler. Each logger view is created on its first selection and kept in a field,
 * so it is reused when the user switches tasks. The connect-new-meter button hands control back to
 * FrmMeter.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LogView.Common;
using LogView.Common.Language;

namespace LogView.MC602
{
    /// <summary>
    /// Interaction logic for FrmSelectTask.xaml
    /// </summary>
    public partial class FrmSelectTask : UserControl
    {
        #region Enums

        /// <summary>
        /// The chosen value decides which names are written to clsMain and whether the two module
        /// tasks appear in the list; MC6M2 gets no module tasks.
        /// </summary>
        public enum MC602MeterType
        {
            MC62,
            MC602,
            SVM,
            MC6L2,
            MC6M2
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Defaults to MC602 but is always overwritten by the constructor argument before any other
        /// use.
        /// </summary>
        private MC602MeterType type = MC602MeterType.MC602;
        /// <summary>
        /// Cache behind TabDataSource; null means the list is rebuilt on the next read, which is
        /// how LocalizeMe picks up the current language texts.
        /// </summary>
        private List<clsTab> tabDataSource = null;
        #endregion

        #region Private Instances

        /// <summary>
        /// Each view field below stays null until its task is first selected, then holds the same
        /// instance for the life of this control.
        /// </summary>
        private FrmIntervalLogger ucFrmIntervalLogger;
        private FrmHourlyLogger ucFrmHourLogger;
        private FrmDayLogger ucFrmDayLogger;
        private FrmMonthLogger ucFrmMonthLogger;
        private FrmYearLogger ucFrmYearLogger;

        private FrmInfoLogger ucFrmInfoLogger;
        /// <summary>
        /// Both module views use FrmKMPLogger and differ only by the logger type passed to the
        /// constructor.
        /// </summary>
        private FrmKMPLogger ucTopModule670B;
        private FrmKMPLogger ucBottomModule670022;

        #endregion

        #region Constructor

        public FrmSelectTask(MC602MeterType mc602MeterType)
        {
            InitializeComponent();

            type = mc602MeterType;

            // There is no default case, so a value outside these five leaves clsMain's names as
            // they were.
            switch (type)
            {
                case MC602MeterType.MC62:
                    clsMain.MeterName = "MULTICAL® 62";
                    clsMain.MeterNameShort = "MC62";
                    break;
                case MC602MeterType.MC602:
                    clsMain.MeterName = "MULTICAL® 602";
                    clsMain.MeterNameShort = "MC602";
                    break;
                case MC602MeterType.MC6L2:
                    clsMain.MeterName = "MULTICAL® 6L2";
                    clsMain.MeterNameShort = "MC6L2";
                    break;
                case MC602MeterType.MC6M2:
                    clsMain.MeterName = "MULTICAL® 6M2";
                    clsMain.MeterNameShort = "MC6M2";
                    break;
                case MC602MeterType.SVM:
                    clsMain.MeterName = "SVM S6";
                    clsMain.MeterNameShort = "SVM";
                    break;
            }

            // Must run after the switch because it reads clsMain.MeterName for the headline.
            LocalizeMe();
        }

        #endregion

        #region Public Methods

        public void LocalizeMe()
        {
            this.Headline.Content = clsMain.MeterName;
            btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter + "   ";
            // Clearing the cache forces TabDataSource to rebuild with the current language
            // strings; without it a language change would keep the old tab texts.
            this.tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            // Selecting index 0 routes through lstTask_SelectionChanged, so the meter details view
            // is shown whenever the list is rebuilt.
            lstTask.SelectedIndex = 0;
        }

        #endregion

        #region private Properties

        /// <summary>
        /// The order of entries is the contract with lstTask_SelectionChanged: index 0 is meter
        /// details, 1 to 5 the interval to yearly logs, 6 the info log, 7 and 8 the modules. For
        /// MC6M2 the list has only seven entries (0 to 6), so cases 7 and 8 cannot be selected.
        /// </summary>
        private List<clsTab> TabDataSource
        {
            get
            {
                if (this.tabDataSource == null)
                {
                    this.tabDataSource = new List<clsTab>();
                    this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MeterDetails));
                    this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.IntervalLog));
                    this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.HourlyLog));
                    this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.DailyLog));
                    this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MonthlyLog));
                    this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.YearlyLog));
                    this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.InfoLog));
                    if (type != MC602MeterType.MC6M2)
                    {
                        this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.TopModule + " 670B"));
                        this.tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.BottomModule + " 670022"));
                    }
                }
                return this.tabDataSource;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the selected index to a view; any reorder in TabDataSource must be mirrored here.
        /// An index of -1, when nothing is selected, falls to the default and leaves the grid
        /// empty.
        /// </summary>
        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (lstTask.SelectedIndex)
            {
                case 0:

                    btnMeterDetails_Click();
                    break;
                case 1:
                    btnIntervalLogger_Click();
                    break;
                case 2:
                    btnHourLogger_Click();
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
                    btnTopModule670B();
                    break;
                case 8:
                    btnBottomModule670022();
                    break;
                default:
                    this.UserControlGrid.Children.Clear();
                    break;
            }
        }

        private void btnMeterDetails_Click()
        {
            // FrmMeterType.Instance() returns one shared control, and a WPF element may have only
            // one parent, so it is removed from its current Grid before being added here; the cast
            // assumes that parent is a Grid.
            if (FrmMeterType.Instance().Parent != null)
                ((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());

            // Clearing detaches the previous view from the grid, but the cached logger instances
            // stay alive in their fields.
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(FrmMeterType.Instance());
        }



        private void btnIntervalLogger_Click()
        {
            // Lazy creation keeps the logger and its loaded data across task switches instead of
            // building a new view each time.
            if (ucFrmIntervalLogger == null)
            {
                ucFrmIntervalLogger = new FrmIntervalLogger();
            }

            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucFrmIntervalLogger);
        }

        private void btnHourLogger_Click()
        {
            if (ucFrmHourLogger == null)
            {
                ucFrmHourLogger = new FrmHourlyLogger();
            }
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucFrmHourLogger);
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

        private void btnTopModule670B()
        {
            // Created once with the 670B logger type, then reused like the other cached views.
            if (this.ucTopModule670B == null)
                this.ucTopModule670B = new FrmKMPLogger(FrmKMPLogger.eKMPLoggerType._670B);
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucTopModule670B);
        }
        private void btnBottomModule670022()
        {
            // Same pattern as the top module, with the 670022 logger type selecting the bottom
            // module's log.
            if (this.ucBottomModule670022 == null)
                this.ucBottomModule670022 = new FrmKMPLogger(FrmKMPLogger.eKMPLoggerType._670022);
            this.UserControlGrid.Children.Clear();
            this.UserControlGrid.Children.Add(ucBottomModule670022);
        }

        #endregion

        #region Events

        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            // Asks the FrmMeter singleton to switch to its connect-to-meter window; this control
            // does nothing else itself.
            FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.ConnectToMeter);
        }

        #endregion
    }
}
