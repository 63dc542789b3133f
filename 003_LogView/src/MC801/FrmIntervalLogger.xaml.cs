/*
 * Logs selected meter registers at a fixed interval and shows the readings in a grid that can be
 * saved or loaded. Start checks the register selection and the two numeric boxes, resets the
 * dataset and records which checkboxes are in use. It then checks the link by reading the customer
 * number and starts a thread-pool timer whose ticks read the registers, up to eight per request,
 * into Registers_Temp. A half-second dispatcher timer on the UI thread copies new rows into
 * m_LLDS, which the grid is bound to, and reacts to flags the worker sets: a new row, the run
 * finished (count reached, Stop pressed or a read failed), enable save, and lost connection. Both
 * threads touch Registers_Temp and the unit row in m_LLDS under registersTempLock, and checkbox
 * selections are restored from application settings on construction and written back after each
 * Start or Stop press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LogView.Common;
using LogView.Templates;
using LogView.Common.Language;



namespace LogView.MC801
{
    /// <summary>
    /// Interaction logic for FrmIntervalLogger.xaml
    /// </summary>
    public partial class FrmIntervalLogger : UserControl
    {
        #region Fields
        /// <summary>
        /// Filled by the logger timer's thread-pool callbacks; the UI thread only reads it under
        /// registersTempLock and copies its rows into m_LLDS.
        /// </summary>
        LiveLogDataSet.RegistersDataTable Registers_Temp = new LiveLogDataSet.RegistersDataTable();
        /// <summary>
        /// The dataset bound to ucData and used by save and load; InitializeData replaces it with a
        /// fresh instance on each Start, so ucData must be rebound through UpdateUCData afterwards.
        /// </summary>
        LiveLogDataSet m_LLDS = new LiveLogDataSet();
        /// <summary>
        /// Guards Registers_Temp and the RegisterUnit row, which are shared between the worker
        /// thread and the dispatcher timer.
        /// </summary>
        private readonly object registersTempLock = new object();
        /// <summary>
        /// Together with the two lists below, these are parallel lists built by SaveRegisters in
        /// wrapPanel child order; index i of each describes the same checked register, and
        /// MakeLogEvent walks them together.
        /// </summary>
        private List<String> listRegisterName1;
        private List<UInt16> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;
        /// <summary>
        /// Holds the same entries as headerList, with units appended by UpdateUnits; indexes match
        /// headerList, so both lists must keep the same length and order.
        /// </summary>
        private List<String> headerListWithUnits = new List<String>();
        private List<String> headerList = new List<String>();
        /// <summary>
        /// Runs on the UI thread every half second while logging; it is created once and reused
        /// across runs.
        /// </summary>
        System.Windows.Threading.DispatcherTimer updateTimer = null;
        /// <summary>
        /// Fires MakeLogEvent on a thread-pool thread; it is disposed and set to null when a run
        /// finishes, so the next Start creates a new one.
        /// </summary>
        System.Threading.Timer intervalLoggerTimer = null;
        /// <summary>
        /// Copies of the validated text box values: readings from 1 to 9999 and the interval in
        /// minutes from 1 to 1440.
        /// </summary>
        int m_nudNumberOfReadings = 0;
        int m_nudInterval = 0;
        /// <summary>
        /// These flags are set by the worker thread or by a Stop press, and are consumed and reset
        /// by updateTimer_Tick on the UI thread.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool blnUpdateDataGrid = false;
        bool blnLostTheConnectionToTheMeter = false;
        #endregion Fields

        #region Constructor
        public FrmIntervalLogger()
        {
            InitializeComponent();

            // Suppress the refresh image
            imgReading.Visibility = Visibility.Hidden;
    
            ///// Restore the registers
            UserControl_Loaded();

            // Sets the captions and builds both header lists; UpdateUnits and UpdateUCData index
            // into those lists, so this must run before any logging or load.
            LocalizeMe();
        }
        #endregion Constructor

        #region LocalizeMe
        /// <summary>
        /// Each call appends to headerList, whose index order is the grid column order: Id at 0,
        /// Date at 1, E1 at 2 and so on up to HourCounter. UpdateUnits looks headers up by a
        /// checkbox's ColumnNumber, so that number has to match the checkbox's position here.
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
            rcbE2.Caption = Language.Default.E2;
            headerList.Add(Language.Default.E2);
            rcbE3.Caption = Language.Default.E3;
            headerList.Add(Language.Default.E3);
            rcbE4.Caption = Language.Default.E4;
            headerList.Add(Language.Default.E4);
            rcbE5.Caption = Language.Default.E5;
            headerList.Add(Language.Default.E5);
            rcbE6.Caption = Language.Default.E6;
            headerList.Add(Language.Default.E6);
            rcbE7.Caption = Language.Default.E7;
            headerList.Add(Language.Default.E7);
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
            rcbV2.Caption = Language.Default.V2;
            headerList.Add(Language.Default.V2);
            rcbINA.Caption = Language.Default.InputA;
            headerList.Add(Language.Default.InputA);
            rcbINB.Caption = Language.Default.InputB;
            headerList.Add(Language.Default.InputB);
            rcbM1.Caption = Language.Default.M1;
            headerList.Add(Language.Default.M1);
            rcbM2.Caption = Language.Default.M2;
            headerList.Add(Language.Default.M2);
            rcbT1.Caption = Language.Default.T1;
            headerList.Add(Language.Default.T1);
            rcbT2.Caption = Language.Default.T2;
            headerList.Add(Language.Default.T2);
            rcbT3.Caption = Language.Default.T3;
            headerList.Add(Language.Default.T3);
            rcbT4.Caption = Language.Default.T4;
            headerList.Add(Language.Default.T4);
            rcbT1_T2.Caption = Language.Default.T1_T2;
            headerList.Add(Language.Default.T1_T2);
            rcbP1.Caption = Language.Default.P1;
            headerList.Add(Language.Default.P1);
            rcbP2.Caption = Language.Default.P2;
            headerList.Add(Language.Default.P2);
            rcbFLOW1.Caption = Language.Default.Flow1;
            headerList.Add(Language.Default.Flow1);
            rcbFLOW2.Caption = Language.Default.Flow2;
            headerList.Add(Language.Default.Flow2);
            rcbEFFECT1.Caption = Language.Default.Effect1;
            headerList.Add(Language.Default.Effect1);
            rcbHour.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);

            // Clone headerList, to headerListWithUnits
            foreach (String header in headerList)
            {
                // Kept as a separate list so units can be appended without altering the plain
                // captions that UpdateUnits rebuilds from each time.
                headerListWithUnits.Add(header);
            }
        }
        #endregion

        #region UserControl_Loaded
        private void UserControl_Loaded()
        {
            // Applies the checkbox selection stored in application settings to the checkboxes in
            // wrapPanel.
            Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC801CmbInterval, wrapPanel);
         }
        #endregion

        #region UserControl_Unloaded
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stores the current checkbox selection and persists it; btnStart_Click calls this
            // with null arguments, so it must not use sender or e.
            Properties.Settings.Default.MC801CmbInterval = Common.clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }
        #endregion

        #region Progress / ProgressMax
        /// <summary>
        /// Forwards to the shared progress bar on the clsMain singleton; MakeLogEvent adds 2 per
        /// reading, so a full run ends exactly at ProgressMax.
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
        #endregion Progress

        #region btnStart_Click
        /// <summary>
        /// The same button starts and stops a run: its caption, switched to Stop by InitializeData
        /// and back to Start by updateTimer_Tick, selects the branch below.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            // Check rcb, if they are not checked. Return
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox frmMessage = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                frmMessage.ShowDialog();
                return;
            }

            // Check if the input is a digit
            // Check the panelNumberOfReadings
            if (!(int.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings) && m_nudNumberOfReadings <= 9999) || m_nudNumberOfReadings < 1)
            {
                // Out-of-range input returns without a message. ValidateNumbers has already
                // coloured the box red. Readings must be 1 to 9999 and the interval 1 to 1440 here.
                return;
            }

            // Check if the input is a digit
            // Check the panelInterval
            if (!(int.TryParse(mtbInterval.Text, out m_nudInterval) && m_nudInterval <= 1440) || m_nudInterval < 1)
            {
                return;
            }

            if (updateTimer == null)
            {
                updateTimer = new System.Windows.Threading.DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                // 5,000,000 ticks of 100 ns each is 500 ms.
                updateTimer.Interval = new TimeSpan(5000000);
            }
            // Started in both branches, because on Stop it is this timer's next tick that sees
            // blnFinishedReading and tears the run down.
            updateTimer.Start();

            this.Cursor = Cursors.Wait;
            // The comparison is against the localized Start text, so the caption must only ever be
            // set from Language.Default.
            if (btnStart.Content.ToString() == Language.Default.Start)
            {

                // If there is still data in the table, ask if it should be saved.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    // A Yes answer saves the current m_LLDS before InitializeData replaces it;
                    // either way the save button stays disabled until the new run ends.
                    FrmMessageBox frmMessage = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (frmMessage.ShowDialog() == true)
                        btnSave_Click(null, null);
                }

                // Initialize data
                InitializeData();
                // Save up the registers to read and show. (UCData)
                SaveRegisters();
                // Update UCData with the to be read Register names
                UpdateUCData();
                // Make instance of a thread and make log event
                if (m_nudNumberOfReadings > 0)
                {
                    // Reading the customer number serves as a link check before any timer starts;
                    // on failure no logging timer is created, and the flags let updateTimer_Tick
                    // reset the buttons.
                    if (ReadCustomerNo())
                    {
                        // Initiate the logging interval
                        if (intervalLoggerTimer == null)
                        {
                            // A due time of 0 makes the first reading happen at once on a
                            // thread-pool thread. The period is the interval in milliseconds: 15
                            // minutes gives 60000 * 15 = 900000 ms, and the 1440 maximum gives
                            // 86400000, well within int.
                            intervalLoggerTimer = new Timer(timerLogger_Tick);
                            // Start immediately, and repeat at some interval
                            intervalLoggerTimer.Change(0, 60000 * m_nudInterval);
                        }
                    }
                    else
                    {
                        // Lost the connection to the meter
                        this.Cursor = Cursors.Arrow;
                        FrmMessageBox frmMessageBox = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                        frmMessageBox.ShowDialog();

                        blnFinishedReading = true;
                        blnEnableSaveButton = true;
                    }
                }
            }
            else
            {
                // Comming from a Start button press, while reading - do not read anymore
                blnFinishedReading = true;
                // The worker is not interrupted; the next dispatcher tick disposes the logger
                // timer, and disposing a Threading.Timer does not abort a callback that is already
                // running.
                blnEnableSaveButton = true;
            }


            // Restore the registers ISO settings
                UserControl_Unloaded(null, null);

            this.Cursor = Cursors.Arrow;
        }

        #region updateTimer_Tick
        /// <summary>
        /// Runs on the UI thread and is the only code that updates controls during a run; it polls
        /// the worker's flags instead of the worker calling into the UI.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // Update data grid
            if (blnUpdateDataGrid || blnFinishedReading)
            {
                // Cleared before copying, so a flag the worker sets during the copy is picked up
                // on the next tick.
                blnUpdateDataGrid = false;
                lock (registersTempLock)
                {
                    UpdateData();
                }
            }

            // Update buttons
            if (blnFinishedReading)
            {
                blnFinishedReading = false;

                updateTimer.Stop();

                // Stop logging
                if (intervalLoggerTimer != null)
                {
                    // Disposing stops further MakeLogEvent calls; nulling the field lets the next
                    // Start create a fresh timer, since btnStart_Click only creates one when the
                    // field is null.
                    intervalLoggerTimer.Dispose();
                    intervalLoggerTimer = null;
                }

                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
                btnStart.Content = Language.Default.Start;

                // Suppress the refresh image
                imgReading.Visibility = Visibility.Hidden;
                
                // Initialize the progress bar
                Progress = 0;

                // Set by ReadData after a failed read; the dialog is shown here so that it opens
                // on the UI thread.
                if (blnLostTheConnectionToTheMeter)
                {
                    blnLostTheConnectionToTheMeter = false;
                    this.Cursor = Cursors.Arrow;
                    FrmMessageBox frmMessageBox = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                    frmMessageBox.ShowDialog();
                }
            }

            // Enable save button
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }
        #endregion

        #region timerLogger_Tick
        /// <summary>
        /// Thread-pool callback; the state argument is not used.
        /// </summary>
        private void timerLogger_Tick(object sender)
        {
            MakeLogEvent();
        }
        #endregion timerLogger_Tick
        #endregion btnStart_Click

        #region UpdateData
        /// <summary>
        /// Called under registersTempLock. It copies at most one row per tick, always the newest
        /// row in Registers_Temp, so the grid grows one reading at a time.
        /// </summary>
        private void UpdateData()
        {
            // Update the units, used when the columns are generated in UCData
            if (m_LLDS.Registers.Count == 0)
            {
                // Before the first row appears, header units are rebuilt from the RegisterUnit row
                // the worker has filled, so the columns generated next carry units.
                UpdateUnits();
            }

            // Update data grid
            // Data are saved in Registers_Temp, when they are  read into the PC
            // The client want the UCData to update as each row is added
            // Therefore add one row at a time to the UCData
            if (Registers_Temp.Count > m_LLDS.Registers.Count)
            {
                LiveLogDataSet.RegistersRow rowReady = m_LLDS.Registers.NewRegistersRow();
                // Values are copied through ItemArray because a DataRow that belongs to one table
                // cannot be added to another.
                rowReady.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;
                m_LLDS.Registers.AddRegistersRow(rowReady);

                // Update data grid
                if (m_LLDS.Registers.Count == 1)
                {
                    // Rebinding only when the first row arrives regenerates the columns with unit
                    // headers; later rows reach the grid through the bound DataView.
                    UpdateUCData();
                }
            }
        }
        #endregion UpdateData

        #region InitializeData
        /// <summary>
        /// Both tables are replaced, so rows from a previous run are dropped; btnStart_Click offers
        /// to save them before calling this.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new LiveLogDataSet.RegistersDataTable();
            m_LLDS = new LiveLogDataSet();

            // Add a default unit to the table
            LiveLogDataSet.RegisterUnitRow registerUnit = m_LLDS.RegisterUnit.NewRegisterUnitRow();
            // This is the single RegisterUnit row that PlaceIntoRow and UpdateUnits address as
            // RegisterUnit[0].
            m_LLDS.RegisterUnit.AddRegisterUnitRow(registerUnit);

            // Set the max value of the ProgressMax
            // Min in ProgrssMin = 0
            ProgressMax = m_nudNumberOfReadings * 2;

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            btnStart.Content = Language.Default.Stop;

            // Show the refresh image
            imgReading.Visibility = Visibility.Visible;
            
            // Initialize the progress bar
            Progress = 0;        
        }
        #endregion InitializeData

        #region SaveRegisters
        /// <summary>
        /// Builds one RegisterInUse row that flags every checkbox column true or false, which
        /// ucData receives as ItemsSelection, and fills the three parallel lists with the checked
        /// boxes only.
        /// </summary>
        private void SaveRegisters()
        {
            LiveLogDataSet.RegisterInUseRow RIURow = m_LLDS.RegisterInUse.NewRegisterInUseRow();
            m_LLDS.RegisterInUse.AddRegisterInUseRow(RIURow);

            // Put the selected register values in the lists
            listRegisterName1 = new List<string>();
            listRegisterId = new List<UInt16>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();
            foreach (object u in wrapPanel.Children)
            {
                if (u != null)
                {
                    if (u is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)u).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)u).RegisterName1);
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)u).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)u).RegisterType);
                            // Columns are addressed by RegisterName1, so each checkbox's
                            // RegisterName1 must be a column name in RegisterInUse.
                            RIURow[((UCRegisterCheckBox)u).RegisterName1] = true;
                        }
                        else
                        {
                            RIURow[((UCRegisterCheckBox)u).RegisterName1] = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region UCData helper functions
        private void UpdateUCData()
        {
            // Update UCData with the to be read Register names
            ucData.ItemsSource = m_LLDS.Registers.AsDataView();
            ucData.ItemsSelection = m_LLDS.RegisterInUse.AsDataView();
            // During Start this runs before ReadCustomerNo, which then sets ucData.CustomerNo
            // itself with the newly read value.
            ucData.CustomerNo = m_LLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";         // Make the editor use it internal format
            // "d" is the .NET standard short date pattern.
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }
        #endregion UCData

        #region UpdateUnits
        /// <summary>
        /// Rebuilds each checkbox's header from its plain caption, a space, and the unit text that
        /// clsUtils.UnitsForRegisters2 gives for the unit byte last stored for that register.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object u in wrapPanel.Children)
            {
                if (u != null)
                {
                    if (u is UCRegisterCheckBox)
                    {
                        // Any exception, such as an index beyond the header list or a unit value
                        // that cannot be cast to Byte, leaves that header unchanged and moves on
                        // to the next checkbox.
                        try
                        {
                            Int32 columnNumber = ((UCRegisterCheckBox)u).ColumnNumber;
                            string registerName = ((UCRegisterCheckBox)u).RegisterName1;

                            // registerName can not be here because ucData has been generated by now
                            // Use the columnNumber instead. The first columns order has not been altered
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((Byte)m_LLDS.RegisterUnit[0][registerName]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        #endregion

        #region ReadCustomerNo
        /// <summary>
        /// Stores the number even when the read fails; the returned bool is the link check used by
        /// Start.
        /// </summary>
        private bool ReadCustomerNo()
        {
            String sCustomerNo;

            bool blnRet = clsMain.ReadCustomerNo(out sCustomerNo);
            m_LLDS.CustomerNo.SetCustomerNo(sCustomerNo);
            ucData.CustomerNo = sCustomerNo;

            return blnRet;
        }
        #endregion ReadCustomerNo

        #region MakeLogEvent
        /// <summary>
        /// Make a log event based on the selected RCB(RegisterCheckBoxes)
        /// </summary>
        private void MakeLogEvent()
        {
            string errorMessage = "";

            // Initiate Lists
            List<UInt16> m_SelectedRegisters = new List<UInt16>();
            List<string> m_SelectedColumns = new List<String>();
            List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes = new List<UCRegisterCheckBox.ERegisterType>();

            List<double> m_Values = new List<double>(); ;
            List<byte> m_Units = new List<byte>(); ;

            // Make a new row in the DataTable
            LiveLogDataSet.RegistersRow registersRow;
            // The row is added before the reads so it counts in Registers_Temp at once;
            // PlaceIntoRow fills its cells later under the same lock.
            lock (registersTempLock)
            {
                registersRow = Registers_Temp.NewRegistersRow();
                Registers_Temp.AddRegistersRow(registersRow);
            }

            // First event
            Progress++;

            // Read data from registers
            bool blnSucces = true;
            // Registers are sent in batches of at most eight per request: 19 checked registers
            // give reads of 8 and 8 here, then 3 below. ReadData empties the batch lists after a
            // successful read, which restarts the count at zero.
            for (int i = 0; i < listRegisterName1.Count; i++)
            {
                // If a read fails, abort the logging
                if (blnSucces)
                {
                    // After a failure the remaining registers are skipped, but the loop still runs
                    // to its end.
                    m_SelectedRegisters.Add(listRegisterId[i]);
                    m_SelectedColumns.Add(listRegisterName1[i]);
                    m_RegidterTypes.Add(listRegisterType[i]);

                    // Read according to CMD63 pr. command
                    if (m_SelectedRegisters.Count == 8)
                    {
                        blnSucces = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegidterTypes, m_Values, m_Units, registersRow, errorMessage);
                    }
                }
            }

            // Read rest
            if (blnSucces && m_SelectedRegisters.Count > 0)
            {
                // Reads the last partial batch; when the count is an exact multiple of eight the
                // lists are already empty and this is skipped.
                blnSucces = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegidterTypes, m_Values, m_Units, registersRow, errorMessage);
            }

            // The timestamp is taken after all the reads, so it marks the end of the reading.
            DateTime timeNow = DateTime.Now;
            lock (registersTempLock)
            {
                registersRow.Date = timeNow;   // DateTime.Now is already local time
            }

            // Last event
            Progress++;

            // Finalise
            // If user wants out - or data could not be read from the meter - abort
            if (Progress == m_nudNumberOfReadings * 2 || !blnSucces)
            {
                // With 3 readings, Progress reaches 2, 4 and then 6 = 3 * 2 on the third call,
                // which ends the run; a failed read ends it at once.
                Progress = 0;
                
                blnEnableSaveButton = true;
                
                blnFinishedReading = true;
            }
            // Set on every call, including the last, so the dispatcher tick copies this reading
            // into the grid.
            blnUpdateDataGrid = true;
        }
        #endregion MakeLogEvent

        #region ReadData
        /// <summary>
        /// Sends one request with command 0x3F for the batch, then writes value i and unit i into
        /// the column of register i, so GetData's results must be in request order and at least as
        /// long as the batch. On success the three batch lists are cleared for the next batch; on
        /// failure the run is flagged as finished with a lost connection.
        /// </summary>
        private bool ReadData(List<UInt16> m_SelectedRegisters, List<string> m_SelectedColumns, List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes, List<double> m_Values, List<byte> m_Units, LiveLogDataSet.RegistersRow logData, string sErrorMessage)
        {
            m_Values.Clear();
            m_Units.Clear();

            bool blnSucces = clsMain.GetData(0x3F, m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);
            // An empty value list counts as a failure even when GetData reports success.
            if (blnSucces && m_Values.Count > 0)
            {
                for (int i = 0; i < m_SelectedRegisters.Count; i++)
                {
                    // The double is converted to decimal for clsUtils.GetRegisterValue.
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

            return blnSucces;
        }
        #endregion ReadData

        #region PlaceIntoRow
        /// <summary>
        /// Locks because the UI thread reads the unit row in UpdateUnits and copies rows from
        /// Registers_Temp. Each register's unit is kept in the single shared RegisterUnit row, so
        /// the latest reading's unit is the one used for headers.
        /// </summary>
        private void PlaceIntoRow(LiveLogDataSet.RegistersRow dr, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, decimal registerValue, Byte Unit)
        {
            // Place the register values into the datarow
            lock (registersTempLock)
            {
                m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
                dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType);
            }
        }
        #endregion helper function

        #region Control events

        #region numeric textboxes events
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Kigger på tallene
            ValidateNumbers();
        }

        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key triggers validation; other keys are left to the text box.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // Kigger på tallene
                ValidateNumbers();
            }
        }
        #endregion

        #region Validation of numbers
        /// <summary>
        /// Uses the same ranges as btnStart_Click: interval 1 to 1440 minutes and readings 1 to
        /// 9999. Text that doesn't parse leaves tal at 0, which the &lt; 1 test also rejects, so
        /// "abc" and "0" both turn the box red.
        /// </summary>
        private void ValidateNumbers()
        {
            bool blnError = false;

            // Check if the input is a digit
            // Check the panelNumberOfReadings
            mtbInterval.Background = new SolidColorBrush(Colors.White);
            // Both boxes are reset to white first, so a box that is now valid loses its red
            // colour.
            mtbNumberOfReadings.Background = new SolidColorBrush(Colors.White);
            int tal;
            if (!(int.TryParse(mtbInterval.Text, out tal) && tal <= 1440) || tal < 1)
            {
                mtbInterval.Background = new SolidColorBrush(Colors.Red);
                blnError = true;
            }
            if (!(int.TryParse(mtbNumberOfReadings.Text, out tal) && tal <= 9999) || tal < 1)
            {
                mtbNumberOfReadings.Background = new SolidColorBrush(Colors.Red);
                blnError = true;
            }
            // Start stays disabled while either box is red.
            btnStart.IsEnabled = !blnError;
        }
        #endregion Validation of numbers

        #region IsAnyRCBChecked
        private bool IsAnyRCBChecked()
        {
            // Check all wrapPanel controls to verify if at least 1 RCB is checked
            return clsCommon.IsAnyRCBChecked(wrapPanel);
        }
        #endregion helper function

        #region btn SelectAll / btn SelectNone
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(wrapPanel);
        }
        #endregion btn SelectAll / btn SelectNone
        #endregion Control events

        #region Save / Load
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves m_LLDS, the displayed data, not Registers_Temp; the last two arguments are the
            // localized title and a fixed name without spaces, both starting with the meter's
            // short name.
            clsCommon.SaveData(m_LLDS,  clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // On a successful load, units are rebuilt from the loaded RegisterUnit row and the
            // grid is rebound to m_LLDS.
            if (clsCommon.LoadData(ucData, m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
            {
                // Initialize the progress bar
                Progress = 0;

                // Update the units, used when the columns are generated in UCData
                UpdateUnits();

                // Update UCData with the to be read Register names
                UpdateUCData();
            }
        }
        #endregion Save / Load
    }
}
