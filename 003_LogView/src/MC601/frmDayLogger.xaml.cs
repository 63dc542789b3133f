/*
 * Reads a meter's daily history for a chosen span of past days and a chosen set of registers,
 * shows it in a grid, and saves or loads it through shared helpers. The Read button resets the
 * dataset, records the ticked registers, binds the grid and starts ReadData on a background
 * thread. That thread fetches the dates in chunks of at most 16 days, fills each selected register
 * column for the chunk, and adds the rows to Registers_Temp under registersLock. A 500 ms
 * dispatcher timer on the UI thread copies new rows into m_DLDS, which the grid shows. It acts on
 * the flags UpdateDataGrid, blnFinishedReading and blnEnableSaveButton, which the thread sets, and
 * turns the buttons back on when reading finishes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using LogView.Common;
using LogView.Common.Language;
using LogView.Properties;
using LogView.Templates;
using DayLogDataSet = LogView.MC601.DayLogDataSet;
namespace LogView.MC601
{
    /// <summary>
    /// Interaction logic for FrmDayLogger.xaml
    /// </summary>
    public partial class FrmDayLogger : UserControl
    {
        #region Private fields

        /// <summary>
        /// Start of the read range, as a count of days before today; btnRead_Click sorts the pair
        /// so this one is never larger than day2.
        /// </summary>
        private int day1;
        /// <summary>
        /// End of the read range in days before today, so it is the older of the two selected
        /// dates.
        /// </summary>
        private int day2;
        /// <summary>
        /// Column names of the ticked registers, kept in panel order and index-matched with
        /// listRegisterId; ReadSetOfDays walks both lists with one index.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        /// <summary>
        /// Staging table that only the background thread adds rows to; UpdateData copies its rows
        /// into m_DLDS on the UI thread.
        /// </summary>
        public DayLogDataSet.RegisterDataTable Registers_Temp = new DayLogDataSet.RegisterDataTable();
        /// <summary>
        /// Dataset bound to the grid and passed to save and load; InitializeData replaces it on
        /// each read.
        /// </summary>
        public DayLogDataSet m_DLDS = new DayLogDataSet();
        /// <summary>
        /// Set by ReadCustomerNo, ReadSetOfDays and ReadDayRegister when a meter request fails;
        /// each further register read and each loop pass is skipped once it is true.
        /// </summary>
        private bool bConnectionLost = false;
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        /// <summary>
        /// Latest selectable date is yesterday; both pickers are clamped to the range from this
        /// back to DisplayDateStart.
        /// </summary>
        DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        DateTime DisplayDateStart = DateTime.Today.AddDays(-460);
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Row count of Registers_Temp after the last finished chunk; UpdateData copies rows up to
        /// this index, so a chunk is shown only after all of its registers are filled.
        /// </summary>
        private int updatedCount = 0;
        /// <summary>
        /// Guards Registers_Temp and the unit row while the background thread writes and the UI
        /// thread copies.
        /// </summary>
        private readonly object registersLock = new object();
        #endregion Private fields

        #region Constructor

        /// <summary>
        /// UserControl_Loaded is called here directly rather than through the Loaded event, so the
        /// pickers and saved checkbox choices are set up when the control is built.
        /// </summary>
        public FrmDayLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Collapsed;
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets localized captions and builds headerList; the trailing numbers give each column's
        /// index, which UpdateUnits reaches through each checkbox's ColumnNumber, so the order here
        /// must match the grid columns.
        /// </summary>
        public void LocalizeMe()
        {
            dtpFrom.ToolTip = Language.Default.From;
            dtpTo.ToolTip = Language.Default.To;
            btnRead.Content = Language.Default.Read;
            btnSelectAll.Content = Language.Default.SelectAll;
            btnSelectNone.Content = Language.Default.SelectNone;
            btnSave.Content = Language.Default.Save_;
            btnLoad.Content = Language.Default.Load;

            // LocalizeMe appends to headerList, so the list is correct only for a single call.
            headerList.Add("Id");                                   //   0

            headerList.Add(Language.Default.Date);                  //   1

            rcbE1.Caption = Language.Default.E1;                    //   2
            headerList.Add(Language.Default.E1);

            rcbE2.Caption = Language.Default.E2;                    //   3
            headerList.Add(Language.Default.E2);

            rcbE3.Caption = Language.Default.E3;                    //   4
            headerList.Add(Language.Default.E3);

            rcbE4.Caption = Language.Default.E4;                    //   5
            headerList.Add(Language.Default.E4);

            rcbE5.Caption = Language.Default.E5;                    //   6
            headerList.Add(Language.Default.E5);

            rcbE6.Caption = Language.Default.E6;                    //   7
            headerList.Add(Language.Default.E6);

            rcbE7.Caption = Language.Default.E7;                    //   8
            headerList.Add(Language.Default.E7);

            rcbE8.Caption = Language.Default.E8;                    //   9
            headerList.Add(Language.Default.E8);

            rcbE9.Caption = Language.Default.E9;                    //   10
            headerList.Add(Language.Default.E9);

            rcbT1Avr.Caption = Language.Default.T1Avg;              //   11
            headerList.Add(Language.Default.T1Avg);

            rcbT2Avr.Caption = Language.Default.T2Avg;              //   12
            headerList.Add(Language.Default.T2Avg);

            rcbT3Avr.Caption = Language.Default.T3Avg;              //   13
            headerList.Add(Language.Default.T3Avg);

            rcbP1Avr.Caption = Language.Default.P1Avg;              //   14
            headerList.Add(Language.Default.P1Avg);

            rcbP2Avr.Caption = Language.Default.P2Avg;              //   15
            headerList.Add(Language.Default.P2Avg);

            rcbV1.Caption = Language.Default.V1;                    //   16
            headerList.Add(Language.Default.V1);

            rcbV2.Caption = Language.Default.V2;                    //   17
            headerList.Add(Language.Default.V2);

            rcbINA.Caption = Language.Default.InputA;               //   18
            headerList.Add(Language.Default.InputA);

            rcbINB.Caption = Language.Default.InputB;               //   19
            headerList.Add(Language.Default.InputB);

            rcbM1.Caption = Language.Default.M1;                    //   20
            headerList.Add(Language.Default.M1);

            rcbM2.Caption = Language.Default.M2;                    //   21
            headerList.Add(Language.Default.M2);

            rcbINFO.Caption = Language.Default.Info;                //   22
            headerList.Add(Language.Default.Info);

            // headerListWithUnits starts as a copy of the plain headers; UpdateUnits later
            // overwrites single entries with a unit suffix, while headerList stays unchanged as
            // the base text.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        /// <summary>
        /// Both pickers default to yesterday, so an untouched Read fetches one day, and the
        /// checkbox choices saved by UserControl_Unloaded are restored.
        /// </summary>
        private void UserControl_Loaded()
        {
            dtpFrom.DisplayDateStart = DisplayDateStart;
            dtpFrom.DisplayDateEnd = DisplayDateEnd;
            dtpFrom.SelectedDate = DisplayDateEnd;

            dtpTo.DisplayDateStart = DisplayDateStart;
            dtpTo.DisplayDateEnd = DisplayDateEnd;
            dtpTo.SelectedDate = DisplayDateEnd;

            clsCommon.RestoreCmbSettings(Settings.Default.MC601CmbDays, wrapPanel);
        }

        /// <summary>
        /// Persists the checkbox choices; btnRead_Click also calls it so the selection is stored at
        /// each read, not only on unload.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Settings.Default.MC601CmbDays = clsCommon.GetCmbSettings(wrapPanel);
            Settings.Default.Save();
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Forwards to the application-wide progress bar held by clsMain, so ReadData updates it
        /// from its own thread through this property.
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
        #endregion Properties

        #region Read button

        /// <summary>
        /// Order matters below: the old data may be saved first, then the dataset is reset, then
        /// the ticked registers are recorded, and only then is ReadData started, because the thread
        /// reads listRegisterName1 and m_DLDS.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blnFinishedReading = false;
                if (!IsAnyRCBChecked())
                {
                    FrmMessageBox fmb = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                    fmb.ShowDialog();
                    return;
                }
                // An enabled Save button means the data shown has not been saved yet, so the user
                // is asked before InitializeData discards it.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox fmb = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? doSave = fmb.ShowDialog();
                    if (doSave != null  && (bool)doSave)
                    {
                        // Save data
                        btnSave_Click(null, null);
                    }
                }
                // The timer is created once and reused; updateTimer_Tick stops it again when
                // reading ends.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }

                updateTimer.Start();

                this.Cursor = Cursors.Wait;

                // Dates become day offsets from today; for example From ten days ago and To three
                // days ago give day1 10 and day2 3, and the swap below makes them 3 and 10.
                day1 = Math.Abs((DateTime.Today - (dtpFrom.SelectedDate ?? DisplayDateEnd)).Days);
                day2 = Math.Abs((DateTime.Today - (dtpTo.SelectedDate ?? DisplayDateEnd)).Days);
                if (day1 > day2)
                {
                    int tmp = day1;
                    day1 = day2;
                    day2 = tmp;
                }

                InitializeData();
                SaveRegisters();
                UpdateUCData();

                // A new thread starts only if none exists or the last one has stopped, so a second
                // click during a read does not start a parallel reader.
                if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    imgReading.Visibility = System.Windows.Visibility.Visible;
                    backgroundThread = new Thread(ReadData);
                    // ReadData opens FrmMessageBox dialogs, and WPF windows need an STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        // This function is invoked every 500 msec by the updateTimer
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // Runs once more when blnFinishedReading is set even if UpdateDataGrid is clear, so
            // the rows from the last chunk are always copied before the timer stops.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            // Ends a read: stops polling, turns the selection and Read buttons back on, hides the
            // reading image and clears the shared progress bar.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = System.Windows.Visibility.Collapsed;
                Progress = 0;
            }
            // Save is turned on only when ReadData finished its loop without losing the
            // connection.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies rows with index from the current grid count up to updatedCount out of
        /// Registers_Temp, converting each INFO code to text on the way.
        /// </summary>
        private void UpdateData()
        {
            // The count is taken before the lock and gives the first row still to copy; rows
            // already copied are never copied again.
            int localCount = m_DLDS.Register.Count;
            // The lock covers only the if statement that follows it, which holds the whole copy.
            lock (registersLock)
            if (updatedCount > localCount)
            {
                // This is needed for the first time around.
                if (localCount == 0)
                {
                    UpdateUnits();
                }
                // For example, with 16 rows already shown and updatedCount 32, rows 16 to 31 are
                // added.
                for (int i = localCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        DayLogDataSet.RegisterRow row = m_DLDS.Register.NewRegisterRow();
                        row.ItemArray = Registers_Temp[i].ItemArray;
                        row.INFO = clsUtils.InfoCodeToString(row.INFO);
                        m_DLDS.Register.AddRegisterRow(row);
                        // The grid is rebound once, right after the first row arrives.
                        if (m_DLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Fresh tables drop the previous read. A single blank RegisterUnit row is added because
        /// ReadDayRegister and UpdateUnits both use row 0 of that table.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new DayLogDataSet.RegisterDataTable();
            m_DLDS = new DayLogDataSet();
            m_DLDS.Register.Clear();
            DayLogDataSet.RegisterUnitRow ru = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(ru);
            // These buttons stay off until updateTimer_Tick sees the read finish.
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Builds one RegisterInUse row with a true or false column per checkbox and fills the two
        /// parallel name and id lists with only the ticked ones.
        /// </summary>
        private void SaveRegisters()
        {
            DayLogDataSet.RegisterInUseRow riu = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(riu);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            // Non-checkbox children of the panel are skipped.
            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)o).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)o).RegisterId);
                            riu[((UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            riu[((UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to views of the current tables, so a new m_DLDS after InitializeData or a
        /// load needs this call again; the "d" format shows dates without a time.
        /// </summary>
        void UpdateUCData()
        {
            ucData.ItemsSource = m_DLDS.Register.AsDataView();
            ucData.ItemsSelection = m_DLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Adds unit text to the header of each checkbox's column from the unit byte stored in
        /// RegisterUnit row 0; any failure, such as a unit cell left unset, leaves that header as
        /// it was.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (Object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int ix = ((UCRegisterCheckBox)o).ColumnNumber;
                            string columnName = ((UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[ix] = headerList[ix] + ' ' +
                                                      clsUtils.UnitsForRegisters2((Byte)m_DLDS.RegisterUnit[0][columnName]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function is running in a background thread until reading is complete
        /// </summary>
        private void ReadData()
        {
            // The day offsets are narrowed to 16 bits for the meter requests; the pickers allow
            // offsets up to 460.
            UInt16 fromDay = (UInt16)day1;
            UInt16 endDay = (UInt16)day2;

            bConnectionLost = false;
            Progress = 0;

            // Passing the field by ref lets ReadCustomerNo set it directly; on failure the read
            // stops before any history is requested.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox fmbLost = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                fmbLost.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // Number of days in the range, used as the progress maximum; with offsets 3 and 10 it
            // is 8.
            int progressMax = endDay - fromDay + 1;

            int progressStartValue = fromDay;
            ProgressMax = progressMax;

            UInt16 lastFoundDay = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            // Each pass reads one chunk, publishes its rows through updatedCount and
            // UpdateDataGrid, then moves fromDay past the last day found. For example, with 3 to
            // 40, passes cover 3 to 18, 19 to 34 and 35 to 40, and the last pass ends the loop
            // because lastFoundDay equals endDay.
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfDays(fromDay, endDay, ref lastFoundDay, ref bDone, dataFoundInPreviousRead);
                // updatedCount is set only after ReadSetOfDays has filled every register for the
                // chunk, so UpdateData never copies half-filled rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                // The loop also ends when lastFoundDay stays at fromDay, which happens when a
                // chunk returns one value or none, or when its first date value is zero.
                if ((fromDay == lastFoundDay) || (endDay == lastFoundDay))
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    fromDay = lastFoundDay;
                    fromDay++;
                }
                try
                {
                    // Progress counts days done since the first offset; for example a move from
                    // offset 3 to 19 gives 16.
                    Progress = fromDay - progressStartValue;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox fmb = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    fmb.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
                // From the second pass on, an empty chunk no longer shows the no-data message.
                dataFoundInPreviousRead = true;
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// Read Customer number and store it in our dataset
        /// </summary>
        /// <param name="bConnectionLost"></param>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string customerNo;
            // The meter result decides bConnectionLost, and the customer number is stored in the
            // dataset either way.
            bConnectionLost = !clsMain.ReadCustomerNo(out customerNo);
            m_DLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// This function reads as many histories as possible.
        /// Because of the limitation that the first byte of the response
        /// message only can count to 256, we can usually only read 16 (or so)
        /// registers for daylog history.
        /// </summary>
        /// <param name="fromDay">The first day to read</param>
        /// <param name="endDay">The last day to read</param>
        /// <param name="lastFoundDay">The last day we could read</param>
        /// <param name="bDone">We got what we wanted</param>
        /// <param name="dataFoundInPreviousRead">Data was read in previous read operation (used to determine if it is okay not to read any data)</param>
        private void ReadSetOfDays(UInt16 fromDay, UInt16 endDay, ref UInt16 lastFoundDay, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Requests at most 16 days at a time; for example offsets 3 to 40 give 38 days, so 16
            // are asked for.
            Byte numberOfDays = (Byte)Math.Min(16, (endDay - fromDay + 1));
            List<double> historyYDValues = new List<double>();
            List<DayLogDataSet.RegisterRow> rowArray = new List<DayLogDataSet.RegisterRow>();
            string errorMessage = "";
            Byte unit = 0;
            // Note that this first reading is done with register number 1003 (EDDate),
            // where other values than the first 16 bytes of the answer are not used.

            bool success = clsMain.GetHistDayData(1003, fromDay, numberOfDays, out historyYDValues, out unit, out errorMessage);
            // The count actually returned replaces the count asked for, and lastFoundDay becomes
            // the offset of the last value returned; three values from offset 19 give 21.
            numberOfDays = (Byte)historyYDValues.Count;
            lastFoundDay = fromDay;
            lastFoundDay += (ushort) Math.Max(0, historyYDValues.Count - 1);
            if (success)
            {
                for (int i = 0; i < numberOfDays; i++)
                {
                    int year, month, day;
                    double y = historyYDValues[i];
                    if (y != 0)
                    {
                        // The value holds the date as 10000 × two-digit year + 100 × month + day,
                        // and is split back into those parts here.
                        year = 2000 + Convert.ToInt32(y) / 10000;
                        month = (Convert.ToInt32(y) % 10000) / 100;
                        day = Convert.ToInt32(y) % 100;
                        DateTime dt = new DateTime(year, month, day);
                        DayLogDataSet.RegisterRow r;
                        lock (registersLock)
                        {
                            r = Registers_Temp.NewRegisterRow();
                            // Id stores the day offset of the row, not a running number.
                            r.Id = fromDay + i;
                            r.Date = dt;
                            Registers_Temp.AddRegisterRow(r);
                        }
                        rowArray.Add(r);
                    }
                    else
                    {
                        // A zero date marks where the meter has no more data. lastFoundDay is set
                        // to that day's offset and numberOfDays is cut to i, so the register reads
                        // below request only the days before it, and bDone ends the outer loop.
                        lastFoundDay = fromDay;
                        lastFoundDay += (ushort)i;
                        numberOfDays = (Byte) i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // Any failed date request is treated as a lost connection, and ReadData then
                // reports it and stops.
                bConnectionLost = true;
            }
            
            if (!bConnectionLost)
            {
                // There might be no data because the day IS NOT present in the meter.
                // In this case we cannot call ReadDayRegister with no day, because
                // each row is null.
                if (rowArray.Count > 0)
                {
                    // Each ticked register is read over the same days, and the read stops at the
                    // first failure.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost)
                            ReadDayRegister(listRegisterId[i], listRegisterName1[i], rowArray, fromDay, numberOfDays);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox fmb = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedDays);
                        fmb.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// This function handles the reading of each individual register from the selected
        /// register set.
        /// </summary>
        /// <param name="RegisterId"></param>
        /// <param name="RegisterName1"></param>
        /// <param name="rowArray"></param>
        /// <param name="fromDay"></param>
        /// <param name="numberOfDays"></param>
        private void ReadDayRegister(ushort RegisterId, string RegisterName1, List<DayLogDataSet.RegisterRow> rowArray, UInt16 fromDay, UInt16 numberOfDays)
        {
            Byte unit = 0;
            // Note that the error message is returned by reference
            string errorMessage = "";
            List<double> historyYDValues = new List<double>();
            // Values come back in day order starting at fromDay, and they are matched by index to
            // the rows built in ReadSetOfDays.
            bool success = clsMain.GetHistDayData(RegisterId, fromDay, (Byte)numberOfDays, out historyYDValues, out unit, out errorMessage);
            if (success)
            {
                // The lock covers the if statement only, so it guards the unit write and the cell
                // writes together.
                lock (registersLock)
                if (historyYDValues.Count > 0)
                {
                    // One unit per register is kept in RegisterUnit row 0; it is read later by
                    // UpdateUnits for the column header.
                    m_DLDS.RegisterUnit[0][RegisterName1] = unit;
                    for (Byte i = 0; i < historyYDValues.Count; i++)
                    {
                        rowArray[i][RegisterName1] = historyYDValues[i];
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }

        

        /// <summary>
        /// Clamps the From date into the selectable range; setting SelectedDate raises this handler
        /// again, which then finds the value in range and stops, and a null selection changes
        /// nothing.
        /// </summary>
        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpFrom.SelectedDate > DisplayDateEnd)
            {
                dtpFrom.SelectedDate = DisplayDateEnd;
            }
            if (dtpFrom.SelectedDate < DisplayDateStart)
            {
                dtpFrom.SelectedDate = DisplayDateStart;
            }
        }

        /// <summary>
        /// Same clamp for the To date.
        /// </summary>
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

        /// <summary>
        /// Read refuses to start unless at least one register checkbox in the panel is ticked.
        /// </summary>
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

        /// <summary>
        /// Also called from btnRead_Click with null arguments, so it must not use sender or e.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_DLDS, clsMain.DataDir, btnSave,
                               m_DLDS.Register.Rows.Count,
                               clsMain.MeterNameShort + " " + Language.Default.DailyLog,
                               clsMain.MeterNameShort + "DayLog");
        }

        /// <summary>
        /// After a successful load the unit headers, INFO text and grid binding are rebuilt from
        /// the loaded dataset.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_DLDS, clsMain.DataDir, btnSave,
                               m_DLDS.Register.Rows.Count,
                               clsMain.MeterNameShort + " " + Language.Default.DailyLog,
                               clsMain.MeterNameShort + "DayLog"))
            {
                // Clears the shared progress bar that a previous read may have left set.
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Turns each row's INFO code into display text using clsUtils.InfoCodeToString, the same
        /// conversion UpdateData applies to freshly read rows.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (DayLogDataSet.RegisterRow dr in m_DLDS.Register)
            {
                try
                {
                    dr.INFO = clsUtils.InfoCodeToString(dr.INFO);
                }
                catch
                {
                    continue; // Ignore update failure.
                }
            }
        }

        #endregion Read button
    }
}
