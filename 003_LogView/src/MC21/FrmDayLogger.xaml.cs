/*
 * Lets the user pick a day range and a set of daily registers, then reads that day log from the
 * meter on a background thread and shows it in a grid. btnRead_Click resets the data set, records
 * which checkboxes are checked, binds the still empty tables to ucData and starts ReadData.
 * ReadData pulls the range in chunks of at most 16 days and writes rows into Registers_Temp under
 * registersTempLock. A DispatcherTimer on the UI thread polls every 500 ms, copies new rows into
 * m_DLDS.Register and reacts to the flags the thread raises, for example by enabling the buttons
 * again. Data can also be saved to and loaded from files through clsCommon.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LogView.Common;
using System.Data;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.MC21
{
    /// <summary>
    /// Interaction logic for FrmDayLogger.xaml
    /// </summary>
    public partial class FrmDayLogger : UserControl
    {
        /// <summary>
        /// Staging table that the background thread fills; the timer copies its rows into
        /// m_DLDS.Register, so it must only be touched under registersTempLock.
        /// </summary>
        public DayLogDataSet.RegisterDataTable Registers_Temp = new DayLogDataSet.RegisterDataTable();
        /// <summary>
        /// Data set bound to ucData and passed to save and load; it is replaced by a new instance
        /// on every read.
        /// </summary>
        public DayLogDataSet m_DLDS = new DayLogDataSet();

        /// <summary>
        /// Day offsets counted back from today, e.g. 1 for yesterday; btnRead_Click keeps day1
        /// &lt;= day2.
        /// </summary>
        private int day1;
        private int day2;

        private bool bConnectionLost = false;
        /// <summary>
        /// These three lists are parallel: index i in each describes the same checked register, in
        /// wrapPanel order.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Starts as a copy of headerList; UpdateUnits later appends a unit suffix at each
        /// register's column index.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        /// <summary>
        /// Selectable range runs from 460 days ago up to yesterday; the date pickers are clamped to
        /// it.
        /// </summary>
        private DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        private DateTime DisplayDateStart = DateTime.Today.AddDays(-460); 
        
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;

        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;

        /// <summary>
        /// Set by the background thread after each chunk; the timer clears it and copies rows up to
        /// updatedCount.
        /// </summary>
        private bool UpdateDataGrid = false;
        private int updatedCount = 0;
        private readonly object registersTempLock = new object();

        public FrmDayLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            // Called directly instead of from a Loaded event, so the pickers and checkbox states
            // are set as soon as the control is built.
            UserControl_Loaded();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            dtpFrom.ToolTip = Language.Default.From;
            dtpTo.ToolTip = Language.Default.To;
            btnRead.Content = Language.Default.Read;
            btnSelectAll.Content = Language.Default.SelectAll;
            btnSelectNone.Content = Language.Default.SelectNone;
            btnSave.Content = Language.Default.Save_;
            btnLoad.Content = Language.Default.Load;

            // Order matters: index 0 is Id, 1 is Date, then one entry per register, and
            // UCRegisterCheckBox.ColumnNumber indexes into this list and into headerListWithUnits.
            headerList.Add("Id");
            headerList.Add(Language.Default.Date);

            rcbV1.Caption = Language.Default.V1;
            headerList.Add(Language.Default.V1);

            rcbFlow1Max.Caption = Language.Default.Flow1Max;
            headerList.Add(Language.Default.Flow1Max);

            rcbFlow1Min.Caption = Language.Default.Flow1Min;
            headerList.Add(Language.Default.Flow1Min);

            rcbHourCounter.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);

            rcbInfo.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);

            rcbTempAmbientAvgDay.Caption = Language.Default.TempAmbientAvg;
            headerList.Add(Language.Default.TempAmbientAvg);

            rcbTempAmbientMinDay.Caption = Language.Default.TempAmbientMin;
            headerList.Add(Language.Default.TempAmbientMin);

            rcbTempAmbientMaxDay.Caption = Language.Default.TempAmbientMax;
            headerList.Add(Language.Default.TempAmbientMax);

            rcbTempMediaAvgDay.Caption = Language.Default.TempMediaAvg;
            headerList.Add(Language.Default.TempMediaAvg);

            rcbTempMediaMinDay.Caption = Language.Default.TempMediaMin;
            headerList.Add(Language.Default.TempMediaMin);

            rcbTempMediaMaxDay.Caption = Language.Default.TempMediaMax;
            headerList.Add(Language.Default.TempMediaMax);

            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            } 
        }

        //------------------------------------------------------------------------------
        private void UserControl_Loaded()
        {
            // Both pickers start on yesterday, the newest day that can be read.
            dtpFrom.DisplayDateStart = DisplayDateStart;
            dtpFrom.DisplayDateEnd = DisplayDateEnd;
            dtpFrom.SelectedDate = DisplayDateEnd;

            dtpTo.DisplayDateStart = DisplayDateStart;
            dtpTo.DisplayDateEnd = DisplayDateEnd;
            dtpTo.SelectedDate = DisplayDateEnd;

            // Temperature checkboxes are collapsed when clsMain says the meter does not show those
            // values.
            rcbTempAmbientAvgDay.Visibility = rcbTempAmbientMinDay.Visibility = rcbTempAmbientMaxDay.Visibility = clsMain.ShowAmbientTemp ? Visibility.Visible : Visibility.Collapsed;
            rcbTempMediaAvgDay.Visibility = rcbTempMediaMinDay.Visibility = rcbTempMediaMaxDay.Visibility = clsMain.ShowMediaTemp ? Visibility.Visible : Visibility.Collapsed;
            
            // Restores which register checkboxes were checked, from the saved MC21CmbDays setting.
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC21CmbDays, wrapPanel);
        }

        //------------------------------------------------------------------------------
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Persists the checkbox states; btnRead_Click also calls this so a new selection is
            // stored right away.
            Properties.Settings.Default.MC21CmbDays = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        //------------------------------------------------------------------------------
        private Int32 Progress
        {
            // Forwards to the shared progress bar on clsMain.Instance(); ReadData sets it from the
            // background thread.
            get
            {
                return clsMain.Instance().ProgressBar;
            }
            set
            {
                clsMain.Instance().ProgressBar = value;
            }
        }

        //------------------------------------------------------------------------------
        private Int32 ProgressMax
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

        //------------------------------------------------------------------------------
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox msgDlg = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                msgDlg.ShowDialog();
            }
            else
            {
                // An enabled Save button means unsaved data from the last read is present; the
                // user may save it before InitializeData replaces it.
                if (btnSave.IsEnabled == true)
                {
                    btnSave.IsEnabled = false;

                    FrmMessageBox msgDlg = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);

                    bool? blnSave = msgDlg.ShowDialog();
                    
                    if ((blnSave != null) && (blnSave == true))
                    {
                        btnSave_Click(null, null);
                    }
                }

                // One timer is created and reused across reads; it is stopped in updateTimer_Tick
                // once reading has finished.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += updateTimer_Tick;
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();

                this.Cursor = System.Windows.Input.Cursors.Wait;

                // Converts the picked dates to day offsets back from today; a null selection
                // counts as yesterday, giving 1. Example: from 10 days ago, to 3 days ago gives
                // day1 = 10, day2 = 3, then the swap makes day1 = 3, day2 = 10.
                day1 = Math.Abs((DateTime.Today - (dtpFrom.SelectedDate ?? DisplayDateEnd)).Days);
                day2 = Math.Abs((DateTime.Today - (dtpTo.SelectedDate ?? DisplayDateEnd)).Days); 

                if (day1 > day2)
                {
                    int tmp_day = day1;
                    day1 = day2;
                    day2 = tmp_day;
                }

                // Order is required: InitializeData creates the new data set, SaveRegisters adds
                // the in-use row to it, and UpdateUCData binds the grid to those new tables before
                // any rows arrive.
                InitializeData();

                SaveRegisters();

                UpdateUCData();

                // A new read thread starts only if none exists or the last one has stopped;
                // otherwise the running thread keeps going.
                if ((backgroundThread == null) || (backgroundThread.ThreadState == ThreadState.Stopped))
                {
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new Thread(new ThreadStart(ReadData));
                    // STA is set because ReadData opens FrmMessageBox dialogs from this thread,
                    // and WPF windows need an STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }

                UserControl_Unloaded(null, null);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        //------------------------------------------------------------------------------
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // A final copy also runs when reading has finished, so rows from the last chunk are
            // not missed.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            // Reading is over: stop polling, enable the selection and Read buttons again, hide the
            // reading image and reset progress.
            if (blnFinishedReading == true)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }
            if (blnEnableSaveButton == true)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        //------------------------------------------------------------------------------
        private void UpdateData()
        {
            // Rows already shown; only rows from this index up to updatedCount - 1 are copied.
            // Example: 16 shown, updatedCount 32 copies indexes 16 to 31.
            int row_count = m_DLDS.Register.Count;

            lock (registersTempLock)
            if (updatedCount > row_count)
            {
                // Units are written into RegisterUnit by the first chunk, so headers get their
                // unit suffix before the first rows are shown.
                if (row_count == 0) { UpdateUnits(); }

                for (int i = row_count; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        DayLogDataSet.RegisterRow NewRegister = m_DLDS.Register.NewRegisterRow();

                        // Copies every column value, then turns the numeric INFO code into display
                        // text with clsUtils.MC21InfoCodeToString.
                        NewRegister.ItemArray = Registers_Temp[i].ItemArray;

                        NewRegister.INFO = clsUtils.MC21InfoCodeToString(NewRegister.INFO);

                        m_DLDS.Register.AddRegisterRow(NewRegister);

                        // After the first row is added the grid is bound again so it picks up
                        // headers and visible columns.
                        if (m_DLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }

                ucData.SerialNo = m_DLDS.SerialNo.GetSerialNo();
            }

        }

        //------------------------------------------------------------------------------
        private void InitializeData()
        {
            // New tables are created instead of cleared, so the grid and save code see a fresh
            // data set per read.
            Registers_Temp = new DayLogDataSet.RegisterDataTable();
            m_DLDS = new DayLogDataSet();

            // A single RegisterUnit row is added; RegisterUnit[0] then holds the unit byte for
            // each register, keyed by register name.
            DayLogDataSet.RegisterUnitRow newRegisterUnit = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(newRegisterUnit);

            // The buttons stay disabled until updateTimer_Tick sees blnFinishedReading.
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;

            Progress = 0;
        }

        //------------------------------------------------------------------------------
        private void SaveRegisters()
        {
            // The single RegisterInUse row flags each checkbox's register column true or false,
            // which ucData uses through ItemsSelection.
            DayLogDataSet.RegisterInUseRow NewRegisterInUse = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(NewRegisterInUse);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();
            // Only UCRegisterCheckBox children count; other children of wrapPanel are skipped.
            foreach (var item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)item).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)item).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)item).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)item).RegisterType);
                            NewRegisterInUse[((UCRegisterCheckBox)item).RegisterName1] = true;
                        }
                        else
                        {
                            NewRegisterInUse[((UCRegisterCheckBox)item).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        //------------------------------------------------------------------------------
        private void UpdateUCData()
        {
            // Binds views of the current m_DLDS tables; after InitializeData this has to run
            // again, as the old views point to the replaced tables.
            ucData.ItemsSource = m_DLDS.Register.AsDataView();
            ucData.ItemsSelection = m_DLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_DLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            // "d" is the short date format, as day log rows carry only a date.
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        private void UpdateUnits()
        {
            foreach (var item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is UCRegisterCheckBox)
                    {
                        try
                        {
                            // Header text becomes the base caption plus the unit text for that
                            // register's stored unit byte. Any exception leaves that header as it
                            // was.
                            int _ColumnNumber = ((UCRegisterCheckBox)item).ColumnNumber;
                            string _RegisterName1 = ((UCRegisterCheckBox)item).RegisterName1;
                            headerListWithUnits[_ColumnNumber] = headerList[_ColumnNumber] + " " + clsUtils.UnitsForRegisters2((byte)(m_DLDS.RegisterUnit[0][_RegisterName1]));
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        //------------------------------------------------------------------------------
        private void ReadData()
        {
            // Day offsets go to the meter as 16-bit day numbers; nbDay1 moves forward as chunks
            // are read.
            UInt16 nbDay1 = (UInt16)day1;
            UInt16 nbDay2 = (UInt16)day2;

            bConnectionLost = false;
            Progress = 0;

            // Reading the serial number first also tests the connection; if it fails nothing else
            // is read.
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox msgDlg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                msgDlg.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // Example: days 1 to 40 gives ProgressMax 40; progress is nbDay1 minus the first day,
            // so 16 after a full first chunk.
            int count_of_days = nbDay2 - nbDay1 + 1;
            int first_day = nbDay1;

            ProgressMax = count_of_days;
            UInt16 lastFoundDay = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            // Each pass reads one chunk of at most 16 days starting at nbDay1. Example for days 1
            // to 40 with data on every day: 1 to 16, then 17 to 32, then 33 to 40, where
            // lastFoundDay 40 equals nbDay2 and the loop ends.
            while ((!bDone) && (!bConnectionLost))
            {
                ReadSetOfDays(nbDay1, nbDay2, ref lastFoundDay, ref bDone, dataFoundInPreviousRead);
                // After the first pass, an empty chunk no longer shows the "no data" message.
                dataFoundInPreviousRead = true;

                // Publishes the new row count to the timer; UpdateDataGrid asks it to copy those
                // rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                
                // A chunk that returned at most one value leaves lastFoundDay at nbDay1, and
                // reaching nbDay2 means the range is done; either case ends the loop.
                if ((nbDay1 == lastFoundDay) || (nbDay2 == lastFoundDay))
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    // Next chunk starts the day after the last one returned.
                    nbDay1 = lastFoundDay;
                    nbDay1 += 1;
                }

                try
                {
                    Progress = nbDay1 - first_day;
                }
                catch
                {
                    // need to catch some strange issue where Value would be greater than ProgressMax
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox msgDlg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    msgDlg.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }

            //something acceptable was found so enable the save button
            blnEnableSaveButton = true;

            blnFinishedReading = true;
        }

        //------------------------------------------------------------------------------
        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string strSerialNo;
            // clsMain.ReadSerialNo returns false on failure; the result goes back through the ref
            // argument.
            bConnectionLost = !clsMain.ReadSerialNo(out strSerialNo);

            m_DLDS.SerialNo.SetSerialNo(strSerialNo);
        }

        //------------------------------------------------------------------------------
        private void ReadSetOfDays(UInt16 fromDay, UInt16 endDay, ref UInt16 lastFoundDay, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // A request covers at most 16 days. Example: fromDay 33, endDay 40 gives 8.
            Byte count = (Byte)Math.Min(16, endDay - fromDay + 1);

            List<double> HistData = new List<double>();
            List<DayLogDataSet.RegisterRow> rowArray = new List<DayLogDataSet.RegisterRow>();
            string errorMessage = "";
            Byte wUnits = 0;

            // Read data
            bool ok = clsMain.GetHistDayData(1003, fromDay, count, HistData, out wUnits, out errorMessage);

            // The meter may return fewer values than asked for; count and lastFoundDay follow what
            // was returned, e.g. 10 values from day 17 give lastFoundDay 26.
            count = (Byte)HistData.Count;
            lastFoundDay = (UInt16)(fromDay + (UInt16)Math.Max(HistData.Count - 1, 0));

            if (ok)
            {
                // Create and add rows to data view
                for (int i = 0; i < count; i++)
                {
                    // Makes sure there is data
                    if (HistData[i] != 0.0)
                    {
                        // Get the date
                        int year = (2000 + Convert.ToInt32(HistData[i]) / 10000);
                        int month = (Convert.ToInt32(HistData[i]) % 10000) / 100;
                        int day = Convert.ToInt32(HistData[i]) % 100;
                        DateTime date = new DateTime(year, month, day);

                        // Add row to data view
                        DayLogDataSet.RegisterRow thisRow;
                        lock (registersTempLock)
                        {
                            thisRow = Registers_Temp.NewRegisterRow();
                            // Id is the day offset back from today, so rows from later chunks keep
                            // increasing Ids.
                            thisRow.Id = fromDay + i;
                            thisRow.Date = date;
                            Registers_Temp.AddRegisterRow(thisRow);
                        }
                        // rowArray keeps the same row objects, so ReadDayRegister writes register
                        // values straight into rows already in Registers_Temp.
                        rowArray.Add(thisRow);
                    }
                    else
                    {
                        // Setting count to i ends the loop after this pass and limits the register
                        // reads below to the days that had data.
                        lastFoundDay = (UInt16)(fromDay + i);
                        count = (Byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // A failed request is treated as a lost connection, which stops ReadData.
                bConnectionLost = true;
            }

            if (!bConnectionLost)
            {
                //read all pre-selected daily registers
                if (rowArray.Count > 0)
                {
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        // ReadDayRegister sets bConnectionLost on failure, so the remaining
                        // registers are skipped after the first failed one.
                        if (!bConnectionLost) ReadDayRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromDay, count);
                    }
                }
                else
                {
                    // The "no data" message appears only when the very first chunk is empty.
                    if (!dataFoundInPreviousRead)
                    {
                        // If there is no units, daily data is empty
                        FrmMessageBox msgDlg = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedDays);
                        msgDlg.ShowDialog();
                    }
                }
            }
        }

        //------------------------------------------------------------------------------
        void ReadDayRegister(UInt16 RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<DayLogDataSet.RegisterRow> rowArray, UInt16 fromDay, UInt16 numberOfDays)
        {

            Byte wUnits = 0;
            string errorMessage = "";
            List<double> HistData = new List<double>();

            // Read the the register data
            bool ok = clsMain.GetHistDayData(RegisterId, fromDay, (Byte)numberOfDays, HistData, out wUnits, out errorMessage);

            if (ok)
            {
                if (HistData.Count > 0)
                {
                    lock (registersTempLock)
                    {
                        // Stores the register's unit byte in the single RegisterUnit row;
                        // UpdateUnits and GetRegisterValue use it.
                        m_DLDS.RegisterUnit[0][RegisterName1] = wUnits;
                    }

                    // Convert the raw data to a readable format
                    for (Byte i = 0; i < HistData.Count; i++) // for each day fill into the registers data
                    {
                        // Value i belongs to the row for fromDay + i, as rowArray is in day order
                        // from fromDay.
                        DayLogDataSet.RegisterRow ThisRow = rowArray[i];
                        decimal HistoryValue = (decimal)HistData[i];

                        lock (registersTempLock)
                        {
                            // Converts the raw history value with the unit byte and register type,
                            // under the lock because the timer copies these rows.
                            ThisRow[RegisterName1] = clsUtils.GetRegisterValue(HistoryValue, wUnits, RegisterType);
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
            // Keeps the selection inside yesterday back to 460 days ago.
            if (dtpFrom.SelectedDate > DisplayDateEnd) { dtpFrom.SelectedDate = DisplayDateEnd; }
            if (dtpFrom.SelectedDate < DisplayDateStart) { dtpFrom.SelectedDate = DisplayDateStart; }
        }

        private void dtpTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpTo.SelectedDate > DisplayDateEnd) { dtpTo.SelectedDate = DisplayDateEnd; }
            if (dtpTo.SelectedDate < DisplayDateStart) { dtpTo.SelectedDate = DisplayDateStart; }
        }

        //------------------------------------------------------------------------------
        bool IsAnyRCBChecked()
        {
            return clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        //------------------------------------------------------------------------------
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(wrapPanel);
        }

        //------------------------------------------------------------------------------
        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(wrapPanel);
        }

        //------------------------------------------------------------------------------
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Also called from btnRead_Click with null arguments; the row count and file name
            // parts are passed to clsCommon.SaveData, which is also handed btnSave.
            clsCommon.SaveData(m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort +" "+ Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog");
        }

        //------------------------------------------------------------------------------
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // On a successful load the unit headers are rebuilt, INFO codes are turned into text
            // and the grid is bound again.
            if (clsCommon.LoadData(ucData, m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog"))
            {
                Progress = 0;

                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        private void UpdateLanguage()
        {
            // Loaded rows hold INFO as codes; each one is converted to text, and a row whose
            // conversion throws is left as it is.
            foreach (DayLogDataSet.RegisterRow row in m_DLDS.Register)
            {
                try
                {
                    row.INFO = clsUtils.MC21InfoCodeToString(row.INFO);
                }
                catch
                {
                }
            }
        }
    }
}
