/*
 * Reads up to 50 info-log entries from the meter on a background thread and shows them in a data
 * grid, with save and load of the resulting InfoLogDataSet. A Read click resets the datasets,
 * records which register checkboxes are ticked, and starts ReadData. ReadData fetches the serial
 * number, then batches of at most 16 entries: first each batch's dates and times, then every
 * ticked register's values for the same entries, all written into the staging table
 * Registers_Temp. The background thread never touches the grid. It sets updatedCount and three
 * flags, which a half-second DispatcherTimer polls on the UI thread to copy new rows into m_ILDS,
 * re-enable the buttons and stop itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Data;
using LogView.Common;
using LogView.Templates;

namespace LogView.MC302
{
    /// <summary>
    /// Interaction logic for FrmInfoLogger.xaml
    /// </summary>
    public partial class FrmInfoLogger : UserControl
    {
        /// <summary>
        /// Staging table filled only by the background thread; UpdateData copies its rows into
        /// m_ILDS.Register by index, so rows must only ever be appended here.
        /// </summary>
        public InfoLogDataSet.RegisterDataTable Registers_Temp = new InfoLogDataSet.RegisterDataTable();
        /// <summary>
        /// Parallel to listRegisterId: entry i of both lists describes the same ticked checkbox,
        /// and ReadSetOfInfoLogs walks them with one shared index.
        /// </summary>
        List<string> listRegisterName1;
        List<ushort> listRegisterId;

        /// <summary>
        /// Dataset bound to the grid and passed to save and load; InitializeData replaces it on
        /// every read, so the grid must be rebound afterwards.
        /// </summary>
        public InfoLogDataSet m_ILDS = new InfoLogDataSet();
        bool bConnectionLost = false;
        /// <summary>
        /// Guards Registers_Temp and RegisterUnit, which the reader thread writes while the timer's
        /// UpdateData reads them.
        /// </summary>
        private readonly object registersLock = new object();

        /// <summary>
        /// Same order as headerList; UpdateUnits overwrites entries with the header plus a unit
        /// suffix, indexed by each checkbox's ColumnNumber.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        System.Windows.Threading.DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        /// <summary>
        /// The next three fields and updatedCount are set on the reader thread and consumed by
        /// updateTimer_Tick on the UI thread, which resets each flag once it has acted on it.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool UpdateDataGrid = false;
        /// <summary>
        /// Row count of Registers_Temp after the last completed batch; UpdateData copies rows only
        /// up to this index.
        /// </summary>
        int updatedCount = 0;
        public FrmInfoLogger()
        {
            InitializeComponent();
            imgReading.Visibility = System.Windows.Visibility.Hidden;
            // Called directly rather than as an event handler, so the saved checkbox selection is
            // restored before the control is first shown.
            UserControl_Loaded();
            LocalizeMe();

            ucData.ChangeViewButtonVisible = false;
        }

        public void LocalizeMe()
        {
            this.btnRead.Content = LogView.Common.Language.Language.Default.Read;
            this.btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            this.btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            this.btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            this.btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // The order of these entries sets the column indexes: Id 0, Date 1, E1 2, E3 3, Info
            // 4.
            this.headerList.Add("Id");
            this.headerList.Add(LogView.Common.Language.Language.Default.Date);

            this.rcbE1.Caption = LogView.Common.Language.Language.Default.E1;
            this.headerList.Add(LogView.Common.Language.Language.Default.E1);
            this.rcbE3.Caption = LogView.Common.Language.Language.Default.E3;
            this.headerList.Add(LogView.Common.Language.Language.Default.E3);
            this.rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            this.headerList.Add(LogView.Common.Language.Language.Default.Info);

            // Starts the unit-bearing header list as a plain copy; units are appended only once a
            // read or load supplies them.
            foreach (string header in this.headerList)
            {
                this.headerListWithUnits.Add(header);
            }
        }

        private void UserControl_Loaded()
        {
            LogView.Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC302CmbInfo, wrapPanel);
          }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LogView.Properties.Settings.Default.MC302CmbInfo = LogView.Common.clsCommon.GetCmbSettings(this.wrapPanel);
            LogView.Properties.Settings.Default.Save();
        }
        #region try get Progress/ProgressMax from main window
        int Progress
        {
            get { return clsMain.Instance().ProgressBar ; }
            set { clsMain.Instance().ProgressBar = value; }
        }
        int ProgressMax
        {
            get { return clsMain.Instance().ProgressBarMax; }
            set { clsMain.Instance().ProgressBarMax = value; }
        }
        #endregion

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            // A read with no register ticked is refused before any state is reset.
            if (!this.IsAnyRCBChecked())
            {
                LogView.Common.FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                fmb.ShowDialog();
                return;
            }

            // Save being enabled means a finished read has not been saved yet. It is disabled
            // here, and the timer enables it again only after the new read finishes.
            if (btnSave.IsEnabled)
            {
                this.btnSave.IsEnabled = false;
                FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                if (fmb.ShowDialog() == true)
                {
                    this.btnSave_Click(null, null);
                }
            }

            if (updateTimer == null)
            {
                updateTimer = new System.Windows.Threading.DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                // TimeSpan counts 100 ns ticks, so 5,000,000 ticks gives a half-second poll
                // interval.
                updateTimer.Interval = new TimeSpan(5000000);
            }
            updateTimer.Start();


            this.Cursor = Cursors.Wait;
            // The order matters: InitializeData creates the new dataset, SaveRegisters adds its
            // in-use row and register lists, and UpdateUCData then binds the grid to the still
            // empty tables.
            InitializeData();
            SaveRegisters();
            UpdateUCData();

            // A new reader is started only when none exists or the previous one has stopped.
            if ((backgroundThread == null) || (backgroundThread.ThreadState == System.Threading.ThreadState.Stopped))
            {
                imgReading.Visibility = System.Windows.Visibility.Visible;
                backgroundThread = new Thread(new ThreadStart(this.ReadData));
                // The reader thread opens FrmMessageBox dialogs itself, and WPF UI objects can
                // only be created on an STA thread.
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }
            // Reuses the unload handler to persist the current checkbox selection to settings at
            // each read.
            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {

            // Runs when a batch arrived or reading ended, so the rows of the final batch are still
            // copied before the timer stops below.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData(); //update the datagrid with added data...
            }

            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = btnSelectAll.IsEnabled = true;
                imgReading.Visibility = System.Windows.Visibility.Hidden;
                Progress = 0;
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;

                this.btnSave.IsEnabled = true;
            }

        }

        void UpdateData()
        {
            // Rows already shown; only Registers_Temp rows from this index up to updatedCount are
            // new. For example, with 16 shown and updatedCount 32, rows 16 to 31 are copied.
            int intFormerCount = m_ILDS.Register.Count;

            lock (registersLock)
            if (updatedCount > intFormerCount)
            {
                // Units are put into the headers once, when the first rows of a read arrive. By
                // then the reader has stored them in RegisterUnit, because updatedCount is set
                // only after a whole batch, register values included, is read.
                if (intFormerCount == 0)
                {
                    UpdateUnits();
                }
                for (int i = intFormerCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        InfoLogDataSet.RegisterRow newRow = m_ILDS.Register.NewRegisterRow();
                        newRow.ItemArray = Registers_Temp[i].ItemArray;
                        // The copied INFO value is passed through MC302InfoCodeToString before the
                        // row is added, so the grid shows its result rather than the raw value.
                        newRow.INFO = LogView.Common.clsUtils.MC302InfoCodeToString(newRow.INFO);
                        m_ILDS.Register.AddRegisterRow(newRow);

                        // Rebinding after the first row lets the grid pick up the headers that
                        // UpdateUnits just rewrote.
                        if (m_ILDS.Register.Count == 1)
                        {
                            this.UpdateUCData();
                        }

                    }
                }
                ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
            }
        }


        void InitializeData()
        {
            Registers_Temp = new InfoLogDataSet.RegisterDataTable();
            m_ILDS = new InfoLogDataSet();
            // The single RegisterUnit row is addressed as index 0 by ReadInfoLogRegister and
            // UpdateUnits.
            InfoLogDataSet.RegisterUnitRow registerUnitRow = m_ILDS.RegisterUnit.NewRegisterUnitRow();
            m_ILDS.RegisterUnit.AddRegisterUnitRow(registerUnitRow);

            this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = btnSelectAll.IsEnabled = false;
            Progress = 0;
        }

        void SaveRegisters()
        {
            // One RegisterInUse row, with a true or false column per checkbox, is given to the
            // grid as ItemsSelection.
            InfoLogDataSet.RegisterInUseRow registerInUseRow = m_ILDS.RegisterInUse.NewRegisterInUseRow();
            m_ILDS.RegisterInUse.AddRegisterInUseRow(registerInUseRow);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            foreach (Object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {

                        if (((UCRegisterCheckBox)o).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)o).RegisterId);
                            registerInUseRow[((UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            registerInUseRow[((UCRegisterCheckBox)o).RegisterName1] = false;
                        }

                    }
                }
            }
        }


        void UpdateUCData()
        {
            this.ucData.ItemsSource = m_ILDS.Register.AsDataView();
            this.ucData.ItemsSelection = m_ILDS.RegisterInUse.AsDataView();
            this.ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
            this.ucData.HeaderList = this.headerListWithUnits;
            this.ucData.DateStringFormat = "";
            // The standard format string "d" gives the short date pattern of the current culture.
            this.ucData.DateTimeStringFormat = "d";
            this.ucData.UpdateVisibilityAndHeaders();
        }


        void UpdateUnits()
        {
            foreach (Object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        try
                        {

                            int intCol = ((UCRegisterCheckBox)o).ColumnNumber;
                            string registerName1 = ((UCRegisterCheckBox)o).RegisterName1;
                            // Casting the unit cell to byte throws when it was never filled. The
                            // empty catch then leaves that header unchanged, and a ColumnNumber
                            // outside the list is skipped the same way.
                            this.headerListWithUnits[intCol] = this.headerList[intCol] + " " + LogView.Common.clsUtils.UnitsForRegisters2((byte)(m_ILDS.RegisterUnit[0][registerName1]));
                        }
                        catch
                        {
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Read the data
        /// </summary>
        void ReadData()
        {
            ushort fromInfoLog = 1;
            // Entries 1 to 50 are read, so availableInfoLogs and ProgressMax come to 50.
            ushort maxNumberOfIdsToRead = 50;

            bConnectionLost = false;
            Progress = 0;

            //Read the SerialNumber
            ReadSerialNo(ref this.bConnectionLost);
            // Without a serial number nothing is read; blnFinishedReading lets the timer re-enable
            // the buttons while Save stays disabled.
            if (this.bConnectionLost)
            {
                FrmMessageBox fmbLost = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                fmbLost.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            int availableInfoLogs = maxNumberOfIdsToRead - fromInfoLog + 1;

            int minProgress = fromInfoLog;
            ProgressMax = availableInfoLogs;
            ushort lastFoundInfoLog = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            //Read the infologs.
            //Some infologs may be empty (value = 0) reading stops at maxNumberOfIdsToRead
            for (; !bDone && !this.bConnectionLost; dataFoundInPreviousRead = true)
            {
                ReadSetOfInfoLogs(fromInfoLog, maxNumberOfIdsToRead, ref lastFoundInfoLog, ref bDone, dataFoundInPreviousRead);

                // Set only after the batch, register values included, is complete, so UpdateData
                // never copies a half-filled row.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // Reading ends when a batch reached no further than its start, for instance when
                // it returned at most one entry or its first date was zero, or when it reached
                // entry 50.
                if ((lastFoundInfoLog == fromInfoLog) || (lastFoundInfoLog == maxNumberOfIdsToRead))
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
                    // Progress counts entries already requested, for example 16 after the first
                    // full batch. If setting it throws, the bar is filled instead.
                    Progress = fromInfoLog - minProgress;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost == true)
                {
                    FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    fmb.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }
            // Reached only when the loop ends without a lost connection, so only a completed read
            // makes Save available.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string serialNo;
            // A failed serial-number read is treated as a lost connection; the returned string is
            // stored either way.
            bConnectionLost = !clsMain.ReadSerialNo(out serialNo);

            m_ILDS.SerialNo.SetSerialNo(serialNo);
        }

        /// <summary>
        ///	Read a set of infologs
        /// </summary>
        /// <param name="fromInfoLog"></param>
        /// <param name="endInfoLog"></param>
        /// <param name="lastFoundInfoLog"></param>
        /// <param name="bDone"></param>
        /// <param name="dataFoundInPreviousRead"></param>
        private void ReadSetOfInfoLogs(ushort fromInfoLog, ushort endInfoLog, ref ushort lastFoundInfoLog, ref bool bDone, bool dataFoundInPreviousRead)
        {
            bool compRet;

            // At most 16 entries per request, fewer near the end: a start of 49 with end 50 asks
            // for 2.
            Byte amount = (byte)Math.Min(16, endInfoLog - fromInfoLog + 1);
            List<decimal> vValues = new List<decimal>();
            List<decimal> vTimes = new List<decimal>();

            List<InfoLogDataSet.RegisterRow> rowArray = new List<InfoLogDataSet.RegisterRow>();
            string errorMessage = "";
            Byte unit = 0;
            // The first request's values are later decoded as dates, the second's as times of day.
            // The second asks for exactly as many entries as the first returned, so both lists
            // line up by index.
            compRet = clsMain.GetHistInfoData(1003, fromInfoLog, amount, vValues, out unit, out errorMessage);
            if (compRet)
                compRet = clsMain.GetHistInfoData(1002, fromInfoLog, (Byte)vValues.Count, vTimes, out unit, out errorMessage);
            amount = (byte)vValues.Count;
            lastFoundInfoLog = fromInfoLog;
            // Assumes every returned entry is valid. For example, a start of 17 with 16 values
            // gives 32; a zero date below lowers it.
            lastFoundInfoLog += (ushort)Math.Max(vValues.Count - 1, 0);
            if (compRet)
            {
                for (int i = 0; i < amount; i++)
                {
                    double value = (double)vValues[i];
                    double seconds = (double)vTimes[i];
                    // A zero date marks an empty log slot and ends the batch.
                    if (value != 0)
                    {
                        // The date value is split into decimal digit pairs: the last two give the
                        // day, the two above them the month, and the rest plus 2000 the year. The
                        // time splits the same way, so 134502 gives 13 h 45 min 2 s.
                        Int32 year = 2000 + Convert.ToInt32(value) / 10000;
                        Int32 month = (Convert.ToInt32(value) % 10000 / 100);
                        Int32 day = Convert.ToInt32(value) % 100;
                        Int32 hour = Convert.ToInt32(seconds) / 10000;
                        Int32 minute = (Convert.ToInt32(seconds) % 10000 / 100);
                        Int32 second = Convert.ToInt32(seconds) % 100;

                        DateTime newdate = new DateTime(year, month, day, hour, minute, second);
                        InfoLogDataSet.RegisterRow newRow;
                        lock (registersLock)
                        {
                            newRow = Registers_Temp.NewRegisterRow();
                            newRow.Id = fromInfoLog + i;
                            newRow.Date = newdate;

                            Registers_Temp.AddRegisterRow(newRow);
                        }
                        // rowArray keeps the new rows in entry order; ReadInfoLogRegister fills
                        // the rows in this list by position.
                        rowArray.Add(newRow);
                    }
                    else
                    {
                        lastFoundInfoLog = fromInfoLog;
                        lastFoundInfoLog += (ushort)i;
                        // Lowering amount to i also ends the for loop, whose condition compares
                        // against amount, and limits the register reads to the i valid entries.
                        // For example, values v, v, 0 from 17 give rows 17 and 18, with last found
                        // 19.
                        amount = (byte)i;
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
                    for (int rcbcount = 0; rcbcount < listRegisterName1.Count; rcbcount++)
                    {
                        // Stops requesting further registers as soon as one request fails.
                        if (!bConnectionLost)
                            ReadInfoLogRegister(listRegisterId[rcbcount], listRegisterName1[rcbcount], rowArray, fromInfoLog, amount);
                    }
                }
                else
                {
                    // An empty batch after earlier data simply ends the read; only an empty first
                    // batch is reported as an empty logger.
                    if (dataFoundInPreviousRead == false)
                    {
                        LogView.Common.FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        fmb.ShowDialog();
                    }
                }
            }

        }

        /// <summary>
        ///	Read an info log register from the meter
        /// </summary>
        /// <param name="RegisterId"></param>
        /// <param name="RegisterName1"></param>
        /// <param name="rowArray"></param>
        /// <param name="fromInfoLog"></param>
        /// <param name="numberOfInfoLogs"></param>
        private void ReadInfoLogRegister(ushort RegisterId, string RegisterName1, List<InfoLogDataSet.RegisterRow> rowArray, ushort fromInfoLog, ushort numberOfInfoLogs)
        {
            Byte unit = 0;
            string strRet = "";
            List<decimal> vValues = new List<decimal>();

            // Requests the register's values for the same entry range as the batch's dates, so
            // value i belongs to rowArray row i.
            bool successful = clsMain.GetHistInfoData(RegisterId, fromInfoLog, (Byte)numberOfInfoLogs, vValues, out unit, out strRet);

            if (successful)
            {
                if (vValues.Count > 0)
                {
                    lock (registersLock)
                    {
                        // The unit is stored per register name in the single RegisterUnit row;
                        // each batch's request writes it again.
                        m_ILDS.RegisterUnit[0][RegisterName1] = unit;
                    }
                    for (Byte i = 0; i < vValues.Count; i++)
                    {
                        lock (registersLock)
                        {
                            rowArray[i][RegisterName1] = vValues[i];
                        }
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }
        #region Commonly used code
        bool IsAnyRCBChecked()
        {
            return (clsCommon.IsAnyRCBChecked(this.wrapPanel));
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(this.wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(this.wrapPanel);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Also called from btnRead_Click with null arguments when the user chooses to save
            // before reading again.
            clsCommon.SaveData(m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, units, INFO text and the grid binding are refreshed for the
            // loaded dataset.
            if (LogView.Common.clsCommon.LoadData(this.ucData, this.m_ILDS, clsMain.DataDir, this.btnSave, this.m_ILDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog"))
            {
                this.Progress = 0;
                this.UpdateUnits();
                this.UpdateLanguage();
                this.UpdateUCData();
            }
        }
        #endregion
        private void UpdateLanguage()
        {
            // Passes every loaded row's INFO through MC302InfoCodeToString, as UpdateData does for
            // read rows; a row that fails keeps its stored value.
            foreach (InfoLogDataSet.RegisterRow row in m_ILDS.Register)
            {
                try
                {
                    row.INFO = LogView.Common.clsUtils.MC302InfoCodeToString(row.INFO);
                }
                catch
                {
                }
            }

        }
    }
}
