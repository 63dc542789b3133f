/*
 * Reads a meter's info log into a grid on a background thread, and lets the user save or load the
 * result. A read starts at the Read button. The checked register boxes are recorded and the data
 * set is reset. A worker thread then fetches the customer number and log entries 1 to 50 in
 * batches of up to 16, building dated rows in Registers_Temp and filling in each selected
 * register's value. The worker never touches the grid; it only sets flags and a count. A
 * half-second DispatcherTimer on the UI thread copies new rows into m_ILDS.Registers and
 * re-enables the buttons when reading ends. tempLock guards Registers_Temp and the unit row, which
 * both threads use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;

namespace LogView.MC602
{
    /// <summary>
    /// Interaction logic for FrmInfoLogger.xaml
    /// </summary>
    public partial class FrmInfoLogger : UserControl
    {
        /// <summary>
        /// Filled by SaveRegisters in the same order as listRegisterId, so index i in both lists
        /// describes the same register.
        /// </summary>
        private List<string> listRegisterName1 = null;
        private List<ushort> listRegisterId = null;
        /// <summary>
        /// Rows built by the worker thread. The timer copies them into m_ILDS.Registers by
        /// position, so during a read rows are only appended here.
        /// </summary>
        public InfoLogDataSet.RegistersDataTable Registers_Temp = new InfoLogDataSet.RegistersDataTable();
        /// <summary>
        /// Data set shown in the grid. It is replaced by a new instance at each read and is saved
        /// or loaded as a whole.
        /// </summary>
        public InfoLogDataSet m_ILDS = new InfoLogDataSet();
        /// <summary>
        /// Set when any meter request fails. It is checked between requests, so a read stops after
        /// the first failure.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Headers shown in the grid: a copy of headerList that UpdateUnits gives unit suffixes.
        /// headerList keeps the plain texts, so a suffix is never added twice.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        /// <summary>
        /// Created on the first read and reused after that. It ticks every 0.5 s (5,000,000 ticks
        /// of 100 ns).
        /// </summary>
        System.Windows.Threading.DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        private readonly object tempLock = new object();

        /// <summary>
        /// Flags written by the worker thread and read, acted on and cleared by the timer on the UI
        /// thread.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool UpdateDataGrid = false;
        /// <summary>
        /// Count of rows in Registers_Temp that are complete. It is set only after a whole batch,
        /// register values included, has been read.
        /// </summary>
        int updatedCount = 0;


        public FrmInfoLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            // Restores the checkbox selection stored by UserControl_Unloaded.
            UserControl_Loaded();
            LocalizeMe();
            ucData.ChangeViewButtonVisible = false;
        }

        public void LocalizeMe()
        {
            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // Column order is Id, Date, E1, E3, Info. A checkbox's ColumnNumber indexes into these
            // lists in UpdateUnits.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbE1.Caption = LogView.Common.Language.Language.Default.E1;
            headerList.Add(LogView.Common.Language.Language.Default.E1);
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3;
            headerList.Add(LogView.Common.Language.Language.Default.E3);
            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);


            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        private void UserControl_Loaded()
        {
            LogView.Common.clsCommon.RestoreCmbSettings(LogView.Properties.Settings.Default.MC602CmbInfo, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Also called from btnRead_Click, so the selection is stored at every read and not
            // only on unload.
            LogView.Properties.Settings.Default.MC602CmbInfo = LogView.Common.clsCommon.GetCmbSettings(wrapPanel);
            LogView.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Passes through to the shared progress bar on clsMain. It is set from both the UI thread
        /// and the worker.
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
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                LogView.Common.FrmMessageBox mb = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                mb.ShowDialog();
            }
            else
            {
                // An enabled Save means data is on screen that InitializeData is about to discard.
                // The button is disabled first, so the prompt appears only once.
                if (btnSave.IsEnabled == true)
                {
                    btnSave.IsEnabled = false;
                    LogView.Common.FrmMessageBox mb = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (mb.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(5000000);
                }

                // The timer later copies rows to the grid, and it stops itself once it sees
                // blnFinishedReading.
                updateTimer.Start();

                this.Cursor = Cursors.Wait;


                // Order matters: InitializeData creates the new m_ILDS, SaveRegisters adds its
                // RegisterInUse row to it, and UpdateUCData then binds the grid to these new
                // tables.
                InitializeData();

                SaveRegisters();

                UpdateUCData();

                // A new worker starts only if none exists or the previous one has stopped.
                if ((backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped))
                {
                    // Start the background task
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new Thread(ReadData);
                    // STA is needed because the worker shows FrmMessageBox dialogs itself, and WPF
                    // windows require an STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;


            }
        }

        void updateTimer_Tick(object sender, EventArgs e)
        {
            // When reading finishes, a final copy runs even if UpdateDataGrid was already cleared,
            // so the last batch always reaches the grid.
            if (UpdateDataGrid || blnFinishedReading)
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

            // Set only when ReadData ends without a connection loss, so a failed read leaves Save
            // disabled.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }



        }

        private void UpdateData()
        {
            // Rows already copied. Rows from registerCount up to updatedCount are new: with 16
            // copied and updatedCount 32, rows 16 to 31 are copied.
            int registerCount = m_ILDS.Registers.Count;
            if (updatedCount > registerCount)
            {
                lock (tempLock)
                {
                // Firste Reading
                if (registerCount == 0)
                {
                    // By the first copy, ReadInfoLogRegister has stored the units from the first
                    // batch, so the headers can get their units now.
                    UpdateUnits();
                }

                for (int i = registerCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        if (Registers_Temp.Count > i)
                        {
                            InfoLogDataSet.RegistersRow Row = m_ILDS.Registers.NewRegistersRow();
                            Row.ItemArray = Registers_Temp[i].ItemArray;
                            // Replaces the info code with its text through InfoCodeToString.
                            // Registers_Temp keeps the raw value.
                            Row.INFO = LogView.Common.clsUtils.InfoCodeToString(Row.INFO);
                            m_ILDS.Registers.AddRegistersRow(Row);
                            // The grid is rebound when the first row arrives, now with headers
                            // that carry units.
                            if (m_ILDS.Registers.Count == 1)
                            {
                                UpdateUCData();
                            }
                        }
                    }
                }
                }

                // Shows the customer number the worker read at the start.
                ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();
            }
        }

        private void InitializeData()
        {
            // Fresh tables at each read drop earlier results. One RegisterUnit row is added
            // because unit lookups always use row 0.
            Registers_Temp = new InfoLogDataSet.RegistersDataTable();
            m_ILDS = new InfoLogDataSet();
            InfoLogDataSet.RegisterUnitRow unitRow = m_ILDS.RegisterUnit.NewRegisterUnitRow();
            m_ILDS.RegisterUnit.AddRegisterUnitRow(unitRow);
            // These buttons stay disabled until the timer sees blnFinishedReading.
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            Progress = 0;
        }

        private void SaveRegisters()
        {
            // lav en RegisterInUse row
            InfoLogDataSet.RegisterInUseRow rowInUse = m_ILDS.RegisterInUse.NewRegisterInUseRow();
            // The single RegisterInUse row has a true/false column per checkbox, named by
            // RegisterName1, and is passed to the grid as ItemsSelection.
            m_ILDS.RegisterInUse.AddRegisterInUseRow(rowInUse);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();

            foreach (Object item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)item).Checked)
                        {
                            listRegisterName1.Add(((Templates.UCRegisterCheckBox)item).RegisterName1);
                            listRegisterId.Add((ushort)((Templates.UCRegisterCheckBox)item).RegisterId);
                            rowInUse[((Templates.UCRegisterCheckBox)item).RegisterName1] = true;
                        }
                        else
                        {
                            // Unchecked boxes are written as false, so every checkbox's column
                            // gets a value.
                            rowInUse[((Templates.UCRegisterCheckBox)item).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = m_ILDS.Registers.AsDataView();
            ucData.ItemsSelection = m_ILDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            // "d" is the .NET short date pattern.
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        private void UpdateUnits()
        {
            foreach (Object item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((Templates.UCRegisterCheckBox)item).ColumnNumber;
                            string registerName1 = ((Templates.UCRegisterCheckBox)item).RegisterName1;
                            // For example, column 2 becomes the E1 text plus a space plus the unit
                            // text from UnitsForRegisters2. Any exception leaves that header as it
                            // was.
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + LogView.Common.clsUtils.UnitsForRegisters2((byte)m_ILDS.RegisterUnit[0][registerName1]);
                        }
                        catch { }
                    }
                }
            }
        }



        /// <summary>
        /// Runs on the worker thread. Every path ends by setting blnFinishedReading, so the timer
        /// always stops and re-enables the buttons.
        /// </summary>
        private void ReadData()
        {
            UInt16 fromInfoLog = 1;
            UInt16 endInfoLog = 50;

            bConnectionLost = false;
            Progress = 0;
            // Passes the field itself by ref, so the result is visible to the other methods.
            ReadCustomerNo(ref bConnectionLost);

            if (bConnectionLost)
            {
                LogView.Common.FrmMessageBox mb = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                mb.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            int DataCount = endInfoLog - fromInfoLog + 1;
            int start = fromInfoLog;
            // The progress maximum is the 50 entries of the requested range.
            ProgressMax = DataCount;

            UInt16 lastFoundInfoLog = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfInfoLogs(fromInfoLog, endInfoLog, ref lastFoundInfoLog, ref bDone, dataFoundInPreviousRead);

                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // The read ends when a batch stopped at its first entry or reached entry 50.
                // Trace: 1–16 gives lastFound 16, next start 17; then 17–32; 33–48; then 49 asks
                // for 2, lastFound becomes 50, equal to endInfoLog, so it stops.
                if (fromInfoLog == lastFoundInfoLog || endInfoLog == lastFoundInfoLog)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    fromInfoLog = lastFoundInfoLog;
                    fromInfoLog++;
                }

                try
                {
                    // After the first batch the next start is 17, so progress shows 16 of 50. If
                    // the assignment throws, progress is set to the maximum.
                    Progress = fromInfoLog - start;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    LogView.Common.FrmMessageBox mb = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    mb.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }

                // After the first pass, an empty batch no longer shows the no-data message.
                dataFoundInPreviousRead = true;
            }

            blnEnableSaveButton = true;
            blnFinishedReading = true;

            return;
        }

        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            String s;
            bConnectionLost = !clsMain.ReadCustomerNo(out s);
            m_ILDS.CustomerNo.SetCustomerNo(s);
        }

        /// <summary>
        /// Reads one batch: dates and times first, then the value of each selected register for the
        /// entries found.
        /// </summary>
        private void ReadSetOfInfoLogs(UInt16 fromInfoLog, UInt16 endInfoLog, ref UInt16 lastFoundInfoLog, ref bool bDone, bool dataFoundInPreviousRead)
        {

            // Requests min(16, remaining) entries. The result is at most 16, so the byte cast
            // fits.
            byte numberOfInfoLogs = (byte)Math.Min(16, endInfoLog - fromInfoLog + 1);
            List<double> listDate = new List<double>();
            List<double> listTime = new List<double>();
            List<InfoLogDataSet.RegistersRow> rowArray = new List<InfoLogDataSet.RegistersRow>();
            string errorMessage = "";
            byte unit = 0;


            // Find dato og tid for logs.
            bool b = clsMain.GetHistInfoData(1003, fromInfoLog, numberOfInfoLogs, listDate, out unit, out errorMessage);
            if (b)
                b = clsMain.GetHistInfoData(1002, fromInfoLog, (byte)listDate.Count, listTime, out unit, out errorMessage);

            // The batch shrinks to the number of entries the meter returned.
            numberOfInfoLogs = (byte)listDate.Count;


            lastFoundInfoLog = fromInfoLog;
            // lastFoundInfoLog is the last entry returned; for example, starting at 17 with 16
            // values gives 32. When nothing is returned, bDone ends the loop in ReadData.
            lastFoundInfoLog = (UInt16)(lastFoundInfoLog + (UInt16)(listDate.Count-1));
            if (listDate.Count == 0)
                bDone = true;

            if (b)
            {
                for (int i = 0; i < numberOfInfoLogs; i++)
                {
                    double date = listDate[i];
                    double time = listTime[i];

                    // A zero date ends the stored log. That entry gets no row, the loop bound
                    // shrinks to i, and bDone is set.
                    if (date != 0)
                    {
                        // Values are packed as decimal digits. Time 134502 splits into hour 13,
                        // minute 45, second 2; the date uses the same split, with 2000 added to
                        // the year part.
                        int year = 2000 + Convert.ToInt32(date) / 10000;
                        int month = (Convert.ToInt32(date) % 10000) / 100;
                        int day = (Convert.ToInt32(date)) % 100;

                        int hour = Convert.ToInt32(time) / 10000;
                        int min = (Convert.ToInt32(time) % 10000) / 100;
                        int sec = (Convert.ToInt32(time)) % 100;

                        DateTime dt = new DateTime(year, month, day, hour, min, sec);

                        InfoLogDataSet.RegistersRow Row;
                        // The lock is needed because the timer reads Registers_Temp at the same
                        // time. Register values are filled in later through rowArray.
                        lock (tempLock)
                        {
                            Row = Registers_Temp.NewRegistersRow();
                            Row.Id = fromInfoLog + i;
                            Row.Date = dt;
                            Registers_Temp.AddRegistersRow(Row);
                        }
                        rowArray.Add(Row);
                    }
                    else
                    {
                        lastFoundInfoLog = fromInfoLog;
                        lastFoundInfoLog = (UInt16)(lastFoundInfoLog + (UInt16)i);

                        numberOfInfoLogs = (byte)i; // So reading registers below will stop after this index
                        bDone = true;
                    }
                }
            }
            else
            {
                // A failed date or time request counts as a lost connection, and no register
                // values are read.
                bConnectionLost = true;
            }

            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // One request per selected register. Once the connection is lost, the
                    // remaining registers are skipped.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost)
                            ReadInfoLogRegister(listRegisterId[i], listRegisterName1[i], rowArray, fromInfoLog, numberOfInfoLogs);
                    }
                }
                else
                {
                    // The no-data message appears only when the very first pass found nothing.
                    if (!dataFoundInPreviousRead)
                    {
                        LogView.Common.FrmMessageBox mb = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        mb.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one register's values for the batch and writes them into the matching rows and
        /// the unit row.
        /// </summary>
        private void ReadInfoLogRegister(UInt16 RegisterId, string RegisterName1, List<InfoLogDataSet.RegistersRow> rowArray, UInt16 fromInfoLog, UInt16 numberOfInfoLogs)
        {
            byte byRegisterUnit = 0;
            string errorMessage = "";
            List<double> listValue = new List<double>();
            // listValue[i] belongs to entry fromInfoLog + i, which is rowArray[i], because rows
            // were added only for the entries before the first zero date.
            bool b = clsMain.GetHistInfoData(RegisterId, fromInfoLog, (byte)numberOfInfoLogs, listValue, out byRegisterUnit, out errorMessage);
            if (b)
            {
                if (listValue.Count > 0)
                {
                    lock (tempLock)
                    {
                        // The unit is stored per register name in row 0, where UpdateUnits later
                        // reads it.
                        m_ILDS.RegisterUnit[0][RegisterName1] = byRegisterUnit;
                    }
                    for (byte index = 0; index < listValue.Count; index++)
                    {
                        lock (tempLock)
                        {
                            rowArray[index][RegisterName1] = listValue[index];
                        }
                    }
                }
            }
            else
            {
                // Sets the shared field that ReadSetOfInfoLogs and ReadData check after this call.
                bConnectionLost = true;
            }

            return;
        }

        private bool IsAnyRCBChecked()
        {
            return LogView.Common.clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SelectAll(wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SelectNone(wrapPanel);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves the whole data set under clsMain.DataDir, together with the row count and
            // titles built from the meter's short name.
            LogView.Common.clsCommon.SaveData(m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // If loading succeeds, the progress is reset, headers get units, info codes become
            // text, and the grid is rebound.
            if (LogView.Common.clsCommon.LoadData(ucData, m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }

        }

        private void UpdateLanguage()
        {
            foreach (InfoLogDataSet.RegistersRow Row in m_ILDS.Registers)
            {
                try
                {
                    // If the conversion of a row throws, that row keeps its current value.
                    Row.INFO = LogView.Common.clsUtils.InfoCodeToString(Row.INFO);
                }
                catch { }
            }
        }




    }
}
