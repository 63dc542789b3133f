/*
 * Reads a meter's info log in the background and shows it in a data grid. A Read click resets the
 * datasets, records which register checkboxes are ticked, binds the grid and starts a thread that
 * reads batches of up to 16 entries: first their dates, then each ticked register. The thread
 * fills Registers_Temp and sets flags and counters. A 500 ms DispatcherTimer on the UI thread
 * polls them, copies new rows into m_ILDS and re-enables the buttons when reading ends. Save and
 * Load hand m_ILDS to shared helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LogView.MC21
{
    /// <summary>
    /// Interaction logic for FrmInfoLogger.xaml
    /// </summary>
    public partial class FrmInfoLogger : UserControl
    {
        /// <summary>
        /// Staging table filled by the reading thread; rows reach the grid only when UpdateData
        /// copies them into m_ILDS.Registers.
        /// </summary>
        public InfoLogDataSet.RegistersDataTable Registers_Temp = new InfoLogDataSet.RegistersDataTable();
        /// <summary>
        /// Dataset bound to the grid and used for save and load; InitializeData and a successful
        /// load replace or fill it.
        /// </summary>
        public InfoLogDataSet m_ILDS = new InfoLogDataSet();
        /// <summary>
        /// Set by the reading thread when the serial number or any GetHistInfoData call fails; it
        /// stops the read loop and the register reads.
        /// </summary>
        private bool bConnectionLost = false;
        private List<String> headerListWithUnits = new List<String>();
        private List<String> headerList = new List<String>();
        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        private bool blnEnableSaveButton = false;
        /// <summary>
        /// Cross-thread flags: the reading thread sets blnFinishedReading, UpdateDataGrid and
        /// blnEnableSaveButton, and updateTimer_Tick acts on each one and clears it.
        /// </summary>
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        List<String> listRegisterName1;
        List<ushort> listRegisterId;
        /// <summary>
        /// Number of Registers_Temp rows whose register values are complete; it is set only after a
        /// whole batch has been read.
        /// </summary>
        private int updatedCount = 0;
        /// <summary>
        /// Guards Registers_Temp and the RegisterUnit row against the reading thread and the timer
        /// using them at the same time.
        /// </summary>
        private readonly object dataLock = new object();

        /// <summary>
        /// Hides the reading indicator, fills the header lists and hides the grid's change-view
        /// button.
        /// </summary>
        public FrmInfoLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            UserControl_Loaded();
            LocalizeMe();

            ucData.ChangeViewButtonVisible = false;
        }

        /// <summary>
        /// Sets the button captions and appends the base headers Id, Date and Info;
        /// headerListWithUnits starts as a copy that UpdateUnits later extends with units.
        /// </summary>
        public void LocalizeMe()
        {
            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;
            // Adds to headerList without clearing it, so each call appends three more entries.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);

            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        void UserControl_Loaded()
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Progress and ProgressMax read and write the progress bar held by the shared clsMain
        /// instance.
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

        /// <summary>
        /// Read Data
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            // A read only starts if at least one register checkbox in wrapPanel is ticked.
            if (!IsAnyRCBChecked())
            {
                Common.FrmMessageBox frmMsgBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                frmMsgBox.ShowDialog();
            }
            else
            {
                // An enabled Save button means data is shown. It is disabled first, and the user
                // may save before InitializeData throws that data away.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    Common.FrmMessageBox frmMessageBox1 = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (frmMessageBox1.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }
                // The timer is created once and reused; every read restarts it and the tick stops
                // it when reading finishes.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += updateTimer_Tick;
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();
                this.Cursor = Cursors.Wait;

                // Order matters: InitializeData makes a new m_ILDS, SaveRegisters adds its
                // RegisterInUse row and register lists, and UpdateUCData binds the grid to that
                // new dataset before the thread runs.
                InitializeData();
                SaveRegisters();
                UpdateUCData();
                // Read is disabled during a read, so normally the previous thread has stopped; a
                // still-running thread is not replaced.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new Thread(ReadData);
                    // The thread shows FrmMessageBox dialogs, and WPF windows need an STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms while reading, so all control and dataset updates
        /// happen here, not on the reading thread.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // UpdateData runs before the finish handling, so rows from the last batch are copied
            // before the timer stops.
            if (UpdateDataGrid || blnFinishedReading)
            { 
                UpdateDataGrid = false;
                UpdateData();
            }
            // Stops polling and restores the buttons, indicator and progress bar.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }
            // Set only when the read loop ends normally, so a read that lost the connection leaves
            // Save disabled.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Replaces both the staging table and the displayed dataset and disables the selection and
        /// Read buttons until the tick re-enables them.
        /// </summary>
        private void InitializeData()
        {
            // InitializeData
            Registers_Temp = new InfoLogDataSet.RegistersDataTable();
            m_ILDS = new InfoLogDataSet();
            // RegisterUnit holds one row; ReadInfoRegister stores each register's unit in its
            // column and UpdateUnits reads it from index 0.
            InfoLogDataSet.RegisterUnitRow dr = m_ILDS.RegisterUnit.NewRegisterUnitRow();
            m_ILDS.RegisterUnit.AddRegisterUnitRow(dr);
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Builds the parallel lists listRegisterName1 and listRegisterId from the ticked
        /// checkboxes, in panel order. It also records each register's ticked state in a new
        /// RegisterInUse row.
        /// </summary>
        private void SaveRegisters()
        {
            InfoLogDataSet.RegisterInUseRow newRowRIU = m_ILDS.RegisterInUse.NewRegisterInUseRow();
            m_ILDS.RegisterInUse.AddRegisterInUseRow(newRowRIU);

            listRegisterName1 = new List<String>();
            listRegisterId = new List<ushort>();
            foreach (var item in wrapPanel.Children)
            {
                if(item != null)
                {
                    if (item is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)item).Checked)
                        {
                            listRegisterName1.Add(((Templates.UCRegisterCheckBox)item).RegisterName1);
                            listRegisterId.Add((ushort)((Templates.UCRegisterCheckBox)item).RegisterId);
                            // The register name is used as the column name, so every checkbox's
                            // RegisterName1 must match a RegisterInUse column.
                            newRowRIU[((Templates.UCRegisterCheckBox)item).RegisterName1] = true;
                        }
                        else
                        {
                            newRowRIU[((Templates.UCRegisterCheckBox)item).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to the current m_ILDS tables and headers. It must run again whenever
        /// m_ILDS or the header lists change.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_ILDS.Registers.AsDataView();
            ucData.ItemsSelection = m_ILDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Appends the unit string to the header at each checkbox's ColumnNumber, using the unit
        /// stored in RegisterUnit row 0.
        /// </summary>
        private void UpdateUnits()
        {
            // Headers //
            foreach (var item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is Templates.UCRegisterCheckBox)
                    {
                        // Any failure, such as a ColumnNumber outside the header lists or a unit
                        // not yet read (DBNull), leaves that header unchanged.
                        try
                        {
                            int col = ((Templates.UCRegisterCheckBox)item).ColumnNumber;
                            String colName = ((Templates.UCRegisterCheckBox)item).RegisterName1;
                            headerListWithUnits[col] = headerList[col] + " " + LogView.Common.clsUtils.UnitsForRegisters2((byte)m_ILDS.RegisterUnit[0][colName]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Copies staged rows from index RowsInDataSet up to updatedCount into m_ILDS.Registers.
        /// For example, with 16 rows shown and updatedCount 32, rows 16 to 31 are copied.
        /// </summary>
        private void UpdateData()
        {
            int RowsInDataSet = m_ILDS.Registers.Count;
            lock (dataLock)
            if (updatedCount > RowsInDataSet)
            {
                // An empty grid means this is the first batch, whose units ReadInfoRegister has
                // just stored, so the headers get their units now.
                if(RowsInDataSet == 0)
                {
                    UpdateUnits();
                }
                for (int i = RowsInDataSet; i < updatedCount; i++ )
                {
                    if (Registers_Temp.Count > i)
                    {
                        InfoLogDataSet.RegistersRow dataRow = m_ILDS.Registers.NewRegistersRow();
                        dataRow.ItemArray = Registers_Temp[i].ItemArray;
                        dataRow.Info = LogView.Common.clsUtils.MC21InfoCodeToString(dataRow.Info);
                        m_ILDS.Registers.AddRegistersRow(dataRow);
                        // The grid is rebound after the first row, so the unit headers set above
                        // are shown.
                        if (m_ILDS.Registers.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
            }
        }

        /// <summary>
        /// Runs on the background thread and walks info entries 1 to 36 in batches. For example,
        /// full batches give StartInfo 1, 17 and 33; the last batch reads 4 entries and ends on 36.
        /// </summary>
        private void ReadData()
        {
            ushort StartInfo = 1;
            ushort EndInfo = 36;

            bConnectionLost = false;

            Progress = 0;
            // A failed serial number read sets bConnectionLost, and the read ends here with the
            // lost-connection message.
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                Common.FrmMessageBox frmMsgBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                frmMsgBox.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            //Loop, up to 16 are read per time
            int NumberOfRowsToRead = EndInfo - StartInfo + 1;
            // The starting entry is kept so progress can be measured from it.
            int fromInfoStart = StartInfo;
            ProgressMax = NumberOfRowsToRead;
            ushort lastFoundInfo = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            // The loop also ends when ReadSetOfInfos sets bDone after finding a zero date or when
            // the connection is lost.
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfInfos(StartInfo, EndInfo, ref lastFoundInfo, ref bDone, dataFoundInPreviousRead);
                // Set after ReadSetOfInfos returns, so the timer never copies a row before its
                // register values are written.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                
                // lastFoundInfo equals StartInfo when the batch returned no values, stopped at its
                // first entry or returned a single value; equal to EndInfo means entry 36 was
                // reached.
                if (StartInfo == lastFoundInfo || EndInfo == lastFoundInfo)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    // The next batch starts one past the last entry; for example, after entries 1
                    // to 16 it starts at 17.
                    StartInfo = lastFoundInfo;
                    StartInfo++; // start at the next info
                }

                try
                {
                    // The progress is not exact, but will end up being correct.
                    //This is just a cosmetic thing and not something that the user needs to know.
                    Progress = (StartInfo-fromInfoStart);
                }
                catch { Progress = ProgressMax; }

                if (bConnectionLost)
                {
                    Common.FrmMessageBox frmMsgBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    frmMsgBox.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
                // After the first batch, an empty batch no longer shows the no-data message.
                dataFoundInPreviousRead = true;
            }
            // Reached only when the loop ended without a lost connection.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// Reads the meter serial number into the dataset; a failed read sets the flag passed in.
        /// </summary>
        void ReadSerialNo(ref bool bConnectionLost)
        {
            string serialNo;
            bConnectionLost = !clsMain.ReadSerialNo(out serialNo);
            m_ILDS.SerialNo.SetSerialNo(serialNo);
        }

        /// <summary>
        /// Reads the dates of up to 16 entries starting at fromInfo, stages one row per date and
        /// then fills the ticked registers for those rows. lastFoundInfo and bDone tell ReadData
        /// where to go on.
        /// </summary>
        private void ReadSetOfInfos(ushort fromInfo, ushort endInfo, ref ushort lastFoundInfo, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // For fromInfo 33 and endInfo 36 this is min(16, 4) = 4.
            byte numberOfRead = (byte)Math.Min(16, endInfo - fromInfo+1);
            
            List<double> v = new List<double>();
            byte unit = 0;
            string errorMessage = "";
            List<InfoLogDataSet.RegistersRow> rowArray = new List<InfoLogDataSet.RegistersRow>();
            
            // Dates use the same GetHistInfoData call as the registers, with the fixed id 1003.
            bool bRes3 = clsMain.GetHistInfoData(1003, fromInfo, numberOfRead, v, out unit, out errorMessage);

            // The meter may return fewer values than asked for, so the count actually received is
            // used from here on.
            numberOfRead = (byte)v.Count;

            // For 16 values from 17 this gives 32; no values gives fromInfo.
            lastFoundInfo = fromInfo;
            lastFoundInfo += (ushort)Math.Max(v.Count - 1, 0);

            if (bRes3)
            {
                for (int i = 0; i < numberOfRead; i++)
                {
                    double dt = v[i];
                    if (dt != 0.0)
                    {
                        // The value is decoded as a six-digit number YYMMDD; for example, 120305
                        // gives year 2000 + 12, month 3, day 5.
                        int year = 2000 + Convert.ToInt32(dt) / 10000;
                        int month = (Convert.ToInt32(dt) % 10000) / 100;
                        int day = Convert.ToInt32(dt) % 100;
                        DateTime newDate = new DateTime(year, month, day);
                        InfoLogDataSet.RegistersRow dataRow;
                        // The lock keeps UpdateData from reading Registers_Temp while rows are
                        // being added.
                        lock (dataLock)
                        {
                            dataRow = Registers_Temp.NewRegistersRow();
                            dataRow.Id = fromInfo + i;
                            dataRow.Date = newDate;

                            Registers_Temp.AddRegistersRow(dataRow);
                        }
                        rowArray.Add(dataRow); //  Registers_Temp
                    }
                    else
                    {
                        // A zero date ends the log: lastFoundInfo becomes this entry and bDone is
                        // set. Setting numberOfRead to i also ends the loop and limits the
                        // register reads to the rows before it.
                        lastFoundInfo = fromInfo; lastFoundInfo += (ushort)(i);
                        numberOfRead = (byte)i;
                        bDone = true;
                    } //else dt == 0
                } //for i


            } //if bRes3
            else
            {
                // This sets the field, which ReadData checks.
                bConnectionLost = true;
            }

            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Reads each ticked register for the same range, stopping once a read fails.
                    for (int j = 0; j < listRegisterName1.Count; j++)
                    {
                        if (!bConnectionLost) ReadInfoRegister(listRegisterId[j], listRegisterName1[j], rowArray, fromInfo, numberOfRead);
                    }
                }
                else
                {
                    //Check if there are no data
                    if (!dataFoundInPreviousRead)
                    {
                        // Shown only when the first batch finds no entries.
                        Common.FrmMessageBox frmMessageBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        frmMessageBox.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one register for numberOfInfos entries from fromInfo, stores its unit and writes
        /// value i into rowArray[i] under the register's column name.
        /// </summary>
        private void ReadInfoRegister(ushort RegisterId, String RegisterName1, List<InfoLogDataSet.RegistersRow> rowArray, ushort fromInfo, ushort numberOfInfos)
        {
            byte unit = 0;
            string errorMessage = "";

            List<double> iValues = new List<double>();
            // numberOfInfos is cast to byte; ReadSetOfInfos never passes more than 16.
            bool bRes = clsMain.GetHistInfoData(RegisterId, fromInfo, (byte)numberOfInfos, iValues, out unit, out errorMessage);

            if (bRes)
            {
                lock (dataLock)
                if (iValues.Count > 0)
                {
                    // Every batch overwrites the same RegisterUnit cell; UpdateUnits only reads it
                    // after the first batch.
                    m_ILDS.RegisterUnit[0][RegisterName1] = (object)unit; 
                    for (byte i = 0; i < iValues.Count; i++)
                    {
                        // These rows are already in Registers_Temp, so the values are written
                        // under the same lock UpdateData uses.
                        rowArray[i][RegisterName1] = (object)iValues[i];
                    }
                }
            } //if bRes
            else
            {
                bConnectionLost = true;
            }
        }

        private bool IsAnyRCBChecked()
        {
            return Common.clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            Common.clsCommon.SelectAll(wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            Common.clsCommon.SelectNone(wrapPanel);
        }

        /// <summary>
        /// Hands the dataset, data folder, Save button and row count to the shared SaveData helper,
        /// with a title and a file name prefix built from the meter's short name.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SaveData(m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
        }

        /// <summary>
        /// After a successful load, the unit headers, Info text and grid binding are rebuilt from
        /// the loaded m_ILDS.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (LogView.Common.clsCommon.LoadData(ucData, m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog")) 
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts each loaded row's Info code to text; a row that fails keeps its value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (InfoLogDataSet.RegistersRow dataRow in m_ILDS.Registers)
            {
                try
                {
                    dataRow.Info = LogView.Common.clsUtils.MC21InfoCodeToString(dataRow.Info);
                }
                catch { }
            }
        }
    }
}
