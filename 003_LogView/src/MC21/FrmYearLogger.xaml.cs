/*
 * Reads a meter's yearly log and shows it in the ucData grid. A Read click collects the checked
 * register boxes, rebuilds the dataset and starts a background STA thread. That thread reads the
 * serial number, then requests years in batches of up to 16, adding one row per year from a date
 * register and filling each selected register's column. The reader writes rows into a temporary
 * table under a lock and raises plain bool flags. A half-second DispatcherTimer on the UI thread
 * copies new rows into the bound dataset, adds units to the headers and re-enables the buttons
 * once reading ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LogView.Templates;
using System.Threading;

namespace LogView.MC21
{
	/// <summary>
	/// Interaction logic for FrmYearLogger.xaml
	/// </summary>
	public partial class FrmYearLogger : UserControl
	{
		/// <summary>
		/// Rows written by the reader thread, guarded by registersTempLock; UpdateData copies them
		/// into m_YLDS on the UI thread, and InitializeData replaces the table for each read.
		/// </summary>
		private YearLogDataSet.RegisterDataTable Registers_Temp = new YearLogDataSet.RegisterDataTable();
        /// <summary>
        /// Hold the combo Values, which are offsets of 1 to 15 years back from today rather than
        /// calendar years; btnRead_Click orders them so year1 is not greater than year2.
        /// </summary>
        private ushort year1 = 0;
        private ushort year2 = 0;
        /// <summary>
        /// Parallel lists built by SaveRegisters in panel order, so the same index gives one
        /// checked register's column name, id and type.
        /// </summary>
        private List<string> listRegisterName1 = null;
        private List<ushort> listRegisterId = null;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType = null;

		/// <summary>
		/// Dataset bound to the grid and used by Save and Load; InitializeData replaces it on each
		/// read.
		/// </summary>
		YearLogDataSet m_YLDS = new YearLogDataSet();

		/// <summary>
		/// Set by ReadSerialNo and by failed requests on the reader thread, and checked between
		/// steps to stop reading.
		/// </summary>
		bool bConnectionLost = false;

        /// <summary>
        /// Starts as a copy of headerList; UpdateUnits overwrites each register column with its
        /// caption plus unit text.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();
        /// <summary>
        /// Polls the flags below, since the reader thread does not touch the grid itself.
        /// </summary>
        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        /// <summary>
        /// Set by the reader thread and cleared by updateTimer_Tick after it acts on them.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Registers_Temp row count after the last batch; UpdateData copies rows from the grid's
        /// count up to this number.
        /// </summary>
        private int updatedCount = 0;
        private readonly object registersTempLock = new object();

		public FrmYearLogger()
		{
			InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;

            // Called directly rather than through the Loaded event, so the combos are filled and
            // restored at construction.
            UserControl_Loaded();

			LocalizeMe();
		}

		#region Localize
		public void LocalizeMe()
		{
			cmbFrom.ToolTip = Common.Language.Language.Default.From;
			cmbTo.ToolTip = Common.Language.Language.Default.To;

			btnRead.Content = Common.Language.Language.Default.Read;
            btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = Common.Language.Language.Default.SelectNone;
            btnSave.Content = Common.Language.Language.Default.Save_;
            btnLoad.Content = Common.Language.Language.Default.Load;

            // Captions are appended in grid column order, Id and date first; UpdateUnits indexes
            // both header lists by a checkbox's ColumnNumber, so this order must match those
            // numbers.
            headerList.Add("Id");
            headerList.Add(Common.Language.Language.Default.Date);

            rcbV1.Caption = Common.Language.Language.Default.V1;
            headerList.Add(Common.Language.Language.Default.V1);

            rcbV1R.Caption = Common.Language.Language.Default.V1Reverse;
            headerList.Add(Common.Language.Language.Default.V1Reverse);

            rcbMaxFlow1DateYear.Caption = Common.Language.Language.Default.Flow1MaxDate;
            headerList.Add(Common.Language.Language.Default.Flow1MaxDate);

            rcbMaxFlow1Year.Caption = Common.Language.Language.Default.Flow1Max;
            headerList.Add(Common.Language.Language.Default.Flow1Max);

            rcbMinFlow1DateYear.Caption = Common.Language.Language.Default.Flow1MinDate;
            headerList.Add(Common.Language.Language.Default.Flow1MinDate);

            rcbMinFlow1Year.Caption = Common.Language.Language.Default.Flow1Min;
            headerList.Add(Common.Language.Language.Default.Flow1Min);

            rcbHourCounter.Caption = Common.Language.Language.Default.HourCounter;
            headerList.Add(Common.Language.Language.Default.HourCounter);

            rcbTempAmbientMinYear.Caption = Common.Language.Language.Default.TempAmbientMin;
            headerList.Add(Common.Language.Language.Default.TempAmbientMin);

            rcbTempAmbientMaxYear.Caption = Common.Language.Language.Default.TempAmbientMax;
            headerList.Add(Common.Language.Language.Default.TempAmbientMax);

            rcbTempMediaMinYear.Caption = Common.Language.Language.Default.TempMediaMin;
            headerList.Add(Common.Language.Language.Default.TempMediaMin);

            rcbTempMediaMaxYear.Caption = Common.Language.Language.Default.TempMediaMax;
            headerList.Add(Common.Language.Language.Default.TempMediaMax);

            // A separate copy lets unit text be added without changing the base captions it is
            // built from.
            foreach (var h in headerList)
            {
                headerListWithUnits.Add(h);
            }
		}
		#endregion

        #region User Control Methods
        #region Loaded/Unloaded
        void UserControl_Loaded()
        {
            // The combo items must exist before the saved selections are restored into them.
            SetCmbYears();
			Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC21CmbYears, wrapPanel);
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
			// Stores the panel state returned by GetCmbSettings and persists it; btnRead_Click
			// also calls this right after starting a read.
			Properties.Settings.Default.MC21CmbYears = Common.clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }
        #endregion

        #region SetCmbYears
        public void SetCmbYears()
		{
			List<Common.clsCmbItems> list = new List<Common.clsCmbItems>();
			// Each item pairs an offset with the year it names, so if the current year is Y, item
			// 3 shows Y-3 and has the value "3".
			for (int count = 1; count <= 15; count++)
			{
				DateTime thisDay = DateTime.Today.AddYears(-count);
				list.Add(new Common.clsCmbItems(count.ToString(), thisDay.Year.ToString()));
			}

			cmbFrom.ItemsSource = list;
			cmbFrom.DisplayMemberPath = "Description";
			cmbFrom.SelectedValuePath = "Value";
			cmbTo.ItemsSource = list;
			cmbTo.DisplayMemberPath = "Description";
			cmbTo.SelectedValuePath = "Value";
		}
        #endregion
        #region Progress Wrapper
        /// <summary>
        /// Forward to the shared clsMain instance, so progress set by this form appears in its
        /// progress bar.
        /// </summary>
        private int Progress
        {
            get
            {
                return clsMain.Instance().ProgressBar;
            }
            set
            {
                clsMain.Instance().ProgressBar = value;
            }
        }
        private int ProgressMax
        {
            get
            {
                return clsMain.Instance().ProgressBarMax;
            }
            set
            {
                clsMain.Instance().ProgressBarMax = value;
            }
        }
        #endregion
        #region Read
        /// <summary>
        /// Validates the selection, offers to save unsaved data, then resets the dataset and hands
        /// reading to a background thread watched by updateTimer.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, Common.Language.Language.Default.SelectRegisters);
                frmMessageBox.ShowDialog();
            }
            else
            {
                // Returns without a message when either year combo has no selection.
                if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                    return;

                // An enabled Save button means the last read was never saved; InitializeData below
                // discards it, so the user is asked first and Yes saves it through btnSave_Click.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(
                        Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" +
                        Common.Language.Language.Default.BeforeYouLoadANewSetOfData, Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (frmMessageBox.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += updateTimer_Tick;
                    // 5,000,000 ticks of 100 ns make a 0.5 second polling interval.
                    updateTimer.Interval = new TimeSpan(5000000);
                }
                updateTimer.Start();


                Cursor = Cursors.Wait;
                year1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
                year2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
                // For example From 5 and To 2 become year1 = 2 and year2 = 5.
                if (year1 > year2)
                {
                    ushort tempYear = year1;
                    year1 = year2;
                    year2 = tempYear;
                }

                // InitializeData must come first: SaveRegisters adds its in-use row to the new
                // m_YLDS, and UpdateUCData binds the grid to that same dataset.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                // A new reader starts only when none exists or the previous one has stopped.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    backgroundThread = new Thread(ReadData);
                    // STA is needed because the reader thread shows FrmMessageBox dialogs, and WPF
                    // windows require an STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }

                UserControl_Unloaded(null, null);

                Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// The single | evaluates both flags, so a finished read flushes its last rows even if
        /// UpdateDataGrid was not set; rows are shown before the buttons come back.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            if (UpdateDataGrid | blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }

            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;

                Progress = 0;
            }

            // Save is enabled only when ReadData reached its end without losing the connection.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }

        }


        /// <summary>
        /// Copies rows the reader has added since the last call from Registers_Temp into the bound
        /// table, holding the lock so the reader cannot change those rows mid-copy.
        /// </summary>
        private void UpdateData()
        {
            int numberOfRows = this.m_YLDS.Register.Count;
            lock (registersTempLock)
            if(updatedCount > numberOfRows)
            {
                // An empty grid means this is the first batch; unit codes were stored by
                // ReadYearRegister before updatedCount was published, so headers get their units
                // now.
                if (numberOfRows ==0 ){
                   UpdateUnits();
                }
                

                // For example with 3 rows shown and updatedCount 7, rows 3 to 6 are copied.
                for (int index = numberOfRows; index < updatedCount; index++)
                {
                    if (Registers_Temp.Count > index)
                    {
                        YearLogDataSet.RegisterRow newRow = m_YLDS.Register.NewRegisterRow();
                        // Values are copied into a row created by m_YLDS, because a DataRow cannot
                        // be added to a second table.
                        newRow.ItemArray = Registers_Temp[index].ItemArray;
                        m_YLDS.Register.AddRegisterRow(newRow);

                        // The first row triggers a rebind so the grid refreshes column visibility
                        // and headers with the new units.
                        if (m_YLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
               ucData.SerialNo = m_YLDS.SerialNo.GetSerialNo();


            }
		}


        #endregion
        #region InitializeData
        /// <summary>
        /// Replaces both tables so nothing from an earlier read or load remains, and locks the
        /// selection buttons until updateTimer_Tick reports the read finished.
        /// </summary>
        private void InitializeData()
		{
			Registers_Temp = new YearLogDataSet.RegisterDataTable();
            m_YLDS = new YearLogDataSet();

            // ReadYearRegister and UpdateUnits address units as RegisterUnit[0], so this single
            // empty row must exist before reading.
            YearLogDataSet.RegisterUnitRow newRowUnits = m_YLDS.RegisterUnit.NewRegisterUnitRow();
            m_YLDS.RegisterUnit.AddRegisterUnitRow(newRowUnits);

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;

			Progress = 0;
		}
        #endregion
        #region SaveRegisters
        /// <summary>
        /// Builds the single RegisterInUse row with one bool column per checkbox, named by its
        /// RegisterName1, and fills the parallel lists from checked boxes only; other panel
        /// children are skipped.
        /// </summary>
        private void SaveRegisters()
		{
			YearLogDataSet.RegisterInUseRow newRow = m_YLDS.RegisterInUse.NewRegisterInUseRow();
			m_YLDS.RegisterInUse.AddRegisterInUseRow(newRow);
			listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

			foreach (var obj in wrapPanel.Children)
			{
				if (obj != null)
				{
					if (obj is UCRegisterCheckBox)
					{
                        if (((UCRegisterCheckBox)obj).Checked)
						{
                            listRegisterName1.Add(((UCRegisterCheckBox)obj).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)obj).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)obj).RegisterType);
                            newRow[((UCRegisterCheckBox)obj).RegisterName1] = true;
						}
						else
						{
                            newRow[((UCRegisterCheckBox)obj).RegisterName1] = false;
						}
					}
				}
			}
		}
        #endregion

        #region UpdateUCData
        /// <summary>
        /// Rebinds the grid to the current m_YLDS tables and passes serial number, headers with
        /// units and date formats, then asks the control to redraw its columns.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_YLDS.Register.AsDataView();
            ucData.ItemsSelection = m_YLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_YLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Sets each register column header to its base caption, a space and the unit text for the
        /// code stored in RegisterUnit[0].
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        try
                        {
                            int column = ((UCRegisterCheckBox)obj).ColumnNumber;
                            string registerName = ((UCRegisterCheckBox)obj).RegisterName1;
                            headerListWithUnits[column] = headerList[column] + " " +
                                Common.clsUtils.UnitsForRegisters2((byte)m_YLDS.RegisterUnit[0][registerName]);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }
        #endregion
        #region ReadData
        /// <summary>
        /// Runs on the reader thread, asking for batches of years until the range is covered, data
        /// runs out or the connection is lost, publishing each batch through updatedCount and
        /// UpdateDataGrid.
        /// </summary>
        private void ReadData()
		{
            ushort fromYear = this.year1;
            ushort endYear = this.year2;
			// The same field is passed by ref, so a failed serial number read ends the read with
			// the lost-connection message before any year is read.
			bConnectionLost = false;
			Progress = 0;
			ReadSerialNo(ref bConnectionLost);
			if (bConnectionLost)
			{
				Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(
					LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
				frmMessageBox.ShowDialog();
				blnFinishedReading = true;
				return;
			}

            // For example years 2 to 5 give a progress maximum of 4.
            int numberOfYears = endYear - fromYear + 1;
            int beginYear = fromYear;
            this.ProgressMax = numberOfYears;
            ushort lastFoundYear = 0;

            bool bDone = false;
            bool dataFoundInPreviousRead = false;
			while (!bDone && !bConnectionLost)
			{

                ReadSetOfYears(fromYear, endYear, ref lastFoundYear, ref bDone, dataFoundInPreviousRead);

				updatedCount = Registers_Temp.Count;
				UpdateDataGrid = true;
                // Finished when a batch ran out of data or its last year is the requested end
                // year.
                if (bDone || endYear == lastFoundYear)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    // The next batch starts after the last year returned: from 1 to 20 the first
                    // batch covers 1 to 16 and the next starts at 17.
                    fromYear = lastFoundYear;
                    fromYear++;
                }

                try
                {
                    Progress = fromYear - beginYear;
                }
                catch
                {
                    Progress = this.ProgressMax;
                }


                // After the first batch, an empty later batch no longer shows the no-data message.
                dataFoundInPreviousRead = true;
                if (bConnectionLost)
				{
					Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(
						LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
					frmMessageBox.ShowDialog();
                    blnFinishedReading = true;
                    return;
				}
			}

            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }
        #endregion
        #region ReadSerialNo
		/// <summary>
		/// The connection counts as lost when clsMain.ReadSerialNo returns false; the returned
		/// serial number is stored either way.
		/// </summary>
		private void ReadSerialNo(ref bool bConnectionLost)
		{
			string serialNo;
			bConnectionLost = !clsMain.ReadSerialNo(out serialNo);
			m_YLDS.SerialNo.SetSerialNo(serialNo);
		}
        #endregion
        #region ReadSetOfYears
        private void ReadSetOfYears(ushort fromYear, ushort endYear, ref ushort lastFoundYear, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Requests are capped at 16 values: from 1 to 20 asks for 16, from 17 to 20 asks for
            // 4.
            byte numberOfValues = (byte)Math.Min(16, (endYear - fromYear) + 1);

            List<double> RegisterValues = new List<double>();
            List<YearLogDataSet.RegisterRow> rowArray = new List<YearLogDataSet.RegisterRow>();

            byte unitsCode = 0;
            string errorMessage = "";
            // Register 1003's values are decoded below as dates and decide which years get rows;
            // the other registers are then read for those years.
            bool valueRead = clsMain.GetHistYearData(1003, fromYear, numberOfValues, RegisterValues, out unitsCode, out errorMessage);
            numberOfValues = (byte)RegisterValues.Count;
            lastFoundYear = fromYear;
            lastFoundYear += (ushort)(RegisterValues.Count-1);
            // No values at all sets bDone, which ends the loop in ReadData.
            if (RegisterValues.Count == 0)
            {
                bDone = true;
            }

            if (valueRead)
            {
                for (int count = 0; count < numberOfValues; count++)
                {
                    double registerValue = RegisterValues[count];
                    // A zero marks the end of logged years; setting numberOfValues to count also
                    // ends this loop, so values after the first zero are ignored.
                    if (registerValue != 0)
                    {
                        // A value of 150630 decodes as year 2000 + 15 = 2015, month 630 / 100 = 6,
                        // day 30.
                        int year = 2000 + Convert.ToInt32(registerValue) / 10000;
                        int month = (Convert.ToInt32(registerValue) % 10000) / 100;
                        int day = Convert.ToInt32(registerValue) % 100;
                        DateTime newDate = new DateTime(year, month, day);
                        YearLogDataSet.RegisterRow newRow;
                        lock (registersTempLock)
                        {
                            newRow = Registers_Temp.NewRegisterRow();
                            // The Id is the year offset, not the calendar year.
                            newRow.Id = fromYear + count;
                            newRow.Date = newDate;
                            Registers_Temp.AddRegisterRow(newRow);
                        }
                        rowArray.Add(newRow);
                    }
                    else
                    {
                        lastFoundYear = fromYear;
                        lastFoundYear += (ushort)count;
                        numberOfValues = (byte)count;
                        bDone = true;
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
            
                

            if (!bConnectionLost)
			{
				if (rowArray.Count > 0)
				{
					for (int count = 0; count < listRegisterName1.Count; count++)
					{
						// Each register gets the same year range as the date register, and a
						// failed request skips the remaining registers.
						if (!bConnectionLost) ReadYearRegister(listRegisterId[count], listRegisterName1[count], listRegisterType[count], rowArray, fromYear, numberOfValues);
					}
				}
				else
				{
                    // The no-data message is only shown for the first batch of a read.
                    if (!dataFoundInPreviousRead)
                    {
                        Common.FrmMessageBox frmMessageBox = new Common.FrmMessageBox(
                            LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedYears);
                        frmMessageBox.ShowDialog();
                    }
				}
			}

        }
        #endregion
        #region ReadYearRegister
        /// <summary>
        /// Requests one register for the batch's years, records its unit code, and writes each
        /// converted value into the row with the same index in rowArray.
        /// </summary>
        private void ReadYearRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<YearLogDataSet.RegisterRow> rowArray, ushort fromYear, ushort numberOfYears)
		{
			byte unitsCode = 0;
			string errorMessage = "";
            List<double> values = new List<double>();
            bool valueRead = clsMain.GetHistYearData(RegisterId, fromYear, (byte)numberOfYears, values, out unitsCode, out errorMessage);
            if (valueRead)
            {
                // The rows belong to Registers_Temp, which UpdateData copies on the UI thread, so
                // they are written under the same lock.
                lock (registersTempLock)
                if (values.Count > 0)
                {
                    // The unit code is kept per register, and each batch overwrites the code
                    // stored by the previous one.
                    m_YLDS.RegisterUnit[0][RegisterName1] = unitsCode;
                    for (byte count = 0; count < values.Count; count++)
                    {
                        YearLogDataSet.RegisterRow row = rowArray[count];
                        decimal val = (decimal)values[count];
                        // GetRegisterValue turns the raw value into the stored form using the unit
                        // code and register type.
                        row[RegisterName1] = Common.clsUtils.GetRegisterValue(val, unitsCode, RegisterType);
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }
        #endregion
        #endregion
        #region IsAnyRCBChecked
        private bool IsAnyRCBChecked()
		{
			return Common.clsCommon.IsAnyRCBChecked(wrapPanel);
		}
        #endregion
        #region SelectAll
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
        	Common.clsCommon.SelectAll(wrapPanel);
        }
        #endregion
        #region SelectNone
        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
        	Common.clsCommon.SelectNone(wrapPanel);
        }
        #endregion

		#region Save/Load
		/// <summary>
		/// Passes the current dataset and its row count to the shared save helper, which also
		/// receives the Save button.
		/// </summary>
		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
            Common.clsCommon.SaveData(m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort +" "+ Common.Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog");
		}


		private void btnLoad_Click(object sender, RoutedEventArgs e)
		{
            
			// On a successful load the headers get units from the loaded RegisterUnit row and the
			// grid is rebound to the loaded data.
			if (Common.clsCommon.LoadData(ucData, m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog"))
			{
				Progress = 0;
                UpdateUnits();
                UpdateUCData();
			}
		}

		#endregion
	}
}
