/*
 * Reads a meter's daily log over a chosen day range and shows it in a grid, with each check box in
 * wrapPanel selecting one register column. A click on Read turns the picked dates into day offsets
 * before today, resets the data set, and starts ReadData on a background thread. That thread asks
 * for the dates in sets of up to 16 days, then reads each selected register for those days into
 * Registers_Temp. A 500 ms dispatcher timer on the UI thread polls flags set by that thread,
 * copies new rows into m_DLDS under registersTempLock, adds units to the headers, and re-enables
 * the buttons when reading ends. Save and Load hand m_DLDS to shared helpers, and the register
 * selection is kept in the application settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;
using System.Linq;

namespace LogView.READyGateway
{
    /// <summary>
    /// Interaction logic for FrmDayLogger.xaml
    /// </summary>
    public partial class FrmDayLogger : UserControl
    {
        /// <summary>
        /// Start and end of the range as days before today. btnRead_Click swaps them so day1 is
        /// never above day2, and ReadData copies them into ushort locals.
        /// </summary>
        private int day1, day2;

        /// <summary>
        /// Parallel lists built by SaveRegisters, with one entry per checked register in wrapPanel
        /// order. ReadSetOfDays walks them with a shared index.
        /// </summary>
        List<string> listRegisterName1;
        List<ushort> listRegisterId;
        List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Rows written by the read thread, which the UI thread copies into m_DLDS. The table is
        /// replaced on every Read.
        /// </summary>
        public DayLogDataSet.RegisterDataTable Registers_Temp = new DayLogDataSet.RegisterDataTable();
        /// <summary>
        /// Guards the Registers_Temp rows and the unit row of m_DLDS.RegisterUnit, which both the
        /// read thread and the UI thread touch.
        /// </summary>
        private readonly object registersTempLock = new object();

        /// <summary>
        /// Data set bound to the grid and passed to Save and Load. RegisterUnit row 0 holds one
        /// unit byte per register name.
        /// </summary>
        public DayLogDataSet m_DLDS = new DayLogDataSet();
        /// <summary>
        /// Set by the read thread whenever a meter or gateway request fails. Each read step checks
        /// it and stops.
        /// </summary>
        bool bConnectionLost = false;

        /// <summary>
        /// Header texts by column index. headerListWithUnits starts as a copy of headerList, and
        /// UpdateUnits appends a unit to its entries.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        public FrmDayLogger()
        {
            InitializeComponent();

            imgReading.Visibility = Visibility.Hidden;

            // Run directly from the constructor. The date fields it reads are already set, because
            // field initializers run before the constructor body.
            UserControl_Loaded();

            LocalizeMe();
        }

        /// <summary>
        /// Sets captions and tooltips from the current language and appends the column headers.
        /// UpdateUnits indexes both header lists by each check box's ColumnNumber, so the order of
        /// the Add calls here must match those numbers.
        /// </summary>
        public void LocalizeMe()
        {
            dtpFrom.ToolTip = LogView.Common.Language.Language.Default.From;
            dtpTo.ToolTip = LogView.Common.Language.Language.Default.To;

            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);

            rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
            headerList.Add(LogView.Common.Language.Language.Default.V1);

            rcbV1R.Caption = LogView.Common.Language.Language.Default.V1Reverse;
            headerList.Add(LogView.Common.Language.Language.Default.V1Reverse);

            rcbMaxFlow1Day.Caption = LogView.Common.Language.Language.Default.Flow1Max;
            headerList.Add(LogView.Common.Language.Language.Default.Flow1Max);
            
            rcbHourCounter.Caption = LogView.Common.Language.Language.Default.HourCounter;
            headerList.Add(LogView.Common.Language.Language.Default.HourCounter);

            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);

            // Copying the plain headers gives the grid headers before any units are known.
            foreach (string s in headerList)
            {
                headerListWithUnits.Add(s);
            }
        }

        /// <summary>
        /// Limits both pickers to the allowed range, preselects yesterday in both, and restores
        /// which register boxes were checked.
        /// </summary>
        private void UserControl_Loaded()
        {
            dtpFrom.DisplayDateStart = DisplayDateStart;
            dtpFrom.DisplayDateEnd = this.DisplayDateEnd;
            dtpFrom.SelectedDate = DisplayDateEnd;

            dtpTo.DisplayDateStart = DisplayDateStart;
            dtpTo.DisplayDateEnd = this.DisplayDateEnd;
            dtpTo.SelectedDate = DisplayDateEnd;

            clsCommon.RestoreCmbSettings(Properties.Settings.Default.READyGatewayCmbDays, wrapPanel);
        }

        /// <summary>
        /// Stores the check box states. btnRead_Click also calls it, so a selection is kept even
        /// when the control is never unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.READyGatewayCmbDays = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Forwards to the shared progress bar of clsMain. ReadData sets it from the read thread.
        /// </summary>
        int Progress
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

        int ProgressMax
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

        /// <summary>
        /// Checks the selection, offers to save the current data, converts the dates into day
        /// offsets, resets the data and starts the read thread. Results arrive later through
        /// updateTimer_Tick.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox dlg = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                dlg.ShowDialog();
                return;
            }

            // When Save is enabled, the user is asked whether to save before the data is replaced.
            // The button is disabled first, so the prompt does not come back on the next Read.
            if (btnSave.IsEnabled)
            {
                btnSave.IsEnabled = false;
                FrmMessageBox dlg = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                bool? dialogResult = dlg.ShowDialog();
                if (dialogResult == true)
                {
                    btnSave_Click(null, null);
                }
            }

            // The timer is created once and reused on later reads.
            if (updateTimer == null)
            {
                updateTimer = new System.Windows.Threading.DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }

            updateTimer.Start();

            this.Cursor = System.Windows.Input.Cursors.Wait;

            // Offsets count whole days back from today, with yesterday as the fallback. Example:
            // From ten days ago and To yesterday give day1 10 and day2 1, which the swap turns
            // into 1 and 10.
            day1 = Math.Abs((DateTime.Today - (dtpFrom.SelectedDate ?? DisplayDateEnd)).Days);
            day2 = Math.Abs((DateTime.Today - (dtpTo.SelectedDate ?? DisplayDateEnd)).Days);
            if (day1 > day2)
            {
                int temp = day1;
                day1 = day2;
                day2 = temp;
            }

            // Order matters. SaveRegisters adds its RegisterInUse row to the new m_DLDS, so it
            // must follow InitializeData, and UpdateUCData then binds the grid to the empty
            // tables.
            InitializeData();

            SaveRegisters();

            UpdateUCData();

            // A new thread starts only when none exists or the previous one has stopped. ReadData
            // shows FrmMessageBox dialogs on this thread, so the thread is created as STA, as WPF
            // UI requires.
            if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                imgReading.Visibility = Visibility.Visible;
                backgroundThread = new Thread(ReadData);
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }

            //store register selection
            UserControl_Unloaded(null, null);

            //reset cursor defaults
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private System.Windows.Threading.DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;

        /// <summary>
        /// Set by ReadData after a complete read, so that the timer enables Save on the UI thread.
        /// </summary>
        private bool blnEnableSaveButton = false;

        private bool blnFinishedReading = false; // this is a flag which is set when background thread completes
        private bool UpdateDataGrid = false; // this is a flag which is set when background thread reads more data, and reset when UpdateData completes
        /// <summary>
        /// Number of Registers_Temp rows that are complete. ReadData sets it only after a set of
        /// days and all its registers are read, so UpdateData never copies half-filled rows.
        /// </summary>
        private int updatedCount = 0;
        /// <summary>
        /// Runs every 500 ms on the UI thread while reading. The finishing tick still calls
        /// UpdateData first, so the last rows are copied before the timer stops and the buttons
        /// return.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }

            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();

                this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = true;
                imgReading.Visibility = System.Windows.Visibility.Hidden;
                Progress = 0;
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                this.btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies rows from the current grid count up to updatedCount. Example: 16 rows shown and
        /// updatedCount 32 copies rows 16 to 31. Units are added to the headers on the first batch,
        /// while the grid is still empty, because ReadDayRegister has stored them by then.
        /// </summary>
        private void UpdateData()
        {
            int dataTableCount = m_DLDS.Register.Count;

            if (updatedCount > dataTableCount)
            {
                if (dataTableCount == 0)
                {
                    lock (registersTempLock)
                        UpdateUnits();
                }
                
                lock (registersTempLock)
                for (int i = dataTableCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        DayLogDataSet.RegisterRow row = m_DLDS.Register.NewRegisterRow();
                        // Info is converted through clsUtils.MAG8000Info after the copy, as
                        // UpdateLanguage does for loaded data.
                        row.ItemArray = Registers_Temp[i].ItemArray;
                        row.Info = clsUtils.MAG8000Info(row.Info);
                        m_DLDS.Register.AddRegisterRow(row);

                        // Rebinding after the first row refreshes the headers and visibility with
                        // the units just added.
                        if (m_DLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }

                this.ucData.SerialNo = m_DLDS.SerialNo.GetSerialNo();
            }
        }

        /// <summary>
        /// Creates fresh tables for each read. The single RegisterUnit row added here is the row 0
        /// that ReadDayRegister and UpdateUnits use.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new DayLogDataSet.RegisterDataTable();
            m_DLDS = new DayLogDataSet();

            DayLogDataSet.RegisterUnitRow newRegisterUnitRow = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(newRegisterUnitRow);

            this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Adds a RegisterInUse row with one true or false per check box, keyed by RegisterName1,
        /// which the grid receives as ItemsSelection. Checked boxes also fill the three parallel
        /// lists. Must run after InitializeData.
        /// </summary>
        private void SaveRegisters()
        {
            DayLogDataSet.RegisterInUseRow newRegisterInUseRow = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(newRegisterInUseRow);
            
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();
            foreach (object child in wrapPanel.Children)
            {
                if (child != null)
                {
                    if (child is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)child).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)child).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)child).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)child).RegisterType);
                            newRegisterInUseRow[((UCRegisterCheckBox)child).RegisterName1] = true;
                        }
                        else
                        {
                            newRegisterInUseRow[((UCRegisterCheckBox)child).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to the current m_DLDS tables and headers. It is called again after a load
        /// and after the first copied row.
        /// </summary>
        private void UpdateUCData()
        {
            this.ucData.ItemsSource = this.m_DLDS.Register.AsDataView();
            this.ucData.ItemsSelection = this.m_DLDS.RegisterInUse.AsDataView();
            this.ucData.SerialNo = this.m_DLDS.SerialNo.GetSerialNo();
            this.ucData.HeaderList = headerListWithUnits;
            // Short date format for both date columns, since ReadSetOfDays builds each date from
            // year, month and day only.
            this.ucData.DateStringFormat = "d";
            this.ucData.DateTimeStringFormat = "d";
            this.ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Appends each register's unit to its header, using the unit byte stored under the
        /// register's name in RegisterUnit row 0. Any exception from the lookup, the cast or the
        /// column index is swallowed, which leaves that header as it was.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object child in wrapPanel.Children)
            {
                if (child != null)
                {
                    if (child is UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)child).ColumnNumber;
                            string registerName1 = ((UCRegisterCheckBox)child).RegisterName1;
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_DLDS.RegisterUnit[0][registerName1]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the read thread. It reads the serial number, then calls ReadSetOfDays again and
        /// again, moving day1 past the last day found. It stops when a set reaches an end of the
        /// range, a zero date ends the data, or a request fails. Each pass publishes its rows to
        /// the timer through updatedCount and UpdateDataGrid.
        /// </summary>
        void ReadData()
        {
            // From here on, these locals shadow the fields.
            ushort day1 = (ushort)this.day1;
            ushort day2 = (ushort)this.day2;
            bConnectionLost = false;
            Progress = 0;

            // A failed serial number read sets bConnectionLost, which shows the lost-connection
            // message and ends the read before any day is read.
            ReadSerialNo(ref bConnectionLost);

            if (bConnectionLost)
            {
                FrmMessageBox dlg = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                dlg.ShowDialog();

                blnFinishedReading = true;

                return;
            }

            // Example: day1 1 and day2 40 give 40 days. The passes cover 1 to 16, 17 to 32 and 33
            // to 40, and the third stops because lastFoundDay equals day2.
            int nrOfDays = day2 - day1 + 1;
            int tempDay = day1;
            ProgressMax = nrOfDays;
            ushort lastFoundDay = 0;
            var done = false;
            bool dataFoundInPreviousRead = false;

            while (!done && !bConnectionLost)
            {
                ReadSetOfDays(day1, day2, ref lastFoundDay, ref done, dataFoundInPreviousRead);
                this.updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // lastFoundDay also equals day1 when a set returned at most one date or its first
                // date was zero, so the loop ends there as well.
                if (day1 == lastFoundDay || day2 == lastFoundDay)
                {
                    blnFinishedReading = true;
                    done = true;
                }
                else
                {
                    day1 = lastFoundDay;
                    day1 = ++day1;
                }

                try
                {
                    // Days covered since the start; in the example it reads 16 and then 32 after
                    // the first two passes. If setting it throws, the bar is set to full instead.
                    Progress = (int)day1 - tempDay;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox dlg = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    dlg.ShowDialog();

                    blnFinishedReading = true;

                    return;
                }

                // From the second pass on, an empty set ends the read without the no-data message.
                dataFoundInPreviousRead = true;
            }

            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// A failed serial number request marks the connection as lost. The returned value is
        /// stored either way.
        /// </summary>
        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string serialNo;
            bConnectionLost = !clsMain.ReadSerialNo(clsMain.enumDestinationAddress.Meter, out serialNo);
            m_DLDS.SerialNo.SetSerialNo(serialNo);
        }

        /// <summary>
        /// Reads up to 16 day dates starting at fromDay and adds one Registers_Temp row per nonzero
        /// date, with Id set to its day offset. It then fills those rows with each selected
        /// register. lastFoundDay ends as the last offset that returned a date.
        /// </summary>
        private void ReadSetOfDays(ushort fromDay, ushort endDay, ref ushort lastFoundDay, ref bool bDone, bool dataFoundInPreviousRead)
        {
            byte cntDays = (byte)Math.Min(16, endDay - fromDay + 1);
            List<double> dataArray = new List<double>();

            List<DayLogDataSet.RegisterRow> rowArray = new List<DayLogDataSet.RegisterRow>();

            string info = "";
            byte unitAndDecimal = 0;
            DayLogDataSet.RegisterRow newRegisterRow;
            DateTime dateCell;
            int year, month, day;

            bool ret = clsMain.GetHistDayData(clsMain.enumDestinationAddress.Meter, (ushort)1003, fromDay, cntDays, dataArray, out unitAndDecimal, out info);
            // Keeps only as many days as the meter returned. Example: 16 asked and 10 returned
            // gives lastFoundDay of fromDay plus 9.
            cntDays = (byte)dataArray.Count;
            lastFoundDay = fromDay;
            lastFoundDay += (ushort)Math.Max(0, dataArray.Count - 1);
            if (ret)
            {
                for (int i = 0; i < cntDays; i++)
                {
                    var temp = dataArray[i];
                    // A date value holds the day in its last two decimal digits, the month in the
                    // two before them, and the years after 2000 above that.
                    if (temp != 0)
                    {
                        year = 2000 + Convert.ToInt32(temp) / 10000;
                        month = Convert.ToInt32(temp) % 10000 / 100;
                        day = Convert.ToInt32(temp) % 100;

                        dateCell = new DateTime(year, month, day);

                        // The lock is needed because the timer may be copying rows from the same
                        // table.
                        lock (registersTempLock)
                        {
                            newRegisterRow = Registers_Temp.NewRegisterRow();
                            newRegisterRow.Id = fromDay + i;
                            newRegisterRow.Date = dateCell;

                            Registers_Temp.AddRegisterRow(newRegisterRow);
                        }
                        rowArray.Add(newRegisterRow);
                    }
                    else
                    {
                        // A zero date ends the data, and the range shrinks to the days before it.
                        // Setting cntDays to i also ends the loop, so later entries are skipped.
                        lastFoundDay = fromDay;
                        lastFoundDay += (ushort)i;
                        cntDays = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }

            //only now do tasks if connection wasn't lost
            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Register reads stop as soon as one fails.
                    for (int j = 0; j < listRegisterName1.Count; j++)
                    {
                        if (!bConnectionLost)
                            ReadDayRegister(listRegisterId[j], listRegisterName1[j], listRegisterType[j], rowArray, fromDay, cntDays);
                    }
                }
                else
                { //does not display error message if a data was found in previous read 
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox dlg = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedDays);
                        dlg.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads numberOfDays values of one register starting at fromDay. Each value is written
        /// into the matching row of rowArray, in the column named RegisterName1.
        /// </summary>
        void ReadDayRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<DayLogDataSet.RegisterRow> rowArray, ushort fromDay, ushort numberOfDays)
        {
            byte unittAndDecimal = 0;
            string info = "";
            List<double> dataArray = new List<double>();

            bool ret;

            // Names that start with gateway, in any letter case, are read from the gateway; all
            // others are read from the meter.
            if (RegisterName1.ToLower().StartsWith("gateway"))
            {
                ret = clsMain.GetHistDayData(clsMain.enumDestinationAddress.Gateway, RegisterId, fromDay, (byte)numberOfDays, dataArray, out unittAndDecimal, out info);
            }
            else
            {
                ret = clsMain.GetHistDayData(clsMain.enumDestinationAddress.Meter, RegisterId, fromDay, (byte)numberOfDays, dataArray, out unittAndDecimal, out info);
            }

            if (ret)
            {
                if (dataArray.Count > 0)
                {
                    // The unit byte is stored by register name for UpdateUnits, and each set
                    // overwrites the previous one.
                    lock (registersTempLock)
                        m_DLDS.RegisterUnit[0][RegisterName1] = unittAndDecimal;

                    for (byte i = 0; i < dataArray.Count; i++)
                    {
                        DayLogDataSet.RegisterRow row = rowArray[i];
                        // Value i goes into row i, so the register's days line up with the dates
                        // that ReadSetOfDays read for the same fromDay.
                        decimal regValue = (decimal)dataArray[i];
                        lock (registersTempLock)
                            row[RegisterName1] = clsUtils.GetRegisterValue(regValue, unittAndDecimal, RegisterType);
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }


        /// <summary>
        /// Clamps the From picker to the range between DisplayDateStart and DisplayDateEnd.
        /// </summary>
        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpFrom.SelectedDate > DisplayDateEnd)
            {
                dtpFrom.SelectedDate = DisplayDateEnd;
            }
            if (dtpFrom.SelectedDate < DisplayDateStart)
            {
                dtpFrom.SelectedDate = DisplayDateStart;
            }
        }

        private void dtpTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpTo.SelectedDate > DisplayDateEnd)
            {
                dtpTo.SelectedDate = DisplayDateEnd;
            }
            if (dtpTo.SelectedDate < DisplayDateStart)
            {
                dtpTo.SelectedDate = DisplayDateStart;
            }
        }

        #region Date

        /// <summary>
        /// The selectable range runs from 460 days ago to yesterday, so day offsets run from 1 to
        /// 460. Both ends are fixed when the control is created.
        /// </summary>
        DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        DateTime DisplayDateStart = DateTime.Today.AddDays(-460);
        #endregion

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

        /// <summary>
        /// Passes the data set, its row count, the Save button and the file naming texts to
        /// clsCommon.SaveData.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_DLDS, clsMain.DataDir, this.btnSave, this.m_DLDS.Register.Rows.Count, 
                clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog");
        }

        /// <summary>
        /// After a successful load, the header units and Info texts are rebuilt from m_DLDS before
        /// the grid is rebound.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(this.ucData, m_DLDS, clsMain.DataDir, btnSave, this.m_DLDS.Register.Rows.Count,
                clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts each row's Info with clsUtils.MAG8000Info. A row where this throws keeps its
        /// text.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (DayLogDataSet.RegisterRow row in m_DLDS.Register)
            {
                try
                {
                    row.Info = clsUtils.MAG8000Info(row.Info);
                }
                catch
                {
                }
            }
        }
    }
}
