/*
 * Shows the task list for a connected meter and swaps the matching page into UserControlGrid when
 * the selection changes. The list entries and the switch cases share one order, index 0 to 6, so
 * adding a tab means changing both. Logger pages are created on first selection and then kept, so
 * each page keeps its data when the user switches away and back. The meter-details page is a
 * shared instance that is detached from any other Grid before it is added here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.MC302
{
    /// <summary>
    /// Interaction logic for FrmSelectTask.xaml
    /// </summary>
    public partial class FrmSelectTask : UserControl
    {
        /// <summary>
        /// Each page is created by its click method on first selection and then reused.
        /// </summary>
        private FrmHourLogger ucFrmHourLogger;
        private FrmDayLogger ucFrmDayLogger;
        private FrmMonthLogger ucFrmMonthLogger;
        private FrmYearLogger ucFrmYearLogger;
        private FrmInfoLogger ucFrmInfoLogger;
        private FrmConfigurationLogger ucFrmConfigurationLogger;
        /// <summary>
        /// Cache for TabDataSource. Null means the list is rebuilt from the current language
        /// strings on the next access.
        /// </summary>
        private List<clsTab> tabDataSource = null;

        public FrmSelectTask()
        {
            InitializeComponent();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;
            btnConnectNewMeter.Content = Language.Default.ConnectNewMeter + "   ";
            // Clearing the cache makes the tab captions follow a changed language, and the list
            // then selects the meter-details entry.
            tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            lstTask.SelectedIndex = 0;
        }

        private List<clsTab> TabDataSource
        {
            get
            {
                if (tabDataSource == null)
                {
                    tabDataSource = new List<clsTab>();
                    tabDataSource.Add(new clsTab(Language.Default.MeterDetails));
                    tabDataSource.Add(new clsTab(Language.Default.HourlyLog));
                    tabDataSource.Add(new clsTab(Language.Default.DailyLog));
                    tabDataSource.Add(new clsTab(Language.Default.MonthlyLog));
                    tabDataSource.Add(new clsTab(Language.Default.YearlyLog));
                    tabDataSource.Add(new clsTab(Language.Default.InfoLog));
                    tabDataSource.Add(new clsTab(Language.Default.ConfigurationLog));
                }
                return tabDataSource;
            }
        }

        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes follow the order of TabDataSource. When nothing is selected the index is -1,
            // which falls to the default case and empties the grid.
            switch (lstTask.SelectedIndex)
            {
                case 0:
                    btnMeterType_Click();
                    break;
                case 1:
                    btnHourLogger_Click();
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
                case 6:
                    btnConfigurationLogger_Click();
                    break;
                default:
                    UserControlGrid.Children.Clear();
                    break;
            }
        }

        private void btnMeterType_Click()
        {
			// Removes the user control from its original parent...
			if (FrmMeterType.Instance().Parent != null)
			{
				((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());
			}
            // The grid shows only one page at a time, so it is emptied before the shared instance
            // is added.
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(FrmMeterType.Instance());
        }

        private void btnHourLogger_Click()
        {
            if (ucFrmHourLogger == null)
            {
                ucFrmHourLogger = new FrmHourLogger();
            }
            // Clearing removes the previous page from the grid, but its field keeps it for reuse.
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

        private void btnConfigurationLogger_Click()
        {
            if (ucFrmConfigurationLogger == null)
            {
                ucFrmConfigurationLogger = new FrmConfigurationLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmConfigurationLogger);
        }

        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            // Hands navigation to the FrmMeter singleton, which switches to the connect-to-meter
            // window.
            FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.ConnectToMeter);
        }
    }


}
