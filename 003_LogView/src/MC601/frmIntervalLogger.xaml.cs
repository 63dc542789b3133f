/*
 * A WPF control that takes repeated readings of the registers ticked in wrapPanel and collects
 * them into a LiveLogDataSet that can be shown, saved and loaded. Start checks the two text boxes,
 * resets the dataset, records which registers are ticked and then starts a System.Threading.Timer.
 * That timer calls MakeLogEvent on a pool thread once per interval; it reads the registers through
 * clsMain.GetData in batches of eight into a new row of Registers_Temp. A 500 ms DispatcherTimer
 * on the UI thread watches the bool flags that MakeLogEvent sets, copies new rows into m_LLDS,
 * stops both timers when the run ends and re-enables Save. tempLock guards what both threads
 * touch: Registers_Temp, the row values and RegisterUnit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using System.Threading;

using System.Xml.Serialization;

using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.MC601
{
	/// <summary>
	/// Interaction logic for FrmIntervalLogger
	/// </summary>
	public partial class FrmIntervalLogger : UserControl
	{
		#region Fields (37)
		/// <summary>
		/// Parallel lists built by SaveRegisters at Start, one entry per ticked checkbox in panel
		/// order, so index i in each list describes the same register.
		/// </summary>
		List<string> listRegisterName1;
		List<ushort> listRegisterId;
		List<UCRegisterCheckBox.ERegisterType> listRegisterType;

		/// <summary>
		/// Written by the logger timer thread: each reading gets a row here first, and UpdateData
		/// later copies it into m_LLDS on the UI thread.
		/// </summary>
		private LiveLogDataSet.RegistersDataTable Registers_Temp = new LiveLogDataSet.RegistersDataTable();
		/// <summary>
		/// Held for every access to Registers_Temp, the row values and RegisterUnit[0], because the
		/// logger thread and the UI thread both reach them.
		/// </summary>
		private readonly object tempLock = new object();
		/// <summary>
		/// Bound to ucData for display and passed to Save and Load; InitializeData replaces it at
		/// each Start.
		/// </summary>
		private LiveLogDataSet m_LLDS = new LiveLogDataSet();
		/// <summary>
		/// Begins as a copy of headerList; UpdateUnits overwrites entries at each checkbox's
		/// ColumnNumber with the name plus its unit.
		/// </summary>
		private List<string> headerListWithUnits = new List<string>();
		private List<string> headerList = new List<string>();
		/// <summary>
		/// UI-thread poller that turns the flags set by the logger thread into grid and button
		/// updates; it is created once and reused.
		/// </summary>
		private DispatcherTimer updateTimer = null;
		/// <summary>
		/// Fires MakeLogEvent on a pool thread; it is disposed and set to null when a run finishes,
		/// so the next Start creates a new one.
		/// </summary>
		private System.Threading.Timer intervalLoggerTimer = null;
		private int m_nudNumberOfReadings = 0;
		private int m_nudInterval = 0;
		/// <summary>
		/// These flags hand state from the logger thread to the UI: updateTimer_Tick reads each one
		/// and then resets it.
		/// </summary>
		private bool blnEnableSaveButton = false;
		private bool blnFinishedReading = false;
		private bool blnUpdateDataGrid = false;
		private bool blnLostTheConnectionToTheMeter = false;
		#endregion Fields
		#region Constructors (1)
        public FrmIntervalLogger()
		{
			this.InitializeComponent();
			imgReading.Visibility = Visibility.Hidden;
			// Restores the saved register selection into wrapPanel before the captions are set.
			UserControl_Loaded();
			LocalizeMe();
		}
		#endregion Constructors
		#region Methods (16)

		/// <summary>
		/// Sets captions and builds headerList by appending, in the fixed order Id, Date, then the
		/// registers. UpdateUnits reads headerList by each checkbox's ColumnNumber, so this order
		/// must match those column numbers.
		/// </summary>
		public void LocalizeMe()
		{
			lblReadingsPrMinutes.Content = Language.Default.OneReadingPer;
			lblMinutes.Content = Language.Default.Minutes;
			lblNumberOfReadings.Content = Language.Default.NumberOfReadings;

			btnStart.Content = Language.Default.Start;
			btnSelectAll.Content = Language.Default.SelectAll;
			btnSelectNone.Content = Language.Default.SelectNone;
			btnSave.Content = Language.Default.Save_;
			btnLoad.Content = Language.Default.Load;

			headerList.Add("Id");
			headerList.Add(Language.Default.Date);

			rcbE1.Caption = Language.Default.E1;
			headerList.Add(Language.Default.E1);

			rcbE2.Caption = Language.Default.E2;
			headerList.Add(Language.Default.E2);

			rcbE3.Caption = Language.Default.E3;
			headerList.Add(Language.Default.E3);

			rcbE4.Caption = Language.Default.E4;
			headerList.Add(Language.Default.E4);

			rcbE5.Caption = Language.Default.E5;
			headerList.Add(Language.Default.E5);

			rcbE6.Caption = Language.Default.E6;
			headerList.Add(Language.Default.E6);

			rcbE7.Caption = Language.Default.E7;
			headerList.Add(Language.Default.E7);

			rcbE8.Caption = Language.Default.E8;
			headerList.Add(Language.Default.E8);

			rcbE9.Caption = Language.Default.E9;
			headerList.Add(Language.Default.E9);

			rcbTA2.Caption = Language.Default.TA2;
			headerList.Add(Language.Default.TA2);

			rcbTA3.Caption = Language.Default.TA3;
			headerList.Add(Language.Default.TA3);

			rcbV1.Caption = Language.Default.V1;
			headerList.Add(Language.Default.V1);

			rcbV2.Caption = Language.Default.V2;
			headerList.Add(Language.Default.V2);

			rcbINA.Caption = Language.Default.InputA;
			headerList.Add(Language.Default.InputA);

			rcbINB.Caption = Language.Default.InputB;
			headerList.Add(Language.Default.InputB);

			rcbM1.Caption = Language.Default.M1;
			headerList.Add(Language.Default.M1);

			rcbM2.Caption = Language.Default.M2;
			headerList.Add(Language.Default.M2);

			rcbT1.Caption = Language.Default.T1;
			headerList.Add(Language.Default.T1);

			rcbT2.Caption = Language.Default.T2;
			headerList.Add(Language.Default.T2);

			rcbT3.Caption = Language.Default.T3;
			headerList.Add(Language.Default.T3);

			rcbT4.Caption = Language.Default.T4;
			headerList.Add(Language.Default.T4);

			rcbT1_T2.Caption = Language.Default.T1_T2;
			headerList.Add(Language.Default.T1_T2);

			rcbP1.Caption = Language.Default.P1;
			headerList.Add(Language.Default.P1);

			rcbP2.Caption = Language.Default.P2;
			headerList.Add(Language.Default.P2);

			rcbFLOW1.Caption = Language.Default.Flow1;
			headerList.Add(Language.Default.Flow1);

			rcbFLOW2.Caption = Language.Default.Flow2;
			headerList.Add(Language.Default.Flow2);

			rcbEFFECT1.Caption = Language.Default.Effect1;
			headerList.Add(Language.Default.Effect1);

			rcbHour.Caption = Language.Default.HourCounter;
			headerList.Add(Language.Default.HourCounter);

			foreach (string s in headerList)
			{
				headerListWithUnits.Add(s);
			}
		}

        void UserControl_Loaded()
		{
			clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC601CmbInterval, wrapPanel);
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.MC601CmbInterval = clsCommon.GetCmbSettings(wrapPanel);
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Forwards to the shared progress bar on the clsMain instance. MakeLogEvent also uses the
		/// value to count the readings taken.
		/// </summary>
		private int Progress
		{
			get { return clsMain.Instance().ProgressBar; }
			set { clsMain.Instance().ProgressBar = value; }
		}

		private int ProgressMax
		{
			get { return clsMain.Instance().ProgressBarMax; }
			set { clsMain.Instance().ProgressBarMax = value; }
		}

		/// <summary>
		/// Acts as both Start and Stop, depending on the button text. The text boxes are validated
		/// in both cases, and both paths end by saving the panel settings.
		/// </summary>
		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			blnFinishedReading = false;
			if (!IsAnyRCBChecked())
			{
				FrmMessageBox msg = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
				msg.ShowDialog();
			}
			else
			{
				// The number of readings must be within 1..9999 and the interval within 1..1440,
				// or Start returns without a message.
				if ((int.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings))
					&& (m_nudNumberOfReadings <= 9999) && ((m_nudNumberOfReadings >= 1)))
				{ }
				else
					return;

				if ((int.TryParse(mtbInterval.Text, out m_nudInterval))
					&& (m_nudInterval <= 1440) && ((m_nudInterval >= 1)))
				{ }
				else
					return;

				// The poller is started on every click so it can also process the Stop request
				// below.
				if (updateTimer == null)
				{
					updateTimer = new DispatcherTimer();
					updateTimer.Tick += new EventHandler(updateTimer_Tick);
					updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);		// 0.500 seconds
				}
				updateTimer.Start();

				Cursor = Cursors.Wait;

				if (btnStart.Content.ToString() == Language.Default.Start)
				{
					// An enabled Save button means the previous run has not been saved, so the
					// user is offered the chance to save before the data is replaced.
					if (btnSave.IsEnabled)
					{
						btnSave.IsEnabled = false;
						FrmMessageBox box = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" +
							Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
						if (box.ShowDialog() == true)
						{
							btnSave_Click(null, null);
						}
					}

					// The order matters: InitializeData creates the new dataset, SaveRegisters
					// fills its RegisterInUse row and the parallel lists, and UpdateUCData then
					// binds the grid to the new tables.
					InitializeData();

					SaveRegisters();

					UpdateUCData();

					if (m_nudNumberOfReadings > 0)
					{
                        if (ReadCustomerNo())
                        {
                            if (intervalLoggerTimer == null)
                            {
                                intervalLoggerTimer = new System.Threading.Timer(
                                    new TimerCallback(timerLogger_Tick));
                                // A due time of 0 takes the first reading at once, and later ones
                                // come every interval minutes; for example, 5 gives 300000 ms. The
                                // largest allowed value, 1440, gives 86400000 ms, which still fits
                                // in an int.
                                intervalLoggerTimer.Change(0, 60000 * m_nudInterval);
                            }
                        }
                        else
                        {
                            Cursor = Cursors.Arrow;
                            FrmMessageBox msg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                            msg.ShowDialog();

                            blnFinishedReading = true;
                            blnEnableSaveButton = true;
                        }
					}
				}
				else
				{
					// Stop: the flags make the next updateTimer_Tick stop both timers, restore the
					// buttons and enable Save.
					blnFinishedReading = true;
					blnEnableSaveButton = true;
				}

				// Save settings
				UserControl_Unloaded(null, null);
				Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Runs on the UI thread every 500 ms and applies whatever the logger thread has signalled
		/// since the last tick.
		/// </summary>
		void updateTimer_Tick(object sender, EventArgs e)
		{
			// A finished run with a reading not yet shown forces one last UpdateData, so the final
			// reading is copied before the timers stop.
			if (blnUpdateDataGrid || (blnFinishedReading && Registers_Temp.Count > m_LLDS.Registers.Count))
			{
				blnUpdateDataGrid = false;
				UpdateData();
			}
			// Ends the run, whether all readings were taken, Stop was pressed or a read failed.
			if (blnFinishedReading)
			{
				blnFinishedReading = false;
				updateTimer.Stop();

				if (intervalLoggerTimer != null)
				{
					intervalLoggerTimer.Dispose();
					intervalLoggerTimer = null;
				}

				btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
				btnStart.Content = Language.Default.Start;

				imgReading.Visibility = Visibility.Hidden;
				Progress = 0;

				// The connection message is shown here because ReadData runs off the UI thread and
				// can only set a flag.
				if (blnLostTheConnectionToTheMeter)
				{
					blnLostTheConnectionToTheMeter = false;
					Cursor = Cursors.Arrow;
					FrmMessageBox msg2 = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
					msg2.ShowDialog();
				}
			}
			if (blnEnableSaveButton)
			{
				blnEnableSaveButton = false;
				btnSave.IsEnabled = true;
			}
		}

		private void timerLogger_Tick(object sender)
		{
			MakeLogEvent();
		}

		/// <summary>
		/// Copies only the newest Registers_Temp row into the displayed table. Before the first row
		/// is added, UpdateUnits turns the units gathered by PlaceIntoRow into column headers.
		/// </summary>
		private void UpdateData()
		{
			lock (tempLock)
			{
				if (m_LLDS.Registers.Count == 0)
				{
					UpdateUnits();
				}

				if (Registers_Temp.Count > 0)
				{
					// Copy last row
					LiveLogDataSet.RegistersRow row = m_LLDS.Registers.NewRegistersRow();
					// ItemArray copies the values across, because a DataRow cannot belong to two
					// tables at once.
					row.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;
					m_LLDS.Registers.AddRegistersRow(row);

					// The grid is rebound after the first row so that the headers with units
					// calculated above are shown.
					if (m_LLDS.Registers.Count == 1)
					{
						UpdateUCData();
					}
				}
			}
		}

		/// <summary>
		/// Replaces both tables and adds the single RegisterUnit row that PlaceIntoRow and
		/// UpdateUnits reach as RegisterUnit[0].
		/// </summary>
		private void InitializeData()
		{
			Registers_Temp = new LiveLogDataSet.RegistersDataTable();
			m_LLDS = new LiveLogDataSet();
			LiveLogDataSet.RegisterUnitRow row1 = m_LLDS.RegisterUnit.NewRegisterUnitRow();
			m_LLDS.RegisterUnit.AddRegisterUnitRow(row1);

			// Each reading advances Progress twice, so 10 readings give a maximum of 20.
			ProgressMax = m_nudNumberOfReadings * 2;
			btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
			btnStart.Content = Language.Default.Stop;
			imgReading.Visibility = Visibility.Visible;
			Progress = 0;
		}

		/// <summary>
		/// Adds one RegisterInUse row whose column for each checkbox records whether it is ticked,
		/// and fills the parallel lists from the ticked boxes.
		/// </summary>
		private void SaveRegisters()
		{
			LiveLogDataSet.RegisterInUseRow row = m_LLDS.RegisterInUse.NewRegisterInUseRow();
			m_LLDS.RegisterInUse.AddRegisterInUseRow(row);

			listRegisterName1 = new List<string>();
			listRegisterId = new List<ushort>();
			listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

			foreach (object o in wrapPanel.Children)
			{
				if (o != null)
				{
					if (o is UCRegisterCheckBox)
					{
						if (((UCRegisterCheckBox)o).Checked)
						{
							listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
							listRegisterId.Add((ushort)((UCRegisterCheckBox)o).RegisterId);
							listRegisterType.Add(((UCRegisterCheckBox)o).RegisterType);
							row[((UCRegisterCheckBox)o).RegisterName1] = true;
						}
						else
						{
							row[((UCRegisterCheckBox)o).RegisterName1] = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Binds ucData to the current dataset's views and header list, and asks it to refresh
		/// column visibility and headers.
		/// </summary>
		private void UpdateUCData()
		{
			ucData.ItemsSource = m_LLDS.Registers.AsDataView();
			ucData.ItemsSelection = m_LLDS.RegisterInUse.AsDataView();

			ucData.CustomerNo = m_LLDS.CustomerNo.GetCustomerNo();
			ucData.HeaderList = headerListWithUnits;
			ucData.DateStringFormat = "";
			// "d" is the .NET short date pattern.
			ucData.DateTimeStringFormat = "d";
			ucData.UpdateVisibilityAndHeaders();
		}

		/// <summary>
		/// Appends each register's unit to its header text by using the unit byte stored in
		/// RegisterUnit[0]. Any exception for a checkbox is swallowed, so that checkbox keeps its
		/// previous header.
		/// </summary>
		private void UpdateUnits()
		{
			foreach (object o in wrapPanel.Children)
			{
				if (o != null)
				{
					if (o is UCRegisterCheckBox)
					{
						try
						{
							int nIndex = ((UCRegisterCheckBox)o).ColumnNumber;
							string sRegisterName1 = ((UCRegisterCheckBox)o).RegisterName1;
							// Update Units
							headerListWithUnits[nIndex] = headerList[nIndex] + " " + clsUtils.UnitsForRegisters2((byte)m_LLDS.RegisterUnit[0][sRegisterName1]);
						}
						catch { }
					}
				}
			}
		}

		/// <summary>
		/// Stores the customer number in the dataset and in ucData even when the read fails; only
		/// the returned bool tells Start whether to begin logging.
		/// </summary>
		private bool ReadCustomerNo()
		{
            string sCustomerNo;
			bool result = clsMain.ReadCustomerNo(out sCustomerNo);
            m_LLDS.CustomerNo.SetCustomerNo(sCustomerNo);

			ucData.CustomerNo = sCustomerNo;
			return result;
		}

		/// <summary>
		/// One reading, run on the logger timer's pool thread. It adds an empty row, fills it in
		/// batches, stamps the date and sets the flags that updateTimer_Tick reads.
		/// </summary>
		private void MakeLogEvent()
		{
			string sErrorMessage = "";
			List<ushort> m_SelectedRegisters = new List<ushort>();
			List<string> m_SelectedColumns = new List<string>();
			List<UCRegisterCheckBox.ERegisterType> m_SelectedTypes = new List<UCRegisterCheckBox.ERegisterType>();
			List<double> m_Values = new List<double>();
			List<byte> m_Units = new List<byte>();

			LiveLogDataSet.RegistersRow row;
			lock (tempLock)
			{
				// The row is added before it has values, so under the lock it is already the last
				// row UpdateData may copy.
				row = Registers_Temp.NewRegistersRow();
				Registers_Temp.AddRegistersRow(row);
			}

			Progress++;

			// Read 8 registers at a time
			bool blnResult = true;
			for (int i = 0; i < listRegisterName1.Count; i++)
			{
				if (blnResult)
				{
					m_SelectedRegisters.Add(listRegisterId[i]);
					m_SelectedColumns.Add(listRegisterName1[i]);
					m_SelectedTypes.Add(listRegisterType[i]);

					// ReadData clears the batch lists after a good read, so batches are flushed at
					// eight. For example, 19 registers are read as 8, 8 and then the remaining 3
					// after the loop.
					if (m_SelectedRegisters.Count == 8)
					{
						blnResult = ReadData(m_SelectedRegisters, m_SelectedColumns,
							m_SelectedTypes, m_Values, m_Units, row, sErrorMessage);
					}
				}
			}
			// Reads the leftover batch of fewer than eight; this is skipped when an earlier batch
			// failed.
			if (blnResult && m_SelectedRegisters.Count > 0)
			{
				blnResult = ReadData(m_SelectedRegisters, m_SelectedColumns,
					m_SelectedTypes, m_Values, m_Units, row, sErrorMessage);
			}

			DateTime dt = DateTime.Now;
			// The reading is stamped with the local time at which it was taken.
			lock (tempLock)
				row.Date = dt;

			Progress++;

			// With N readings, Progress reaches 2N on the last one; for example, the third of 3
			// readings makes it 6. A failed read also ends the run.
			if (Progress == m_nudNumberOfReadings * 2 || blnResult == false)
			{
				Progress = 0;
				blnEnableSaveButton = true;
				blnFinishedReading = true;
			}

			// Signals UI thread to update it's DataGrid
			blnUpdateDataGrid = true;
		}

        /// <summary>
        /// Reads one batch with clsMain.GetData and writes each value into logData by column name.
        /// A failure or an empty value list is treated as a lost connection: it sets the finish
        /// flags and returns false without clearing the lists.
        /// </summary>
        private bool ReadData(List<ushort> m_SelectedRegisters, List<string> m_SelectedColumns,
            List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes, List<double> m_Values, List<byte> m_Units, LiveLogDataSet.RegistersRow logData, string sErrorMessage)
		{
			m_Values.Clear();
			m_Units.Clear();
			bool blnResult = clsMain.GetData(63, m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);

			// Values are matched to m_SelectedColumns by position, one per requested register.
			if (blnResult && m_Values.Count > 0)
			{
				// Store data
				for (int i = 0; i < m_SelectedRegisters.Count; i++)
				{
					PlaceIntoRow(logData, m_SelectedColumns[i], m_RegidterTypes[i], (decimal)m_Values[i], m_Units[i]);
				}
			}
			else
			{
				// Lost the connection to the meter
                blnFinishedReading = true;
                blnLostTheConnectionToTheMeter = true;
                return false;
			}

			// Clearing these lets MakeLogEvent build the next batch in the same lists.
			m_SelectedRegisters.Clear();
			m_SelectedColumns.Clear();
			m_RegidterTypes.Clear();
			return blnResult;
		}

        /// <summary>
        /// Records the register's unit and stores its value in the row after
        /// clsUtils.GetRegisterValue converts it using that unit and the register type.
        /// </summary>
        private void PlaceIntoRow(LiveLogDataSet.RegistersRow dr, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, decimal registerValue, byte Unit)
		{
			lock (tempLock)
			{
				// The last unit read for a register is kept, and UpdateUnits uses it for the
				// header.
				m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
				dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType);
			}
		}

		private void txt_LostFocus(object sender, RoutedEventArgs e)
		{
			ValidateNumbers();
		}

		/// <summary>
		/// Pressing Enter validates as losing focus does.
		/// </summary>
		private void txt_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return || e.Key == Key.Return)
			{
				ValidateNumbers();
			}
		}

		/// <summary>
		/// Uses the same ranges as Start (interval 1..1440, readings 1..9999), marks an invalid box
		/// red and disables Start until both boxes are valid.
		/// </summary>
		private void ValidateNumbers()
		{
			bool blnInvalid = false;
			mtbInterval.Background = new SolidColorBrush(Colors.White);
			mtbNumberOfReadings.Background = new SolidColorBrush(Colors.White);

			int nudInterval;
			if ((int.TryParse(mtbInterval.Text, out nudInterval))
				&& (nudInterval <= 1440) && ((nudInterval >= 1)))
			{ }
			else
			{
				mtbInterval.Background = new SolidColorBrush(Colors.Red);
				blnInvalid = true;
			}

			int nudNumberOfReadings;
			if ((int.TryParse(mtbNumberOfReadings.Text, out nudNumberOfReadings))
				&& (nudNumberOfReadings <= 9999) && ((nudNumberOfReadings >= 1)))
			{ }
			else
			{
				mtbNumberOfReadings.Background = new SolidColorBrush(Colors.Red);
				blnInvalid = true;
			}

			btnStart.IsEnabled = (!blnInvalid);
		}

		private bool IsAnyRCBChecked()
		{
			return clsCommon.IsAnyRCBChecked(wrapPanel);
		}

		private void btnSelectAll_Click(object sender, RoutedEventArgs e)
		{
			clsCommon.SelectAll(wrapPanel);
		}

		private void btnSelectNone_Click(object sender, RoutedEventArgs e)
		{
			clsCommon.SelectNone(wrapPanel);
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			// The row count and the two name strings are passed together with the dataset to the
			// shared save routine.
			clsCommon.SaveData(m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
		}

		private void btnLoad_Click(object sender, RoutedEventArgs e)
		{
			// After a successful load, the headers are rebuilt from the loaded units and the grid
			// is rebound to the dataset.
			if (clsCommon.LoadData(ucData, m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
			{
				Progress = 0;
				// Update units
				UpdateUnits();
				UpdateUCData();
			}
		}
		#endregion Methods
	}
}
