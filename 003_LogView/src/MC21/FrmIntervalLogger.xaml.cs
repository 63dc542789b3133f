/*
 * Runs an interval logger: the user ticks registers in wrapPanel and sets an interval in minutes
 * and a reading count. Start then takes one reading at once and one per interval on a
 * System.Threading.Timer thread. Each reading (MakeLogEvent) adds a row to Registers_Temp and
 * fills it from the meter in groups of up to eight registers, recording each register's unit in
 * the single RegisterUnit row. The logger thread reaches the UI only through the bln flags and the
 * shared tables: a 500 ms DispatcherTimer copies the newest temp row into m_LLDS.Registers, which
 * ucData shows, and ends the run when the finish flag is set. registersTempLock guards the temp
 * table, the unit row and the copy step, while Save and Load hand m_LLDS to clsCommon.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.MC21
{
    public partial class FrmIntervalLogger : UserControl
    {
        /// <summary>
        /// Parallel lists built by SaveRegisters from the checked boxes in wrapPanel child order;
        /// index i in each list describes the same register, and MakeLogEvent reads them by that
        /// shared index.
        /// </summary>
        List<string> listRegisterName1;
        List<ushort> listRegisterId;
        List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Written by the logger timer thread, one row per reading, and copied from on the UI
        /// thread, so access goes through registersTempLock.
        /// </summary>
        LiveLogDataSet.RegistersDataTable Registers_Temp = new LiveLogDataSet.RegistersDataTable();
        /// <summary>
        /// Holds the displayed rows in Registers plus one RegisterUnit row and one RegisterInUse
        /// row created when a run starts; this is what ucData shows and what Save and Load use.
        /// </summary>
        LiveLogDataSet m_LLDS = new LiveLogDataSet();

        /// <summary>
        /// headerListWithUnits starts as a copy of headerList and gets unit text appended per
        /// column by UpdateUnits; headerList keeps the plain captions so units can be applied
        /// again.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        /// <summary>
        /// updateTimer ticks on the UI thread every 500 ms, while intervalLoggerTimer fires on a
        /// thread-pool thread once per interval.
        /// </summary>
        System.Windows.Threading.DispatcherTimer updateTimer = null;
        System.Threading.Timer intervalLoggerTimer = null;

        int m_nudNumberOfReadings = 0;
        int m_nudInterval = 0;
        /// <summary>
        /// Set by the logger thread or by Start, then read and cleared by updateTimer_Tick, which
        /// does the UI work they call for.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool blnUpdateDataGrid = false;
        bool blnLostTheConnectionToTheMeter = false;
        private readonly object registersTempLock = new object();

        public FrmIntervalLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            // Called directly rather than from a Loaded event, so visibility and the restored
            // checkbox states are set during construction.
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets captions and builds headerList in column order: Id at index 0, the date at 1, then
        /// the seven registers. UpdateUnits indexes this list by each checkbox's ColumnNumber. Each
        /// call appends to both lists.
        /// </summary>
        public void LocalizeMe()
        {
            lblReadingsPrMinutes.Content = Language.Default.OneReadingPer;
            lblMinutes.Content = Language.Default.Minutes;
            lblNumberOfReadings.Content = Language.Default.NumberOfReadings;
            btnStart.Content = Language.Default.Start;
            btnSelectAll.Content = Language.Default.SelectAll;
            btnSelectNone.Content = Language.Default.SelectNone;
            btnSave.Content = Language.Default.Save_;
            btnLoad.Content = Language.Default.Load;

            headerList.Add("Id");
            headerList.Add(Language.Default.Date);
            rcbV1.Caption = Language.Default.V1;
            headerList.Add(Language.Default.V1);
            rcbV1R.Caption = Language.Default.V1Reverse;
            headerList.Add(Language.Default.V1Reverse);
            rcbFlow1.Caption = Language.Default.Flow1;
            headerList.Add(Language.Default.Flow1);
            rcbHourCounter.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);
            rcbInfo.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);
            rcbTempMediaInstant.Caption = Language.Default.TempMedia;
            headerList.Add(Language.Default.TempMedia);
            rcbTempAmbientInstant.Caption = Language.Default.TempAmbient;
            headerList.Add(Language.Default.TempAmbient);

            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        void UserControl_Loaded()
        {            
            if (clsMain.ShowAmbientTemp)
            {
                rcbTempAmbientInstant.Visibility = Visibility.Visible;
            }
            else
            {
                rcbTempAmbientInstant.Visibility = Visibility.Collapsed;
            }

            if (clsMain.ShowMediaTemp)
            {
                rcbTempMediaInstant.Visibility = Visibility.Visible;
            }
            else
            {
                rcbTempMediaInstant.Visibility = Visibility.Collapsed;
            }

            // Restores which register boxes were checked from the string stored by
            // UserControl_Unloaded.
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC21CmbInterval, wrapPanel);
        }

        /// <summary>
        /// Also called from btnStart_Click with null arguments, so the current selection is stored
        /// each time Start is pressed.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.MC21CmbInterval = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Progress counts two steps per reading, one when the row is created and one when it is
        /// finished, which is why ProgressMax is twice the reading count.
        /// </summary>
        int Progress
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
        int ProgressMax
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

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox Msg = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                Msg.ShowDialog();
                return;
            }

            // Start returns with no message when the count is outside 1 to 9999.
            if (!int.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings) || m_nudNumberOfReadings > 9999 || m_nudNumberOfReadings < 1)
                return;

            if (!int.TryParse(mtbInterval.Text, out m_nudInterval) || m_nudInterval > 1440 || m_nudInterval < 1)
                return;

            // The dispatcher timer is created once and reused; updateTimer_Tick stops it when a
            // run finishes.
            if (updateTimer == null)
            {
                updateTimer = new System.Windows.Threading.DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);   // 2 times a second
            }
            updateTimer.Start();

            this.Cursor = Cursors.Wait;

            // The button text doubles as the run state. Start begins a run, and any other text
            // (Stop, set by InitializeData) ends it by raising the finish flags, which the next
            // tick acts on.
            if (btnStart.Content.ToString() == Language.Default.Start)
            {
                // Save is enabled only while data from an earlier run is unsaved, so the user can
                // save it before InitializeData replaces m_LLDS.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;

                    FrmMessageBox Msg = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? result = Msg.ShowDialog();
                    if (result == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                // Order matters: InitializeData creates fresh tables, SaveRegisters adds the
                // RegisterInUse row and fills the register lists MakeLogEvent reads, and
                // UpdateUCData binds the grid to the new tables.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                if (m_nudNumberOfReadings > 0)
                {
                    // The serial number is stored even when the read fails; a failed read is
                    // treated as a lost connection and no reading is scheduled.
                    if (ReadSerialNo())
                    {
                        // Due time 0 takes the first reading at once, then one every m_nudInterval
                        // minutes; an interval of 5 gives a period of 300000 ms. The timer is
                        // created only when none exists, and updateTimer_Tick disposes it and sets
                        // it to null at the end of a run.
                        if (intervalLoggerTimer == null)
                        {
                            intervalLoggerTimer = new System.Threading.Timer(timerLogger_Tick);
                            intervalLoggerTimer.Change(0, 60000 * m_nudInterval);
                        }
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                        FrmMessageBox Msg1 = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                        Msg1.ShowDialog();
                        blnFinishedReading = true;
                        blnEnableSaveButton = true;
                    }
                }
            }
            else
            {
                blnFinishedReading = true;
                blnEnableSaveButton = true;
            }

            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Applies on the UI thread what the logger thread signalled: it copies a new reading into
        /// the grid, tears the run down when it is finished, and enables Save.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // The lock covers only the following if statement. MakeLogEvent sets the finish flag
            // before blnUpdateDataGrid, so the second condition copies a row that is in
            // Registers_Temp but not yet in the grid when only the finish flag has been seen.
            lock (registersTempLock)
            if (blnUpdateDataGrid || (blnFinishedReading && Registers_Temp.Count > m_LLDS.Registers.Count))
            {
                blnUpdateDataGrid = false;
                UpdateData();
            }

            // Finishing stops both timers, restores the idle UI, and shows the lost-connection
            // message only when ReadData raised that flag.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                if (intervalLoggerTimer != null)
                {
                    intervalLoggerTimer.Dispose();
                    intervalLoggerTimer = null;
                }
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
                btnStart.Content = Language.Default.Start;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
                if (blnLostTheConnectionToTheMeter)
                {
                    blnLostTheConnectionToTheMeter = false;
                    this.Cursor = Cursors.Arrow;
                    FrmMessageBox Msg1 = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                    Msg1.ShowDialog();
                }
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Callback of the System.Threading.Timer, so MakeLogEvent runs on a thread-pool thread
        /// rather than the UI thread.
        /// </summary>
        void timerLogger_Tick(object sender)
        {
            MakeLogEvent();
        }

        /// <summary>
        /// Copies only the newest temp row into the displayed table, turning its INFO code into
        /// text; it is called under registersTempLock from updateTimer_Tick. Before the first row,
        /// the unit headers are built from the units PlaceIntoRow stored during that reading.
        /// </summary>
        void UpdateData()
        {
            if (m_LLDS.Registers.Count == 0)
            {
                UpdateUnits();
            }

            if (Registers_Temp.Count > 0)
            {
                LiveLogDataSet.RegistersRow logData = m_LLDS.Registers.NewRegistersRow();
                // Copying ItemArray puts the values into a new row owned by m_LLDS.Registers,
                // because a DataRow can belong to only one table.
                logData.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;
                logData.INFO = clsUtils.MC21InfoCodeToString(logData.INFO);
                m_LLDS.Registers.AddRegistersRow(logData);

                // We updateUCData as the first time we read all units as well, and thereby might have change the unit on the register_row
                if (m_LLDS.Registers.Count == 1)
                {
                    UpdateUCData();
                }
            }
        }

        void InitializeData()
        {
            // Replaces both tables, so rows from the previous run are gone unless they were saved.
            Registers_Temp = new LiveLogDataSet.RegistersDataTable();
            m_LLDS = new LiveLogDataSet();

            // This single empty row is the RegisterUnit[0] that PlaceIntoRow writes and
            // UpdateUnits reads.
            LiveLogDataSet.RegisterUnitRow unitRow = m_LLDS.RegisterUnit.NewRegisterUnitRow();
            m_LLDS.RegisterUnit.AddRegisterUnitRow(unitRow);


            // Two progress steps per reading: 10 readings give a maximum of 20, which matches the
            // finish test in MakeLogEvent.
            ProgressMax = m_nudNumberOfReadings * 2;
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            btnStart.Content = Language.Default.Stop;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Records the selection twice. One RegisterInUse row holds a true or false per register
        /// name and is passed to ucData as ItemsSelection. The parallel lists hold only the checked
        /// registers.
        /// </summary>
        void SaveRegisters()
        {
            LiveLogDataSet.RegisterInUseRow RegisterInUse = m_LLDS.RegisterInUse.NewRegisterInUseRow();
            m_LLDS.RegisterInUse.AddRegisterInUseRow(RegisterInUse);

            // find which registers are checked
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            // Children that are not UCRegisterCheckBox are skipped; each box's RegisterName1 is
            // used as a column name in RegisterInUse here and later in Registers and RegisterUnit.
            foreach (object i in wrapPanel.Children)
            {
                if (i != null)
                {
                    // filter to select all the checkbox controls
                    if (i is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)i).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)i).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)i).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)i).RegisterType);
                            RegisterInUse[((UCRegisterCheckBox)i).RegisterName1] = true;
                        }
                        else
                        {
                            RegisterInUse[((UCRegisterCheckBox)i).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds ucData to the current m_LLDS tables and headers. This is needed after the tables
        /// are replaced or the headers change, because the views are taken from the table
        /// instances.
        /// </summary>
        void UpdateUCData()
        {
            ucData.ItemsSource = m_LLDS.Registers.AsDataView();
            ucData.ItemsSelection = m_LLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_LLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// This we should only to call once at the beginning
        /// </summary>
        void UpdateUnits()
        {

            // For the V1 box, whose column is 2, entry 2 becomes headerList[2], a space, and the
            // unit text for the byte stored under that register's name.
            foreach (object i in wrapPanel.Children)
            {
                if (i != null)
                {
                    // filter to select all the checkbox controls
                    if (i is UCRegisterCheckBox)
                    {
                        // Any exception, such as casting an empty unit cell for a register that
                        // was never read, is ignored and leaves that header as it was.
                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)i).ColumnNumber;
                            string registerName = ((UCRegisterCheckBox)i).RegisterName1;
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_LLDS.RegisterUnit[0][registerName]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the serial number even when the read failed, then returns whether the read
        /// succeeded.
        /// </summary>
        bool ReadSerialNo()
        {
            string serialNo;
            bool blnReadSuccessful = clsMain.ReadSerialNo(out serialNo);
            m_LLDS.SerialNo.SetSerialNo(serialNo);
            return blnReadSuccessful;
        }

        /// <summary>
        /// Takes one reading. A new temp row is added first, so a row exists even when reads fail.
        /// The checked registers are then read in groups of at most eight and written into that
        /// row. Finally the row is dated and the flags for the UI tick are set.
        /// </summary>
        void MakeLogEvent()
        {
            string sErrorMessage = "";
            List<ushort> m_SelectedRegisters = new List<ushort>();
            List<string> m_SelectedColumns = new List<string>();
            List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes = new List<UCRegisterCheckBox.ERegisterType>();
            List<double> m_Values = new List<double>();
            List<byte> m_Units = new List<byte>();
            LiveLogDataSet.RegistersRow logData;
            lock (registersTempLock)
            {
                logData = Registers_Temp.NewRegistersRow();
                Registers_Temp.AddRegistersRow(logData);
            }
            Progress++;

            bool blnReadSucces = true;

            // With 11 checked registers, the first group of eight is read when i is 7 and ReadData
            // empties the lists; the remaining three are read after the loop. A failed group stops
            // the loop and leaves later registers empty in the row.
            for (int i = 0; i < listRegisterName1.Count; i++)
            {
                if (blnReadSucces == false)
                    break;
                m_SelectedRegisters.Add(listRegisterId[i]);
                m_SelectedColumns.Add(listRegisterName1[i]);
                m_RegidterTypes.Add(listRegisterType[i]);

                if (m_SelectedRegisters.Count == 8)
                {
                    blnReadSucces = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegidterTypes, m_Values, m_Units, logData, sErrorMessage);
                }
            }

            if (blnReadSucces && m_SelectedRegisters.Count > 0)
            {
                blnReadSucces = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegidterTypes, m_Values, m_Units, logData, sErrorMessage);
            }

            DateTime now = DateTime.Now;
            // The reading is stamped with the local time at which it was taken.
            lock (registersTempLock)
            logData.Date = now;
            Progress++;

            // Ends after the last planned reading, when Progress reaches twice the count (6 for 3
            // readings), or on the first failed read; the timer itself is disposed later by
            // updateTimer_Tick.
            if ((Progress == (m_nudNumberOfReadings * 2)) || blnReadSucces == false)
            {
                Progress = 0;
                blnEnableSaveButton = true;
                blnFinishedReading = true;
            }

            // Set last, after the row is complete, so the UI tick copies a finished row.
            blnUpdateDataGrid = true;
        }

        /// <summary>
        /// Reads one group of registers. Values and units come back through the out parameters of
        /// clsMain.GetData and are used here by index, matching m_SelectedRegisters. Returns false
        /// and raises the finish and lost-connection flags if the read fails twice or returns no
        /// values.
        /// </summary>
        private bool ReadData(List<ushort> m_SelectedRegisters, List<string> m_SelectedColumns, List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes, List<double> m_Values, List<byte> m_Units, LiveLogDataSet.RegistersRow logData, string sErrorMessage)
        {
            m_Values.Clear();
            m_Units.Clear();

            bool blnReadSucces = clsMain.GetData(m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);

            // One retry follows OpticaleEyeWakeUpCall, and a second failure ends the run.
            if (!blnReadSucces)
            {
                clsMain.OpticaleEyeWakeUpCall(out sErrorMessage);
                blnReadSucces = clsMain.GetData(m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);
            }

            if (blnReadSucces && m_Values.Count > 0)
            {

                for (int i = 0; i < m_SelectedRegisters.Count; i++)
                {
                    PlaceIntoRow(logData, m_SelectedColumns[i], m_RegidterTypes[i], (decimal)m_Values[i], m_Units[i]);
                }
            }
            else
            {
                blnFinishedReading = true;
                blnLostTheConnectionToTheMeter = true;
                return false;
            }
            // Clearing the selection lists after a successful read lets MakeLogEvent start the
            // next group of eight with empty lists.
            m_SelectedRegisters.Clear();
            m_SelectedColumns.Clear();
            m_RegidterTypes.Clear();
            return blnReadSucces;
        }

        /// <summary>
        /// Runs on the logger thread under the lock, because the UI thread may be copying rows or
        /// reading units. The unit read last for a register overwrites the one in RegisterUnit row
        /// 0, and the cell gets what GetRegisterValue returns for that value, unit and type.
        /// </summary>
        void PlaceIntoRow(LiveLogDataSet.RegistersRow dr, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, decimal registerValue, byte Unit)
        {
            lock (registersTempLock)
            {
                m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
                dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType);
            }
        }

        void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateNumbers();
        }

        void txt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                ValidateNumbers();
            }
        }

        /// <summary>
        /// Resets both fields to white, marks each out-of-range field red, and disables Start while
        /// either is invalid. The interval is in minutes, from 1 to 1440 (one day), the same range
        /// btnStart_Click checks.
        /// </summary>
        private void ValidateNumbers()
        {
            bool blnHasError = false;

            mtbInterval.Background = new System.Windows.Media.SolidColorBrush(Colors.White);
            mtbNumberOfReadings.Background = new System.Windows.Media.SolidColorBrush(Colors.White);

            int val;
            if (!int.TryParse(mtbInterval.Text, out val) || val > 1440 || val < 1)
            {
                mtbInterval.Background = new System.Windows.Media.SolidColorBrush(Colors.Red);
                blnHasError = true;
            }

            int val1;
            // The field accepts 1 to 9999 readings, the same range Start checks.
            if (!int.TryParse(mtbNumberOfReadings.Text, out val1) || val1 > 9999 || val1 < 1)
            {
                mtbNumberOfReadings.Background = new System.Windows.Media.SolidColorBrush(Colors.Red);
                blnHasError = true;
            }

            btnStart.IsEnabled = !blnHasError;
        }

        bool IsAnyRCBChecked()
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

        /// <summary>
        /// Passes the dataset, the number of displayed rows, btnSave, and a title and file-name
        /// prefix built from the meter name.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, the headers are rebuilt from the loaded unit row and the
            // INFO codes are turned into text before the grid is rebound.
            if (clsCommon.LoadData(ucData, m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts each row's INFO value with MC21InfoCodeToString; a row whose conversion throws
        /// keeps its value.
        /// </summary>
        void UpdateLanguage()
        {
            foreach (LiveLogDataSet.RegistersRow row in m_LLDS.Registers)
            {
                try
                {
                    row.INFO = clsUtils.MC21InfoCodeToString(row.INFO);
                }
                catch { }
            }
        }
    }
}
