/*
 * Lets the user pick a date range and a set of register check boxes, reads the meter's daily log
 * for those days on a background thread, and shows the rows in ucData. btnRead_Click turns the two
 * dates into day offsets back from today, replaces the dataset, records the checked registers and
 * starts ReadData on an STA thread. ReadData fetches the log in chunks of up to 16 days. For each
 * chunk it first gets the dates, then each selected register's values, and writes the rows into
 * Registers_Temp under tempLock. A 500 ms DispatcherTimer on the UI thread polls flags set by the
 * worker and copies new rows from Registers_Temp into m_DLDS, which ucData is bound to. Check box
 * choices are kept in the application settings between sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using LogView.Templates;
using LogView.Common;

namespace LogView.MC302
{
    /// <summary>
    /// Interaction logic for FrmDayLogger.xaml
    /// </summary>
    public partial class FrmDayLogger : UserControl
    {
        #region Fields
        /// <summary>
        /// Day offsets counted back from today, set by btnRead_Click so that day1 &lt;= day2 (day1
        /// is the more recent day) and read by ReadData on the worker thread.
        /// </summary>
        private int day1 = 0;
        private int day2 = 0;
        /// <summary>
        /// Parallel lists filled by SaveRegisters in wrapPanel order; the same index in both refers
        /// to the same checked box.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;

        /// <summary>
        /// Staging table written by the worker thread and copied by UpdateData on the UI thread;
        /// every access from either side goes through tempLock.
        /// </summary>
        public DayLogDataSet.RegisterDataTable Registers_Temp = new DayLogDataSet.RegisterDataTable();
        private readonly object tempLock = new object();
        /// <summary>
        /// Dataset bound to ucData; InitializeData replaces it on each read, so UpdateUCData must
        /// run afterwards to rebind the grid.
        /// </summary>
        public DayLogDataSet m_DLDS = new DayLogDataSet();
        
        /// <summary>
        /// Set by ReadSerialNo, ReadSetOfDays or ReadDayRegister when a meter call fails; it ends
        /// the read loop and skips further register reads.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Starts as a copy of headerList; UpdateUnits rewrites entries as bare caption plus unit,
        /// so headerList must keep the plain captions.
        /// </summary>
        private List<String> headerListWithUnits = new List<string>();
        private List<String> headerList = new List<string>();
        /// <summary>
        /// Selectable window runs from 460 days ago to yesterday, so day offsets stay between 1 and
        /// 460.
        /// </summary>
        private DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        private DateTime DisplayDateStart = DateTime.Today.AddDays(-460);
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        /// <summary>
        /// These flags are written by the worker thread and consumed and reset by updateTimer_Tick
        /// on the UI thread.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Row count of Registers_Temp after the last finished chunk; UpdateData copies rows up to
        /// this index.
        /// </summary>
        private int updatedCount = 0;
        #endregion

        #region Constructor

        public FrmDayLogger()
            : base()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;

            // Runs here so the pickers and restored check boxes are set before the control is
            // first shown.
            this.UserControl_Loaded();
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

            // Headers are appended in this order (Id, Date, E1, E3, V1, Info); UpdateUnits indexes
            // both lists by each check box's ColumnNumber, so that number must match the position
            // here.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            
            rcbE1.Caption = LogView.Common.Language.Language.Default.E1;
            headerList.Add(LogView.Common.Language.Language.Default.E1);

            rcbE3.Caption = LogView.Common.Language.Language.Default.E3;
            headerList.Add(LogView.Common.Language.Language.Default.E3);

            rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
            headerList.Add(LogView.Common.Language.Language.Default.V1);

            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);

            // The copy lets units be added later without losing the bare captions.
            foreach (string h in headerList)
                headerListWithUnits.Add(h);
        }

        private void UserControl_Loaded()
        {
            dtpFrom.DisplayDateStart = DisplayDateStart;
            dtpFrom.DisplayDateEnd = DisplayDateEnd;
            dtpFrom.SelectedDate = DisplayDateEnd;

            dtpTo.DisplayDateStart = DisplayDateStart;
            dtpTo.DisplayDateEnd = DisplayDateEnd;
            dtpTo.SelectedDate = DisplayDateEnd;

            // Restores which register boxes were checked, from the stored MC302CmbDays setting.
            clsCommon.RestoreCmbSettings(LogView.Properties.Settings.Default.MC302CmbDays, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stores the current check box states; btnRead_Click also calls this so the selection
            // is saved after each read.
            LogView.Properties.Settings.Default.MC302CmbDays = clsCommon.GetCmbSettings(wrapPanel);
            LogView.Properties.Settings.Default.Save();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Forwards to the shared progress bar on clsMain; it is set from both the UI thread and
        /// the worker thread.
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

        #region User interface functions
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                blnFinishedReading = false;

                if (!IsAnyRCBChecked())
                {
                    FrmMessageBox msg = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                    msg.ShowDialog();
                    return;
                }

                // An enabled Save button means unsaved data from the previous read. It is disabled
                // first so the prompt appears only once for that data.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox msg = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? bYes = msg.ShowDialog();

                    if (bYes != null && (bool)bYes)
                    {
                        btnSave_Click(null, null);
                    }
                }


                // The timer is created once and reused; each read starts it, and the tick stops it
                // when the worker reports it has finished.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();

                this.Cursor = Cursors.Wait;
                // Example: with today the 10th, From on the 7th and To on the 5th give day1 = 3
                // and day2 = 5. A cleared picker falls back to yesterday, offset 1. The swap below
                // orders the offsets whichever picker holds the later date.
                day1 = Math.Abs((DateTime.Today - (dtpFrom.SelectedDate ?? DisplayDateEnd)).Days);
                day2 = Math.Abs((DateTime.Today - (dtpTo.SelectedDate ?? DisplayDateEnd)).Days);
                if (day1 > day2)
                {
                    int t = day1;
                    day1 = day2;
                    day2 = t;
                }

                // Order matters: InitializeData replaces the tables, SaveRegisters adds its in-use
                // row to the new dataset, and UpdateUCData then binds the grid to the new, still
                // empty tables.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

              
                // A new worker starts only when none exists or the previous one has stopped. STA
                // is used because ReadData can show FrmMessageBox dialogs from that thread.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new Thread(ReadData);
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

        void updateTimer_Tick(object sender, EventArgs e)
        {
            // Refreshing also on blnFinishedReading makes sure the rows of the last chunk are
            // copied before the timer stops.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnRead.IsEnabled = btnSelectNone.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }

            // Only the full-success path of ReadData sets this flag; the connection-lost paths
            // return before it, so Save stays disabled after a failed read.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies rows with index oldCount to updatedCount - 1 from Registers_Temp into the bound
        /// table, converting Info codes to text. Example: with 16 rows shown and updatedCount 32,
        /// rows 16 to 31 are added.
        /// </summary>
        private void UpdateData()
        {
            int oldCount = m_DLDS.Register.Count;

            lock (tempLock)
            if (updatedCount > oldCount)
            {
                // Units are filled in during the first chunk's register reads, so headers get
                // their units once, when the grid is still empty.
                if (oldCount == 0)
                {
                    UpdateUnits();
                }
                for (int i = oldCount; i < updatedCount; i++)
                {
                    if(Registers_Temp.Count > i)
                    {
                        DayLogDataSet.RegisterRow row = m_DLDS.Register.NewRegisterRow();

                        row.ItemArray = Registers_Temp[i].ItemArray;
                        row.Info = clsUtils.MC302InfoCodeToString(row.Info);
                        m_DLDS.Register.AddRegisterRow(row);
                        // Rebinding on the first row refreshes headers and column visibility with
                        // the units just set.
                        if (m_DLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                ucData.SerialNo = m_DLDS.SerialNo.GetSerialNo();
            }
        }

        private void InitializeData()
        {
            Registers_Temp = new DayLogDataSet.RegisterDataTable();
            m_DLDS = new DayLogDataSet();
            m_DLDS.Register.Clear();
            // A single unit row is added; ReadDayRegister and UpdateUnits always address it as
            // RegisterUnit[0].
            DayLogDataSet.RegisterUnitRow ru = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(ru);
            btnSelectAll.IsEnabled = btnRead.IsEnabled = btnSelectNone.IsEnabled = false;
            Progress = 0;

        }
        /// <summary>
        /// Adds one RegisterInUse row with a bool per register, in columns named by RegisterName1,
        /// and collects names and ids of the checked boxes for the worker.
        /// </summary>
        private void SaveRegisters()
        {
            DayLogDataSet.RegisterInUseRow rs = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(rs);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();

            foreach (UIElement c in wrapPanel.Children)
            {
                if (c != null)
                {
                    if (c is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)c).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)c).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)c).RegisterId);
                            rs[((UCRegisterCheckBox)c).RegisterName1] = true;
                        }
                        else
                        {
                            rs[((UCRegisterCheckBox)c).RegisterName1] = false;
                        }
                    }
                }
            }

        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = m_DLDS.Register.AsDataView();
            ucData.ItemsSelection = m_DLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_DLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";

            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Sets each register header to its bare caption plus the unit text stored for that
        /// register. Because it starts again from headerList, repeated calls do not stack units.
        /// Any exception, such as casting an empty (DBNull) unit cell to byte, is swallowed and
        /// leaves that header unchanged.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (UIElement c in wrapPanel.Children)
            {
                if (c != null)
                {
                    if (c is UCRegisterCheckBox)
                    {
                        try
                        {
                            int i = ((UCRegisterCheckBox)c).ColumnNumber;
                            string r = ((UCRegisterCheckBox)c).RegisterName1;
                            headerListWithUnits[i] = headerList[i] + " " + clsUtils.UnitsForRegisters2((byte)m_DLDS.RegisterUnit[0][r]);
                        }
                        catch { }
                    }
                }
            }
        }

        #endregion

        #region Backgroundworker
        /// <summary>
        /// Runs on the worker thread; its only outputs to the UI are Registers_Temp, updatedCount
        /// and the flags the timer polls.
        /// </summary>
        private void ReadData()
        {
            ushort day1_ = (ushort)day1;
            ushort day2_ = (ushort)day2;

            bConnectionLost = false;
            Progress = 0;
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox msg = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                msg.ShowDialog();

                blnFinishedReading = true;
                return;
            }
            // Inclusive count used as the progress maximum, e.g. day1 3 and day2 5 give 3 days.
            int nDays = day2_ - day1_ + 1;
            int firstDay = day1_;

            ProgressMax = nDays;
            ushort lastFoundDay = 0;
            bool bDone = false;
            bool dataFoundInPrevioousRead = false;
            while (!bDone && !bConnectionLost)
            {
                // Reads up to 16 days from day1_ and returns in lastFoundDay the offset of the
                // last day the meter returned.
                ReadSetOfDays(day1_, day2_, ref lastFoundDay, ref bDone, dataFoundInPrevioousRead);
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // Example: offsets 1 to 40 are read as 1–16, 17–32 and 33–40; the last chunk ends
                // on day2_ and stops the loop. It also stops when a chunk yields at most one day,
                // since lastFoundDay then equals day1_.
                if (day1_ == lastFoundDay || day2_ == lastFoundDay)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    day1_ = lastFoundDay; day1_++;
                }
                try
                {
                    // Progress is the number of days covered so far; if the value cannot be set,
                    // the bar is filled instead.
                    Progress = day1_ - firstDay;
                }
                catch
                {
                    Progress = ProgressMax;
                }
                if (bConnectionLost)
                {
                    FrmMessageBox msg = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    msg.ShowDialog();

                    blnFinishedReading = true;
                    return;

                }
                // After the first pass, the "no data" message in ReadSetOfDays is suppressed.
                dataFoundInPrevioousRead = true;
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;

        }

        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string serialNo;
            bConnectionLost = !clsMain.ReadSerialNo(out serialNo);
            // The serial number is stored even when the read failed.
            m_DLDS.SerialNo.SetSerialNo(serialNo);
        }

        private void ReadSetOfDays(ushort fromDay, ushort endDay, ref ushort lastFoundDay, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // A request covers at most 16 days, fewer when the range left is shorter.
            byte numberOfDays = (byte)Math.Min(16, endDay - fromDay + 1);
            List<decimal> Dates = new List<decimal>();
            List<DayLogDataSet.RegisterRow> rowArray = new List<DayLogDataSet.RegisterRow>();
            string errorMessage = "";
            byte regUnit = 0;
            DayLogDataSet.RegisterRow row;
            int year, month, day;

            // Dates receives one value per day; a false result is treated as a lost connection.
            bool b = clsMain.GetHistDayData(1003, fromDay, numberOfDays, Dates, out regUnit, out errorMessage);
            numberOfDays = (byte)Dates.Count;
            lastFoundDay = fromDay;
            // Example: fromDay 17 with 16 values gives lastFoundDay 32; no values leaves it at
            // fromDay.
            lastFoundDay += (ushort)Math.Max(Dates.Count - 1, 0);

            if (b)
            {
                for (int i = 0; i < numberOfDays; i++)
                {
                    double d = (double)Dates[i];
                    if (d != 0)
                    {
                        // The value is split as (year - 2000) * 10000 + month * 100 + day.
                        year = 2000 + Convert.ToInt32(d) / 10000;
                        month = (Convert.ToInt32(d) % 10000) / 100;
                        day = Convert.ToInt32(d) % 100;
                        DateTime dt = new DateTime(year, month, day);

                        lock (tempLock)
                        {
                            row = Registers_Temp.NewRegisterRow();
                            // Id holds the day offset of the row.
                            row.Id = fromDay + i;
                            row.Date = dt;
                            Registers_Temp.AddRegisterRow(row);
                        }
                        // rowArray keeps the new rows in the order the dates came back, so
                        // ReadDayRegister can fill value i into row i.
                        rowArray.Add(row);
                    }
                    else
                    {
                        // A zero value cuts the chunk: lastFoundDay and numberOfDays are set from
                        // this index, and bDone ends the outer loop.
                        lastFoundDay = fromDay;
                        lastFoundDay += (ushort)(i);
                        numberOfDays = (byte)(i);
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
                    // Each selected register is read for the same start day and the possibly
                    // shortened day count; once one read fails, the remaining ones are skipped.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost)
                            ReadDayRegister(listRegisterId[i], listRegisterName1[i], rowArray, fromDay, numberOfDays);
                    }
                }
                else
                {
                    // The message is shown only when the very first chunk returned no days.
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox msg = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedDays);
                        msg.ShowDialog();
                    }

                }
            }
        }

        /// <summary>
        /// Stores the register's unit in RegisterUnit[0] and value i in the column RegisterName1 of
        /// rowArray[i]. Locking is needed because UpdateData copies these same rows' ItemArray on
        /// the UI thread.
        /// </summary>
        private void ReadDayRegister(ushort RegisterId, string RegisterName1, List<DayLogDataSet.RegisterRow> rowArray, ushort fromDay, ushort numberOfDays)
        {
            byte regUnit = 0;
            string errorMessage = "";
            List<decimal> data = new List<decimal>();
            bool bOK = clsMain.GetHistDayData(RegisterId, fromDay, (byte)numberOfDays, data, out regUnit, out errorMessage);

            if (bOK)
            {
                if (data.Count > 0)
                {
                    lock (tempLock)
                    {
                        m_DLDS.RegisterUnit[0][RegisterName1] = regUnit;
                    }

                    for (byte i = 0; i < data.Count; i++)
                    {
                        lock (tempLock)
                        {
                            rowArray[i][RegisterName1] = data[i];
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

        #region Datepicker functions
        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the selection inside the allowed window; a null SelectedDate compares false
            // both ways and is left as it is.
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
        #endregion

        #region Checkbox functions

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
        #endregion

        #region Save & Load
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

            // Passes the current row count and the file-name and title prefixes built from the
            // meter's short name.
            clsCommon.SaveData(m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Only when loading succeeds are headers, Info texts and the grid binding rebuilt for
            // the loaded data.
            if (clsCommon.LoadData(ucData, m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts the Info value of each loaded row to text; a row whose conversion throws keeps
        /// its value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (DayLogDataSet.RegisterRow r in m_DLDS.Register)
            {
                try
                {
                    r.Info = clsUtils.MC302InfoCodeToString(r.Info);
                }
                catch { }
            }

        }
        #endregion
    }
}
