/*
 * Reads the newest records of a module's hour or day log into a grid. A Read click checks the
 * registers and count, resets the data set and starts a worker thread. ReadData walks the log in
 * sets of up to 16 records through ReadSetOfRecords, filling Registers_Temp and the unit row. A
 * 500 ms DispatcherTimer on the UI thread copies new rows into m_KLDS and re-enables the buttons
 * once the worker sets blnFinishedReading. The threads share Registers_Temp under
 * registersTempLock and pass updatedCount and the bool flags without a lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LogView.Common;

namespace LogView
{
    /// <summary>
    /// The logger of a communication module (MC601, MC602 and MC801 task views). It reads the
    /// newest records of the module's logger for the checked registers, in the pattern of the
    /// family logger views.
    /// </summary>
    public partial class FrmKMPLogger : UserControl
    {
        public enum eKMPLoggerType
        {
            _670B,      // the data-logger tab (top module 670B)
            _670022     // the KMP-logger tab (bottom module 670022)
        }

        #region Members

        /// <summary>
        /// Decides everything that differs between the two tabs: which history log GetHistData
        /// reads, MaxRecords, the default count, the grid's date format, and the save title and
        /// tag.
        /// </summary>
        private eKMPLoggerType loggerType;

        /// <summary>
        /// The worker's copy of the records read so far; ReadSetOfRecords appends rows and fills
        /// their values, and UpdateData copies them by index into m_KLDS. Both threads use it under
        /// registersTempLock, and each Read replaces it with an empty table.
        /// </summary>
        private KMPLoggerDataSet.RegisterDataTable Registers_Temp = new KMPLoggerDataSet.RegisterDataTable();
        private readonly object registersTempLock = new object();
        /// <summary>
        /// The data set the grid is bound to and that Save and Load use; the worker also writes the
        /// customer number and the unit row into it.
        /// </summary>
        private KMPLoggerDataSet m_KLDS = new KMPLoggerDataSet();
        /// <summary>
        /// Set by the worker when the customer-number read or any history read fails; it ends the
        /// read loop and skips the rest of the set's registers.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Parallel lists built by SaveRegisters: index r in both refers to the same checked
        /// register, with RegisterName1 as its column name and RegisterId for the meter request.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;

        /// <summary>
        /// Grid headers indexed by each checkbox's ColumnNumber; headerList keeps the plain names,
        /// and headerListWithUnits holds the same names with a unit appended once one is known.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;

        /// <summary>
        /// These flags are set by the worker and read by the 500 ms tick on the UI thread, which
        /// clears them.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Number of Registers_Temp rows the UI may copy; UpdateData copies from
        /// m_KLDS.Register.Count up to this number.
        /// </summary>
        private int updatedCount = 0;

        private int numberOfRecords = 0;

        private static string m_DataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Mideno\LogView\KMPLogger";

        #endregion

        public FrmKMPLogger(eKMPLoggerType LoggerType)
        {
            InitializeComponent();
            loggerType = LoggerType;
            imgReading.Visibility = Visibility.Hidden;
            // The data logger holds hours and the KMP logger days; the default is one day or one
            // month of records.
            mtbNumberOfReadings.Text = (loggerType == eKMPLoggerType._670B) ? "24" : "31";
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            lblNumberOfReadings.Content = Common.Language.Language.Default.NumberOfReadings;
            btnRead.Content = Common.Language.Language.Default.Read;
            btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = Common.Language.Language.Default.SelectNone;
            btnSave.Content = Common.Language.Language.Default.Save_;
            btnLoad.Content = Common.Language.Language.Default.Load;

            // The order must match each checkbox's ColumnNumber.
            headerList.Add("Id");
            headerList.Add(Common.Language.Language.Default.Date);
            rcbE1.Caption = Common.Language.Language.Default.E1; headerList.Add(Common.Language.Language.Default.E1);
            rcbE3.Caption = Common.Language.Language.Default.E3; headerList.Add(Common.Language.Language.Default.E3);
            rcbV1.Caption = Common.Language.Language.Default.V1; headerList.Add(Common.Language.Language.Default.V1);
            rcbINA.Caption = Common.Language.Language.Default.InputA; headerList.Add(Common.Language.Language.Default.InputA);
            rcbINB.Caption = Common.Language.Language.Default.InputB; headerList.Add(Common.Language.Language.Default.InputB);
            rcbINFO.Caption = Common.Language.Language.Default.Info; headerList.Add(Common.Language.Language.Default.Info);

            // The two lists start equal, so the grid has headers before any unit is read;
            // UpdateUnits then replaces single entries.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        #region Meter

        private const byte MeterDeviceId = 0x3F;

        // The hour logger holds up to 960 records, the day logger 460.
        private int MaxRecords
        {
            get { return (loggerType == eKMPLoggerType._670B) ? 960 : 460; }
        }

        // _670B (the module's data logger) is read through the hour log, CID 0x63, whose records
        // carry date 1003 and time 1002; _670022 (the KMP logger) through the day log, CID 0x66,
        // with date 1003 only. Both add to the list and return false on a lost connection.
        private bool GetHistData(ushort RegisterId, ushort StartRecord, byte NumberOfRecords, List<double> arrValues, out byte UnitId, out string ErrorMessage)
        {
            if (loggerType == eKMPLoggerType._670B)
                return clsKmpMeter.MeterFunctions.GetHistHourData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
            return clsKmpMeter.MeterFunctions.GetHistDayData(MeterDeviceId, RegisterId, StartRecord, NumberOfRecords, arrValues, out UnitId, out ErrorMessage);
        }

        #endregion

        #region Buttons

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (!clsCommon.IsAnyRCBChecked(wrapPanel))
            {
                FrmMessageBox q = new FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, Common.Language.Language.Default.SelectRegisters);
                q.ShowDialog();
                return;
            }

            // A number of records outside 1..MaxRecords marks the box red and reads nothing.
            mtbNumberOfReadings.Background = new SolidColorBrush(Colors.White);
            if (!int.TryParse(mtbNumberOfReadings.Text, out numberOfRecords) || numberOfRecords < 1 || numberOfRecords > MaxRecords)
            {
                mtbNumberOfReadings.Background = new SolidColorBrush(Colors.Red);
                return;
            }

            // An enabled Save button marks the shown data as unsaved, so the user may save it
            // before InitializeData discards it; the button is disabled whether or not they do.
            if (btnSave.IsEnabled)
            {
                btnSave.IsEnabled = false;
                FrmMessageBox w = new FrmMessageBox(Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Common.Language.Language.Default.BeforeYouLoadANewSetOfData, Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                if (w.ShowDialog() == true)
                {
                    btnSave_Click(null, null);
                }
            }

            // Created once and restarted on every read; its tick polls the worker's flags every
            // 500 ms and stops the timer when reading ends.
            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }
            updateTimer.Start();

            this.Cursor = Cursors.Wait;
            // The order matters: InitializeData creates the new m_KLDS that SaveRegisters adds its
            // RegisterInUse row to, and UpdateUCData then binds the grid to the new, still empty
            // tables.
            InitializeData();
            SaveRegisters();
            UpdateUCData();

            // A worker starts only when none exists or the last one has stopped. The STA apartment
            // lets ReadData create and show FrmMessageBox windows, which WPF requires.
            if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                imgReading.Visibility = Visibility.Visible;
                backgroundThread = new Thread(new ThreadStart(ReadData));
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }
            this.Cursor = Cursors.Arrow;
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(wrapPanel);
        }

        private string LogTitle
        {
            get { return "KMPLogger " + ((loggerType == eKMPLoggerType._670B) ? Common.Language.Language.Default.DataLogger : Common.Language.Language.Default.KmpLogger); }
        }

        private string LogTag
        {
            get { return "KMPLogger" + loggerType.ToString(); }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_KLDS, m_DataDir, btnSave, m_KLDS.Register.Rows.Count, LogTitle, LogTag);
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a load, the headers take the saved units, INFO codes become text and the grid
            // is bound to the loaded tables.
            if (clsCommon.LoadData(ucData, m_KLDS, m_DataDir, btnSave, m_KLDS.Register.Rows.Count, LogTitle, LogTag))
            {
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        #endregion

        #region Grid

        /// <summary>
        /// Runs on the UI thread. The finishing tick copies once more, so rows published just
        /// before the worker finished still reach the grid; Save is enabled only when ReadData
        /// ended without a lost connection.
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
                btnSelectAll.IsEnabled = btnRead.IsEnabled = btnSelectNone.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
            }
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        // Copies the rows read since the last tick into the bound set, turning INFO into text.
        private void UpdateData()
        {
            // Rows 0..i-1 are already in the grid. For example, after a first set of 16 and a
            // second of 8, updatedCount goes to 16 and then 24, and the ticks copy rows 0-15 and
            // then 16-23.
            int i = m_KLDS.Register.Count;
            if (updatedCount > i)
            {
                // Before the first row is copied, the headers take the units the worker stored in
                // the unit row.
                if (i == 0)
                {
                    lock (registersTempLock)
                        UpdateUnits();
                }
                lock (registersTempLock)
                for (int c = i; c < updatedCount; c++)
                {
                    if (Registers_Temp.Count > c)
                    {
                        KMPLoggerDataSet.RegisterRow row = m_KLDS.Register.NewRegisterRow();
                        row.ItemArray = Registers_Temp[c].ItemArray;
                        // INFO is turned into text only in the copy, so Registers_Temp keeps the
                        // code as it was read.
                        row.INFO = clsUtils.InfoCodeToString(row.INFO);
                        m_KLDS.Register.AddRegisterRow(row);
                        // The first row rebinds the grid, so columns and headers are set up once
                        // data exists.
                        if (m_KLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                ucData.CustomerNo = m_KLDS.CustomerNo.GetCustomerNo();
            }
        }

        private void InitializeData()
        {
            // Fresh tables drop the previous read; the one empty RegisterUnit row is needed
            // because the worker and UpdateUnits index RegisterUnit[0].
            Registers_Temp = new KMPLoggerDataSet.RegisterDataTable();
            m_KLDS = new KMPLoggerDataSet();
            m_KLDS.RegisterUnit.AddRegisterUnitRow(m_KLDS.RegisterUnit.NewRegisterUnitRow());
            btnSelectAll.IsEnabled = btnRead.IsEnabled = btnSelectNone.IsEnabled = false;
            updatedCount = 0;
        }

        // One RegisterInUse row with every checkbox's state, and the lists of checked registers.
        private void SaveRegisters()
        {
            // Each checkbox's RegisterName1 names a column of RegisterInUse, Register and
            // RegisterUnit; the checked registers are kept in checkbox order.
            KMPLoggerDataSet.RegisterInUseRow row = m_KLDS.RegisterInUse.NewRegisterInUseRow();
            m_KLDS.RegisterInUse.AddRegisterInUseRow(row);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            foreach (object o in wrapPanel.Children)
            {
                Templates.UCRegisterCheckBox rcb = o as Templates.UCRegisterCheckBox;
                if (rcb != null)
                {
                    row[rcb.RegisterName1] = rcb.Checked;
                    if (rcb.Checked)
                    {
                        listRegisterName1.Add(rcb.RegisterName1);
                        listRegisterId.Add((ushort)rcb.RegisterId);
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = m_KLDS.Register.AsDataView();
            ucData.ItemsSelection = m_KLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_KLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            // Hour records show date and time, day records the date.
            ucData.DateStringFormat = (loggerType == eKMPLoggerType._670B) ? "g" : "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        private void UpdateUnits()
        {
            foreach (object o in wrapPanel.Children)
            {
                Templates.UCRegisterCheckBox rcb = o as Templates.UCRegisterCheckBox;
                if (rcb != null)
                {
                    try
                    {
                        // A register without a stored unit keeps its header as it is.
                        headerListWithUnits[rcb.ColumnNumber] = headerList[rcb.ColumnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_KLDS.RegisterUnit[0][rcb.RegisterName1]);
                    }
                    catch { }
                }
            }
        }

        private void UpdateLanguage()
        {
            // Used after a load: each INFO code becomes text, and a row whose conversion throws
            // keeps its value.
            foreach (KMPLoggerDataSet.RegisterRow row in m_KLDS.Register)
            {
                try
                {
                    row.INFO = clsUtils.InfoCodeToString(row.INFO);
                }
                catch { }
            }
        }

        #endregion

        #region Reading

        /// <summary>
        /// Worker thread: reads records 1 (newest) to numberOfRecords in sets of at most 16 and
        /// reports to the UI only through the flags and updatedCount.
        /// </summary>
        private void ReadData()
        {
            ushort fromRecord = 1;
            ushort toRecord = (ushort)numberOfRecords;
            ushort lastFoundRecord = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            string customerNo;

            // The customer number is read first; if that read fails, the loop never runs and the
            // lost-connection message is shown.
            bConnectionLost = !clsKmpMeter.ReadCustomerNo(MeterDeviceId, out customerNo);
            m_KLDS.CustomerNo.SetCustomerNo(customerNo);

            while (!bDone && !bConnectionLost)
            {
                ReadSetOfRecords(fromRecord, toRecord, ref lastFoundRecord, ref bDone, dataFoundInPreviousRead);
                dataFoundInPreviousRead = true;
                // Published after ReadSetOfRecords returns, so the rows appended in this set reach
                // the grid with the register values read for them.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                // Example with 24 records requested: the first set reads records 1-16 and
                // lastFoundRecord is 16, so the next set starts at 17. That set reads 17-24,
                // lastFoundRecord equals toRecord, and reading stops. A set that returns a single
                // record also stops reading, because fromRecord then equals lastFoundRecord.
                if (bDone || fromRecord == lastFoundRecord || toRecord == lastFoundRecord)
                {
                    bDone = true;
                }
                else
                {
                    fromRecord = (ushort)(lastFoundRecord + 1);
                }
            }

            // The message is shown on the worker thread; the finish flag is still set, so the tick
            // restores the buttons, but Save stays disabled.
            if (bConnectionLost)
            {
                FrmMessageBox m = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter, Common.Language.Language.Default.Error);
                m.ShowDialog();
                blnFinishedReading = true;
                return;
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadSetOfRecords(ushort fromRecord, ushort endRecord, ref ushort lastFoundRecord, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // At most 16 records per request; with fromRecord 17 and endRecord 24 the count is 8.
            byte count = (byte)Math.Min(16, endRecord - fromRecord + 1);
            List<double> dateArray = new List<double>();
            List<double> timeArray = new List<double>();
            List<KMPLoggerDataSet.RegisterRow> rowArray = new List<KMPLoggerDataSet.RegisterRow>();
            byte unit;
            string error;

            // Dates come first; the hour log then reads times for as many records as dates came
            // back, so both lists line up by index.
            bool ok = GetHistData(1003, fromRecord, count, dateArray, out unit, out error);
            if (ok && loggerType == eKMPLoggerType._670B)
                ok = GetHistData(1002, fromRecord, (byte)dateArray.Count, timeArray, out unit, out error);
            if (!ok)
            {
                bConnectionLost = true;
                return;
            }

            // The last record this reply covers; a zero date below sets it to the zero-dated
            // record instead.
            lastFoundRecord = (ushort)(fromRecord + dateArray.Count - 1);
            if (dateArray.Count == 0)
                bDone = true;
            for (int i = 0; i < dateArray.Count && !bDone; i++)
            {
                // A zero date marks the end of the log: only the rows before it are read.
                if (dateArray[i] == 0)
                {
                    lastFoundRecord = (ushort)(fromRecord + i);
                    bDone = true;
                }
                else
                {
                    int date = Convert.ToInt32(dateArray[i]);
                    // The day log reads no times, so its rows fall at midnight.
                    int time = (i < timeArray.Count) ? Convert.ToInt32(timeArray[i]) : 0;
                    KMPLoggerDataSet.RegisterRow row;
                    lock (registersTempLock)
                    {
                        row = Registers_Temp.NewRegisterRow();
                        row.Id = fromRecord + i;
                        // Dates and times are groups of decimal digits: the last two digits are
                        // the day (or seconds), the next two the month (or minutes), and the rest
                        // the years after 2000 (or hours).
                        row.Date = new DateTime(2000 + date / 10000, date % 10000 / 100, date % 100, time / 10000, time % 10000 / 100, time % 100);
                        Registers_Temp.AddRegisterRow(row);
                    }
                    rowArray.Add(row);
                }
            }

            if (rowArray.Count == 0)
            {
                // An empty first set tells the user the logger holds no data; an empty later set
                // just ends the read, since bDone is already set in both empty cases.
                if (!dataFoundInPreviousRead)
                {
                    FrmMessageBox l = new FrmMessageBox(Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                    l.ShowDialog();
                }
                return;
            }

            // One request per checked register, for the records that got rows; surplus values are
            // ignored, and each register's unit is overwritten by every set. A failure skips the
            // remaining registers.
            for (int r = 0; r < listRegisterName1.Count && !bConnectionLost; r++)
            {
                List<double> values = new List<double>();
                if (GetHistData(listRegisterId[r], fromRecord, (byte)rowArray.Count, values, out unit, out error))
                {
                    lock (registersTempLock)
                        m_KLDS.RegisterUnit[0][listRegisterName1[r]] = unit;
                    for (int i = 0; i < values.Count && i < rowArray.Count; i++)
                    {
                        // Locked per cell because UpdateData copies row contents from
                        // Registers_Temp on the UI thread.
                        lock (registersTempLock)
                            rowArray[i][listRegisterName1[r]] = values[i];
                    }
                }
                else
                {
                    bConnectionLost = true;
                }
            }
        }

        #endregion
    }
}
