/*
 * Reads a meter's daily log for a chosen range of days and chosen registers, shows it in a grid,
 * and saves or loads it. btnRead_Click turns the two picked dates into day offsets back from
 * today, builds fresh tables, records which register checkboxes are checked, starts a half-second
 * DispatcherTimer and runs ReadData on a background STA thread. ReadData fetches the customer
 * number, then reads batches of up to 16 days: first the date register, then each selected
 * register. It appends rows to Registers_Temp under dataLock and signals progress through shared
 * flags. Each timer tick copies finished rows into m_DLDS.Register on the UI thread and restores
 * the buttons when reading ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using LogView.Common;
using System.Diagnostics;
using System.Windows.Threading;
using LogView.Common.Language;
using System.Linq;

namespace LogView.MC402
{
    /// <summary>
    /// Interaction logic for FrmDayLogger.xaml
    /// </summary>
    public partial class FrmDayLogger : UserControl
    {
        /// <summary>
        /// Hides the reading indicator, sets the date range and restores saved checkbox settings,
        /// then applies localized texts and builds the header lists that the grid uses.
        /// </summary>
        public FrmDayLogger()
        {
            this.InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets tooltips, button texts and checkbox captions from the current language, and fills
        /// headerList in grid column order: Id, Date, then the ten register columns.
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

            // Position in this list is the grid column index: 0 is Id, 1 is Date, and 2 onward are
            // the registers, matched later by each checkbox's ColumnNumber.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbE1.Caption = LogView.Common.Language.Language.Default.E1; headerList.Add(LogView.Common.Language.Language.Default.E1);
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3; headerList.Add(LogView.Common.Language.Language.Default.E3);
            rcbE8.Caption = LogView.Common.Language.Language.Default.E8; headerList.Add(LogView.Common.Language.Language.Default.E8);
            rcbE9.Caption = LogView.Common.Language.Language.Default.E9; headerList.Add(LogView.Common.Language.Language.Default.E9);
            rcbT1.Caption = LogView.Common.Language.Language.Default.T1; headerList.Add(LogView.Common.Language.Language.Default.T1);
            rcbT2.Caption = LogView.Common.Language.Language.Default.T2; headerList.Add(LogView.Common.Language.Language.Default.T2);
            rcbV1.Caption = LogView.Common.Language.Language.Default.V1; headerList.Add(LogView.Common.Language.Language.Default.V1);
            rcbINA.Caption = LogView.Common.Language.Language.Default.InputA; headerList.Add(LogView.Common.Language.Language.Default.InputA);
            rcbINB.Caption = LogView.Common.Language.Language.Default.InputB; headerList.Add(LogView.Common.Language.Language.Default.InputB);
            rcbINFO.Caption = LogView.Common.Language.Language.Default.Info; headerList.Add(LogView.Common.Language.Language.Default.Info);

            // headerListWithUnits starts as a copy so UpdateUnits can append units to it while
            // headerList keeps the bare names it rebuilds from.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        #region Variables
        /// <summary>
        /// Day offsets back from today (today is 0) for both ends of the range, set by
        /// btnRead_Click so that day1 is never larger than day2, and read by ReadData.
        /// </summary>
        private int day1;
        private int day2;

        // Register id used to read the dates of the day log
        private const UInt16 RegisterIdDate = 1003;

        /// <summary>
        /// Buffer the reading thread fills; rows get Id and Date first and register values
        /// afterwards, so the UI copies only rows counted in updatedCount.
        /// </summary>
        public DayLogDataSet.RegisterDataTable Registers_Temp = new DayLogDataSet.RegisterDataTable();
        /// <summary>
        /// Data set bound to the grid and used by save and load; InitializeData replaces it on
        /// every read.
        /// </summary>
        public DayLogDataSet m_DLDS = new DayLogDataSet();
        /// <summary>
        /// Set by ReadCustomerNo, ReadSetOfDays or ReadDayRegister when a meter read fails; it
        /// stops the batch loop and the remaining register reads.
        /// </summary>
        private bool bConnectionLost = false;

        // Needed to append in header the register Unit;
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        /// <summary>
        /// Dates can be picked from 460 days ago up to yesterday; both bounds are computed once,
        /// when the control is created.
        /// </summary>
        private DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        private DateTime DisplayDateStart = DateTime.Today.AddDays(-460);
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        // If we have found any data in background thread
        private bool blnEnableSaveButton = false;
        /// <summary>
        /// Set by the reading thread on success or failure; the next tick makes a final copy, stops
        /// the timer and re-enables the buttons.
        /// </summary>
        private bool blnFinishedReading = false;
        /// <summary>
        /// Raised after each finished batch so the next tick copies the new rows.
        /// </summary>
        private bool UpdateDataGrid = false;

        /// <summary>
        /// Count of rows in Registers_Temp that are complete; UpdateData copies rows from the
        /// grid's current count up to this value.
        /// </summary>
        private int updatedCount = 0;
        // Guards the tables shared by the reading thread and the update timer.
        private readonly object dataLock = new object();
        #endregion
        #region UserControl_Loaded

        /// <summary>
        /// Called from the constructor; both pickers share the same range and default to yesterday.
        /// </summary>
        private void UserControl_Loaded()
        {
            dtpFrom.DisplayDateStart = DisplayDateStart;
            dtpFrom.DisplayDateEnd = DisplayDateEnd;
            dtpFrom.SelectedDate = DisplayDateEnd;

            dtpTo.DisplayDateStart = DisplayDateStart;
            dtpTo.DisplayDateEnd = DisplayDateEnd;
            dtpTo.SelectedDate = DisplayDateEnd;
            clsCommon.RestoreCmbSettings(LogView.Properties.Settings.Default.MC402CmbDays, wrapPanel);
        }

        /// <summary>
        /// Stores the checkbox settings of wrapPanel in the application settings; btnRead_Click
        /// also calls it directly with null arguments.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LogView.Properties.Settings.Default.MC402CmbDays = clsCommon.GetCmbSettings(wrapPanel);
            LogView.Properties.Settings.Default.Save();
        }

        #endregion
        
        #region ProgressBar
        /// <summary>
        /// Forwards to the shared progress bar on clsMain; the reading thread sets it as well.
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

        #region Buttons
        /// <summary>
        /// Starts a read; at least one register must be checked, and unsaved data can be saved
        /// first because InitializeData discards the current m_DLDS.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blnFinishedReading = false;
                if (!IsAnyRCBChecked())
                {
                    FrmMessageBox dlg = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                    dlg.ShowDialog();
                    return;
                }
                // The save offer must come before InitializeData, since afterwards the old tables
                // are gone.
                if (this.btnSave.IsEnabled == true)
                {
                    this.btnSave.IsEnabled = false;
                    FrmMessageBox dlg = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData,
                   LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);

                    bool? result = dlg.ShowDialog();

                    if (result == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += this.updateTimer_Tick;
                    // 5,000,000 ticks of 100 ns give a 0.5 second interval.
                    updateTimer.Interval = new TimeSpan(5000000);
                }
                updateTimer.Start();

                this.Cursor = Cursors.Wait;

                // Each date becomes whole days before today, with a null date falling back to
                // yesterday; for example From 10 days ago and To 3 days ago give 10 and 3, which
                // the swap turns into day1 = 3 and day2 = 10.
                day1 = Math.Abs((DateTime.Today - (dtpFrom.SelectedDate ?? DisplayDateEnd)).Days);
                day2 = Math.Abs((DateTime.Today - (dtpTo.SelectedDate ?? DisplayDateEnd)).Days);
                if (day1 > day2)
                {
                    int tmp = day1;
                    day1 = day2;
                    day2 = tmp;
                }

                // Order matters: fresh tables first, then the RegisterInUse row and register lists
                // for the new set, then the grid is bound to the new empty tables before the
                // thread starts.
                InitializeData();
                SaveRegisters();
                this.UpdateUCData();

                // A new thread starts only if none exists or the previous one has stopped.
                if ((backgroundThread == null) || (backgroundThread.ThreadState == System.Threading.ThreadState.Stopped))
                {
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new Thread(new ThreadStart(this.ReadData));
                    // ReadData may show FrmMessageBox dialogs, and WPF windows need an STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                // Persists the current checkbox settings on every read.
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region updateTimer_Tick
        /// <summary>
        /// Runs on the UI thread every half second and applies what the reading thread signalled.
        /// The copy comes before the finish handling so that the last batch is shown before the
        /// timer stops.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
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
        /// Copies rows [Register.Count, updatedCount) from Registers_Temp into the grid table; for
        /// example with 16 rows shown and updatedCount 32, rows 16 to 31 are copied. The lock keeps
        /// the reading thread from changing the buffer during the copy.
        /// </summary>
        private void UpdateData()
        {
            lock (dataLock)
            {
            int currentRow = m_DLDS.Register.Count;
            if (updatedCount > currentRow)
            {
                // On the first batch the grid is empty and RegisterUnit has just been filled, so
                // this is when units are added to the headers.
                if (currentRow == 0)
                {
                    this.UpdateUnits();
                }
                for (int i = currentRow; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        DayLogDataSet.RegisterRow newRow = m_DLDS.Register.NewRegisterRow();
                        newRow.ItemArray = Registers_Temp[i].ItemArray;
                        // The grid shows the INFO code as text, while Registers_Temp keeps the raw
                        // value.
                        newRow.INFO = LogView.Common.clsUtils.InfoCodeToString(newRow.INFO);
                        m_DLDS.Register.AddRegisterRow(newRow);
                        // After the first row arrives the grid is rebound so that column
                        // visibility and headers with units take effect.
                        if (m_DLDS.Register.Count == 1)
                        {
                            this.UpdateUCData();
                        }
                    }
                }
                ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            }
            }
        }

        #endregion


        #region InitializeData
        /// <summary>
        /// Builds new tables for each read, so earlier results are dropped. The single RegisterUnit
        /// row at index 0 holds each register's unit: ReadDayRegister writes it and UpdateUnits
        /// reads it.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new DayLogDataSet.RegisterDataTable();
            m_DLDS = new DayLogDataSet();
            m_DLDS.Register.Clear();

            DayLogDataSet.RegisterUnitRow row = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(row);

            // Disable the read button while reading
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            // Buttons stay disabled until the timer sees blnFinishedReading.
            Progress = 0;
        }
        #endregion
        #region SaveRegisters
        // Save in DataSet which registers we have selected
        // We need to do this to send the correct headers to the grid.
        // Save the registers in use(the checked buttons) in dataset
        private void SaveRegisters()
        {
            DayLogDataSet.RegisterInUseRow row = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(row);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<UInt16>();
            foreach (Object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)obj).Checked == true)
                        {
                            listRegisterName1.Add(((Templates.UCRegisterCheckBox)obj).RegisterName1);
                            listRegisterId.Add((UInt16)((Templates.UCRegisterCheckBox)obj).RegisterId);
                            // The column is looked up by RegisterName1; a name with no matching
                            // column throws, and btnRead_Click catches it.
                            row[((Templates.UCRegisterCheckBox)obj).RegisterName1] = true;
                        }
                        else
                        {
                            row[((Templates.UCRegisterCheckBox)obj).RegisterName1] = false;
                        }
                    }
                }
            }
        }
        #endregion
        #region UpdateUCData
        // Update the grid data with checked registers and values in our database
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_DLDS.Register.AsDataView();
            ucData.ItemsSelection = m_DLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }
        #endregion
        #region UpdateUnits
        // Update our headers with the units they are measured with
        private void UpdateUnits()
        {
            foreach (Object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int column = ((Templates.UCRegisterCheckBox)obj).ColumnNumber;
                            string name = ((Templates.UCRegisterCheckBox)obj).RegisterName1;
                            headerListWithUnits[column] = headerList[column] + " " + clsUtils.UnitsForRegisters2((byte)m_DLDS.RegisterUnit[0][name]);
                        }
                        catch { }
                    }
                }
            }
        }
        #endregion
        #region ReadData
        // Read the data for the registers that is checked
        private void ReadData()
        {
            UInt16 dayFrom = (UInt16)day1;
            UInt16 dayTo = (UInt16)day2;

            bConnectionLost = false;

            Progress = 0;

            // A failed customer-number read ends the whole read before any day is requested.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox dlg1 = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                dlg1.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // For example days 3 to 10 give 8 days, which becomes the progress maximum.
            int numberOfTotalDaysToRead = dayTo - dayFrom + 1;
            int startDay = dayFrom;
            ProgressMax = numberOfTotalDaysToRead;

            bool bLocalDone = false;
            UInt16 lastFoundDay = 0;
            bool dataFoundInPreviousRead = false;
            // The loop's step sets dataFoundInPreviousRead to true after the first pass, so the
            // "no data" message can only come from the first batch.
            for (; !bLocalDone && !bConnectionLost; dataFoundInPreviousRead = true)
            {
                ReadSetOfDays(dayFrom, dayTo, ref lastFoundDay, ref bLocalDone, dataFoundInPreviousRead);
                // Set only after the batch's register values are filled, so the timer never copies
                // half-built rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                // Reading stops when the last day found is either end of the range. For days 3 to
                // 40, the batches cover 3–18, 19–34 and 35–40; the last ends on 40, which equals
                // dayTo.
                if ((dayFrom == lastFoundDay) || (dayTo == lastFoundDay))
                {
                    blnFinishedReading = true;
                    bLocalDone = true;
                }
                else
                {
                    dayFrom = lastFoundDay;
                    dayFrom++;
                }
                try
                {
                    // Progress counts the days advanced; after the first batch above it is 19 − 3
                    // = 16 of 38.
                    Progress = dayFrom - startDay;
                }
                catch
                {
                    Progress = ProgressMax;
                }
                if (bConnectionLost)
                {
                    FrmMessageBox dlg1 = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    dlg1.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }

            }
            // Reached when the loop ends without a lost connection; the next tick enables Save.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }
        /// <summary>
        /// A false result from clsMain.ReadCustomerNo counts as a lost connection; the returned
        /// number is stored in the data set either way.
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string customerNo;
            bConnectionLost = !clsMain.ReadCustomerNo(out customerNo);
            m_DLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// Reads up to 16 dates starting at fromDay from the date register, and makes one
        /// Registers_Temp row per nonzero date with Id equal to the day offset. It then reads every
        /// selected register for the same days and reports the last day covered through
        /// lastFoundDay.
        /// </summary>
        private void ReadSetOfDays(UInt16 fromDay, UInt16 endDay, ref UInt16 lastFoundDay, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // The batch is capped at 16; for example fromDay 35 and endDay 40 ask for 6 days.
            UInt16 numberOfDays = (UInt16)Math.Min(16, (endDay - fromDay + 1));
            List<double> doubleArray = new List<double>();
            List<DayLogDataSet.RegisterRow> rowArray = new List<DayLogDataSet.RegisterRow>();
            string errorMessage = "";
            byte units = 0;
            DayLogDataSet.RegisterRow newRow;

            bool dataFound = clsMain.GetHistDayData(RegisterIdDate, fromDay, (byte)numberOfDays, doubleArray, out units, out errorMessage);
            // The meter may return fewer values than asked for, and the returned count decides the
            // batch size from here on.
            numberOfDays = (UInt16)doubleArray.Count;
            lastFoundDay = fromDay;
            lastFoundDay += (UInt16)(doubleArray.Count - 1);
            // An empty result ends reading.
            if (doubleArray.Count == 0)
                bDone = true;

            if (dataFound)
            {
                for (int i = 0; i < numberOfDays; i++)
                {
                    double doubleDate = doubleArray[i];
                    // A zero date means the meter has no data for that day. lastFoundDay becomes
                    // that day, and shrinking numberOfDays to i ends this loop and limits the
                    // register reads to the days before it.
                    if (doubleDate != 0)
                    {
                        // The value holds the year since 2000, the month and the day as the
                        // decimal digits YYMMDD.
                        int fullYear = 2000 + Convert.ToInt32(doubleDate) / 10000;
                        int month = Convert.ToInt32(doubleDate) % 10000 / 100;
                        int day = Convert.ToInt32(doubleDate) % 100;
                        DateTime date = new DateTime(fullYear, month, day);
                        lock (dataLock)
                        {
                            newRow = Registers_Temp.NewRegisterRow();
                            newRow.Id = fromDay + i;
                            newRow.Date = date;
                            Registers_Temp.AddRegisterRow(newRow);
                        }
                        // rowArray keeps this batch's rows in day order, so value i of each
                        // register read lands in rowArray[i].
                        rowArray.Add(newRow);
                    }
                    else
                    {
                        // No data for this meter
                        lastFoundDay = fromDay;
                        lastFoundDay += (UInt16)i;

                        numberOfDays = (UInt16)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // A failed date read counts as a lost connection, which skips the register reads
                // below.
                bConnectionLost = true;
            }

            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Each register is read only while no earlier read in the batch has failed.
                    for (int j = 0; j < listRegisterName1.Count; j++)
                    {
                        if (!bConnectionLost) ReadDayRegister(listRegisterId[j], listRegisterName1[j], rowArray, fromDay, numberOfDays);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox dlg1 = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedDays);
                        dlg1.ShowDialog();
                    }
                }
            }
        }
        private List<string> listRegisterName1;
        private List<UInt16> listRegisterId;

        /// <summary>
        /// Reads numberOfDays values of one register from fromDay, stores its unit in RegisterUnit
        /// row 0 under the register name, and writes value i into rowArray[i]. The lock is needed
        /// because the timer copies ItemArray from these rows.
        /// </summary>
        private void ReadDayRegister(UInt16 RegisterId, string RegisterName1, List<DayLogDataSet.RegisterRow> rowArray, UInt16 fromDay, UInt16 numberOfDays)
        {
            byte units = 0;
            String errorMessage = "";
            List<double> doubleArray = new List<double>();

            bool bConnection = clsMain.GetHistDayData(RegisterId, fromDay, (byte)numberOfDays, doubleArray, out units, out errorMessage);

            if (bConnection)
            {
                if (doubleArray.Count > 0)
                {
                    lock (dataLock)
                    {
                        m_DLDS.RegisterUnit[0][RegisterName1] = units;
                        for (byte i = 0; i < doubleArray.Count; i++)
                        {
                            rowArray[i][RegisterName1] = doubleArray[i];
                        }
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }
        #endregion

        #region dtpFrom og dtpTO SelectedDataChanged
        /// <summary>
        /// Setting SelectedDate raises this event again, but the clamped value is in range, so the
        /// second pass changes nothing.
        /// </summary>
        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the selected date will keep it inside the allowed range.
            // This may occur if you input a date out of bounds in the textbox.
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
            // Changing the selected date will keep it inside the allowed range.
            // This may occur if you input a date out of bounds in the textbox.
            if (dtpTo.SelectedDate > DisplayDateEnd)
            {
                dtpTo.SelectedDate = DisplayDateEnd;
            }
            if (dtpTo.SelectedDate < DisplayDateStart)
            {
                dtpTo.SelectedDate = DisplayDateStart;
            }

        }
        #endregion

        #region IsAnyRCBChecked
        private bool IsAnyRCBChecked()
        {
            return clsCommon.IsAnyRCBChecked(wrapPanel);
        }
        #endregion

        #region btnSelectAll_Click
        /// <summary>
        /// Checks every register checkbox in wrapPanel through clsCommon.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(wrapPanel);
        }

        /// <summary>
        /// Clears every register checkbox in wrapPanel through clsCommon.
        /// </summary>
        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(wrapPanel);
        }
        #endregion
        #region Save & Load
        /// <summary>
        /// Hands the data set, data folder, Save button, row count, dialog title and file prefix to
        /// clsCommon.SaveData; btnRead_Click also calls it with null arguments when the user agrees
        /// to save.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SaveData(m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // When LoadData reports success, headers get units from m_DLDS, INFO codes become
            // text, and the grid is rebound.
            if (LogView.Common.clsCommon.LoadData(ucData, m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog"))
            {
                this.Progress = 0;
                this.UpdateUnits();
                this.UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts each row's INFO through InfoCodeToString; a row that fails keeps its value, and
        /// the rest are still converted.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (DayLogDataSet.RegisterRow row in m_DLDS.Register)
            {
                try
                {
                    row.INFO = LogView.Common.clsUtils.InfoCodeToString(row.INFO);
                }
                catch { }
            }
        }
        #endregion
    }
}
