/*
 * Reads info log entries and the ticked registers from the connected meter on a background thread,
 * and shows them in the ucData grid. btnRead_Click resets the dataset and records which register
 * checkboxes are ticked. It then starts ReadData, which walks entries 1 to 50 in batches of up to
 * 16 and appends rows to Registers_Temp under tempLock. A 500 ms DispatcherTimer on the UI thread
 * copies newly completed rows into m_ILDS, which the grid is bound to, and re-enables the buttons
 * once the reader raises its finished flag. Besides the row tables, the reader and the timer share
 * updatedCount, UpdateDataGrid, blnFinishedReading and blnEnableSaveButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using LogView.Common;
using LogView.Templates;
using System.Windows.Threading;
using System.Threading;

namespace LogView.MC402
{
    public partial class FrmInfoLogger : UserControl
    {
        /// <summary>
        /// Names of the ticked registers in wrapPanel order; listRegisterId holds the matching ids
        /// at the same indexes, and ReadSetOfInfoLogs pairs them by index.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;

        /// <summary>
        /// Staging table filled by the reading thread; rows are added to it under tempLock and
        /// copied out of it under the same lock by UpdateData.
        /// </summary>
        public InfoLogDataSet.RegistersDataTable Registers_Temp = new InfoLogDataSet.RegistersDataTable();
        private readonly object tempLock = new object();
        /// <summary>
        /// Dataset the grid is bound to through UpdateUCData; the timer appends rows to its
        /// Registers table in UpdateData.
        /// </summary>
        public InfoLogDataSet m_ILDS = new InfoLogDataSet();

        /// <summary>
        /// Set by the reading thread when a meter call fails; ReadData stops its loop and shows an
        /// error once it is set.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Headers handed to the grid; UpdateUnits overwrites entries with unit suffixes, while
        /// headerList keeps the plain texts to rebuild them from.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        private bool blnEnableSaveButton = false;


        /// <summary>
        /// Set by the reader when it stops for any reason; the timer clears it after its final grid
        /// update.
        /// </summary>
        private bool blnFinishedReading = false;
        /// <summary>
        /// Set after each batch so the next tick copies the rows counted in updatedCount.
        /// </summary>
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Number of staged rows whose register values are already filled; UpdateData copies rows
        /// up to this count and not beyond.
        /// </summary>
        int updatedCount = 0;
        /// <summary>
        /// Logger Information in MC402
        /// </summary>
        public FrmInfoLogger()
        {
            this.InitializeComponent();

            this.imgReading.Visibility = Visibility.Hidden;

            // Restores the checkbox states saved after an earlier read.
            this.UserControl_Loaded();
            this.LocalizeMe();
            this.ucData.ChangeViewButtonVisible = false;
        }

        /// <summary>
        /// Localize
        /// </summary>
        public void LocalizeMe()
        {
            this.btnRead.Content = LogView.Common.Language.Language.Default.Read;
            this.btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            this.btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            this.btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            this.btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // These three base headers are appended on every call, so LocalizeMe relies on being
            // run once, from the constructor.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);

            this.rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);


            foreach (string h in headerList)
            {
                this.headerListWithUnits.Add(h);
            }
        }

        private void UserControl_Loaded()
        {
            // Restores which register checkboxes are ticked from the MC402CmbInfo setting.
            Common.clsCommon.RestoreCmbSettings(LogView.Properties.Settings.Default.MC402CmbInfo, this.wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // btnRead_Click also calls this directly, so the chosen registers are kept even if the
            // control is never unloaded.
            Properties.Settings.Default.MC402CmbInfo = Common.clsCommon.GetCmbSettings(this.wrapPanel);
            Properties.Settings.Default.Save();
        }

        private int Progress
        {
            // Forwards to the progress value held by clsMain.Instance().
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
            // Cleared first so a stale finished flag from a previous read cannot make the next
            // tick stop the timer at once.
            this.blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox info = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                info.ShowDialog();
            }
            else
            {
                // An enabled Save button means the grid holds an unsaved read; the user is offered
                // a save before InitializeData discards it.
                if (this.btnSave.IsEnabled)
                {
                    this.btnSave.IsEnabled = false;
                    FrmMessageBox saveIt = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (saveIt.ShowDialog() == true)
                    {
                        this.btnSave_Click(null, null);
                    }
                }

                // The timer is created once and reused; the tick handler stops it when a read
                // finishes and each read restarts it.
                if (this.updateTimer == null)
                {
                    this.updateTimer = new DispatcherTimer();
                    this.updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    this.updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }

                this.updateTimer.Start();

                this.Cursor = Cursors.Wait;
                // InitializeData must replace the tables before SaveRegisters adds the
                // RegisterInUse row and UpdateUCData binds the grid to the new, empty views.
                this.InitializeData();
                this.SaveRegisters();
                this.UpdateUCData();
                // A new reader starts only when no earlier one is still alive.
                if (this.backgroundThread == null || this.backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    this.imgReading.Visibility = Visibility.Visible;
                    this.backgroundThread = new Thread(new ThreadStart(this.ReadData));
                    // STA lets the reading thread create and show the FrmMessageBox dialogs it
                    // raises on a lost connection or an empty log.
                    this.backgroundThread.SetApartmentState(ApartmentState.STA);
                    this.backgroundThread.Start();
                }
                this.UserControl_Unloaded(null,null);
                this.Cursor = Cursors.Arrow;
            }
        }

        void updateTimer_Tick(object sender, EventArgs e)
        {
            // The copy also runs on the finishing tick, so the last batch reaches the grid before
            // the timer stops.
            if (UpdateDataGrid || blnFinishedReading)
            {
                this.UpdateDataGrid = false;
                UpdateData();
            }

            if (this.blnFinishedReading)
            {
                this.blnFinishedReading = false;

                this.updateTimer.Stop();

                // Re-enables the buttons that InitializeData disabled for the read.
                this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled =
                this.btnRead.IsEnabled = true;
                this.imgReading.Visibility = Visibility.Hidden;

                this.Progress = 0;
            }

            // Set only when ReadData ran through without a lost connection, so a failed read
            // leaves Save disabled.
            if (this.blnEnableSaveButton)
            {
                this.blnEnableSaveButton = false;
                this.btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies staged rows from the current grid count up to updatedCount into m_ILDS, turning
        /// each Info code into text with InfoCodeToString. Example: with 16 rows shown and
        /// updatedCount 32, rows 16 to 31 of Registers_Temp are copied.
        /// </summary>
        private void UpdateData()
        {
            int index = m_ILDS.Registers.Count;
            // The lock covers the whole if, so the reader cannot add rows or write register values
            // while rows are being copied.
            lock (this.tempLock)
            if (updatedCount > index)
            {
                // By the first batch ReadInfoLogRegister has stored the units in RegisterUnit, so
                // the headers get their unit suffixes before any rows appear.
                if (index == 0)
                {
                    this.UpdateUnits();
                }

                for (int i = index; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        InfoLogDataSet.RegistersRow newRow = m_ILDS.Registers.NewRegistersRow();
                        newRow.ItemArray = Registers_Temp[i].ItemArray;
                        newRow.Info = LogView.Common.clsUtils.InfoCodeToString(newRow.Info);
                        this.m_ILDS.Registers.AddRegistersRow(newRow);
                        // Rebinding after the first row refreshes headers and column visibility
                        // with the units just added.
                        if (m_ILDS.Registers.Count == 1)
                        {
                            this.UpdateUCData();
                        }
                    }
                }

                this.ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();
            }
        }

        private void InitializeData()
        {
            this.Registers_Temp = new InfoLogDataSet.RegistersDataTable();
            this.m_ILDS = new InfoLogDataSet();

            // A single RegisterUnit row is created; ReadInfoLogRegister and UpdateUnits index it
            // as row 0.
            InfoLogDataSet.RegisterUnitRow registerUnitRow = m_ILDS.RegisterUnit.NewRegisterUnitRow();
            m_ILDS.RegisterUnit.AddRegisterUnitRow(registerUnitRow);


            this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled =
                this.btnRead.IsEnabled = false;
            this.Progress = 0;
        }

        private void SaveRegisters()
        {
            // The RegisterInUse row stores each checkbox's register name as true or false and
            // becomes the grid's ItemsSelection.
            InfoLogDataSet.RegisterInUseRow RegisterInUseRow = m_ILDS.RegisterInUse.NewRegisterInUseRow();
            this.m_ILDS.RegisterInUse.AddRegisterInUseRow(RegisterInUseRow);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();

            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)o).Checked)
                        {
                            this.listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
                            this.listRegisterId.Add((ushort)((UCRegisterCheckBox)o).RegisterId);
                            RegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            RegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            this.ucData.ItemsSource = this.m_ILDS.Registers.AsDataView();
            this.ucData.ItemsSelection = this.m_ILDS.RegisterInUse.AsDataView();
            this.ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();
            this.ucData.HeaderList = this.headerListWithUnits;

            // "d" is the .NET short date pattern, used here for both the date and the date-time
            // formats.
            this.ucData.DateStringFormat = "d";
            this.ucData.DateTimeStringFormat = "d";

            this.ucData.UpdateVisibilityAndHeaders();

        }

        /// <summary>
        /// For each checkbox, replaces the header at its ColumnNumber with the plain header plus
        /// the unit text for the code stored in RegisterUnit. A checkbox whose index or unit lookup
        /// throws keeps its header unchanged.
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
                            int index = ((UCRegisterCheckBox)o).ColumnNumber;
                            string name1 = ((UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[index] = this.headerList[index] + " " + LogView.Common.clsUtils.UnitsForRegisters2((byte)this.m_ILDS.RegisterUnit[0][name1]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the reading thread. It reads the customer number, then entries 1 to 50 in
        /// batches: 1–16, 17–32 and 33–48, then 49–50, where lastFoundInfoLog equals to and reading
        /// stops. A batch that meets an empty entry ends the loop through bDone.
        /// </summary>
        private void ReadData()
        {
            ushort from = 1;
            ushort to = 50;

            this.bConnectionLost = false;

            this.Progress = 0;
            ReadCustomerNo(ref bConnectionLost);
            if (this.bConnectionLost)
            {
                FrmMessageBox lostInfo = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                lostInfo.ShowDialog();
                this.blnFinishedReading = true;
                return;
            }
            
            int max = to - from + 1;
            int progressBase = from;
            this.ProgressMax = max;
            ushort lastFoundInfoLog = 0;
            bool bDone = false;


            bool dataFoundInPreviousRead = false;

            while (!bDone && !this.bConnectionLost)
            {
                this.ReadSetOfInfoLogs(from, to,
                    ref lastFoundInfoLog, ref bDone, dataFoundInPreviousRead);


                // updatedCount is set only after ReadSetOfInfoLogs has filled the register
                // columns, so the timer does not copy half-filled rows.
                this.updatedCount = Registers_Temp.Count;
                this.UpdateDataGrid = true;

                // Stops when a batch returned at most one entry, so lastFoundInfoLog stayed at
                // from, or when it reached the last entry.
                if (from == lastFoundInfoLog || to == lastFoundInfoLog)
                {
                    this.blnFinishedReading = true;
                    bDone = true;
                }
                else
                {


                    // The next batch starts right after the last entry returned.
                    from = lastFoundInfoLog;
                    from++;
                }

                try
                {
                    // Progress counts entries advanced past the first, e.g. 16 after the first
                    // full batch.
                    this.Progress = from - progressBase;
                }
                catch
                {
                    this.Progress = this.ProgressMax;
                }

                if (this.bConnectionLost)
                {

                    FrmMessageBox info = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    info.ShowDialog();
                    this.blnFinishedReading = true;
                    return;
                }



                // After the first pass, an empty batch no longer shows the no-data message.
                dataFoundInPreviousRead = true;

            }

            this.blnEnableSaveButton = true;
            this.blnFinishedReading = true;
        }

        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string CustomerNo;

            // A failed clsMain.ReadCustomerNo counts as a lost connection; the returned number is
            // stored either way.
            bConnectionLost = !clsMain.ReadCustomerNo(out CustomerNo);

            this.m_ILDS.CustomerNo.SetCustomerNo(CustomerNo);
        }

        /// <summary>
        /// Reads up to 16 entries from fromInfoLog. It first reads their dates from register 1003,
        /// then reads times from 1002 for as many entries as dates came back, then each ticked
        /// register. The last entry number returned goes out through lastFoundInfoLog, and bDone is
        /// set when an entry has a zero date.
        /// </summary>
        private void ReadSetOfInfoLogs(
            ushort fromInfoLog, ushort endInfoLog,
            ref ushort lastFoundInfoLog, ref bool bDone,
            bool dataFoundInPreviousRead)
        {
            // Example: from 1 to 50 gives 16; from 49 to 50 gives 2.
            byte numberOfInfoLogs = (byte)Math.Min(16, endInfoLog - fromInfoLog + 1);

            string errorMessage = "";
            byte nUnit = 0;

            List<double> timestampArray = new List<double>();
            List<double> timeArray = new List<double>();

            List<InfoLogDataSet.RegistersRow> rowArray = new List<InfoLogDataSet.RegistersRow>();
            
            bool success = clsMain.GetHistInfoData(1003, fromInfoLog, numberOfInfoLogs, timestampArray, out nUnit, out errorMessage);
            if (success)
                success = clsMain.GetHistInfoData(1002, fromInfoLog, (byte)timestampArray.Count, timeArray, out nUnit, out errorMessage);
            
            // From here on, the count actually returned is used, not the count requested.
            numberOfInfoLogs = (byte)(timestampArray.Count);

            lastFoundInfoLog = fromInfoLog;
            if (timestampArray.Count > 0)
                lastFoundInfoLog = (ushort)(lastFoundInfoLog + (ushort)(timestampArray.Count - 1));
            if (success)
            {
                for (int i = 0; i < numberOfInfoLogs; i++)
                {
                    double timestamp = timestampArray[i];
                    double time = timeArray[i];
                    if (timestamp != 0.0)
                    {
                        // The date value is decoded as YYMMDD digits with years from 2000, and the
                        // time value as HHMMSS, e.g. 134501 gives 13:45:01.
                        int year = 2000 + Convert.ToInt32(timestamp) / 10000;
                        int month = (Convert.ToInt32(timestamp) % 10000) / 100;
                        int day = Convert.ToInt32(timestamp) % 100;

                        int hour = Convert.ToInt32(time) / 10000;
                        int min = (Convert.ToInt32(time) % 10000) / 100;
                        int sec = Convert.ToInt32(time) % 100;

                        DateTime time2 = new DateTime(year, month, day, hour, min, sec);

                        InfoLogDataSet.RegistersRow row;
                        lock (this.tempLock)
                        {
                            row = Registers_Temp.NewRegistersRow();

                            // Id is the entry's number in the logger: fromInfoLog plus its offset
                            // in the batch.
                            row.Id = fromInfoLog + i;
                            row.Date = time2;

                            Registers_Temp.AddRegistersRow(row);
                        }

                        rowArray.Add(row);
                    }
                    else
                    {
                        // A zero date marks the end of the log. lastFoundInfoLog becomes this
                        // entry's number, and shrinking numberOfInfoLogs to i ends the loop and
                        // limits the register reads to the rows created.
                        lastFoundInfoLog = fromInfoLog;
                        lastFoundInfoLog = (ushort)(lastFoundInfoLog + (ushort)i);
                        numberOfInfoLogs = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                this.bConnectionLost = true;
            }

            if (!this.bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Each register read checks the flag first, so one failure skips the remaining
                    // registers.
                    for (int r = 0; r < this.listRegisterName1.Count; r++)
                    {
                        if (!this.bConnectionLost)
                            this.ReadInfoLogRegister(this.listRegisterId[r], this.listRegisterName1[r], rowArray, fromInfoLog, numberOfInfoLogs);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox info = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        info.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Reads one register's values for the batch and stores its unit code in RegisterUnit row
        /// 0. Each value goes into column RegisterName1 of the row at the same position in
        /// rowArray, which holds the batch rows in entry order. A failed call sets bConnectionLost.
        /// </summary>
        private void ReadInfoLogRegister(
            ushort RegisterId,
            string RegisterName1,
            List<InfoLogDataSet.RegistersRow> rowArray,
            ushort fromInfoLog,
            ushort numberOfInfoLogs)
        {


            byte nUnit = 0;
            string errorMessage = "";
            List<double> dataArray = new List<double>();
           
            bool success = clsMain.GetHistInfoData(RegisterId, fromInfoLog, (byte)numberOfInfoLogs, dataArray, out nUnit, out errorMessage);
            if (success)
            {
                // Locked because these rows already sit in Registers_Temp, which the timer may be
                // copying.
                lock (this.tempLock)
                if (dataArray.Count > 0)
                {
                    this.m_ILDS.RegisterUnit[0][RegisterName1] = nUnit;

                    for (byte inx = 0; inx < dataArray.Count; inx++)
                    {
                        rowArray[inx][RegisterName1] = dataArray[inx];
                    }
                }
            }
            else
            {
                this.bConnectionLost = true;
            }

        }

        private bool IsAnyRCBChecked()
        {
            return Common.clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            Common.clsCommon.SelectAll(this.wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            Common.clsCommon.SelectNone(this.wrapPanel);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The dataset is saved with its row count and with titles built from MeterNameShort.
            Common.clsCommon.SaveData(this.m_ILDS, clsMain.DataDir, this.btnSave, this.m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, headers, Info texts and the grid binding are rebuilt for
            // the loaded dataset.
            if (Common.clsCommon.LoadData(this.ucData, this.m_ILDS, clsMain.DataDir, this.btnSave, this.m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog"))
            {
                this.Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                this.UpdateUCData();
            }
        }
        
        /// <summary>
        /// Turns each loaded row's Info code into text with InfoCodeToString; a row where this
        /// throws keeps its value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (InfoLogDataSet.RegistersRow row in this.m_ILDS.Registers)
            {
                try
                {
                    row.Info = LogView.Common.clsUtils.InfoCodeToString(row.Info);

                }
                catch
                {
                }
            }
        }
    }
}
