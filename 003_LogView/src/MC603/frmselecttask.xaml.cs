/*
 * Reads each meter logger's record count and register IDs once while a progress popup runs on its
 * own thread, then uses that data to switch the content grid between the meter details, the
 * interval logger and cached standard-logger views. The constructor loads the logger data before
 * localizing, because localizing selects the first tab and the selection handler indexes the three
 * parallel logger lists. The position of a tab in the list must match the case numbers in the
 * selection handler.
 */
namespace LogView.MC603 {
	using LogView.Common;
	using LogView.Templates;
	using System.Collections.Generic;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for FrmSelectTask.xaml
	/// </summary>
	public partial class FrmSelectTask : UserControl {

		/// <summary>
		/// Cached tab captions, built lazily by TabDataSource; set to null to force a rebuild.
		/// </summary>
		private List<clsTab> tabDataSource = null;

		/// <summary>
		/// Parallel lists: entry i of each list belongs to the same logger type, in the order added
		/// in InitializeLoggers.
		/// </summary>
		private List<clsMain.enumLoggerType> m_ArrLoggerTypes;
		private List<int> m_ArrNumberOfRecordsInLoggers;
		private List<List<ushort>> m_ArrArrRegisterIDs;

		/// <summary>
		/// Static, so every instance shares the main window's last captured position and size for
		/// centring the popup.
		/// </summary>
		private static Point currentPoint;
		private static double this_Width;
		private static double this_Height;

		private FrmUpdateProgress frmReadingProgress;
		private Thread ReadingBackgroundThread;

		/// <summary>
		/// One cached view per logger type, indexed by the enum's integer value and created on
		/// first selection.
		/// </summary>
		private List<FrmStandardLogger> ucFrmStandardLogger = null;
		private FrmIntervalLogger ucFrmIntervalLogger = null;
		

		/// <summary>
		/// Constructor.
		/// </summary>
		public FrmSelectTask() {
			InitializeComponent();
			InitializeLoggers();
			LocalizeMe();
		}

		public void InitializeLoggers() {
			// The popup thread starts before the loop so progress is visible while the
			// configurations are read.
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
			List<ushort> arrRegisterIDs = new List<ushort>();
			ushort NumberOfRecordsInLogger = 0;
			string sLoggerName = "";
			string sLoggerCode = "";
			m_ArrNumberOfRecordsInLoggers = new List<int>();
			m_ArrArrRegisterIDs = new List<List<ushort>>();
			// In offline mode no configuration is requested, and every logger gets zero records
			// and an empty ID list.
			bool bStatus = !FrmMeterType.Instance().OfflineMode;
			// cycle thru all loggers
			int wProgress = 0;
			
			// Once one read fails, bStatus stays false, so that logger and all later ones get zero
			// records and empty lists, keeping every list at ten entries.
			foreach (clsMain.enumLoggerType LoggerType in m_ArrLoggerTypes) {
				
				// get the configuration from device or file depends on offline mode
				if (bStatus) bStatus = clsMain.GetLogConfiguration(LoggerType, out NumberOfRecordsInLogger, out arrRegisterIDs, out sLoggerName, out sLoggerCode);

				if (bStatus)
				{
					arrRegisterIDs.Sort(); // sort the ids - because the ids must be sorted (in viewer + in device)
					
					// The ushort count is widened to int for storage.
					m_ArrNumberOfRecordsInLoggers.Add((int)NumberOfRecordsInLogger);
					m_ArrArrRegisterIDs.Add(arrRegisterIDs);
				}
				else
				{
					m_ArrNumberOfRecordsInLoggers.Add(0);
					m_ArrArrRegisterIDs.Add(new List<ushort>());
				}

				// Ten loggers in steps of 10 end at 100. For example, after the third logger the
				// bar shows 30.
				wProgress += 10;
				UpdateReadingProgress(wProgress);
			}

			// Closes the popup and ends its thread once all loggers have been read.
			StopReadingBackgroundThread();
		}

		/// <summary>
		/// Show PopUp for Reading.
		/// </summary>
		private void ShowReadingPopup() {
			frmReadingProgress = new FrmUpdateProgress(FrmUpdateProgress.UpdateType.LoggerSetting);

			frmReadingProgress.WindowStartupLocation = WindowStartupLocation.Manual;
			// Centres the popup over the main window. With X=100, main width 1000 and popup width
			// 400, Left = 100 - (400-1000)/2 = 400, so both centres lie at 600.
			frmReadingProgress.Left = currentPoint.X - (frmReadingProgress.Width - this_Width) / 2;
			frmReadingProgress.Top = currentPoint.Y - (frmReadingProgress.Height - this_Height) / 2;
			frmReadingProgress.Topmost = true;

			// ShowDialog blocks this thread's message loop until the popup is closed, which keeps
			// the popup responsive while the UI thread reads.
			frmReadingProgress.ShowDialog();
		}

		/// <summary>
		/// Starts Reading Background Thread.
		/// </summary>
		private void StartReadingBackgroudThread() {

			Application objApplication = Application.Current;
			Window objWindow = objApplication.MainWindow;

			// When the window is maximized, the stored MainWindow.WindowLeft/WindowTop values are
			// used instead of the window's own Left/Top.
			if (objWindow.WindowState != WindowState.Maximized) {
				currentPoint = new Point(objWindow.Left, objWindow.Top);
			}
			else {
				currentPoint = new Point(MainWindow.WindowLeft, MainWindow.WindowTop);
			}

			this_Width = objWindow.ActualWidth;
			this_Height = objWindow.ActualHeight;

			// Start Reading Thread
			if (ReadingBackgroundThread == null || ReadingBackgroundThread.ThreadState == ThreadState.Stopped) {
				// A new thread is created only if none exists or the previous one has stopped.
				ReadingBackgroundThread = new Thread(new ThreadStart(ShowReadingPopup));
				// A WPF window needs an STA thread.
				ReadingBackgroundThread.SetApartmentState(ApartmentState.STA);
				ReadingBackgroundThread.Start();
			}
		}

		/// <summary>
		/// Stops Reading Background Thread
		/// </summary>
		private void StopReadingBackgroundThread() {

			// The popup is closed first, then its thread is aborted, and the control is brought
			// back into view.
			if (ReadingBackgroundThread != null && !(ReadingBackgroundThread.ThreadState == ThreadState.Stopped)) {
				if (frmReadingProgress != null) {
					frmReadingProgress.ClosePopup();
				}

				ReadingBackgroundThread.Abort();

				this.BringIntoView();
			}
		}

		/// <summary>
		/// Update Reading Progress in frmReadingProgress window.
		/// </summary>
		/// <param name="ReadingProgress">Reading Progress to be shown in Progress Bar</param>
		private void UpdateReadingProgress(int ReadingProgress) {
			// The popup belongs to the background thread. Calls from other threads are re-sent
			// through its Dispatcher, which re-enters this method on the owning thread. If the
			// popup does not exist yet, the update is skipped.
			if (frmReadingProgress != null && frmReadingProgress.Dispatcher.CheckAccess()) {
				// Values outside 0 to 1000 are ignored.
				if (frmReadingProgress != null && ReadingProgress <= 1000 && ReadingProgress >= 0) {
					frmReadingProgress.ProgressBarValue = ReadingProgress;
					frmReadingProgress.UpdateLayout();
				}
			}
			else if (frmReadingProgress != null) {
				dReadingProgress d = new dReadingProgress(UpdateReadingProgress);
				frmReadingProgress.Dispatcher.Invoke(d,
					new object[] { ReadingProgress });
			}
		}
		/// <summary>
		/// Signature used to marshal UpdateReadingProgress onto the popup's dispatcher.
		/// </summary>
		internal delegate void dReadingProgress(int ReadingProgress);

		/// <summary>
		/// Assigns Language specific Attribute to Controls.
		/// </summary>
		public void LocalizeMe() {
			// Headline of App
			Headline.Content = clsMain.MeterName;

			// Button to Connect New Meter
			btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter + "   ";

			// Tab Items as Buttons
			tabDataSource = null; // localize tabDataSource every language change
			// Because tabDataSource was reset, the getter rebuilds the captions in the current
			// language.
			lstTask.ItemsSource = TabDataSource;

			// Setting the index raises SelectionChanged, which shows the meter details view.
			lstTask.SelectedIndex = 0;
		}

		/// <summary>
		/// Initializes and returns Tab DataSource of lstTask.
		/// </summary>
		/// <returns>Collection of clsTab</returns>
		private List<clsTab> TabDataSource {
			get {
				if (tabDataSource == null) {
					// The order here defines the tab indices the selection handler switches on.
					tabDataSource = new List<clsTab>();

					// meter details
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MeterDetails));
					
					// interval
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.IntervalLog));
					
					// year log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.YearlyLog));
					
					// month log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MonthlyLog));
					
					// day log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.DailyLog));

					// hour log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.HourlyLog));
					
					// minute log 1
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MinuteLog1));
					
					// minute log 2
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.MinuteLog2));
					
					// info log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.InfoLog));
					
					// configuration log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.ConfigurationLog));

					// success audit log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.SWSuccessLog));
					
					// progress audit log
					tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.SWAttemptLog));
				}

				return tabDataSource;
			}
		}

		/// <summary>
		/// lstTask SelectionChanged Event.
		/// </summary>
		private void lstTask_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			int nIndex = this.lstTask.SelectedIndex;

			// Tabs 2 to 7 share their index with the logger lists. The later tabs map to other
			// indices: info log to 1, configuration log to 0, and the two audit logs to 8 and 9.
			switch (nIndex) {
				case (0):
					this.btnMeterType_Click();
					break;

				case (1):
					this.btnIntervalLogger_Click();
					break;

				case (2):
				case (3):
				case (4):
				case (5):
				case (6):
				case (7):
					this.btnStandardLogger_Click(m_ArrLoggerTypes[nIndex], m_ArrNumberOfRecordsInLoggers[nIndex],
						m_ArrArrRegisterIDs[nIndex]);
					break;

				case (8):
					this.btnStandardLogger_Click(m_ArrLoggerTypes[1], m_ArrNumberOfRecordsInLoggers[1],
						m_ArrArrRegisterIDs[1]);
					break;

				case (9):
					this.btnStandardLogger_Click(m_ArrLoggerTypes[0], m_ArrNumberOfRecordsInLoggers[0],
						m_ArrArrRegisterIDs[0]);
					break;

				case (10):
					this.btnStandardLogger_Click(m_ArrLoggerTypes[8], m_ArrNumberOfRecordsInLoggers[8],
						m_ArrArrRegisterIDs[8]);
					break;

				case (11):
					this.btnStandardLogger_Click(m_ArrLoggerTypes[9], m_ArrNumberOfRecordsInLoggers[9],
						m_ArrArrRegisterIDs[9]);
					break;

				// Any other index, such as -1 when nothing is selected, leaves the content area
				// empty.
				default:
					UserControlGrid.Children.Clear();
					break;
			}
		}
		/// <summary>
		/// Loads MeterType Form.
		/// </summary>
		private void btnMeterType_Click() {
			// The meter-type view is a single shared instance. A WPF element can have only one
			// parent, so it is detached from its previous Grid before it is added here.
			if (FrmMeterType.Instance().Parent != null) {
				((Grid)FrmMeterType.Instance().Parent).Children.Remove(FrmMeterType.Instance());
			}

			UserControlGrid.Children.Clear();
			UserControlGrid.Children.Add(FrmMeterType.Instance());
		}

		/// <summary>
		/// Loads Interval Logger.
		/// </summary>
		private void btnIntervalLogger_Click() {
			if (ucFrmIntervalLogger == null) {
				ucFrmIntervalLogger = new FrmIntervalLogger();
			}

			UserControlGrid.Children.Clear();
			UserControlGrid.Children.Add(ucFrmIntervalLogger);
		}

		/// <summary>
		/// Loads Different Standard Logger.
		/// </summary>
		private void btnStandardLogger_Click(clsMain.enumLoggerType LoggerType, int NumberOfRecordsInLogger,
			List<ushort> arrRegisterIDs) {
			if (ucFrmStandardLogger == null) {
				ucFrmStandardLogger = new List<FrmStandardLogger>();
				// Ten null slots are created, one for each logger type, so that slots can be
				// assigned by index.
				for (int i = 0; i <= 9; i++) { ucFrmStandardLogger.Add(null); }
			}

			// A view is built only on the first visit. Later visits reuse it with the data it was
			// created with.
			if (ucFrmStandardLogger[(int)LoggerType] == null) {
				ucFrmStandardLogger[(int)LoggerType] = new FrmStandardLogger(
					LoggerType, NumberOfRecordsInLogger, arrRegisterIDs);
			}

			UserControlGrid.Children.Clear();
			UserControlGrid.Children.Add(ucFrmStandardLogger[(int)LoggerType]);
		}

		/// <summary>
		/// Redirects to ConnectToMeter window.
		/// </summary>
		private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e) {
			// Hands navigation to the FrmMeter instance, which switches to the connect-to-meter
			// window.
			FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.ConnectToMeter);
		}
	}
}
