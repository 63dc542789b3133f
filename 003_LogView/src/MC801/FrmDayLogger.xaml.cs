/*
 * Reads a meter's daily history for a chosen range of past days and selected registers, shows it
 * in a grid, and saves or loads it. A read click resets the dataset, records which checkboxes are
 * ticked and starts ReadData on a background thread. ReadData fetches the range in batches of up
 * to 16 days through ReadSetOfDays, which reads the dates first and then calls ReadDayRegister
 * once per ticked register, filling a staging table under registersLock. A DispatcherTimer on the
 * UI thread polls flags set by that thread, copies new staging rows into the displayed dataset,
 * and restores the buttons when reading ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LogView.Common;
using LogView.Common.Language;
using LogView.Properties;
using LogView.Templates;
using Microsoft.Win32;

namespace LogView.MC801
{
    /// <summary>
    /// Interaction logic for FrmDayLogger.xaml
    /// </summary>
    public partial class FrmDayLogger : UserControl
    {
        /// <summary>
        /// Staging table written by the reader thread; rows reach m_DLDS only through UpdateData,
        /// and both sides touch it inside registersLock.
        /// </summary>
        public DayLogDataSet.RegisterDataTable Registers_Temp = new DayLogDataSet.RegisterDataTable();
        /// <summary>
        /// Dataset bound to ucData and passed to save and load; replaced by each read in
        /// InitializeData, so the grid must be rebound afterwards.
        /// </summary>
        public DayLogDataSet m_DLDS = new DayLogDataSet();
        /// <summary>
        /// Shared by ReadData, ReadSetOfDays and ReadDayRegister; any failed meter call sets it and
        /// ends the read loop.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Same captions as headerList, with a unit appended by UpdateUnits once units are known;
        /// this is the list handed to the grid.
        /// </summary>
        private readonly List<string> headerListWithUnits = new List<string> { };
        private readonly List<string> headerList = new List<string> { };
        /// <summary>
        /// Both limits are fixed when the control is built: the newest selectable day is yesterday
        /// and the oldest is 460 days back.
        /// </summary>
        private readonly DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        private readonly DateTime DisplayDateStart = DateTime.Today.AddDays(-460);
        /// <summary>
        /// Days counted back from today (yesterday = 1); day1 is kept at or below day2, so day1 is
        /// the newest day of the range.
        /// </summary>
        private int day1;
        private int day2;
        private System.Windows.Threading.DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        /// <summary>
        /// Set by the reader thread after each batch and cleared by the timer, which then copies
        /// rows up to updatedCount.
        /// </summary>
        private bool UpdateDataGrid = false;
        private int updatedCount = 0;
        /// <summary>
        /// Names and ids of the ticked registers, at matching indexes, read in this order by
        /// ReadSetOfDays.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        /// <summary>
        /// Guards Registers_Temp and the unit row of m_DLDS, which the reader thread and the UI
        /// timer both use.
        /// </summary>
        private readonly object registersLock = new object();

        /// <summary>
        /// Constructor for FrmDayLogger class
        /// </summary>
        public FrmDayLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;

            // Called directly rather than from a Loaded event, so the date limits and saved
            // checkbox states are set before LocalizeMe runs.
            UserControl_Loaded();

            LocalizeMe();
        }

        public void LocalizeMe()
        {
            dtpFrom.ToolTip = LogView.Common.Language.Language.Default.From;
            dtpTo.ToolTip = LogView.Common.Language.Language.Default.To;
            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // headerList holds Id, Date and then one caption per register checkbox; UpdateUnits
            // uses each checkbox's ColumnNumber as an index into it. Each call of LocalizeMe
            // appends to both lists, so it relies on running only once.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);

            rcbE1.Caption = LogView.Common.Language.Language.Default.E1;
            headerList.Add(LogView.Common.Language.Language.Default.E1);
            rcbE2.Caption = LogView.Common.Language.Language.Default.E2;
            headerList.Add(LogView.Common.Language.Language.Default.E2);
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3;
            headerList.Add(LogView.Common.Language.Language.Default.E3);
            rcbE4.Caption = LogView.Common.Language.Language.Default.E4;
            headerList.Add(LogView.Common.Language.Language.Default.E4);
            rcbE5.Caption = LogView.Common.Language.Language.Default.E5;
            headerList.Add(LogView.Common.Language.Language.Default.E5);
            rcbE6.Caption = LogView.Common.Language.Language.Default.E6;
            headerList.Add(LogView.Common.Language.Language.Default.E6);
            rcbE7.Caption = LogView.Common.Language.Language.Default.E7;
            headerList.Add(LogView.Common.Language.Language.Default.E7);
            rcbE8.Caption = LogView.Common.Language.Language.Default.E8;
            headerList.Add(LogView.Common.Language.Language.Default.E8);
            rcbE9.Caption = LogView.Common.Language.Language.Default.E9;
            headerList.Add(LogView.Common.Language.Language.Default.E9);
            rcbT1Avr.Caption = LogView.Common.Language.Language.Default.T1Avg;
            headerList.Add(LogView.Common.Language.Language.Default.T1Avg);
            rcbT2Avr.Caption = LogView.Common.Language.Language.Default.T2Avg;
            headerList.Add(LogView.Common.Language.Language.Default.T2Avg);
            rcbT3Avr.Caption = LogView.Common.Language.Language.Default.T3Avg;
            headerList.Add(LogView.Common.Language.Language.Default.T3Avg);
            rcbP1Avr.Caption = LogView.Common.Language.Language.Default.P1Avg;
            headerList.Add(LogView.Common.Language.Language.Default.P1Avg);
            rcbP2Avr.Caption = LogView.Common.Language.Language.Default.P2Avg;
            headerList.Add(LogView.Common.Language.Language.Default.P2Avg);
            rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
            headerList.Add(LogView.Common.Language.Language.Default.V1);
            rcbV2.Caption = LogView.Common.Language.Language.Default.V2;
            headerList.Add(LogView.Common.Language.Language.Default.V2);
            rcbINA.Caption = LogView.Common.Language.Language.Default.InputA;
            headerList.Add(LogView.Common.Language.Language.Default.InputA);
            rcbINB.Caption = LogView.Common.Language.Language.Default.InputB;
            headerList.Add(LogView.Common.Language.Language.Default.InputB);
            rcbM1.Caption = LogView.Common.Language.Language.Default.M1;
            headerList.Add(LogView.Common.Language.Language.Default.M1);
            rcbM2.Caption = LogView.Common.Language.Language.Default.M2;
            headerList.Add(LogView.Common.Language.Language.Default.M2);
            rcbINFO.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);

            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }

        }

        private void UserControl_Loaded()
        {
            dtpFrom.DisplayDateStart = DisplayDateStart;
            dtpFrom.DisplayDateEnd = DisplayDateEnd;
            dtpFrom.SelectedDate = DisplayDateEnd;
            dtpTo.DisplayDateStart = DisplayDateStart;
            dtpTo.DisplayDateEnd = DisplayDateEnd;
            dtpTo.SelectedDate = DisplayDateEnd;
            // Restores which register checkboxes were ticked, from the settings saved by
            // UserControl_Unloaded.
            clsCommon.RestoreCmbSettings(Settings.Default.MC801CmbDays, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Also called after each read click, so the tick state is stored even if the control
            // is never unloaded.
            Settings.Default.MC801CmbDays = clsCommon.GetCmbSettings(wrapPanel);
            Settings.Default.Save();
        }


        /// <summary>
        /// Gets or sets the value of the main progress bar
        /// </summary>
        private int Progress
        {
            get { return clsMain.Instance().ProgressBar; }
            set { clsMain.Instance().ProgressBar = value; }
        }


        /// <summary>
        /// Gets or sets the max value of the main progress bar
        /// </summary>
        private int ProgressMax
        {
            get { return clsMain.Instance().ProgressBarMax; }
            set { clsMain.Instance().ProgressBarMax = value; }
        }




        /// <summary>
        /// Event handler for the read button.
        /// Starts the background thread that reads the data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blnFinishedReading = false;

                // Nothing is reset or started when no register is ticked.
                if (!IsAnyRCBChecked())
                {
                    FrmMessageBox Msg = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                    Msg.ShowDialog();
                    return;
                }

                // Save is enabled only while unsaved read data exists; the user may save it before
                // InitializeData discards it.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox Msg = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? ret = Msg.ShowDialog();
                    if (ret == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                // The timer is created once and restarted on later reads; 5,000,000 ticks of 100
                // ns give a half-second poll.
                if (updateTimer == null)
                {
                    updateTimer = new System.Windows.Threading.DispatcherTimer();
                    updateTimer.Tick += updateTimer_Tick;
                    updateTimer.Interval = new TimeSpan(5000000);
                }
                updateTimer.Start();

                this.Cursor = Cursors.Wait;

                // An empty picker counts as yesterday. Example: from = 10 days ago and to = 3 days
                // ago give day1 = 10 and day2 = 3, which the swap below turns into 3 and 10.
                this.day1 = Math.Abs((System.DateTime.Today - (dtpFrom.SelectedDate ?? DisplayDateEnd)).Days);
                this.day2 = Math.Abs((System.DateTime.Today - (dtpTo.SelectedDate ?? DisplayDateEnd)).Days);

                //Day 1 is always lower then Day 2
                if (day1 > day2)
                {
                    int temp = this.day1;
                    this.day1 = day2;
                    this.day2 = temp;
                }

                // Order matters: InitializeData makes the new dataset, SaveRegisters fills the
                // register lists the thread reads, and UpdateUCData binds the still-empty tables
                // to the grid.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                // A new thread starts only when none exists or the last one has stopped.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new Thread(ReadData);
                    // The thread shows FrmMessageBox dialogs itself, and WPF requires an STA
                    // thread for UI objects.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }

                UserControl_Unloaded(null, null);

                this.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // The final pass also runs UpdateData when reading has finished, so rows from the last
            // batch are copied before the timer stops.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies staging rows with indexes from the current grid row count up to updatedCount.
        /// Example: with 16 rows shown and updatedCount 32, rows 16 to 31 are copied. Each copy is
        /// taken under the lock, and the INFO code is turned into text on the way.
        /// </summary>
        private void UpdateData()
        {
            int registerCount = m_DLDS.Register.Count;
            if (updatedCount > registerCount)
            {
                //if this is the first time some data has been read update the Units
                if (registerCount == 0)
                {
                    lock (registersLock)
                    {
                        UpdateUnits();
                    }
                }

                for (int index = registerCount; index < updatedCount; index++)
                {
                    object[] items = null;
                    lock (registersLock)
                    {
                        if (Registers_Temp.Count > index)
                        {
                            items = Registers_Temp[index].ItemArray;
                        }
                    }
                    if (items != null)
                    {
                        DayLogDataSet.RegisterRow newRow = m_DLDS.Register.NewRegisterRow();
                        newRow.ItemArray = items;
                        newRow.INFO = clsUtils.InfoCodeToString(newRow.INFO);
                        m_DLDS.Register.AddRegisterRow(newRow);

                        // Rebinding after the first row lets the grid pick up the headers with
                        // units that UpdateUnits has just built.
                        if (m_DLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }

                ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Starts a read with empty tables and disables the read and selection buttons until the
        /// timer sees the read finish.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new DayLogDataSet.RegisterDataTable();
            m_DLDS = new DayLogDataSet();
            m_DLDS.Register.Clear();
            // One unit row is added here; ReadDayRegister and UpdateUnits always address it as
            // RegisterUnit[0].
            DayLogDataSet.RegisterUnitRow newRow = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(newRow);

            btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = btnRead.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Adds a single RegisterInUse row with one true or false column per checkbox, and builds
        /// the name and id lists for the reader thread.
        /// </summary>
        private void SaveRegisters()
        {
            DayLogDataSet.RegisterInUseRow row = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(row);

            this.listRegisterName1 = new List<string> { };
            this.listRegisterId = new List<ushort> { };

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
                            row[((UCRegisterCheckBox)child).RegisterName1] = true;
                        }
                        else
                        {
                            row[((UCRegisterCheckBox)child).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = m_DLDS.Register.AsDataView();
            ucData.ItemsSelection = m_DLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = this.headerListWithUnits;
            // "d" is the short date pattern, so dates show without a time part.
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Rebuilds each checkbox's header as caption, a space and the unit text for that register.
        /// A register whose unit column was never filled fails the byte cast and is skipped,
        /// keeping its plain caption.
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
                            int index = ((UCRegisterCheckBox)child).ColumnNumber;
                            string regName = ((UCRegisterCheckBox)child).RegisterName1;
                            headerListWithUnits[index] = headerList[index] + " " + clsUtils.UnitsForRegisters2((byte)m_DLDS.RegisterUnit[0][regName]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. It reads the customer number, then asks for batches from
        /// fromDay forward until a batch ends on the first or last day of the range or a call
        /// fails. Example for days 1 to 40: batches 1–16 and 17–32, then 33–40, which ends on
        /// endDay.
        /// </summary>
        private void ReadData()
        {
            ushort fromDay = (ushort)day1;
            ushort endDay = (ushort)day2;
            bConnectionLost = false;
            Progress = 0;
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox Msg = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                Msg.ShowDialog();
                blnFinishedReading = true;
                return;
            }
            // The progress bar counts days in the range; after each batch it shows how far fromDay
            // has moved from its start.
            int diff = endDay - fromDay + 1;
            int tempProgress = fromDay;
            ProgressMax = diff;
            ushort lastFoundDay = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;

            while (!bDone && !bConnectionLost)
            {
                ReadSetOfDays(fromDay, endDay, ref lastFoundDay, ref bDone, dataFoundInPreviousRead);
                // The count is published only after ReadSetOfDays has filled all register values
                // for the batch, so UpdateData never copies half-filled rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // A batch that returns a single day also ends the read, because fromDay then
                // equals lastFoundDay.
                if (fromDay == lastFoundDay || endDay == lastFoundDay)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    fromDay = lastFoundDay;
                    fromDay++;
                }

                try
                {
                    Progress = fromDay - tempProgress;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost == true)
                {
                    FrmMessageBox Msg = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    Msg.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
                // Later batches that find no days end quietly, without the no-data message.
                dataFoundInPreviousRead = true;
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string tempCustomerNo;
            // A failed customer number read counts as a lost connection. ReadData then shows the
            // lost-connection message and returns before the first batch.
            bConnectionLost = !clsMain.ReadCustomerNo(out tempCustomerNo);
            m_DLDS.CustomerNo.SetCustomerNo(tempCustomerNo);
        }

        /// <summary>
        /// Reads up to 16 days from fromDay under register id 1003 and turns each returned value
        /// into a date. Example: 240315 gives 2024-03-15. It adds one staging row per date, with Id
        /// set to the day index, and then reads every ticked register for the same days into those
        /// rows.
        /// </summary>
        private void ReadSetOfDays(ushort fromDay, ushort endDay, ref ushort lastFoundDay, ref bool bDone, bool dataFoundInPreviousRead)
        {
            List<double> dayHistory = new List<double> { };
            List<DayLogDataSet.RegisterRow> listRow = new List<DayLogDataSet.RegisterRow> { };
            byte noOfDays = (byte)Math.Min(16, endDay - fromDay + 1);
            bool bFoundData;
            string strErrorMessage = "";
            byte RegisterUnit = 0;
            bFoundData = clsMain.GetHistDayData(1003, fromDay, noOfDays, dayHistory, out RegisterUnit, out strErrorMessage);

            lastFoundDay = fromDay;
            // The count actually returned replaces the requested count and sets lastFoundDay; an
            // empty result ends the read.
            noOfDays = (byte)dayHistory.Count;
            lastFoundDay += (ushort)(dayHistory.Count - 1);
            if (dayHistory.Count == 0)
                bDone = true;

            if (bFoundData)
            {
                for (int i = 0; i < noOfDays; i++)
                {
                    double dateValue = dayHistory[i];
                    // A zero value marks a day with no log. It caps lastFoundDay and the number of
                    // days read per register at that position and ends the read.
                    if (dateValue != 0)
                    {
                        int year = 2000 + Convert.ToInt32(dateValue) / 10000;
                        int month = (Convert.ToInt32(dateValue) % 10000) / 100;
                        int day = Convert.ToInt32(dateValue) % 100;

                        DateTime date = new DateTime(year, month, day);

                        lock (registersLock)
                        {
                            DayLogDataSet.RegisterRow row = Registers_Temp.NewRegisterRow();
                            row.Id = fromDay + i;
                            row.Date = date;
                            Registers_Temp.AddRegisterRow(row);
                            listRow.Add(row);
                        }
                    }
                    else
                    {
                        lastFoundDay = fromDay;
                        lastFoundDay += (ushort)i;
                        noOfDays = (byte)i;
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
                if (listRow.Count > 0)
                {
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        // Register reads stop at the first failure, because ReadDayRegister sets
                        // bConnectionLost.
                        if (!bConnectionLost) ReadDayRegister(listRegisterId[i], listRegisterName1[i], listRow, fromDay, noOfDays);
                    }
                }
                else
                {
                    // The no-data message appears only on the first batch.
                    if (dataFoundInPreviousRead == false)
                    {
                        FrmMessageBox Msg = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedDays);
                        Msg.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one register for the same days as the date read and stores its unit in the shared
        /// unit row. Each value goes into the row at the same position in rowArray.
        /// </summary>
        private void ReadDayRegister(ushort RegisterId, string RegisterName1, List<DayLogDataSet.RegisterRow> rowArray, ushort fromDay, ushort numberOfDays)
        {
            byte unit = 0;
            string strErrorMessage = "";
            List<double> dayHistory = new List<double> { };
            bool bFoundData = clsMain.GetHistDayData(RegisterId, fromDay, (byte)numberOfDays, dayHistory, out unit, out strErrorMessage);

            if (bFoundData)
            {
                if (dayHistory.Count > 0)
                {
                    lock (registersLock)
                    {
                        m_DLDS.RegisterUnit[0][RegisterName1] = unit;
                    }

                    for (byte curDay = 0; curDay < dayHistory.Count; curDay++)
                    {
                        lock (registersLock)
                        {
                            rowArray[curDay][RegisterName1] = dayHistory[curDay];
                        }
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }

        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedDate here raises this handler again, and the clamped value then
            // passes both checks.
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
            // The current row count is passed with the dataset, the data folder and the save
            // button.
            clsCommon.SaveData(m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, the unit row and INFO codes come from the file, so headers
            // are rebuilt and the INFO codes are converted again before the grid is rebound.
            if (clsCommon.LoadData(ucData, m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog"))
            {
                Progress = 0;

                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts each row's INFO code through InfoCodeToString; a row whose conversion throws
        /// keeps its value and the loop goes on.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (DayLogDataSet.RegisterRow row in m_DLDS.Register)
            {
                try
                {
                    row.INFO = clsUtils.InfoCodeToString(row.INFO);
                }
                catch
                {
                }
            }
        }
    }
}
