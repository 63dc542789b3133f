/*
 * Lists the meter's logs in a task list and shows the matching view in a grid when one is picked.
 * While it is being built, it reads each logger's setup from the meter on the calling thread.
 * Meanwhile a progress popup runs on its own STA thread, placed over the main window. The record
 * counts and sorted register IDs it reads go into lists that run in step with m_ArrLoggerTypes. A
 * list selection is turned into an index into those lists, and each view is built on first use and
 * then cached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Diagnostics;
using System.Drawing;

using System.Threading;

namespace LogView.flowIQx2xx
{
    public partial class FrmSelectTask : UserControl
    {
        /// <summary>
        /// The order here fixes the index used by the two lists below and the numbers that
        /// lstTask_SelectionChanged passes to btnStandardLogger_Click.
        /// </summary>
        List<clsMain.enumLoggerType> m_ArrLoggerTypes;
        /// <summary>
        /// One entry per logger type, at the same position; 0 when the read was skipped or failed.
        /// </summary>
        List<int> m_ArrNumberOfRecordsInLoggers;
        /// <summary>
        /// Sorted register IDs per logger type, at the same position; an empty list when the read
        /// was skipped or failed.
        /// </summary>
        List<List<ushort>> m_ArrArrRegisterIDs;
        #region ReadingBackground
        /// <summary>
        /// Static, so every instance shares it; set on the UI thread before the popup thread
        /// starts, then read by that thread in ShowReadingPopup.
        /// </summary>
        static System.Windows.Point currentPoint;
        static double this_Width;
        static double this_Height;
        
        /// <summary>
        /// Created on the background thread, so its Dispatcher belongs to that thread and not to
        /// the UI thread.
        /// </summary>
        private LogView.Common.FrmUpdateProgress frmReadingProgress;
        private Thread ReadingBackgroundThread;
        #endregion

        #region Data source
        List<LogView.Common.clsTab> tabDataSource = null;
        #endregion

        FrmIntervalLogger ucFrmIntervalLogger;
        /// <summary>
        /// Indexed by (int)loggerType, not by tab position; filled with 14 nulls on first use.
        /// </summary>
        List<FrmStandardLogger> ucFrmStandardLogger = null;
        FrmHistogram ucFrmFrmHistogram;

        public enum flowIQx2xxMeterType { flowIQ2250, flowIQ3250 };

        public FrmSelectTask(flowIQx2xxMeterType meterType)
        {
            InitializeComponent();
            InitializeLoggers();
            clsMain.MeterType = meterType;
            LocalizeMe();
        }      

        public void InitializeLoggers()
        {
            // Starts the popup before the read loop so its progress bar can follow each logger
            // read.
            StartReadingBackgroudThread();

            m_ArrLoggerTypes = new List<clsMain.enumLoggerType>();
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.ConfigLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.InfoLog);

            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.YearLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.MonthLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.DayLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.HourLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.MinuteLog1);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.MinuteLog2);

            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.SuccessAuditLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.ProgressAuditLog);

            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.ServiceYearLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.ServiceMonthLog);

            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.AdjustLog);
            m_ArrLoggerTypes.Add(clsMain.enumLoggerType.TamperLog);

            List<ushort> arrRegister = new List<ushort>();
            ushort numberOfRecords = 0;
            string recordSize = "";
            string numberOfRegisters = "";

            m_ArrNumberOfRecordsInLoggers = new List<int>();
            m_ArrArrRegisterIDs = new List<List<ushort>>();

            // In offline mode this starts false, so no meter call is made and every logger gets 0
            // records and an empty register list.
            bool bSuccess = !LogView.Common.FrmMeterType.Instance().OfflineMode;

            int i = 0;
            foreach (clsMain.enumLoggerType loggerType in m_ArrLoggerTypes)
            {
                
                if (bSuccess)
                {
                    // Once a read fails, bSuccess stays false and every later logger is skipped
                    // without asking the meter.
                    bSuccess = clsMain.GetLogConfiguration(loggerType, out numberOfRecords, out arrRegister, out recordSize, out numberOfRegisters);
                }

                
                if (bSuccess)
                {
                    arrRegister.Sort();
                    // Both branches add exactly one entry to each list, which keeps them aligned
                    // with m_ArrLoggerTypes.
                    m_ArrNumberOfRecordsInLoggers.Add((int)numberOfRecords);
                    m_ArrArrRegisterIDs.Add(arrRegister);
                }
                else
                {
                    m_ArrNumberOfRecordsInLoggers.Add(0);
                    m_ArrArrRegisterIDs.Add(new List<ushort>());
                }
                 // Grows by 7 per logger, so the 14 loggers end at 98, well inside the 0 to 1000
                 // range that UpdateReadingProgress accepts.
                 i += 7;
                UpdateReadingProgress(i);
                
            }

            // Closes the popup and ends its thread whether or not the reads succeeded.
            StopReadingBackgroundThread();
        }

        private void ShowReadingPopup()
        {
            frmReadingProgress = new LogView.Common.FrmUpdateProgress(LogView.Common.FrmUpdateProgress.UpdateType.LoggerSetting);
            frmReadingProgress.WindowStartupLocation = WindowStartupLocation.Manual;
            // Centres the popup over the main window. For example, with the window at X=100 and
            // 800 wide and the popup 400 wide: 100 - (400 - 800) / 2 = 300.
            frmReadingProgress.Left = (currentPoint.X - ((frmReadingProgress.Width - this_Width) / 2));
            frmReadingProgress.Top = (currentPoint.Y - ((frmReadingProgress.Height - this_Height) / 2));
            frmReadingProgress.Topmost = true;
            // ShowDialog blocks this background thread, which keeps it alive until the popup is
            // closed or the thread is aborted.
            frmReadingProgress.ShowDialog();
        }

        private void StartReadingBackgroudThread()
        {
            Application app = Application.Current;
            Window mainWindow = app.MainWindow;

            // A maximized WPF window keeps its restored Left and Top, so the static
            // MainWindow.WindowLeft and WindowTop values are used in that case.
            if (mainWindow.WindowState != WindowState.Maximized)
            {
                currentPoint = new System.Windows.Point(mainWindow.Left, mainWindow.Top);
                
            }
            else
            {
                currentPoint = new System.Windows.Point(MainWindow.WindowLeft, MainWindow.WindowTop);
                 
            }

            this_Width = mainWindow.ActualWidth;
            this_Height = mainWindow.ActualHeight;

            // Only one popup thread runs at a time; a new one starts only if none exists yet or
            // the last one has stopped.
            if (ReadingBackgroundThread == null || ReadingBackgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                ReadingBackgroundThread = new Thread(new ThreadStart(ShowReadingPopup));
                // WPF windows need an STA thread.
                ReadingBackgroundThread.SetApartmentState(ApartmentState.STA);
                ReadingBackgroundThread.Start();
            }
        }

        private void StopReadingBackgroundThread()
        {
            if (ReadingBackgroundThread != null && ReadingBackgroundThread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                // The popup may still be null if the background thread has not created it yet; in
                // that case the thread is aborted without ClosePopup.
                if (frmReadingProgress != null)
                {
                    frmReadingProgress.ClosePopup();
                }
                ReadingBackgroundThread.Abort();
                this.BringIntoView();
                 
            }
        }

        internal delegate void dReadingProgress(int ReadingProgress);
        private void UpdateReadingProgress(int ReadingProgress)
        {
            // Called on the popup's own thread it sets the bar directly; from any other thread the
            // call is passed through the popup's Dispatcher.
            if (frmReadingProgress != null && frmReadingProgress.Dispatcher.CheckAccess())
            {
                // Values outside 0 to 1000 are ignored.
                if (frmReadingProgress != null && ReadingProgress <= 1000 && ReadingProgress >= 0)
                {
                    frmReadingProgress.ProgressBarValue = ReadingProgress;
                    frmReadingProgress.UpdateLayout();
                }
              
            }
            else if (frmReadingProgress != null)
            {
                // Dispatcher.Invoke blocks until the popup thread runs this same method, which
                // then takes the direct branch.
                Delegate myDelegate = new dReadingProgress(UpdateReadingProgress);

                frmReadingProgress.Dispatcher.Invoke(myDelegate, new object[] { ReadingProgress });
            }
        }


        public void LocalizeMe()
        {
            Headline.Content = clsMain.MeterName;
            btnConnectNewMeter.Content = Common.Language.Language.Default.ConnectNewMeter + "   ";
            
            // Clearing the cache makes TabDataSource rebuild the labels from the current language
            // strings.
            tabDataSource = null;
            lstTask.ItemsSource = TabDataSource;
            //Default select Meter Details
            lstTask.SelectedIndex = 0;
        }


        /// <summary>
        /// Built lazily. Its entry order is the set of positions that lstTask_SelectionChanged
        /// switches on, so adding or moving a tab means changing that switch. The last five labels
        /// are fixed English text.
        /// </summary>
        List<LogView.Common.clsTab> TabDataSource
        {
            get
            {
                if (tabDataSource == null)
                {
                    tabDataSource = new List<LogView.Common.clsTab>();

                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.MeterDetails));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.IntervalLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.YearlyLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.MonthlyLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.DailyLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.HourlyLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.MinuteLog1));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.InfoLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.ConfigurationLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.SWSuccessLog));
                    tabDataSource.Add(new LogView.Common.clsTab(LogView.Common.Language.Language.Default.SWAttemptLog));
                    tabDataSource.Add(new LogView.Common.clsTab("Service (Year Log)"));
                    tabDataSource.Add(new LogView.Common.clsTab("Service (Month Log)"));
                    tabDataSource.Add(new LogView.Common.clsTab("Adjust log"));
                    tabDataSource.Add(new LogView.Common.clsTab("Tamper log"));
                    tabDataSource.Add(new LogView.Common.clsTab("Histogram"));
                }

                return tabDataSource;
            }
        }

        private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = lstTask.SelectedIndex;

            // Turns a tab position into an index into m_ArrLoggerTypes. Tabs 2 to 6 match indexes
            // 2 to 6 directly; others are remapped, e.g. tab 7 (Info) goes to index 1 and tab 9
            // (Success) to index 8.
            switch (selectedIndex)
            {
                case 0:
                    btnMeterType_Click();
                    break;
                case 1:
                    btnIntervalLogger_Click();
                    break;
                case 2: //Year
                case 3: //Month
                case 4: //Day
                case 5: //Hour
                case 6: //Minute1
                    btnStandardLogger_Click(selectedIndex);
                    break;
                case 7: //Info
                    btnStandardLogger_Click(1);
                    break;
                case 8:  //Config
                    btnStandardLogger_Click(0);
                    break;
                case 9:// Success
                    btnStandardLogger_Click(8);
                    break;
                case 10://Attempt
                    btnStandardLogger_Click(9);
                    break;
                case 11://Service Year
                    btnStandardLogger_Click(10);
                    break;
                case 12://Service Month
                    btnStandardLogger_Click(11);
                    break;
                case 13://Adjust
                    btnStandardLogger_Click(12);
                    break;
                case 14://Tamper
                    btnStandardLogger_Click(13);
                    break;
                case 15://Histogram
                    btnHistogram_Click();
                    break;
                // Reached when SelectedIndex is -1 (nothing selected), which clears the shown
                // view.
                default:
                    UserControlGrid.Children.Clear();
                    break;
            }
        }

        #region Button click
        void btnMeterType_Click()
        {
            // FrmMeterType is shared through Instance(), and a WPF element can have only one
            // parent. It is therefore removed from its current Grid before being added here; the
            // cast expects that parent to be a Grid.
            if (LogView.Common.FrmMeterType.Instance().Parent != null)
            {
                ((Grid)LogView.Common.FrmMeterType.Instance().Parent).Children.Remove(LogView.Common.FrmMeterType.Instance());
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(LogView.Common.FrmMeterType.Instance());
        }

        void btnIntervalLogger_Click()
        {
            // Built once and reused on later selections, so it keeps its state between visits.
            if (ucFrmIntervalLogger == null)
            {
                ucFrmIntervalLogger = new FrmIntervalLogger();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmIntervalLogger);
        }

        void btnStandardLogger_Click(int index)
        {
            // index must be a valid position in the three lists built by InitializeLoggers (0 to
            // 13).
            clsMain.enumLoggerType loggerType = m_ArrLoggerTypes[index];
            int NumberOfRecords = m_ArrNumberOfRecordsInLoggers[index];
            List<ushort> arrRegister = m_ArrArrRegisterIDs[index];

            // Created on the first standard-log selection rather than in the constructor.
            if (ucFrmStandardLogger == null)
            { //If the form has just been initialized, then fill them with null

                ucFrmStandardLogger = new List<FrmStandardLogger>();

                // Makes 14 null slots, for indexes 0 through 13.
                for (int i = 0; i <= 13; i++)
                {
                ucFrmStandardLogger.Add(null);
                }
            }

            // Each view is built once with the counts read when the control was created; later
            // selections reuse it, so those counts are not read again.
            if (ucFrmStandardLogger[(int)loggerType] == null)
            {
                ucFrmStandardLogger[(int)loggerType] = new FrmStandardLogger(loggerType, NumberOfRecords, arrRegister);
                
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmStandardLogger[(int)loggerType]);
        }

        void btnHistogram_Click()
        {
            // Built on first selection and reused afterwards.
            if (ucFrmFrmHistogram == null)
            {
                ucFrmFrmHistogram = new FrmHistogram();
            }

            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmFrmHistogram);
        }
        #endregion

        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            // Hands the switch to the connect screen over to the shared FrmMeter instance.
            LogView.Common.FrmMeter.Instance().SelectNewWindow(LogView.Common.FrmMeter.enumWindow.ConnectToMeter);
        }
    }
}
