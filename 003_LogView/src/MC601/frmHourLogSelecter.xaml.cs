/*
 * A WPF user control that reads hourly log records for a date range and a chosen set of registers
 * from a connected meter, shows them in the ucData grid, and can save or load them as files. The
 * constructor fixes the log type, which decides the title, the file extension, which extra
 * checkboxes show and which settings slot stores the selection. Update checks the meter's reported
 * module type and newest timestamp before Read is enabled. Read resets the dataset, records the
 * selected registers, and starts a background thread that fills Registers_Temp one day at a time
 * under tempLock. A 500 ms DispatcherTimer copies new rows into m_DLDS.Registers on the UI thread
 * and re-enables the buttons when the thread sets its finished flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using LogView.Templates;
using LogView.Common;
using System.Data;
using Language = LogView.Common.Language;

namespace LogView.MC601
{
    public partial class FrmHourLogSelecter : UserControl
    {
        /// <summary>
        /// Filled by the reader thread. m_DLDS.Registers is the table bound to the grid and is only
        /// changed on the UI thread.
        /// </summary>
        public HourLogDataSet.RegistersDataTable Registers_Temp = new HourLogDataSet.RegistersDataTable();
        /// <summary>
        /// Guards Registers_Temp and the RegisterUnit row, which the reader thread writes while the
        /// timer's UpdateData reads them on the UI thread.
        /// </summary>
        private readonly object tempLock = new object();
        /// <summary>
        /// Replaced by a new instance in InitializeData on every read, so the grid must be rebound
        /// through UpdateUCData after each replacement.
        /// </summary>
        public HourLogDataSet m_DLDS = new HourLogDataSet();

        /// <summary>
        /// Set by the reader thread when any meter call fails; it is checked between days and
        /// between registers so reading stops early.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// After btnRead_Click normalises them, the start is at 00:00 and the end at 23:00; the
        /// read loop walks backwards from the end.
        /// </summary>
        private DateTime day_From;
        private DateTime day___To;

        /// <summary>
        /// Parallel lists built by SaveRegisters: entry i of the names and entry i of the ids
        /// describe the same checked register.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;

        public enum eHourLogType
        {
            _6702,
            _6703,
            _6705,
            _6708,
            _6709,
            _Unknown
        }

        /// <summary>
        /// Fixed by the constructor. It selects the settings slot and file extension, and
        /// btnUpdate_Click compares it with the module type the meter reports.
        /// </summary>
        private eHourLogType m_HourLogType = eHourLogType._Unknown;
        private string m_fileExtension = "";
        private string m_Title = "";
        /// <summary>
        /// Entries are indexed by each checkbox's ColumnNumber. UpdateUnits always rebuilds an
        /// entry from the plain caption in headerList, so units never pile up across reads.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        /// <summary>
        /// The initial range runs from yesterday back 64 days. btnUpdate_Click replaces it with the
        /// meter's newest timestamp and the 63 days before it.
        /// </summary>
        private DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        private DateTime DisplayDateStart = DateTime.Today.AddDays(-64);

        /// <summary>
        /// Created on the first read and reused afterwards. The reader thread runs on its own
        /// thread and never touches controls directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer updateTimer = null;
        private System.Threading.Thread backgroundThread = null;

        /// <summary>
        /// Flags set by the reader thread and consumed and reset by updateTimer_Tick on the UI
        /// thread.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;

        /// <summary>
        /// The reader sets this to Registers_Temp.Count after each day. UpdateData copies rows up
        /// to this index into the grid table.
        /// </summary>
        private int updatedCount = 0;
        /// <summary>
        /// Numbers rows 1, 2, 3… across the whole read, not per day, and also serves as the
        /// progress value.
        /// </summary>
        private int IdCounter = 0;

        public FrmHourLogSelecter(eHourLogType hourLogType)
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            this.m_HourLogType = hourLogType;
            // _6702 shows the dE/cE checkboxes, _6709 shows dV/cV, and the other known types hide
            // all four. _Unknown matches no case and leaves the title and extension empty.
            switch (this.m_HourLogType)
            { 
                case  eHourLogType._6702:
                    this.m_fileExtension = "HourLog6702";
                    this.rcbdE.Visibility = System.Windows.Visibility.Visible;
                    this.rcbcE.Visibility = System.Windows.Visibility.Visible;
                    this.rcbdV.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcV.Visibility = System.Windows.Visibility.Collapsed;
                    this.m_Title = Language.Language.Default.HourlyLogWithDifferenceEnergy;
                    break;
                case eHourLogType._6703:
                    this.m_fileExtension = "HourLog6703";
                    this.rcbdE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbdV.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcV.Visibility = System.Windows.Visibility.Collapsed;
                    this.m_Title = Language.Language.Default.HourlyLogWithPQLimitter;
                    break;
                case eHourLogType._6705:
                    this.m_fileExtension = "HourLog6705";
                    this.rcbdE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbdV.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcV.Visibility = System.Windows.Visibility.Collapsed;
                    this.m_Title = Language.Language.Default.HourlyLogWithKMPDataPort;
                    break;
                case eHourLogType._6708:
                    this.m_fileExtension = "HourLog6708";
                    this.rcbdE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbdV.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcV.Visibility = System.Windows.Visibility.Collapsed;
                    this.m_Title = Language.Language.Default.HourlyLog;
                    break;
                case eHourLogType._6709:
                    this.m_fileExtension = "HourLog6709";
                    this.rcbdE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbcE.Visibility = System.Windows.Visibility.Collapsed;
                    this.rcbdV.Visibility = System.Windows.Visibility.Visible;
                    this.rcbcV.Visibility = System.Windows.Visibility.Visible;
                    this.m_Title = Language.Language.Default.HourlyLogWithDifferenceVolume;
                    break;
            }
            // UserControl_Loaded is called directly here rather than through an event. It restores
            // the saved checkbox states and keeps Read disabled until Update succeeds.
            LocalizeMe();
            UserControl_Loaded();
        }

        /// <summary>
        /// The order of headerList must match each checkbox's ColumnNumber: Id is 0, Date is 1, E1
        /// is 2, and so on to Info. UpdateUnits writes both lists by that index.
        /// </summary>
        public void LocalizeMe()
        {
            this.Headline.Content = this.m_Title;

            this.dtpFrom.ToolTip = Language.Language.Default.From;
            this.dtpTo.ToolTip = Language.Language.Default.To;

            this.btnRead.Content = Language.Language.Default.Read;
            this.btnSelectAll.Content = Language.Language.Default.SelectAll;
            this.btnSelectNone.Content = Language.Language.Default.SelectNone;
            this.btnSave.Content = Language.Language.Default.Save_;
            this.btnLoad.Content = Language.Language.Default.Load;
            // Drops every dot from the localized Update text, so a caption ending in "..." shows
            // without the dots.
            this.btnUpdate.Content = Language.Language.Default.Update_.Replace(".", "");

            headerList.Add("Id");
            headerList.Add(Language.Language.Default.Date);
            rcbE1.Caption = Language.Language.Default.E1;
            headerList.Add(Language.Language.Default.E1);
            rcbE2.Caption = Language.Language.Default.E2;
            headerList.Add(Language.Language.Default.E2);
            rcbE3.Caption = Language.Language.Default.E3;
            headerList.Add(Language.Language.Default.E3);
            rcbE4.Caption = Language.Language.Default.E4;
            headerList.Add(Language.Language.Default.E4);
            rcbE5.Caption = Language.Language.Default.E5;
            headerList.Add(Language.Language.Default.E5);
            rcbE6.Caption = Language.Language.Default.E6;
            headerList.Add(Language.Language.Default.E6);
            rcbE7.Caption = Language.Language.Default.E7;
            headerList.Add(Language.Language.Default.E7);
            rcbV1.Caption = Language.Language.Default.V1;
            headerList.Add(Language.Language.Default.V1);
            rcbV2.Caption = Language.Language.Default.V2;
            headerList.Add(Language.Language.Default.V2);
            rcbINA.Caption = Language.Language.Default.InputA;
            headerList.Add(Language.Language.Default.InputA);
            rcbINB.Caption = Language.Language.Default.InputB;
            headerList.Add(Language.Language.Default.InputB);
            rcbM1.Caption = Language.Language.Default.M1;
            headerList.Add(Language.Language.Default.M1);
            rcbM2.Caption = Language.Language.Default.M2;
            headerList.Add(Language.Language.Default.M2);
            rcbT1.Caption = Language.Language.Default.T1;
            headerList.Add(Language.Language.Default.T1);
            rcbT2.Caption = Language.Language.Default.T2;
            headerList.Add(Language.Language.Default.T2);
            rcbT3.Caption = Language.Language.Default.T3;
            headerList.Add(Language.Language.Default.T3);
            rcbP1.Caption = Language.Language.Default.P1;
            headerList.Add(Language.Language.Default.P1);
            rcbP2.Caption = Language.Language.Default.P2;
            headerList.Add(Language.Language.Default.P2);
            rcbdE.Caption = Language.Language.Default.dE;
            headerList.Add(Language.Language.Default.dE);
            rcbcE.Caption = Language.Language.Default.cE;
            headerList.Add(Language.Language.Default.cE);
            rcbdV.Caption = Language.Language.Default.dV;
            headerList.Add(Language.Language.Default.dV);
            rcbcV.Caption = Language.Language.Default.cV;
            headerList.Add(Language.Language.Default.cV);
            rcbINFO.Caption = Language.Language.Default.Info;
            headerList.Add(Language.Language.Default.Info);

            // A separate copy so units can be appended to captions while headerList keeps the
            // plain text to rebuild from.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        private void UserControl_Loaded()
        {
            btnRead.IsEnabled = false;
                        
            // Each log type has its own stored selection so choices made for one module do not
            // leak into another; _Unknown restores nothing.
            switch (this.m_HourLogType)
            {
                case eHourLogType._6702:
                    clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC601CmbHour_6702, wrapPanel);
                    break;
                case eHourLogType._6703:
                    clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC601CmbHour_6703, wrapPanel);
                    break;
                case eHourLogType._6705:
                    clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC601CmbHour_6705, wrapPanel);
                    break;
                case eHourLogType._6708:
                    clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC601CmbHour_6708, wrapPanel);
                    break;
                case eHourLogType._6709:
                    clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC601CmbHour_6709, wrapPanel);
                    break;
            }
        }

        /// <summary>
        /// Also called from btnRead_Click with null arguments, so the current selection is
        /// persisted at every read, not only when the control unloads.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            switch (this.m_HourLogType)
            {
                case eHourLogType._6702:
                    Properties.Settings.Default.MC601CmbHour_6702 = clsCommon.GetCmbSettings(wrapPanel);
                    break;
                case eHourLogType._6703:
                    Properties.Settings.Default.MC601CmbHour_6703 = clsCommon.GetCmbSettings(wrapPanel);
                    break;
                case eHourLogType._6705:
                    Properties.Settings.Default.MC601CmbHour_6705 = clsCommon.GetCmbSettings(wrapPanel);
                    break;
                case eHourLogType._6708:
                    Properties.Settings.Default.MC601CmbHour_6708 = clsCommon.GetCmbSettings(wrapPanel);
                    break;
                case eHourLogType._6709:
                    Properties.Settings.Default.MC601CmbHour_6709 = clsCommon.GetCmbSettings(wrapPanel);
                    break;
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Asks the meter for one value and maps it to a log type. Any failed call, unmatched value
        /// or exception, including an empty result list, yields _Unknown because the catch swallows
        /// everything.
        /// </summary>
        private eHourLogType GetCurrentTopMopduleType()
        {
            eHourLogType hourLogType = eHourLogType._Unknown;
            try
            {
                List<ushort> MultiRegister = new List<ushort>();
                MultiRegister.Add(0x9d);
                List<double> result = new List<double>();
                List<byte> resultType = new List<byte>();
                string errMsg = "";
                if (clsMain.GetData(0x3f, MultiRegister, out result, out resultType, out errMsg))
                {
                    // Compares the text form of the first returned value against five fixed
                    // strings, each mapped to one enum member.
                    switch (result[0].ToString())
                    {
                        case "67020000":
                            hourLogType = eHourLogType._6702;
                            break;
                        case "67030000":
                            hourLogType = eHourLogType._6703;
                            break;
                        case "67050000":
                            hourLogType = eHourLogType._6705;
                            break;
                        case "67080000":
                            hourLogType = eHourLogType._6708;
                            break;
                        case "67090000":
                            hourLogType = eHourLogType._6709;
                            break;
                    }
                }
            }
            catch { }
            return hourLogType;
        }

        /// <summary>
        /// Requests timestamps with both keys set to 0xffff and uses the first entry as the newest
        /// date. It returns false with a localized message when the call fails or returns no
        /// entries, leaving newestDate at DateTime.Now.
        /// </summary>
        private bool getNewestDate(out DateTime newestDate, out String ErrorMessage)
        {
            newestDate = DateTime.Now;
            ErrorMessage = "";

            List<System.DateTime> timeStamps = new List<DateTime>();
            string msgError = "";
            if (clsMain.GetHistoricalHourDataTimeStamps(0xffff, 0xffff, out timeStamps, out msgError))
            {
                if (timeStamps.Count == 0)
                {
                    ErrorMessage = Language.Language.Default.ThereIsNoDataInTheLogger;
                    return false;
                }
                newestDate = timeStamps[0];
            }
            else
            {
                ErrorMessage = Language.Language.Default.UnableToReadData;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Forwards to the shared clsMain instance; the reader thread writes it as well as the UI
        /// thread.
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
        /// Starts a read: checks the selection, offers to save unsaved data, normalises the range,
        /// resets the dataset and launches the reader thread.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blnFinishedReading = false;
                #region insure atless one register is selected
                // Returns before the timer starts or any data is reset, so the displayed data
                // survives a read with no register selected.
                if (!IsAnyRCBChecked())
                {
                    FrmMessageBox box = new FrmMessageBox(Language.Language.Default.SelectOneOrMoreRegisters, Language.Language.Default.SelectRegisters);
                    box.ShowDialog();
                    return;
                }
                #endregion
                // An enabled Save button means the current rows have not been saved.
                // InitializeData will discard them, so the user is asked first. Save is disabled
                // whatever the answer.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox fmb = new FrmMessageBox(Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Language.Default.BeforeYouLoadANewSetOfData, Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (fmb.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                #region Timer
                // The Tick handler is attached only when the timer is created, so repeated reads
                // do not add duplicate handlers.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500); //0.5s
                }
                updateTimer.Start();
                #endregion

                this.Cursor = Cursors.Wait;

                #region Date
                // An unset picker falls back to DisplayDateEnd, and a reversed range is swapped.
                this.day_From = dtpFrom.SelectedDate ?? DisplayDateEnd;
                this.day___To = dtpTo.SelectedDate ?? DisplayDateEnd;
                if (day_From > day___To)
                {
                    DateTime tempDay = day_From;
                    day_From = day___To;
                    day___To = tempDay;
                }
                // Widens the range to whole hours of whole days. From day 3 and To day 5 become
                // day 3 00:00 to day 5 23:00. The end is then clamped to DisplayDateEnd.
                day_From = new DateTime(day_From.Year, day_From.Month, day_From.Day, 0, 0, 0);
                day___To = new DateTime(day___To.Year, day___To.Month, day___To.Day, 23, 0, 0);
                if (day___To > DisplayDateEnd)
                {
                    day___To = DisplayDateEnd;
                }
                #endregion

                #region Initializing
                // Must come before SaveRegisters and UpdateUCData, because it replaces m_DLDS and
                // they write into and bind to the new instance.
                InitializeData();
                #endregion

                #region Save
                #region RegisterInUse
                SaveRegisters();
                #endregion
                UpdateUCData();
                #endregion

                #region Background reading
                // A new reader starts only when none exists or the last one has stopped.
                // InitializeData has already disabled Read, which prevents overlapping clicks.
                if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new System.Threading.Thread(ReadData);
                    // STA is needed because the reader thread may create and show FrmMessageBox
                    // windows when the connection is lost.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                #endregion

                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region Timer

        //---------------------------------------------------------
        // Timer - Uses to update some stuff in UI
        //--------------------------------------------------------- 
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // The finished flag forces one last copy, so rows added after the previous tick still
            // reach the grid.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                // The read is over: the timer stops, the buttons return, and the busy image and
                // progress reset.
                this.updateTimer.Stop();

                this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }
            // Set only when ReadData finishes the whole range without losing the connection, so a
            // partial read never enables Save.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies rows from Registers_Temp into the bound table, using the grid's current row count
        /// as the start index. With 24 grid rows and updatedCount 48, temp rows 24 to 47 are
        /// considered. Rows dated before day_From are skipped.
        /// </summary>
        private void UpdateData()
        {
            int count = m_DLDS.Registers.Count;
            lock (tempLock)
            if (updatedCount > count)
            {
                // Units are computed before the first row appears. The reader stores each
                // register's data type in RegisterUnit before publishing the count.
                if (count == 0)
                {
                    UpdateUnits();
                }
                for (int i = count; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        if (Registers_Temp[i].Date >= day_From)
                        {
                            var newRow = m_DLDS.Registers.NewRegistersRow();
                            newRow.ItemArray = Registers_Temp[i].ItemArray;
                            // Only the copy gets the INFO code turned into text; Registers_Temp
                            // keeps the raw value.
                            newRow.INFO = clsUtils.InfoCodeToString(newRow.INFO);
                            m_DLDS.Registers.AddRegistersRow(newRow);
                            // Rebinding on the first row makes the grid show the headers that
                            // UpdateUnits has just given units.
                            if (m_DLDS.Registers.Count == 1)
                            {
                                UpdateUCData();
                            }
                        }
                    }
                }
                // The customer number is read by the background thread, so it is refreshed here
                // once data arrives.
                ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            }
        }
        #endregion

        /// <summary>
        /// Creates fresh tables and adds the single RegisterUnit row that ReadFor24HoursRegister
        /// and UpdateUnits address as index 0.
        /// </summary>
        private void InitializeData()
        {
            this.Registers_Temp = new HourLogDataSet.RegistersDataTable();
            this.m_DLDS = new HourLogDataSet();
            this.m_DLDS.Registers.Clear();

            var newRow2 = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(newRow2);

            this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Adds one RegisterInUse row with a true or false column per checkbox, keyed by
        /// RegisterName1, and builds the lists of checked registers in panel order. A RegisterName1
        /// with no matching column makes the indexer throw.
        /// </summary>
        private void SaveRegisters()
        {
            HourLogDataSet.RegisterInUseRow row = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(row);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            foreach (var item in this.wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)item).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)item).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)item).RegisterId);
                            row[((UCRegisterCheckBox)item).RegisterName1] = true;
                        }
                        else
                        {
                            row[((UCRegisterCheckBox)item).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to the current dataset's tables and headers. It must run again whenever
        /// m_DLDS is replaced or its headers change.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = this.m_DLDS.Registers.AsDataView();
            ucData.ItemsSelection = this.m_DLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = this.m_DLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = this.headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "";

            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each checkbox, the header at its ColumnNumber becomes the plain caption, a space and
        /// the unit text for the data type stored for that register. Missing types or bad indexes
        /// throw and are swallowed, leaving that header as it was.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var item in this.wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)item).ColumnNumber;
                            string regName = ((UCRegisterCheckBox)item).RegisterName1;
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2(
                                        (byte)m_DLDS.RegisterUnit[0][regName]);
                        }
                        catch { }
                    }
                }
            }
        }

        #region read data
        /// <summary>
        /// Runs on the background thread. It reads the customer number first, then one day per pass
        /// from day___To back to day_From, publishing progress and counts for the timer.
        /// </summary>
        private void ReadData()
        {
            bConnectionLost = false;
            Progress = 0;
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox box = new FrmMessageBox(Language.Language.Default.LostTheConnectionToTheMeter, Language.Language.Default.Error);
                box.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            TimeSpan t = this.day___To - this.day_From;
            // One step per hour plus one. Day 3 00:00 to day 5 23:00 is 71 hours, giving 72.
            this.ProgressMax = Convert.ToInt32(t.TotalHours)+1;

            bool blnStop = false;
            IdCounter = 0;
            bool dataFound;
            // The third clause only resets dataFound; day moves inside the body. Day 3 to day 5
            // reads day 5, 4 and 3 at 23:00, then day 2 23:00 falls before day 3 00:00 and the
            // loop stops after three passes.
            for (DateTime day = this.day___To; (blnStop == false && !bConnectionLost); dataFound = true)
            {
                ReadFor24Hours(day, out dataFound);

                // Publishes the new total after each day so the next timer tick copies those rows.
                this.updatedCount = this.Registers_Temp.Count;
                this.UpdateDataGrid = true;

                day = day.AddDays(-1);
                if (day < day_From)
                {
                    blnFinishedReading = true;
                    blnStop = true;
                }
                try
                {
                    // Progress is the number of rows created so far, measured against ProgressMax.
                    Progress = IdCounter;
                }
                catch { Progress = ProgressMax; }

                if (bConnectionLost)
                {
                    FrmMessageBox box = new FrmMessageBox(Language.Language.Default.LostTheConnectionToTheMeter, Language.Language.Default.Error);
                    box.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }
            // Reached only when the loop ends normally, so only a complete read enables Save.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// Stores the returned customer number even when the read failed; the caller stops on the
        /// failure flag.
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string customerNo;
            bConnectionLost = !clsMain.ReadCustomerNo(out customerNo);
            this.m_DLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// Requests the record timestamps for the packed day and hour, creates one Registers_Temp
        /// row with the next Id per timestamp, then fills those rows with one meter call per
        /// selected register.
        /// </summary>
        private void ReadFor24Hours(DateTime day, out bool dataFound)
        {
            dataFound = false;
            List<System.DateTime> listTimStamps = new List<DateTime>();
            List<HourLogDataSet.RegistersRow> rowList = new List<HourLogDataSet.RegistersRow>();
            string msgError = "";

            #region Convert, get parameters
            HourLogDataSet.RegistersRow regRow;
            // The date is packed into two 16-bit keys as high and low bytes. Year % 100 = 24 with
            // Month = 5 gives 24*256+5 = 6149; Day = 5 with Hour = 23 gives 5*256+23 = 1303.
            int year = day.Year % 100;
            int month = day.Month;
            int dayOfMonth = day.Day;
            int hour = day.Hour;

            ushort timestamp1 = (ushort) ((year * 0x100) + month);
            ushort timestamp2 = (ushort)((dayOfMonth * 0x100) + hour);
            #endregion
            if (clsMain.GetHistoricalHourDataTimeStamps(timestamp1, timestamp2, out listTimStamps, out msgError))
            {
                if (listTimStamps.Count > 0) dataFound = true;
                #region create new rows and add date to collection
                // The lock keeps the timer from reading Registers_Temp while rows are being added.
                lock (tempLock)
                foreach (DateTime timeStamp in listTimStamps)
                {
                    IdCounter += 1;
                    regRow = this.Registers_Temp.NewRegistersRow();
                    regRow.Id = IdCounter;
                    regRow.Date = timeStamp;
                    this.Registers_Temp.AddRegistersRow(regRow);
                    // rowList keeps this day's rows in the order the timestamps came back;
                    // register values are matched to rows by that position.
                    rowList.Add(regRow);
                }
                #endregion
            }
            else
                bConnectionLost = true;

            if (!bConnectionLost)
            {
                if (rowList.Count > 0)
                {
                    // Once any register read fails, the remaining registers for the day are
                    // skipped.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost) ReadFor24HoursRegister(listRegisterId[i], listRegisterName1[i], rowList, timestamp1, timestamp2);
                    }
                }
            }
        }
        
        /// <summary>
        /// Fetches one register's values for the day keys and stores the returned data type as that
        /// register's unit. Value i goes into row i; values beyond the row count are dropped, and a
        /// failed call flags a lost connection.
        /// </summary>
        private void ReadFor24HoursRegister(ushort RegisterId, string RegisterName1, List<HourLogDataSet.RegistersRow> rowArray, ushort timestamp1, ushort timestamp2)
        {
            byte dataType = 0;
            string msgError = "";
            List<double> result = new List<double>();
            if(clsMain.GetHistoricalHourData(RegisterId, timestamp1, timestamp2, out result, out dataType, out msgError))
            {
                lock (tempLock)
                if (result.Count > 0)
                {
                    #region save data
                    this.m_DLDS.RegisterUnit[0][RegisterName1] = dataType;
                    for (byte i = 0; i < result.Count; i++)
                    {
                        if (rowArray.Count > i)
                        {
                            HourLogDataSet.RegistersRow row = rowArray[i];
                            row[RegisterName1] = result[i];
                        }
                    }
                    #endregion
                }
            }
            else
                bConnectionLost = true;
        }
        #endregion

        /// <summary>
        /// Clamps the From picker into the display range. The corrected value raises this event
        /// again, but that second pass is already in range and changes nothing.
        /// </summary>
        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpFrom.SelectedDate > this.DisplayDateEnd)
            {
                dtpFrom.SelectedDate = this.DisplayDateEnd;
            }
            if (dtpFrom.SelectedDate < this.DisplayDateStart)
            {
                dtpFrom.SelectedDate = this.DisplayDateStart;
            }
        }

        /// <summary>
        /// Same clamping for the To picker.
        /// </summary>
        private void dtpTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpTo.SelectedDate > this.DisplayDateEnd)
            {
                dtpTo.SelectedDate = this.DisplayDateEnd;
            }
            if (dtpTo.SelectedDate < this.DisplayDateStart)
            {
                dtpTo.SelectedDate = this.DisplayDateStart;
            }
        }

        /// <summary>
        /// All selection helpers act on the checkboxes in wrapPanel.
        /// </summary>
        private bool IsAnyRCBChecked()
        {
            return clsCommon.IsAnyRCBChecked(this.wrapPanel);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(this.wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(this.wrapPanel);
        }

        /// <summary>
        /// Delegates to clsCommon with the current row count, a title of the meter short name plus
        /// the localized log name, and this type's file extension.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(this.m_DLDS, clsMain.DataDir, btnSave, this.m_DLDS.Registers.Rows.Count,
                                                            clsMain.MeterNameShort + " " + Language.Language.Default.HourlyLog, m_fileExtension);
        }

        /// <summary>
        /// After a successful load, the units, INFO text and grid binding are rebuilt from the
        /// loaded dataset, just as after a read.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, this.m_DLDS, clsMain.DataDir, btnSave, this.m_DLDS.Registers.Rows.Count,
                                                            clsMain.MeterNameShort + " " + Language.Language.Default.HourlyLog, m_fileExtension))
            {
                Progress = 0; //Progressbar
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Turns each loaded INFO code into display text; a row whose conversion throws keeps its
        /// value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (HourLogDataSet.RegistersRow row in m_DLDS.Registers)
            {
                try
                {
                    row.INFO = clsUtils.InfoCodeToString(row.INFO);
                }
                catch { }
            }
        }

        /// <summary>
        /// Read becomes available only when the meter reports this control's module type and a
        /// newest timestamp. The range is then set to the 63 days before that timestamp, both
        /// pickers are set to the newest day, and Update is hidden.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            string ErrorMsg = "";
            if (GetCurrentTopMopduleType() == m_HourLogType)
            {
                DateTime EndDate;

                if (getNewestDate(out EndDate, out ErrorMsg))
                {
                    DisplayDateEnd = EndDate;
                    DisplayDateStart = EndDate.AddDays(-63);
                    dtpFrom.DisplayDateStart = DisplayDateStart;
                    dtpFrom.DisplayDateEnd = DisplayDateEnd;
                    dtpFrom.SelectedDate = DisplayDateEnd;

                    dtpTo.DisplayDateStart = DisplayDateStart;
                    dtpTo.DisplayDateEnd = DisplayDateEnd;
                    dtpTo.SelectedDate = DisplayDateEnd;

                    btnRead.IsEnabled = true;
                    btnRead.Visibility = Visibility.Visible;
                    btnUpdate.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                ErrorMsg = Language.Language.Default.UnknownModule;
            }
            this.Cursor = Cursors.Arrow;
            // A message appears for either failure: wrong module type, or no newest date because
            // of a failed read or an empty logger.
            if (ErrorMsg != "")
            {
                FrmMessageBox fmb = new FrmMessageBox(ErrorMsg);
                fmb.ShowDialog();
            }
        }
    }
}
