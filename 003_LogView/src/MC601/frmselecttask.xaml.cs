/*
 * Shows a headline with the meter's name and a localized list of tasks, and puts exactly one
 * matching view into UserControlGrid for the selected list index. The constructor stores the meter
 * variant and sets the shared clsMain.MeterName. It then calls LocalizeMe, which rebuilds the list
 * and selects index 0, the meter details entry. Each logger view is built on first use and cached
 * in a field, so selecting a task again reuses the same view and whatever state it holds. The
 * order of entries in TabDataSource must match the case numbers in lstTask_SelectionChanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;
using System.Windows.Input.StylusPlugIns;


namespace LogView.MC601
{
    /// <summary>
    /// Interaction logic for frmSelectTask.xaml
    /// </summary>
    public partial class FrmSelectTask : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// The two meter variants. The chosen value sets clsMain.MeterName and is passed to the
        /// month, year and info logger views.
        /// </summary>
        public enum MC601MeterType
        {
            MC601,
            MC601plus
        }
        /// <summary>
        /// Defaults to MC601 and is overwritten in the constructor before any view that reads it is
        /// created.
        /// </summary>
        private MC601MeterType type=MC601MeterType.MC601;

        #region UserControl instances

        /// <summary>
        /// Cached views, one per task. Each stays null until its task is first selected and is kept
        /// from then on.
        /// </summary>
        private FrmIntervalLogger ucFrmIntervalLogger;
        private FrmDayLogger ucFrmDayLogger;
        private FrmMonthLogger ucFrmMonthLogger;
        private FrmYearLogger ucFrmYearLogger;
        private FrmInfoLogger ucFrmInfoLogger;
        private FrmHourLogSelecter ucTopModule6702;
        private FrmHourLogSelecter ucTopModule6703;
        private FrmHourLogSelecter ucTopModule6705;
        private FrmHourLogSelecter ucTopModule6708;
        private FrmHourLogSelecter ucTopModule6709;
        private FrmKMPLogger ucTopModule670B;
        private FrmKMPLogger ucBottomModule670022;

        #endregion


        /// <summary>
        /// Stores the variant before any logger view can be created, because the month, year and
        /// info views receive it at construction.
        /// </summary>
        public FrmSelectTask(MC601MeterType mc601MeterType)
        {
            InitializeComponent();
            type = mc601MeterType;
            // An enum value outside both cases leaves clsMain.MeterName as it was, so the headline
            // shows the previous name.
            switch (type)
			{
                case MC601MeterType.MC601:
                    clsMain.MeterName = "MULTICAL® 601";
                    break;
                case MC601MeterType.MC601plus:
                    clsMain.MeterName = "MULTICAL® 601+";
                    break;
            }

            // Must run after MeterName is set, because it copies that name into the headline.
            LocalizeMe();
        }

        #region Localize

        /// <summary>
        /// Public so it can be called again to refresh texts from
        /// LogView.Common.Language.Language.Default; the task selection is reset to the first entry
        /// each time.
        /// </summary>
        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;
            // Three trailing spaces are appended to the localized caption.
            btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter + "   ";

            // Clearing the cache forces TabDataSource to rebuild every caption from the current
            // language rather than return the old list.
            tabDataSource = null;
            this.lstTask.ItemsSource = TabDataSource;
            // Index 0 is the meter details entry, which lstTask_SelectionChanged maps to
            // btnMeterDetails_Click.
            lstTask.SelectedIndex = 0;
        }

        List<clsTab> tabDataSource = null;
        /// <summary>
        /// Builds the 13 task captions on first read and returns the same list until LocalizeMe
        /// clears it. The position of each caption is its selection index, so inserting or
        /// reordering entries here needs the same change in lstTask_SelectionChanged.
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

                    // Module captions are a localized prefix plus a module number, for example
                    // TopModule followed by " 6702".
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.TopModule + " 6702"));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.TopModule + " 6703"));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.TopModule + " 6705"));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.TopModule + " 6708"));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.TopModule + " 6709"));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.TopModule + " 670B"));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.BottomModule + " 670022"));

                }

                return tabDataSource;
            }
        } 

        #endregion

        /// <summary>
        /// Chooses the view by position in TabDataSource: 0 to 5 are the meter and logger views, 6
        /// to 10 the hour log modules, and 11 and 12 the KMP modules.
        /// </summary>
        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            switch (lstTask.SelectedIndex)
            {
                case 0: //MeterDetails
                    btnMeterDetails_Click();
                    break;
                case 1: //Interval
                    btnIntervalLogger_Click();
                    break;
                case 2: //Day
                    btnDayLogger_Click();
                    break;
                case 3: //Month
                    btnMonthLogger_Click();
                    break;
                case 4: //Year
                    btnYearLogger_Click();
                    break;
                case 5: //Info
                    btnInfoLogger_Click();
                    break;
                case 6: //Hour
                    btnTopModule6702();
                    break;
                case 7: //Hour
                    btnTopModule6703();
                    break;
                case 8: //Hour
                    btnTopModule6705();
                    break;
                case 9: //Hour
                    btnTopModule6708();
                    break;
                case 10: //Hour
                    btnTopModule6709();
                    break;
                case 11: //KMP
                    btnTopModule670B();
                    break;
                case 12: //KMP
                    btnBottomModule670022();
                    break;

                // Covers any index outside 0 to 12, including -1 when nothing is selected, by
                // leaving the grid empty.
                default:
                    UserControlGrid.Children.Clear();
                    break;
            }
        }

        #region Button Click

        /// <summary>
        /// FrmMeterType.Instance() returns the same element each time. A WPF element can have only
        /// one logical parent, so it is first removed from any Grid that still holds it before it
        /// is added here.
        /// </summary>
        private void btnMeterDetails_Click()
        {
            if (FrmMeterType.Instance().Parent != null)
            {
                ((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());
            }

            // Clear detaches whichever view was shown before, so only one view is in the grid at a
            // time.
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(FrmMeterType.Instance());
        }

        /// <summary>
        /// Pattern shared by the handlers below: create the view once, clear the grid, then add the
        /// cached view.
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
            // Unlike the interval and day views, the month, year and info views are given the
            // meter variant at creation. Because they are cached, they keep the variant that was
            // current when they were first shown.
            if (ucFrmMonthLogger == null)
            {
                ucFrmMonthLogger = new FrmMonthLogger(type);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmMonthLogger);
        }

        private void btnYearLogger_Click()
        {
            if (ucFrmYearLogger == null)
            {
                ucFrmYearLogger = new FrmYearLogger(type);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmYearLogger);
        }

        private void btnInfoLogger_Click()
        {
            if (ucFrmInfoLogger == null)
            {
                ucFrmInfoLogger = new FrmInfoLogger(type);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmInfoLogger);
        }


        /// <summary>
        /// Each hour log module has its own FrmHourLogSelecter instance, told apart by the
        /// eHourLogType value, so each module keeps its own state.
        /// </summary>
        private void btnTopModule6702()
        {
            if (ucTopModule6702 == null)
            {
                ucTopModule6702 = new FrmHourLogSelecter(FrmHourLogSelecter.eHourLogType._6702);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucTopModule6702);
        }

        private void btnTopModule6703()
        {
            if (ucTopModule6703 == null)
            {
                ucTopModule6703 = new FrmHourLogSelecter(FrmHourLogSelecter.eHourLogType._6703);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucTopModule6703);
        }

        private void btnTopModule6705()
        {
            if (ucTopModule6705 == null)
            {
                ucTopModule6705 = new FrmHourLogSelecter(FrmHourLogSelecter.eHourLogType._6705);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucTopModule6705);
        }

        private void btnTopModule6708()
        {
            if (ucTopModule6708 == null)
            {
                ucTopModule6708 = new FrmHourLogSelecter(FrmHourLogSelecter.eHourLogType._6708);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucTopModule6708);
        }

        private void btnTopModule6709()
        {
            if (ucTopModule6709 == null)
            {
                ucTopModule6709 = new FrmHourLogSelecter(FrmHourLogSelecter.eHourLogType._6709);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucTopModule6709);
        }

        /// <summary>
        /// The top module 670B and the bottom module 670022 both use FrmKMPLogger, with the module
        /// chosen by eKMPLoggerType.
        /// </summary>
        private void btnTopModule670B()
        {
            if (ucTopModule670B == null)
            {
                ucTopModule670B = new FrmKMPLogger(FrmKMPLogger.eKMPLoggerType._670B);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucTopModule670B);
        }

        private void btnBottomModule670022()
        {
            if (ucBottomModule670022 == null)
            {
                ucBottomModule670022 = new FrmKMPLogger(FrmKMPLogger.eKMPLoggerType._670022);
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucBottomModule670022);
        }


        /// <summary>
        /// Hands navigation to the FrmMeter singleton, asking it to switch to the connect window.
        /// This control's views and cached state are left untouched.
        /// </summary>
        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.ConnectToMeter);
        }
        #endregion


    }



}
