/*
 * A WPF user control that reads a meter's daily log for a chosen date range and chosen registers,
 * shows it in a grid, and saves or loads it. btnRead_Click turns the two picked dates into day
 * offsets back from today, resets the datasets, records the checked registers and starts ReadData
 * on an STA background thread. ReadData reads in chunks of up to 16 days into Registers_Temp under
 * registersLock, and signals through flags and updatedCount. A 500 ms DispatcherTimer on the UI
 * thread polls those flags, copies new rows into m_DLDS and re-enables the buttons when reading
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.MC602
{
    /// <summary>
    /// Interaction logic for FrmDayLogger.xaml
    /// </summary>
    public partial class FrmDayLogger : UserControl
    {
        #region members

        /// <summary>
        /// Day offsets counted back from today (1 is yesterday). btnRead_Click swaps them if needed
        /// so day1 &lt;= day2, and ReadData reads them as ushort start and end offsets.
        /// </summary>
        private int day1 = 0;
        private int day2 = 0;

        /// <summary>
        /// Parallel lists built by SaveRegisters from the checked boxes only, so index i in both
        /// refers to the same register; ReadSetOfDays walks them to read each register.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;

        /// <summary>
        /// Written by the background thread as dates are found; UpdateData copies its rows into
        /// m_DLDS.Register on the UI thread.
        /// </summary>
        public DayLogDataSet.RegisterDataTable Registers_Temp = new DayLogDataSet.RegisterDataTable();
        /// <summary>
        /// Guards Registers_Temp and the unit row of m_DLDS, which the background thread writes
        /// while the UI thread reads.
        /// </summary>
        private readonly object registersLock = new object();
        /// <summary>
        /// The dataset bound to the grid and passed to save and load; InitializeData replaces it
        /// with a new instance on each read.
        /// </summary>
        public DayLogDataSet m_DLDS = new DayLogDataSet();
        /// <summary>
        /// Set by ReadCustomerNo through a ref argument, and by ReadSetOfDays and ReadDayRegister
        /// on a failed meter read; ReadData checks it after each step.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Starts as a copy of headerList; UpdateUnits rewrites entries with a unit suffix, and
        /// this list is what the grid gets as its headers.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();

        List<string> headerList = new List<string>();

        /// <summary>
        /// The pickers allow yesterday back to 460 days ago; today is excluded. Both bounds are
        /// taken from DateTime.Today when the control is constructed.
        /// </summary>
        DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        DateTime DisplayDateStart = DateTime.Today.AddDays(-460);

        /// <summary>
        /// Created lazily on the first read and reused by later reads.
        /// </summary>
        System.Windows.Threading.DispatcherTimer updateTimer = null;

        private System.Threading.Thread backgroundThread = null;
        /// <summary>
        /// Set by the background thread and consumed and reset by updateTimer_Tick on the UI
        /// thread; the save button is only re-enabled after a read that ended without connection
        /// loss.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;

        /// <summary>
        /// Raised by ReadData after each chunk so the next timer tick copies the new rows.
        /// </summary>
        bool UpdateDataGrid = false;

        /// <summary>
        /// Row count of Registers_Temp after the latest chunk; UpdateData copies rows from
        /// m_DLDS.Register.Count up to this value.
        /// </summary>
        int updatedCount = 0;

        #endregion

        #region ctor

        /// <summary>
        /// UserControl_Loaded is called directly here, so the date limits and saved checkbox states
        /// are set before LocalizeMe builds the header lists.
        /// </summary>
        public FrmDayLogger()
        {
            InitializeComponent();

            this.imgReading.Visibility = Visibility.Hidden;

            UserControl_Loaded();
            LocalizeMe();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Sets the visible texts and builds headerList in column order. UpdateUnits indexes the
        /// header lists by each checkbox's ColumnNumber, so the order of the Add calls must match
        /// those column numbers.
        /// </summary>
        public void LocalizeMe()
        {
            this.dtpFrom.ToolTip = Language.Default.From;
            this.dtpTo.ToolTip = Language.Default.To;

            this.btnRead.Content = Language.Default.Read;

            this.btnSelectAll.Content = Language.Default.SelectAll;
            this.btnSelectNone.Content = Language.Default.SelectNone;

            this.btnSave.Content = Language.Default.Save_;
            this.btnLoad.Content = Language.Default.Load;

            // Id and Date take indexes 0 and 1, so E1 sits at index 2 and the register headers
            // follow in the order added below.
            headerList.Add("Id");
            // datum, E1..E9, T1AVG..T3AVG, P1AVG..P2VAG, V1..V2, VA..VB, M1, M2, I, logid
            headerList.Add(Language.Default.Date);

            this.rcbE1.Caption = Language.Default.E1;
            headerList.Add(Language.Default.E1);
            this.rcbE2.Caption = Language.Default.E2;
            headerList.Add(Language.Default.E2);
            this.rcbE3.Caption = Language.Default.E3;
            headerList.Add(Language.Default.E3);
            this.rcbE4.Caption = Language.Default.E4;
            headerList.Add(Language.Default.E4);
            this.rcbE5.Caption = Language.Default.E5;
            headerList.Add(Language.Default.E5);
            this.rcbE6.Caption = Language.Default.E6;
            headerList.Add(Language.Default.E6);
            this.rcbE7.Caption = Language.Default.E7;
            headerList.Add(Language.Default.E7);
            this.rcbE8.Caption = Language.Default.E8;
            headerList.Add(Language.Default.E8);
            this.rcbE9.Caption = Language.Default.E9;
            headerList.Add(Language.Default.E9);

            this.rcbT1Avr.Caption = Language.Default.T1Avg;
            headerList.Add(Language.Default.T1Avg);
            this.rcbT2Avr.Caption = Language.Default.T2Avg;
            headerList.Add(Language.Default.T2Avg);
            this.rcbT3Avr.Caption = Language.Default.T3Avg;
            headerList.Add(Language.Default.T3Avg);
            this.rcbP1Avr.Caption = Language.Default.P1Avg;
            headerList.Add(Language.Default.P1Avg);
            this.rcbP2Avr.Caption = Language.Default.P2Avg;
            headerList.Add(Language.Default.P2Avg);
            
            this.rcbV1.Caption = Language.Default.V1;
            headerList.Add(Language.Default.V1);
            this.rcbV2.Caption = Language.Default.V2;
            headerList.Add(Language.Default.V2);
            this.rcbVA.Caption = Language.Default.VA;
            headerList.Add(Language.Default.VA);
            this.rcbVB.Caption = Language.Default.VB;
            headerList.Add(Language.Default.VB);
            
            this.rcbM1.Caption = Language.Default.M1;
            headerList.Add(Language.Default.M1);
            this.rcbM2.Caption = Language.Default.M2;
            headerList.Add(Language.Default.M2);
            this.rcbINFO.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);

            // A separate copy keeps headerList as plain names, so UpdateUnits can rebuild each
            // entry as name plus unit without stacking suffixes.
            foreach (var h in headerList)
            {
                this.headerListWithUnits.Add(h);
            }
        }

        /// <summary>
        /// Limits both pickers to the same window and defaults both to yesterday, then restores the
        /// checkbox states stored in MC602CmbDays into wrapPanel.
        /// </summary>
        private void UserControl_Loaded()
        {
            this.dtpFrom.DisplayDateStart = DisplayDateStart;
            this.dtpFrom.DisplayDateEnd = DisplayDateEnd;
            this.dtpFrom.SelectedDate = DisplayDateEnd;

            this.dtpTo.DisplayDateStart = DisplayDateStart;
            this.dtpTo.DisplayDateEnd = DisplayDateEnd;
            this.dtpTo.SelectedDate = DisplayDateEnd;

            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC602CmbDays, wrapPanel);
        }

        /// <summary>
        /// Stores the checkbox states and saves settings. btnRead_Click also calls it with null
        /// arguments, so the register selection is persisted on every read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //save the settings
            Properties.Settings.Default.MC602CmbDays = clsCommon.GetCmbSettings(wrapPanel);

            Properties.Settings.Default.Save();
        }

        #region property progress

        /// <summary>
        /// Forwards to the shared progress bar on clsMain.Instance(). It is set from both the UI
        /// thread and the reading thread.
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

        /// <summary>
        /// The steps run in order: check that a register is chosen, offer to save unsaved data,
        /// start the timer, compute day offsets, reset the data, record the registers, rebind the
        /// grid, then start the reading thread.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blnFinishedReading = false;

                if (!IsAnyRCBChecked())
                {
                    FrmMessageBox msg = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                    msg.ShowDialog();
                    return;
                }

                // An enabled save button means the previous read is still unsaved. InitializeData
                // below replaces m_DLDS, so the user is asked first; the button is disabled before
                // asking.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;

                    FrmMessageBox frmMsg = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? result = frmMsg.ShowDialog();

                    if (result == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                if (updateTimer == null)
                {
                    updateTimer = new System.Windows.Threading.DispatcherTimer();
                    updateTimer.Tick += new EventHandler(this.updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();

                this.Cursor = Cursors.Wait;

                // A null selection falls back to yesterday. Example: today is day 10, From is day
                // 3 and To is day 9, giving day1 = 7 and day2 = 1; the swap makes day1 = 1 and
                // day2 = 7, so reading starts at the most recent day.
                day1 = Math.Abs((DateTime.Today - (dtpFrom.SelectedDate ?? DisplayDateEnd)).Days);
                day2 = Math.Abs((DateTime.Today - (dtpTo.SelectedDate ?? DisplayDateEnd)).Days);
                if (day1 > day2)
                {
                    int dummy = day1;
                    day1 = day2;
                    day2 = dummy;
                }

                // InitializeData must run first: SaveRegisters adds its row to the new m_DLDS, and
                // UpdateUCData binds the grid to that new dataset.
                InitializeData();

                SaveRegisters();

                UpdateUCData();
                
                // A new thread is started only when none exists or the last one has stopped.
                if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReadData));
                    // STA is set because ReadData shows FrmMessageBox windows from this thread,
                    // and WPF windows need an STA thread.
                    backgroundThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    backgroundThread.Start();
                }

                UserControl_Unloaded(null, null);

                this.Cursor = Cursors.Arrow;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// Runs every 500 ms on the UI thread. When reading has finished it forces one last
        /// UpdateData, so rows from the final chunk are copied even if UpdateDataGrid was already
        /// consumed, then stops the timer and restores the buttons.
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

                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;

                this.imgReading.Visibility = Visibility.Hidden;

                Progress = 0;
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies rows with indexes lastCount to updatedCount - 1. Example: after a first chunk of
        /// 16 days updatedCount is 16 and the count is 0, so headers get units and rows 0..15 are
        /// copied; the next chunk raises updatedCount to 32 and rows 16..31 follow.
        /// </summary>
        private void UpdateData()
        {
            int lastCount = m_DLDS.Register.Count;

            if (updatedCount > lastCount)
            {
                // On the first copy the units for the registers read so far are already in the
                // unit row, so headers are given units before any row is shown.
                if (lastCount == 0)
                {
                    lock (registersLock)
                        UpdateUnits();
                }

                for (int i = lastCount; i < updatedCount; i++)
                {
                    lock (registersLock)
                    if (Registers_Temp.Count > i)
                    {
                        DayLogDataSet.RegisterRow newRow = m_DLDS.Register.NewRegisterRow();

                        // The copy takes the raw values, and the conversions below apply only to
                        // m_DLDS, so Registers_Temp keeps the values as read.
                        newRow.ItemArray = Registers_Temp[i].ItemArray;

                        //vertalen
                        newRow.INFO = clsUtils.InfoCodeToString(newRow.INFO);

                        newRow.T1Avr = clsUtils.TemperatureCalculation(newRow.T1Avr);
                        newRow.T2Avr = clsUtils.TemperatureCalculation(newRow.T2Avr);
                        newRow.T3Avr = clsUtils.TemperatureCalculation(newRow.T3Avr);

                        m_DLDS.Register.AddRegisterRow(newRow);

                        // After the first row arrives the grid is rebound so its visibility and
                        // headers pick up the units set above.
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
        /// Creates fresh tables for a new read. A single RegisterUnit row is added because
        /// ReadDayRegister and UpdateUnits both use RegisterUnit[0]. The select and read buttons
        /// stay disabled until updateTimer_Tick sees the read finish.
        /// </summary>
        private void InitializeData()
        {
            //Initialisation for all private variables
            Registers_Temp = new DayLogDataSet.RegisterDataTable();
            m_DLDS = new DayLogDataSet();
            m_DLDS.Register.Clear();
            DayLogDataSet.RegisterUnitRow newRowUnits = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(newRowUnits);


            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Adds one RegisterInUse row with a true or false column per checkbox, keyed by
        /// RegisterName1; UpdateUCData passes it to the grid as ItemsSelection. Only checked boxes
        /// go into the two lists used for reading.
        /// </summary>
        private void SaveRegisters()
        {
            DayLogDataSet.RegisterInUseRow newRow = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(newRow);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();

            foreach (var item in wrapPanel.Children)
            {
                if (item == null)
                    continue;

                if (item is UCRegisterCheckBox)
                {
                    if (((UCRegisterCheckBox)item).Checked)
                    {
                        listRegisterName1.Add(((UCRegisterCheckBox)item).RegisterName1);
                        listRegisterId.Add((ushort)((UCRegisterCheckBox)item).RegisterId);

                        newRow[((UCRegisterCheckBox)item).RegisterName1] = true;
                    }
                    else
                    {
                        newRow[((UCRegisterCheckBox)item).RegisterName1] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to the current m_DLDS tables and header list; it must be called again
        /// whenever m_DLDS is replaced.
        /// </summary>
        private void UpdateUCData()
        {
            this.ucData.ItemsSource = this.m_DLDS.Register.AsDataView();
            this.ucData.ItemsSelection = this.m_DLDS.RegisterInUse.AsDataView();
            this.ucData.CustomerNo = this.m_DLDS.CustomerNo.GetCustomerNo();
            this.ucData.HeaderList = headerListWithUnits;
            this.ucData.DateStringFormat = "d";
            this.ucData.DateTimeStringFormat = "d";
            this.ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each checkbox, ColumnNumber indexes the header lists and the unit byte stored under
        /// RegisterName1 in the unit row is turned into text. If the cast or the index fails, the
        /// empty catch leaves that header as it was.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var item in wrapPanel.Children)
            {
                if (item == null)
                    continue;

                if (item is UCRegisterCheckBox)
                {
                    try
                    {
                        int Index = ((UCRegisterCheckBox)item).ColumnNumber;
                        string RegisterName1 = ((UCRegisterCheckBox)item).RegisterName1;

                        headerListWithUnits[Index] = headerList[Index] + " " + clsUtils.UnitsForRegisters2((byte)m_DLDS.RegisterUnit[0][RegisterName1]);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. fromDay starts at the nearer offset and moves toward
        /// endDay one chunk at a time. Example: offsets 1 to 40 give ProgressMax 40 and chunks
        /// 1..16, 17..32 and 33..40.
        /// </summary>
        private void ReadData()
        {
            ushort fromDay = (ushort)this.day1;
            ushort endDay = (ushort)this.day2;

            bConnectionLost = false;

            Progress = 0;

            // A failure here sets bConnectionLost, and the read ends with the lost-connection
            // message before the loop below.
            ReadCustomerNo(ref bConnectionLost);

            if (bConnectionLost)
            {
                FrmMessageBox msg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                msg.ShowDialog();

                blnFinishedReading = true;
                return;
            }

            //get total days to read
            int totalDaysToRead = endDay - fromDay + 1;

            //remember the first day we started from
            int firstDayFrom = fromDay;

            ProgressMax = totalDaysToRead;

            ushort lastFoundDay = 0;
            bool bDone = false;

            // The third clause sets dataFoundInPreviousRead after the first pass, so the no-data
            // message in ReadSetOfDays can only appear for the first chunk.
            for (bool dataFoundInPreviousRead = false; bDone == false && bConnectionLost == false; dataFoundInPreviousRead = true)//returns if not found any day log or if all days have been checked
            {
                ReadSetOfDays(fromDay, endDay, ref lastFoundDay, ref bDone, dataFoundInPreviousRead);

                updatedCount = Registers_Temp.Count;

                UpdateDataGrid = true;

                // In the example, the third chunk ends at 40, which equals endDay, so reading
                // stops. A chunk that yields only its first day, an empty date list, or a gap at
                // its first day leaves lastFoundDay equal to fromDay and also stops.
                if (fromDay == lastFoundDay || endDay == lastFoundDay)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    fromDay = lastFoundDay;
                    fromDay++;
                }

                //between the good day found and the start day is how many days has been read
                try
                {
                    // Days covered so far: 16 after the first chunk of the example, then 32.
                    Progress = fromDay - firstDayFrom;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox msg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    msg.ShowDialog();

                    blnFinishedReading = true;
                    return;
                }
            }

            // Reached only when the loop ends without a lost connection, so only a complete read
            // enables saving.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// The parameter is the field passed by ref, so the field is set through it. The customer
        /// number is stored even when the read failed.
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string strCustomerNo;

            bConnectionLost = !clsMain.ReadCustomerNo(out strCustomerNo);

            this.m_DLDS.CustomerNo.SetCustomerNo(strCustomerNo);
        }

        #region reading

        /// <summary>
        /// Reads one chunk. The first GetHistDayData call, with 1003 as its first argument, returns
        /// one date value per day. Each found day adds a row to Registers_Temp, and each selected
        /// register is then read for the same days.
        /// </summary>
        private void ReadSetOfDays(ushort fromDay, ushort endDay, ref ushort lastFoundDay, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Example: fromDay 33 and endDay 40 give 8; the value never exceeds 16, so the byte
            // cast keeps it.
            byte numberOfDays = (byte)Math.Min(16, endDay - fromDay + 1);   //reads 16 days max   (in CVI exe)

            List<double> dateTime = new List<double>();
            List<DayLogDataSet.RegisterRow> rowArray = new List<DayLogDataSet.RegisterRow>();

            string errmsg = "";
            byte ValueUnit = 0;

            bool succeed = clsMain.GetHistDayData(1003, fromDay, numberOfDays, dateTime, out ValueUnit, out errmsg);

            // From here the chunk size is the number of dates returned; a zero date below shrinks
            // it again.
            numberOfDays = (byte)dateTime.Count;

            //manage that lastfoundday is not updated afterwards
            lastFoundDay = fromDay;

            // Assumes every returned day is present, so 16 dates from day 3 give lastFoundDay 18.
            // With an empty list lastFoundDay stays at fromDay.
            if (dateTime.Count > 0)
                lastFoundDay += (ushort)(dateTime.Count - 1);

            if (succeed)
            {
                for (int i = 0; i < numberOfDays; i++)
                {
                    double date = dateTime[i];
                    
                    if (date != 0)  //if day log found
                    {
                        //conversion of double date to int year month day
                        int year = 2000 + Convert.ToInt32(date) / 10000;
                        int month = (Convert.ToInt32(date) % 10000) / 100;
                        int day = Convert.ToInt32(date) % 100;  //day

                        DateTime dt = new DateTime(year, month, day);

                        DayLogDataSet.RegisterRow newRow;
                        lock (registersLock)
                        {
                            newRow = Registers_Temp.NewRegisterRow();
                            // Id stores the day offset back from today, not a position in the
                            // table.
                            newRow.Id = fromDay + i;
                            newRow.Date = dt;
                            Registers_Temp.AddRegisterRow(newRow);
                        }
                        // Rows keep chunk order, so ReadDayRegister writes the k-th returned value
                        // into the k-th row.
                        rowArray.Add(newRow);       //add to list so that readDayRegister knows where to store values
                    }
                    else    //if day log not found
                    {
                        // Setting numberOfDays to i also ends the for loop, since its bound is now
                        // below the next index; registers are then read only for the days before
                        // the gap.
                        lastFoundDay = fromDay;
                        lastFoundDay += (ushort)i;

                        numberOfDays = (byte)i;

                        //no more values found   
                        bDone = true;
                    }
                }
            }
            else     //read error
            {
                bConnectionLost = true;
            }

            // Registers are read only if the dates were read without error, and the rest are
            // skipped after one register read fails.
            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    //read each register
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
                        FrmMessageBox msg = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedDays);
                        msg.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Requests the same start offset and day count as the date request and assumes the values
        /// come back in the same day order as rowArray. The returned unit goes into the single unit
        /// row under this register's column.
        /// </summary>
        private void ReadDayRegister(ushort RegisterId, string RegisterName1, List<DayLogDataSet.RegisterRow> rowArray, ushort fromDay, ushort numberOfDays)
        {
            //if found a day log
            //read out the registers for that particular day
            byte ValueUnit = 0;
            string errmsg = "";
            List<double> registerValueArray = new List<double>();

            bool succeed = clsMain.GetHistDayData(RegisterId, fromDay, (byte)numberOfDays, registerValueArray, out ValueUnit, out errmsg);

            if (succeed)    //no error
            {
                //if there is actual day log data
                if (registerValueArray.Count > 0)
                {
                    lock (registersLock)
                        m_DLDS.RegisterUnit[0][RegisterName1] = ValueUnit;

                    //add data to correct row for date found
                    for (byte registerValueArrayIndex = 0; registerValueArrayIndex < registerValueArray.Count; registerValueArrayIndex++)
                    {
                        lock (registersLock)
                            rowArray[registerValueArrayIndex][RegisterName1] = registerValueArray[registerValueArrayIndex];
                    }
                }
            }
            else     //error connection
            {
                bConnectionLost = true;
            }
        }

        #endregion

        /// <summary>
        /// Clamps the From date into the allowed window. A null date stays null, because
        /// comparisons with a null nullable are false; btnRead_Click then uses yesterday.
        /// </summary>
        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dtpFrom.SelectedDate > this.DisplayDateEnd)
            {
                this.dtpFrom.SelectedDate = this.DisplayDateEnd;
            }

            if (this.dtpFrom.SelectedDate < this.DisplayDateStart)
            {
                this.dtpFrom.SelectedDate = this.DisplayDateStart;
            }
        }

        /// <summary>
        /// Same clamping as dtpFrom_SelectedDateChanged, for the To picker.
        /// </summary>
        private void dtpTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dtpTo.SelectedDate > this.DisplayDateEnd)
            {
                this.dtpTo.SelectedDate = this.DisplayDateEnd;
            }

            if (this.dtpTo.SelectedDate < this.DisplayDateStart)
            {
                this.dtpTo.SelectedDate = this.DisplayDateStart;
            }
        }


        /// <summary>
        /// Check if any boxes are checked
        /// </summary>
        /// <returns></returns>
        private bool IsAnyRCBChecked()
        {
            return clsCommon.IsAnyRCBChecked(this.wrapPanel);
        }

        /// <summary>
        /// Select all, check all UCRegisterCheckBox in innerWrappanel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(this.wrapPanel);
        }

        /// <summary>
        /// Select none, uncheck all UCRegisterCheckBox in innerWrappanel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(this.wrapPanel);
        }

        #region Load&Save

        /// <summary>
        /// Passes the dataset, data directory, save button, row count, a title and a file-name
        /// prefix to clsCommon.SaveData. btnRead_Click also calls this with null arguments; neither
        /// argument is used here.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SaveData(m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load the units, INFO texts and grid binding are rebuilt from the
            // loaded dataset, just as a live read builds them in UpdateData.
            if (LogView.Common.clsCommon.LoadData(ucData, m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.DailyLog, clsMain.MeterNameShort + "DayLog"))
            {
                Progress = 0;
                this.UpdateUnits();

                this.UpdateLanguage();
                this.UpdateUCData();
            }
        }

        /// <summary>
        /// Runs INFO through InfoCodeToString for each loaded row, as UpdateData does for rows read
        /// from the meter; a row that fails is left unchanged.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (var item in m_DLDS.Register)
            {
                try
                {
                    item.INFO = clsUtils.InfoCodeToString(item.INFO);
                }
                catch
                {
                }
            }
        }

        #endregion

        #endregion

    }
}
