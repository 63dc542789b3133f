/*
 * Runs an interval logging session against a meter and shows the readings in a grid. Start copies
 * the checked register boxes in wrapPanel into parallel lists. A System.Threading.Timer then calls
 * MakeLogEvent on a pool thread, once straight away and then every chosen number of minutes, and
 * each call reads the registers in batches of eight into a new row of the staging table
 * Registers_Temp and raises flags. A 500 ms DispatcherTimer on the UI thread polls those flags and
 * copies the newest staging row into m_LLDS.Registers, which the grid shows. When the run finishes
 * or is stopped, the same tick disposes the logger timer and restores the buttons; tempLock covers
 * the tables both threads touch.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LogView.Common.Language;
using LogView.Common;
using LogView.Templates;

#endregion




namespace LogView.MC402
{
    /// <summary>
    /// Interaction logic for FrmIntervalLogger.xaml
    /// </summary>
    public partial class FrmIntervalLogger : UserControl
    {
        /// <summary>
        /// Staging table that the logger timer's thread writes to; each reading adds one row here,
        /// and updateTimer_Tick later copies it into m_LLDS.
        /// </summary>
        private LiveLogDataSet.RegistersDataTable Registers_Temp = new LiveLogDataSet.RegistersDataTable();
        /// <summary>
        /// Guards Registers_Temp, the values and units the worker writes, and the copy UpdateData
        /// makes on the UI thread.
        /// </summary>
        private readonly object tempLock = new object();

        /// <summary>
        /// Dataset bound to ucData and used by Save and Load; InitializeData replaces it with a
        /// fresh instance at each start, so the grid has to be rebound afterwards.
        /// </summary>
        private LiveLogDataSet m_LLDS = new LiveLogDataSet();

        /// <summary>
        /// Parallel lists filled by SaveRegisters, one entry per checked box in wrapPanel order;
        /// MakeLogEvent reads all three with the same index.
        /// </summary>
        private List<string> listRegisterName1;
        private List<UInt16> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// headerList keeps the plain captions; headerListWithUnits starts as a copy, and
        /// UpdateUnits rewrites its entries with units appended. The grid is given the second list.
        /// </summary>
        private List<String> headerListWithUnits = new List<String>();
        private List<String> headerList = new List<String>();

        /// <summary>
        /// Polls on the UI thread every 500 ms and is the only code here that changes controls
        /// during a run.
        /// </summary>
        private DispatcherTimer updateTimer = null;

        /// <summary>
        /// Fires on a pool thread; it is non-null only while a run is active.
        /// </summary>
        private System.Threading.Timer intervalLoggerTimer = null;
     
        /// <summary>
        /// Parsed in btnStart_Click: readings from 1 to 9999, interval in minutes from 1 to 1440.
        /// </summary>
        private int m_nudNumberOfReadings = 0;
        private int m_nudInterval = 0;

        /// <summary>
        /// These flags are set by the logger thread or the Stop branch, and updateTimer_Tick reads
        /// and clears them.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool blnUpdateDataGrid = false;

        /// <summary>
        /// ReadData sets this together with blnFinishedReading when a read fails even after the
        /// wake-up retry; the tick shows the message once and then clears it.
        /// </summary>
        private bool blnLostTheConnectionToTheMeter = false;

        public FrmIntervalLogger()
        {
            InitializeComponent();

            imgReading.Visibility = Visibility.Hidden;

            // UserControl_Loaded is called directly to restore the saved register selection before
            // LocalizeMe sets the captions.
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets the captions and builds headerList in order: Id, Date, then one entry per register
        /// box. UpdateUnits later rewrites entries at each box's ColumnNumber, so a header's
        /// position is what ties it to a box.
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

            rcbE1.Caption = Language.Default.E1;
            headerList.Add(Language.Default.E1);
            rcbE3.Caption = Language.Default.E3;
            headerList.Add(Language.Default.E3);
            rcbE8.Caption = Language.Default.E8;
            headerList.Add(Language.Default.E8);
            rcbE9.Caption = Language.Default.E9;
            headerList.Add(Language.Default.E9);
            rcbTA2.Caption = Language.Default.TA2;
            headerList.Add(Language.Default.TA2);
            rcbTA3.Caption = Language.Default.TA3;
            headerList.Add(Language.Default.TA3);
            rcbV1.Caption = Language.Default.V1;
            headerList.Add(Language.Default.V1);
            rcbINA.Caption = Language.Default.InputA;
            headerList.Add(Language.Default.InputA);
            rcbINB.Caption = Language.Default.InputB;
            headerList.Add(Language.Default.InputB);

            rcbT1.Caption = Language.Default.T1;
            headerList.Add(Language.Default.T1);
            rcbT2.Caption = Language.Default.T2;
            headerList.Add(Language.Default.T2);
            rcbT1_T2.Caption = Language.Default.T1_T2;
            headerList.Add(Language.Default.T1_T2);
            rcbFLOW1.Caption = Language.Default.Flow1;
            headerList.Add(Language.Default.Flow1);
            rcbEFFECT1.Caption = Language.Default.Effect1;
            headerList.Add(Language.Default.Effect1);

            // The averaged temperatures get a year or month suffix, in both the caption and the
            // header, so the two columns for each sensor can be told apart.
            rcbT1AvgYTD.Caption = Language.Default.T1Avg + " (" + Language.Default.Year + ")";
            headerList.Add(Language.Default.T1Avg + " (" + Language.Default.Year + ")");
            rcbT1AvgMTD.Caption = Language.Default.T1Avg + " (" + Language.Default.Month + ")";
            headerList.Add(Language.Default.T1Avg + " (" + Language.Default.Month + ")");
            rcbT2AvgYTD.Caption = Language.Default.T2Avg + " (" + Language.Default.Year + ")";
            headerList.Add(Language.Default.T2Avg + " (" + Language.Default.Year + ")");
            rcbT2AvgMTD.Caption = Language.Default.T2Avg + " (" + Language.Default.Month + ")";
            headerList.Add(Language.Default.T2Avg + " (" + Language.Default.Month + ")");

            rcbHour.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);

            // The unit list starts out the same as the plain list; units are added only after the
            // first reading supplies them.
            foreach (string s in this.headerList)
            {
                this.headerListWithUnits.Add(s);
            }
        }


        private void UserControl_Loaded()
        {
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC402CmbInterval, this.wrapPanel);
        }

        /// <summary>
        /// Saves the checkbox selection. btnStart_Click also calls this directly at its end, so the
        /// selection is saved on every start and stop.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.MC402CmbInterval = clsCommon.GetCmbSettings(this.wrapPanel);

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Forwards to the shared progress bar on clsMain. MakeLogEvent steps it twice per reading
        /// from the timer thread, and that count decides when logging ends.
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

        /// <summary>
        /// The button toggles. While its caption reads Start it begins a run; otherwise, with the
        /// caption Stop set by InitializeData, it only raises the finish flags and leaves the
        /// teardown to updateTimer_Tick.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox f = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                f.ShowDialog();
                return;
            }

            // Invalid entries return silently; ValidateNumbers applies the same ranges and colours
            // the boxes red.
            if (!int.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings) || m_nudNumberOfReadings > 9999 || m_nudNumberOfReadings < 1) return;
            if (!int.TryParse(mtbInterval.Text, out m_nudInterval) || m_nudInterval > 1440 || m_nudInterval < 1) return;

            // The poller is created once and reused. It is started in both branches so that a Stop
            // request is also handled by the tick.
            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += updateTimer_Tick;
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }
            updateTimer.Start();

            this.Cursor = Cursors.Wait;

            if (btnStart.Content.ToString() == Language.Default.Start)
            {
                // An enabled Save button means there is unsaved data from the previous run;
                // InitializeData is about to discard m_LLDS, so the user is offered a save first.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;

                    FrmMessageBox f = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? b = f.ShowDialog();
                    if (b != null && (bool)b)
                    {
                        btnSave_Click(null, null);
                    }
                }

                // The order matters: InitializeData creates the new dataset, SaveRegisters adds
                // its RegisterInUse row and fills the lists MakeLogEvent reads, and UpdateUCData
                // binds the grid to the new tables.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                if (this.m_nudNumberOfReadings > 0)
                {
                    if (this.ReadCustomerNo())
                    {
                        // A due time of 0 takes the first reading at once, and the period is
                        // minutes times 60000 ms. For example, 15 minutes gives 900000 ms, and the
                        // 1440 maximum gives 86400000, which fits in an int.
                        if (intervalLoggerTimer == null)
                        {
                            intervalLoggerTimer = new System.Threading.Timer(timerLogger_Tick);
                            intervalLoggerTimer.Change(0, 60000 * this.m_nudInterval);
                        }
                    }
                    else
                    {
                        // If the customer number cannot be read, no timer is started; the flags
                        // make the next tick reset the buttons and enable Save.
                        this.Cursor = Cursors.Arrow;
                        FrmMessageBox f = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                        f.ShowDialog();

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
        /// Copies a reading when the worker has signalled one, or when a finish leaves the staging
        /// table ahead of the grid. On finish it stops itself, disposes the logger timer and
        /// restores the controls.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            if (blnUpdateDataGrid || (blnFinishedReading && Registers_Temp.Count > m_LLDS.Registers.Count))
            {
                blnUpdateDataGrid = false;
                this.UpdateData();
            }

            if (blnFinishedReading)
            {
                blnFinishedReading = false;

                updateTimer.Stop();
                // Nulling the field lets the next Start create a new timer, since btnStart_Click
                // creates one only when the field is null.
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
                    FrmMessageBox f = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                    f.ShowDialog();
                }
            }

            // Save is enabled here so that the button changes on the UI thread.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Called by System.Threading.Timer on a pool thread, so the work it triggers reaches the
        /// controls only through the flags.
        /// </summary>
        private void timerLogger_Tick(object sender)
        {
            MakeLogEvent();
        }

        /// <summary>
        /// Copies only the newest staging row's values into the displayed table. Before the first
        /// copy it rebuilds the unit headers, because the first reading has already filled
        /// RegisterUnit; after the first copy it rebinds the grid so the new headers are shown.
        /// </summary>
        private void UpdateData()
        {
            lock (tempLock)
            {
                if (m_LLDS.Registers.Count == 0)
                {
                    this.UpdateUnits();
                }

                if (Registers_Temp.Count > 0)
                {
                    LiveLogDataSet.RegistersRow logData = m_LLDS.Registers.NewRegistersRow();
                    logData.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;
                    m_LLDS.Registers.AddRegistersRow(logData);

                    if (m_LLDS.Registers.Count == 1)
                    {
                        this.UpdateUCData();
                    }
                }
            }
        }

        /// <summary>
        /// ProgressMax is twice the readings because each reading steps progress twice; for
        /// example, 10 readings give 20.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new LiveLogDataSet.RegistersDataTable();
            m_LLDS = new LiveLogDataSet();
            // A single RegisterUnit row is added, and PlaceIntoRow and UpdateUnits always address
            // index 0.
            LiveLogDataSet.RegisterUnitRow rSR = m_LLDS.RegisterUnit.NewRegisterUnitRow();
            m_LLDS.RegisterUnit.AddRegisterUnitRow(rSR);

            ProgressMax = this.m_nudNumberOfReadings * 2;
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            btnStart.Content = Language.Default.Stop;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Walks the boxes in wrapPanel order. Checked boxes go into the three lists, and every box
        /// gets a true or false value in the RegisterInUse row under its RegisterName1 column,
        /// which UpdateUCData hands to the grid as ItemsSelection.
        /// </summary>
        private void SaveRegisters()
        { 
            LiveLogDataSet.RegisterInUseRow r = m_LLDS.RegisterInUse.NewRegisterInUseRow();
            m_LLDS.RegisterInUse.AddRegisterInUseRow(r);
            
            listRegisterName1 = new List<string>();
            listRegisterId = new List<UInt16>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();
            foreach (var rcb in this.wrapPanel.Children)
            {
                if (rcb != null && rcb is UCRegisterCheckBox)
                {
                    if(((UCRegisterCheckBox)rcb).Checked)
                    {
                        listRegisterName1.Add(((UCRegisterCheckBox)rcb).RegisterName1);
                        listRegisterId.Add((UInt16)((UCRegisterCheckBox)rcb).RegisterId);
                        listRegisterType.Add(((UCRegisterCheckBox)rcb).RegisterType);
                        r[((UCRegisterCheckBox)rcb).RegisterName1] = true;
                    }
                    else
                    {
                         r[((UCRegisterCheckBox)rcb).RegisterName1] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the grid views of the current tables, so it must run again whenever m_LLDS is
        /// replaced or reloaded; "d" is the .NET short-date format.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_LLDS.Registers.AsDataView();
            ucData.ItemsSelection = m_LLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_LLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = this.headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each box, sets its header at ColumnNumber to the plain header plus the unit text for
        /// the byte stored in RegisterUnit[0]. Any exception, such as casting a value that was
        /// never set, is swallowed, and that header keeps its previous text.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var rcb in this.wrapPanel.Children)
            {
                if (rcb != null && rcb is UCRegisterCheckBox)
                {
                    try
                    {
                        int columnNumber = ((UCRegisterCheckBox)rcb).ColumnNumber;
                        string registerName1 = ((UCRegisterCheckBox)rcb).RegisterName1;
                        this.headerListWithUnits[columnNumber] = this.headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_LLDS.RegisterUnit[0][registerName1]);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Stores the number in the dataset and the grid even when the read fails; only the return
        /// value reports success.
        /// </summary>
        private bool ReadCustomerNo()
        {
            string sCustomerNo;
            bool ok = clsMain.ReadCustomerNo(out sCustomerNo);
            this.m_LLDS.CustomerNo.SetCustomerNo(sCustomerNo);
            this.ucData.CustomerNo = sCustomerNo;

            return ok; 
        }

        /// <summary>
        /// Adds the empty row to the staging table first and then fills it column by column as each
        /// batch comes back.
        /// </summary>
        private void MakeLogEvent()
        {
            String sErrMsg = "";
            List<UInt16> m_SelectedRegisters = new List<UInt16>();
            List<String> m_SelectedColumns = new List<string>();
            List<UCRegisterCheckBox.ERegisterType> m_RegistersType = new List<UCRegisterCheckBox.ERegisterType>();
            List<double> m_Values = new List<double>();
            List<byte> m_Units = new List<byte>();

            LiveLogDataSet.RegistersRow logData;
            lock (tempLock)
            {
                logData = this.Registers_Temp.NewRegistersRow();
                this.Registers_Temp.AddRegistersRow(logData);
            }

            // This is the first of the two progress steps per reading; the second follows the
            // reads.
            this.Progress++;
            bool gotTheData = true;


            // Registers are read in batches of eight, and ReadData empties the batch lists after
            // each success. For example, 11 selected registers give one read at the eighth
            // register and one read for the last three after the loop. Once a read fails, the
            // remaining registers are skipped.
            for (int z = 0; z < listRegisterName1.Count; z++ )
            {
                if (gotTheData)
                {
                    m_SelectedRegisters.Add(listRegisterId[z]);
                    m_SelectedColumns.Add(listRegisterName1[z]);
                    m_RegistersType.Add(listRegisterType[z]);

                    if (m_SelectedRegisters.Count == 8)
                    {
                        gotTheData = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegistersType, m_Values, m_Units, logData, sErrMsg);
                    }
                }
            }

            // Reads the leftover batch of fewer than eight; exactly eight selected leaves the
            // lists empty, so no read happens here.
            if (gotTheData && m_SelectedRegisters.Count > 0)
            {
                gotTheData = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegistersType, m_Values, m_Units, logData, sErrMsg);
            }
            
            DateTime st = DateTime.Now;
            // The reading is stamped with the local time at which it was taken.
            lock (tempLock)
                logData.Date = st;

            this.Progress++;

            // Logging ends when progress reaches twice the requested readings, for example on the
            // call that takes 5 readings to 10, or straight after a failed read. Because the
            // shared Progress value is compared, other writes to it, such as the reset in
            // btnLoad_Click, change when the run stops.
            if (this.Progress == this.m_nudNumberOfReadings * 2 || !gotTheData)
            {
                this.Progress = 0;
                blnEnableSaveButton = true;
                blnFinishedReading = true;
            }

            // Set last, so the tick copies the row after its values and date are in place.
            blnUpdateDataGrid = true;
        }


        /// <summary>
        /// Reads one batch with clsMain.GetData and, on failure, sends a wake-up call and retries
        /// once. On success it writes each converted value into logData and clears the batch lists
        /// for the next batch. On a second failure it raises the finish and lost-connection flags,
        /// returns false and leaves the lists unchanged.
        /// </summary>
        private bool ReadData(List<UInt16> m_SelectedRegisters, List<String> m_SelectedColumns, List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes, List<double> m_Values, List<byte> m_Units, LiveLogDataSet.RegistersRow logData, string sErrorMessage)
        {
            m_Values.Clear();
            m_Units.Clear();

            bool gotTheData = clsMain.GetData(m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);
            if (!gotTheData)
            {
                clsMain.OpticaleEyeWakeUpCall(out sErrorMessage);
                gotTheData = clsMain.GetData(m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);            
            }

            // A successful call that returns no values is treated as a failure.
            if (gotTheData && m_Values.Count > 0)
            {
                for (int i = 0; i < m_SelectedRegisters.Count; i++)
                {
                    // Values are matched by position to the requested register ids and converted
                    // from double to decimal.
                    PlaceIntoRow(logData, m_SelectedColumns[i], m_RegidterTypes[i], (decimal)m_Values[i], m_Units[i]);
                }
            }
            else
            {
                blnFinishedReading = true;
                blnLostTheConnectionToTheMeter = true;
                return false;
            }

            m_SelectedRegisters.Clear();
            m_SelectedColumns.Clear();
            m_RegidterTypes.Clear();

            return gotTheData;
        }

        /// <summary>
        /// Records the register's unit byte in the single RegisterUnit row, where UpdateUnits reads
        /// it for the headers, and writes the converted value into the row. Both writes happen
        /// under tempLock because UpdateData may be copying rows on the UI thread.
        /// </summary>
        private void PlaceIntoRow(LiveLogDataSet.RegistersRow dr, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, decimal registerValue, byte Unit)
        {
            lock (tempLock)
            {
                m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
                dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType);
            }
        }

        /// <summary>
        /// Re-validates both boxes whenever one of them loses focus or Return is pressed.
        /// </summary>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ValidateNumbers();
        }
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                this.ValidateNumbers();
            }
        }

        /// <summary>
        /// Validates the interval (1 to 1440) and the number of readings (1 to 9999).
        /// </summary>
        private void ValidateNumbers()
        {
            bool error = false;

            // Both boxes are reset to white first, so a field that has been corrected loses its
            // red mark.
            mtbInterval.Background = new SolidColorBrush(Colors.White);
            mtbNumberOfReadings.Background = new SolidColorBrush(Colors.White);
            
            int n;
            if (!int.TryParse(mtbInterval.Text, out n) || n > 1440 || n < 1)
            {
                mtbInterval.Background = new SolidColorBrush(Colors.Red);
                error = true;
            }

            if (!int.TryParse(mtbNumberOfReadings.Text, out n) || n > 9999 || n < 1)
            {
                mtbNumberOfReadings.Background = new SolidColorBrush(Colors.Red);
                error = true;
            }

            // Start stays disabled while either field is out of range.
            this.btnStart.IsEnabled = !error;
        }

        private bool IsAnyRCBChecked()
        {
            // This helper and the two Select buttons delegate to clsCommon on the boxes in
            // wrapPanel.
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

        #region BUTTON EVENTS

        /// <summary>
        /// Saves the logged data.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Passes the dataset, the data directory, the Save button, the row count, and two
            // names built from the meter's short name and the interval-log caption.
            clsCommon.SaveData(m_LLDS, clsMain.DataDir, this.btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
        }

        /// <summary>
        /// Loads previously saved data and displays it in the grid.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // When the load succeeds, progress is reset, the unit headers are rebuilt from
            // RegisterUnit, and the grid is rebound to m_LLDS's tables.
            if (clsCommon.LoadData(this.ucData, m_LLDS, clsMain.DataDir, this.btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
            {
                Progress = 0;
                this.UpdateUnits();
                this.UpdateUCData();
            }
        }

        #endregion

    }

}
