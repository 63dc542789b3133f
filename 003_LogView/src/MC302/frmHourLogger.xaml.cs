/*
 * Reads a chosen range of hourly log records from a meter on a background thread and shows them in
 * a grid, with saving and loading of the data set. The Read button collects the checked register
 * boxes, resets the data set and starts ReadData. ReadData fetches up to 16 records per request
 * into Registers_Temp and raises flags. A half-second DispatcherTimer on the UI thread polls those
 * flags, copies new rows into m_HLDS for display and re-enables the buttons when reading ends.
 * registersTempLock guards Registers_Temp and the unit row that both threads touch. When the meter
 * reports Version1 below 6, hour-of-day times are computed from the record index and a
 * day-boundary offset instead of being read, then corrected around day changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

using LogView.Common;


namespace LogView.MC302
{
    /// <summary>
    /// Interaction logic for FrmHourLogger.xaml
    /// </summary>
    public partial class FrmHourLogger : UserControl
    {
        #region Private Variables

        /// <summary>
        /// First and last record index of the requested range; btnRead_Click orders them so hour1
        /// is not above hour2 before ReadData reads them on the background thread.
        /// </summary>
        private int hour1;
        private int hour2;
        /// <summary>
        /// Rows filled by the background read. UpdateData copies them into m_HLDS on the UI thread,
        /// and both sides touch this table inside registersTempLock.
        /// </summary>
        public HourLogDataSet.RegisterDataTable Registers_Temp = new HourLogDataSet.RegisterDataTable();
        /// <summary>
        /// Data set bound to the grid and used for save and load. InitializeData replaces it on
        /// each read.
        /// </summary>
        public HourLogDataSet m_HLDS = new HourLogDataSet();
        /// <summary>
        /// Set by any failed meter request; it stops the read loop and skips the remaining
        /// per-register reads.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Column headers indexed by each check box's ColumnNumber. headerListWithUnits gets a unit
        /// suffix from UpdateUnits, while headerList keeps the bare text to build that suffix from.
        /// </summary>
        private List<String> headerListWithUnits = new List<string>();
        private List<String> headerList = new List<string>();

        /// <summary>
        /// Parallel lists holding the checked registers' column names and ids, in wrap panel order.
        /// SaveRegisters builds them and ReadSetOfHours walks them by the same index.
        /// </summary>
        private List<string> listRegisterName1;
        private List<UInt16> listRegisterId;

        /// <summary>
        /// Created on the first read and reused afterwards, so its Tick handler is attached only
        /// once.
        /// </summary>
        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;

        /// <summary>
        /// Flags written by the background thread and polled by updateTimer_Tick, which does the
        /// matching control updates on the UI thread.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Row count of Registers_Temp after the latest chunk; UpdateData copies rows up to this
        /// index.
        /// </summary>
        private int updatedCount = 0;
        private readonly object registersTempLock = new object();

        #endregion Private Variables

        /// <summary>
        /// UserControl_Loaded is called directly here, so the combos are filled and the saved check
        /// box settings restored before the control is shown.
        /// </summary>
        public FrmHourLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            this.UserControl_Loaded();
            this.LocalizeMe();
            
        }

        /// <summary>
        /// Assign the labels
        /// </summary>
        public void LocalizeMe()
        {
            cmbFrom.ToolTip = LogView.Common.Language.Language.Default.From;
            cmbTo.ToolTip = LogView.Common.Language.Language.Default.To;
            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // The order matters: Id, the date, then the register columns. UpdateUnits indexes both
            // header lists by each check box's ColumnNumber.
            this.headerList.Add("Id");
            this.headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbE1.Caption = LogView.Common.Language.Language.Default.E1;
            headerList.Add(LogView.Common.Language.Language.Default.E1);
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3;
            headerList.Add(LogView.Common.Language.Language.Default.E3);
            rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
            headerList.Add(LogView.Common.Language.Language.Default.V1);
            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);
            foreach (string s in this.headerList)
            {
                this.headerListWithUnits.Add(s);
            }
        }

        /// <summary>
        /// Fills the hour combos, then restores the saved register check box settings into the wrap
        /// panel.
        /// </summary>
        void UserControl_Loaded()
        {
            this.SetCmbHours();
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC302CmbHours, this.wrapPanel);
            
        }

        /// <summary>
        /// Generate the strings for the combos with time
        /// </summary>
        public void SetCmbHours()
        {
            //Setup the Combobox with Time
            List<clsCmbItems> cmbItems = new List<clsCmbItems>();

            // Offers record indexes 1 to 960. Value and Description are the same string, and one
            // list serves both combos.
            for (int i = 1; i <= 960; i++)
            {
                cmbItems.Add(new clsCmbItems(i.ToString(), i.ToString()));
            }
            //From
            this.cmbFrom.ItemsSource = cmbItems;
            this.cmbFrom.DisplayMemberPath = "Description";
            this.cmbFrom.SelectedValuePath = "Value";

            //To
            this.cmbTo.ItemsSource = cmbItems;
            this.cmbTo.DisplayMemberPath = "Description";
            this.cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Also called at the end of btnRead_Click, so the current check box selection is stored as
        /// soon as a read starts.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //Save the settings
            Properties.Settings.Default.MC302CmbHours = clsCommon.GetCmbSettings(this.wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Wrapper to the clsMain class for the progress bar
        /// </summary>
        private int Progress
        {
            // The bar lives in the shared clsMain instance, and the background thread also sets it
            // through these properties.
            get { return clsMain.Instance().ProgressBar; }
            set { clsMain.Instance().ProgressBar = value; }
        }

        /// <summary>
        /// Wrapper to the clsMain class for the progress bar
        /// </summary>
        private int ProgressMax
        {
            get { return clsMain.Instance().ProgressBarMax; }
            set { clsMain.Instance().ProgressBarMax = value; }
        }

        /// <summary>
        /// Starts a read: validates the input, offers to save, resets the data, chooses the time
        /// source and starts the background thread.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            this.blnFinishedReading = false;

            if (!this.IsAnyRCBChecked())
            {
                FrmMessageBox m = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                m.ShowDialog();
                return;
            }

            // If either end of the range is not chosen, the click does nothing.
            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                return;

            if (this.btnSave.IsEnabled)
            {    
                // Save is disabled before asking, so the prompt appears once; answering Yes saves
                // the current data before InitializeData discards it.
                this.btnSave.IsEnabled = false;
                FrmMessageBox m = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                if (m.ShowDialog() == true)
                {
                    this.btnSave_Click(null, null);
                }
            }

            if (this.updateTimer == null)
            {
                this.updateTimer = new DispatcherTimer();
                this.updateTimer.Tick += new EventHandler(updateTimer_Tick);
                // 5,000,000 ticks of 100 ns make a poll interval of 0.5 seconds.
                this.updateTimer.Interval = new TimeSpan(5000000);
            }
            this.updateTimer.Start();

            this.Cursor = Cursors.Wait;
            this.hour1 = Convert.ToInt32(cmbFrom.SelectedValue.ToString());
            this.hour2 = Convert.ToInt32(cmbTo.SelectedValue.ToString());

            // Swaps the ends so the range runs low to high; From 40 and To 1 reads records 1 to
            // 40.
            if (hour1 > hour2)
            {
                int save = hour1;
                hour1 = hour2; hour2 = save;
            }
            // Order matters: new data sets first, then the in-use row and register lists from the
            // check boxes, then the grid is rebound to the still empty tables.
            this.InitializeData();
            this.SaveRegisters();
            this.UpdateUCData();

           
            bool bLostConnection;
            // Sets readClock from the meter version; this must happen before ReadData, which reads
            // that flag.
            this.CheckFirmwareVersion(out bLostConnection);
            if (!bLostConnection)
            {

                // A new thread starts only when none exists or the previous one has stopped.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    this.imgReading.Visibility = Visibility.Visible;
                    backgroundThread = new Thread(ReadData);

                    // The thread uses STA because ReadData can show FrmMessageBox windows from it.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
            }
            else
            {
                // The next timer tick re-enables Read, Select all and Select none, and stops the timer.
                this.blnFinishedReading = true;
            }
            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // The copy also runs once reading has finished, so the rows of the last chunk reach
            // the grid before the timer stops.
            if (this.UpdateDataGrid || this.blnFinishedReading)
            {
                this.UpdateDataGrid = false;
                UpdateData();
            }

            if (this.blnFinishedReading)
            {
                this.blnFinishedReading = false;
                this.updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                this.imgReading.Visibility = Visibility.Hidden;
                this.Progress = 0;
            }

            // ReadData sets this flag only after a loop that ended without a lost connection, so
            // Save stays disabled after a failed read.
            if (this.blnEnableSaveButton)
            {
                this.blnEnableSaveButton = false;
                this.btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Appends rows prevCount to updatedCount-1 of Registers_Temp to m_HLDS, turning each info
        /// code into text. On meters whose times are computed, it then rewrites the hour of every
        /// row around day changes.
        /// </summary>
        private void UpdateData()
        {
            int prevCount = this.m_HLDS.Register.Count;
            // The lock covers the whole following if statement, including both hour passes, so the
            // background thread cannot add rows or units during the copy.
            lock (registersTempLock)
            if (this.updatedCount > prevCount)
            {
                //Update the units
                if (prevCount == 0)
                {
                    // These are the first rows of the read; ReadHourRegister has stored the units
                    // by now, so the header suffixes can be built.
                    this.UpdateUnits();
                }

                for (int i = prevCount; i < this.updatedCount; i++)
                {
                    if (this.Registers_Temp.Count > i)
                    {
                        HourLogDataSet.RegisterRow regRow = this.m_HLDS.Register.NewRegisterRow();
                        regRow.ItemArray = this.Registers_Temp[i].ItemArray;
                        regRow.Info = clsUtils.MC302InfoCodeToString(regRow.Info);
                        this.m_HLDS.Register.AddRegisterRow(regRow);
                        // Rebinds the grid after the first row is added, so headers and visibility
                        // refresh with the new units.
                        if (this.m_HLDS.Register.Count == 1)
                        {
                            this.UpdateUCData();
                        }
                    }
                }
                this.ucData.SerialNo = this.m_HLDS.SerialNo.GetSerialNo();
                int currentCount = this.m_HLDS.Register.Count;
                // Runs only when times were computed rather than read, and only with at least two
                // rows to compare.
                if (this.readClock == false && currentCount > 1)
                {
                    int hourToChange = -1;
                    // Forward pass: at the first day change between rows i and i+1, row i+1 gets
                    // hour 23 and each later row one hour less, stopping at 0. Every further day
                    // change restarts the count at 23.
                    for (int i = 0; i < currentCount-1; i++)
                    {
                        if (this.m_HLDS.Register[i].Date.Day != this.m_HLDS.Register[i + 1].Date.Day)
                            hourToChange = 23;
                        if (hourToChange != -1)
                        {
                            this.m_HLDS.Register[i + 1].Date = this.m_HLDS.Register[i + 1].Date.AddHours(hourToChange - this.m_HLDS.Register[i + 1].Date.Hour);
                            if (hourToChange>0)
                                hourToChange--;
                        }
                    }
                    hourToChange = -1;
                    // Backward pass: going from the end, at a day change row i-1 gets hour 0 and
                    // each earlier row one more, up to 23. It overwrites the forward pass for rows
                    // before the last change. For example, two rows of one day followed by three
                    // of another: the forward pass sets rows 2 to 4 to hours 23, 22 and 21, and
                    // the backward pass sets rows 1 and 0 to hours 0 and 1.
                    for (int i = currentCount - 1; i > 0; i--)
                    {
                        if (this.m_HLDS.Register[i].Date.Day != this.m_HLDS.Register[i - 1].Date.Day)
                            hourToChange = 0;
                        if (hourToChange != -1)
                        {
                            this.m_HLDS.Register[i - 1].Date = this.m_HLDS.Register[i - 1].Date.AddHours(hourToChange - this.m_HLDS.Register[i - 1].Date.Hour);
                            if (hourToChange < 23)
                                hourToChange++;
                        }
                    }



                }
            }
        }

        /// <summary>
        /// The single RegisterUnit row is the one that ReadHourRegister writes units into and
        /// UpdateUnits reads as RegisterUnit[0].
        /// </summary>
        private void InitializeData()
        {
            this.Registers_Temp = new HourLogDataSet.RegisterDataTable();
            this.m_HLDS = new HourLogDataSet();
            HourLogDataSet.RegisterUnitRow regUnitRow = this.m_HLDS.RegisterUnit.NewRegisterUnitRow();
            this.m_HLDS.RegisterUnit.AddRegisterUnitRow(regUnitRow);
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            this.Progress = 0;
        }

        /// <summary>
        /// Adds one RegisterInUse row with true or false per register column, taken from each check
        /// box, and collects the checked ones into the name and id lists. It must run after
        /// InitializeData because it writes into the new m_HLDS.
        /// </summary>
        private void SaveRegisters()
        {
            HourLogDataSet.RegisterInUseRow regInUseRow = this.m_HLDS.RegisterInUse.NewRegisterInUseRow();
            this.m_HLDS.RegisterInUse.AddRegisterInUseRow(regInUseRow);
            this.listRegisterName1 = new List<string>();
            this.listRegisterId = new List<UInt16>();

            foreach (Object o in this.wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is LogView.Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)o).Checked)
                        {
                            this.listRegisterName1.Add(((Templates.UCRegisterCheckBox)o).RegisterName1);
                            this.listRegisterId.Add((UInt16)((Templates.UCRegisterCheckBox)o).RegisterId);
                            regInUseRow[((Templates.UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            regInUseRow[((Templates.UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Points the grid at the current m_HLDS tables and header list; needed again whenever
        /// m_HLDS is replaced or the headers change.
        /// </summary>
        private void UpdateUCData()
        {
            this.ucData.ItemsSource = this.m_HLDS.Register.AsDataView();
            this.ucData.ItemsSelection = this.m_HLDS.RegisterInUse.AsDataView();
            this.ucData.SerialNo = this.m_HLDS.SerialNo.GetSerialNo();
            this.ucData.HeaderList = this.headerListWithUnits;
            this.ucData.DateStringFormat = "";
            this.ucData.DateTimeStringFormat = "d";
            this.ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each register box, sets its header to the bare header plus the unit text for the
        /// code stored in RegisterUnit[0] under its column name. Any exception leaves that header
        /// as it was.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (Object o in this.wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is LogView.Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((Templates.UCRegisterCheckBox)o).ColumnNumber;
                            string registerName1 = ((Templates.UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + LogView.Common.clsUtils.UnitsForRegisters2((byte)(this.m_HLDS.RegisterUnit[0][registerName1]));
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. Reads the serial number, then requests chunks from
        /// firstHour onward until the range or the stored data ends, publishing each chunk through
        /// updatedCount and UpdateDataGrid for the timer.
        /// </summary>
        private void ReadData()
        {
            UInt16 firstHour = (UInt16)this.hour1;
            UInt16 lastHour = (UInt16)this.hour2;
            this.bConnectionLost = false;
            this.Progress = 0;
            this.ReadSerialNo(ref this.bConnectionLost);
            if (this.bConnectionLost)
            {
                FrmMessageBox m = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                m.ShowDialog();

                this.blnFinishedReading = true;
                return;
            }
            // Count of records in the range, used as the progress maximum; for example, 1 to 40
            // gives 40.
            int numberOfHours = lastHour - firstHour + 1;
            int startingHour = firstHour;
            this.ProgressMax = numberOfHours;
            UInt16 lastFoundHour = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            // The offset is needed only when hour-of-day is computed rather than read.
            if (this.readClock == false)
                this.UpdateOffsetHours();
            while (bDone == false && this.bConnectionLost == false)
            {
                this.ReadSetOfHours(firstHour, lastHour, ref lastFoundHour, ref bDone, dataFoundInPreviousRead);
                this.updatedCount = this.Registers_Temp.Count;
                this.UpdateDataGrid = true;
                // Reading stops when the chunk reached lastHour or lastFoundHour did not move past
                // firstHour. Otherwise the next chunk starts after the last found index. For 1 to
                // 40 the chunks are 1 to 16, 17 to 32 and 33 to 40, and the last one ends the
                // loop.
                if (firstHour == lastFoundHour || lastHour == lastFoundHour)
                {
                    this.blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    firstHour = lastFoundHour;
                    firstHour++;
                }
                // If setting the progress throws, the bar is set to its maximum instead.
                try
                {
                    this.Progress = firstHour - startingHour;
                }
                catch
                {
                    this.Progress = this.ProgressMax;
                }

                if (this.bConnectionLost)
                {
                    FrmMessageBox m = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    m.ShowDialog();

                    this.blnFinishedReading = true;
                    return;
                }
                // After the first chunk, an empty chunk no longer shows the "no data" message.
                dataFoundInPreviousRead = true;
            }

            // Reached only when the loop ended without a lost connection.
            this.blnEnableSaveButton = true;
            this.blnFinishedReading = true;

            
        }

        /// <summary>
        /// The parameter shadows the field; ReadData passes the field itself by reference.
        /// </summary>
        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string serialNo;
            bConnectionLost = !clsMain.ReadSerialNo(out serialNo);
            this.m_HLDS.SerialNo.SetSerialNo(serialNo);
        }

        /// <summary>
        /// Defaults to true, so times are read from the meter unless CheckFirmwareVersion finds
        /// Version1 below 6.
        /// </summary>
        private bool m_readClock = true;

        private bool readClock { get { return this.m_readClock; } }
        /// <summary>
        /// GetMeterType also reports through bLostConnection whether the meter stopped answering;
        /// btnRead_Click then skips the read.
        /// </summary>
        private void CheckFirmwareVersion(out bool bLostConnection)
        {
            FrmMeterType.Instance().GetMeterType(out bLostConnection);
            if (FrmMeterType.Version1 >= 6)
            {
                this.m_readClock = true;
            }
            else
            {
                this.m_readClock = false;
            }
        }

        private int offsetHours = 0;

        /// <summary>
        /// Reads the date values of records 1 to 24 in two requests, 16 and then 8, which append to
        /// one list. With exactly 24 values, offsetHours becomes the index after the last place
        /// where neighbouring dates differ; a change between positions 4 and 5 gives 5. If no dates
        /// differ or a request fails, it stays 0.
        /// </summary>
        private void UpdateOffsetHours() 
        {
            this.offsetHours = 0;
            List<decimal> histHourData = new List<decimal>();
            byte unit; string errMsg;
            bool retVal = clsMain.GetHistHourData(1003, 1, 16, histHourData, out unit, out errMsg);
            if (retVal)
                retVal = clsMain.GetHistHourData(1003, 17, 8, histHourData, out unit, out errMsg);
            if (retVal)
            {
                if (histHourData.Count == 24) 
                {
                    for (int i = 0; i < histHourData.Count - 1; i++)
                    {
                        if (histHourData[i] != histHourData[i + 1])
                            this.offsetHours = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one chunk starting at fromHour and adds a row to Registers_Temp and rowArray for
        /// each non-zero date. It reports the last covered index in lastFoundHour, sets bDone at
        /// the first zero date, then reads every selected register for those rows.
        /// </summary>
        private void ReadSetOfHours(UInt16 fromHour, UInt16 endHour, ref UInt16 lastFoundHour, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // A request asks for at most 16 records; the range 33 to 40 asks for 8.
            byte numberOfHours = (byte)Math.Min(16, endHour - fromHour + 1);

            List<decimal> dateList = new List<decimal>();
            List<decimal> timeList = new List<decimal>();
            List<HourLogDataSet.RegisterRow> rowArray = new List<HourLogDataSet.RegisterRow>();

            string errMsg;
            byte unit;
            HourLogDataSet.RegisterRow row;
            bool bRetVal = clsMain.GetHistHourData(1003, fromHour, numberOfHours, dateList, out unit, out errMsg);
            if (bRetVal)
            {
                if (this.readClock)
                {
                    // Times are requested for exactly as many records as dates were returned, so
                    // the two lists line up by index.
                    bRetVal = clsMain.GetHistHourData(1002, fromHour, (Byte)dateList.Count, timeList, out unit, out errMsg);
                }
                else
                {
                    for (int i = 0; i < dateList.Count; i++)
                    {
                        // The 960 keeps the value non-negative, since fromHour plus i never
                        // exceeds 960. With offsetHours 5, record 1 gives (960-1+5)%24 = 4, record
                        // 5 gives 0 and record 6 gives 23, so the hour falls by one per record and
                        // wraps at the day change. The result is packed as hhmmss with zero
                        // minutes and seconds.
                        int Hour = (960-fromHour-i+this.offsetHours) % 24;
                        timeList.Add(Hour * 10000);
                    }
                }
            }
            // The meter may return fewer values than asked for; the row loop and the register
            // reads use the actual count.
            numberOfHours = (byte)dateList.Count;
            lastFoundHour = fromHour;
            // Last index returned; 16 values starting at 17 give 32, and no values leave it at
            // fromHour.
            lastFoundHour = (UInt16)(lastFoundHour + (UInt16)Math.Max(dateList.Count -1, 0));
            if (bRetVal)
            {
                for (int i = 0; i < numberOfHours; i++)
                {
                    double date = (double)dateList[i];
                    double time = (double)timeList[i];

                    if (date != 0.0d)
                    {
                        // The date is packed as yyMMdd digits, with the year counted from 2000.
                        int yy = 2000 + System.Convert.ToInt32(date) / 10000;
                        int mm = System.Convert.ToInt32(date) % 10000 / 100;
                        int dd = System.Convert.ToInt32(date) % 100;

                        // The time is packed as hhmmss, so 143005 gives 14:30:05.
                        int hh = System.Convert.ToInt32(time) / 10000;
                        int min = System.Convert.ToInt32(time) % 10000 / 100;
                        int sec = System.Convert.ToInt32(time) % 100;

                        DateTime date2 = new DateTime(yy,
                                                      mm,
                                                      dd,
                                                      hh,
                                                      min,
                                                      sec);

                        // Locked because UpdateData reads Registers_Temp on the UI thread.
                        lock (registersTempLock)
                        {
                            row = Registers_Temp.NewRegisterRow();
                            row.Id = fromHour + i;
                            row.Date = date2;
                            Registers_Temp.AddRegisterRow(row);
                        }
                        // rowArray holds the same row objects, so ReadHourRegister fills the
                        // register columns of rows already in Registers_Temp.
                        rowArray.Add(row);
                    }
                    else
                    {
                        // A zero date ends the stored data: lastFoundHour points at this index and
                        // numberOfHours shrinks to i. That also ends the for loop at the next
                        // check, so numberOfHours equals the number of rows kept.
                        lastFoundHour = fromHour;
                        lastFoundHour = (UInt16)(lastFoundHour + (UInt16)i);
                        numberOfHours = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // Sets the field, which ReadData checks after this chunk.
                bConnectionLost = true;
            }

            // Read the registers
            if (bConnectionLost == false)
            {
                if (rowArray.Count > 0)
                {
                    for (int i = 0; i < this.listRegisterName1.Count; i++)
                    {
                        // Once one register read fails, the remaining registers of the chunk are
                        // skipped.
                        if (this.bConnectionLost == false)
                            this.ReadHourRegister(this.listRegisterId[i], this.listRegisterName1[i], rowArray, fromHour, numberOfHours);
                    }
                    
                }
                else
                {
                    // The "no data" message appears only for the first chunk; an empty later chunk
                    // just ends the read.
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox m = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedHours);
                        m.ShowDialog();
                    }
                }
            }
        }


        /// <summary>
        /// Reads numberOfHours values of one register starting at fromHour. Under the lock it
        /// stores the unit code in the shared RegisterUnit row and writes value i into rowArray[i]
        /// under the register's column name, which relies on there being no more values than rows.
        /// A failed request marks the connection lost.
        /// </summary>
        private void ReadHourRegister(UInt16 RegisterId, string RegisterName1, List<HourLogDataSet.RegisterRow> rowArray, UInt16 fromHour, UInt16 numberOfHours)
        {
            byte unit;
            string errMsg;
            List<decimal> values = new List<decimal>();
            bool bRetVal = clsMain.GetHistHourData(RegisterId, fromHour, (byte)numberOfHours, values, out unit, out errMsg);
            if (bRetVal)
            {
                lock (registersTempLock)
                if (values.Count > 0)
                {
                    this.m_HLDS.RegisterUnit[0][RegisterName1] = unit;

                    for (byte i = 0; i < values.Count; i++)
                    {
                        rowArray[i][RegisterName1] = values[i];
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }

        private bool IsAnyRCBChecked()
        {
            return LogView.Common.clsCommon.IsAnyRCBChecked(this.wrapPanel);
        }

        /// <summary>
        /// Select all and Select none hand the wrap panel's check boxes to clsCommon.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(this.wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(this.wrapPanel);
        }

        /// <summary>
        /// Passes the row count and a title and file name built from the meter's short name.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_HLDS, 
                               clsMain.DataDir,
                               this.btnSave,
                               this.m_HLDS.Register.Rows.Count,
                               clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.HourlyLog,
                               clsMain.MeterNameShort + "HourLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, the units, the info text and the grid binding are rebuilt
            // from the loaded data set.
            bool success = clsCommon.LoadData( ucData,
                               m_HLDS, 
                               clsMain.DataDir,
                               this.btnSave,
                               this.m_HLDS.Register.Rows.Count,
                               clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.HourlyLog,
                               clsMain.MeterNameShort + "HourLog");
            if (success)
            {
                this.Progress = 0;
                this.UpdateUnits();
                this.UpdateLanguage();
                this.UpdateUCData();
            }
        }

        /// <summary>
        /// Rewrites each Info through MC302InfoCodeToString, as UpdateData does for rows that were
        /// read; a row whose conversion throws keeps its text.
        /// </summary>
        private void UpdateLanguage()
        {
            //Update the information codes to the correct language
            foreach (HourLogDataSet.RegisterRow row in this.m_HLDS.Register)
            {
                try
                {
                    row.Info = clsUtils.MC302InfoCodeToString(row.Info);
                }
                catch { }
            }
        }
    }
}
