/*
 * Lets the user pick a range of past years, reads the meter's yearly log for the checked registers
 * and shows it in a grid that can be saved and loaded. btnRead_Click resets the data, records
 * which registers are checked, binds the grid and starts ReadData on a background thread. That
 * thread fills Registers_Temp in chunks. A 500 ms DispatcherTimer on the UI thread copies new rows
 * into m_YLDS, which is what the grid shows. The two sides share tempLock and the fields
 * updatedCount, UpdateDataGrid, blnFinishedReading and blnEnableSaveButton, which the thread sets
 * and the timer reads and clears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;
using LogView.Properties;

namespace LogView.MC402
{
    public partial class FrmYearLogger : UserControl
    {
        /// <summary>
        /// Staging table filled by the background thread. UpdateData copies rows out of it while
        /// holding tempLock. InitializeData replaces it at the start of each read.
        /// </summary>
        private YearLogDataSet.RegisterDataTable Registers_Temp = new YearLogDataSet.RegisterDataTable();
        private readonly object tempLock = new object();
        /// <summary>
        /// Dataset bound to ucData: register rows, one RegisterUnit row of unit bytes keyed by
        /// register name, one RegisterInUse row of checked flags, and the customer number.
        /// </summary>
        private YearLogDataSet m_YLDS = new YearLogDataSet();

        public FrmYearLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Collapsed;

            // Called directly rather than as a Loaded event, so the year combos are filled before
            // the constructor returns.
            UserControl_Loaded();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            cmbFrom.ToolTip = Language.Default.From;
            cmbTo.ToolTip = Language.Default.To;
            btnRead.Content = Language.Default.Read;
            btnSelectAll.Content = Language.Default.SelectAll;
            btnSelectNone.Content = Language.Default.SelectNone;
            btnSave.Content = Language.Default.Save_;
            btnLoad.Content = Language.Default.Load;

            // UpdateUnits indexes this list by each checkbox's ColumnNumber, so an entry's
            // position is what ties a header to its grid column: Id at 0, Date at 1, then the
            // registers.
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

            rcbINFO.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);

            rcbMaxFlow1DateYear.Caption = Language.Default.Flow1MaxDate;
            headerList.Add(Language.Default.Flow1MaxDate);

            rcbMaxFlow1Year.Caption = Language.Default.Flow1Max;
            headerList.Add(Language.Default.Flow1Max);

            rcbMinFlow1DateYear.Caption = Language.Default.Flow1MinDate;
            headerList.Add(Language.Default.Flow1MinDate);

            rcbMinFlow1Year.Caption = Language.Default.Flow1Min;
            headerList.Add(Language.Default.Flow1Min);

            rcbMaxEff1DateYear.Caption = Language.Default.Power1MaxDate;
            headerList.Add(Language.Default.Power1MaxDate);

            rcbMaxEff1Year.Caption = Language.Default.Power1Max;
            headerList.Add(Language.Default.Power1Max);

            rcbMinEff1DateYear.Caption = Language.Default.Power1MinDate;
            headerList.Add(Language.Default.Power1MinDate);

            rcbMinEff1Year.Caption = Language.Default.Power1Min;
            headerList.Add(Language.Default.Power1Min);


            // headerListWithUnits starts as a copy of the bare headers. UpdateUnits always
            // rebuilds an entry from headerList, so applying units again does not stack suffixes.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        private void UserControl_Loaded()
        {
            SetCmbYears();
            // Passes back to clsCommon, for the same wrapPanel, the settings string that
            // UserControl_Unloaded stores.
            clsCommon.RestoreCmbSettings(Settings.Default.MC402CmbYears, wrapPanel);
        }

        /// <summary>
        /// Also called from btnRead_Click with null arguments, so the checkbox settings are saved
        /// at every read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Save settings            
            Settings.Default.MC402CmbYears = clsCommon.GetCmbSettings(wrapPanel);

            Settings.Default.Save();
        }

        #region Combo boxes

        /// <summary>
        /// Each item's Value is how many years back it is, and its Description is that calendar
        /// year. The item with Value "1" shows last year and the one with "15" shows the year
        /// fifteen years ago. Both combos share one list instance.
        /// </summary>
        public void SetCmbYears()
        {
            List<clsCmbItems> list = new List<clsCmbItems>();
            for (int i = 1; i <= 15; i++)
            {
                DateTime dt = DateTime.Today.AddYears(-i);
                list.Add(new clsCmbItems(i.ToString(), dt.Year.ToString()));
            }

            cmbFrom.ItemsSource = list;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";

            cmbTo.ItemsSource = list;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        #endregion

        #region Reading

        /// <summary>
        /// Filled from the combos' Value, so these are years-back offsets, not calendar years;
        /// year1 is kept less than or equal to year2.
        /// </summary>
        UInt16 year1 = 0;
        UInt16 year2 = 0;

        List<string> listRegisterName1 = null;
        List<ushort> listRegisterId = null;
        List<UCRegisterCheckBox.ERegisterType> listRegisterType = null;

        /// <summary>
        /// Set by the background thread in ReadCustomerNo, ReadSetOfYears and ReadYearRegister. It
        /// stops the chunk loop and the per-register loop.
        /// </summary>
        bool bConnectionLost = false;
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        /// <summary>
        /// Progress and its maximum are stored on the clsMain singleton rather than in this
        /// control.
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

        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;

        /// <summary>
        /// Set by the thread after each chunk. The timer tick clears it and calls UpdateData.
        /// </summary>
        bool UpdateDataGrid = false; // For making the UI responsive
        /// <summary>
        /// Row count of Registers_Temp, published only after a whole chunk, including its register
        /// values, has been read. UpdateData copies rows only up to this index, so it never copies
        /// half-filled rows.
        /// </summary>
        int updatedCount = 0;

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox fmsg = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                fmsg.ShowDialog();
                return;
            }

            // With no year chosen in either combo, the click does nothing, with no message.
            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                return;

            // Check for unsaved data
            if (btnSave.IsEnabled)
            {
                // If the user answers Yes, btnSave_Click saves the old data before InitializeData
                // discards it.
                btnSave.IsEnabled = false;
                FrmMessageBox fmsg = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                bool? res;
                res = fmsg.ShowDialog();
                if (res.HasValue == true && res == true)
                {
                    btnSave_Click(null, null);
                }
            }

            // The timer is created once and reused. Each read restarts it, and the tick that sees
            // the reading finished stops it.
            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }
            updateTimer.Start();

            this.Cursor = System.Windows.Input.Cursors.Wait;

            year1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
            year2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());

            // Choosing From value 5 and To value 2 gives year1 = 2 and year2 = 5, which reads four
            // years.
            if (year1 > year2)
            {
                UInt16 temp = year1;
                year1 = year2;
                year2 = temp;
            }

            // Must run before SaveRegisters, because it replaces m_YLDS and SaveRegisters adds its
            // RegisterInUse row to the new dataset.
            InitializeData();

            SaveRegisters();
            // Binds the grid to the new, still-empty tables before any rows arrive.
            UpdateUCData();

            // Start reading
            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
            {
                backgroundThread = new Thread(ReadData);
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }

            UserControl_Unloaded(null, null);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// Runs on the UI thread. When reading has finished, rows are copied first and only then
        /// are the timer stopped and the buttons re-enabled, so the last chunk is not lost.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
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
                imgReading.Visibility = Visibility.Collapsed;
                Progress = 0;
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }
        /// <summary>
        /// Copies only rows the grid does not have yet. With 16 rows shown and updatedCount at 20,
        /// it copies indices 16 to 19. The first batch calls UpdateUnits so the headers get units,
        /// and adding the first row rebinds the grid. INFO is turned from a code into text as it is
        /// copied.
        /// </summary>
        private void UpdateData()
        {
            int originalCount = m_YLDS.Register.Count;

            // The lock covers the whole block, so the thread cannot add rows or write unit bytes
            // while they are being copied.
            lock (tempLock)
            if (updatedCount > originalCount)
            {
                if (originalCount == 0)
                {
                    UpdateUnits();
                }

                for (int i = originalCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        YearLogDataSet.RegisterRow row = m_YLDS.Register.NewRegisterRow();
                        row.ItemArray = Registers_Temp[i].ItemArray;
                        row.INFO = clsUtils.InfoCodeToString(row.INFO);
                        m_YLDS.Register.AddRegisterRow(row);

                        if (m_YLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }

                ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Besides fresh tables, it adds the single RegisterUnit row that ReadYearRegister and
        /// UpdateUnits address as index 0. It also locks the read and select buttons until the
        /// timer sees the reading finish.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new YearLogDataSet.RegisterDataTable();
            m_YLDS = new YearLogDataSet();
            YearLogDataSet.RegisterUnitRow unitRow = m_YLDS.RegisterUnit.NewRegisterUnitRow();
            m_YLDS.RegisterUnit.AddRegisterUnitRow(unitRow);

            btnSelectAll.IsEnabled = btnRead.IsEnabled = btnSelectNone.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }


        // Saves the register names and id's in listRegisterName1 and listRegisterId
        // Also saves the check/non-check value in a YearLogDataSet.RegisterInUseRow
        private void SaveRegisters()
        {
            // The three lists are parallel: index i of each describes the same checked box, and
            // ReadSetOfYears walks them by that shared index. Unchecked boxes are still recorded
            // as false in the RegisterInUse row, whose columns are named by RegisterName1.
            YearLogDataSet.RegisterInUseRow rowInUse = m_YLDS.RegisterInUse.NewRegisterInUseRow();
            m_YLDS.RegisterInUse.AddRegisterInUseRow(rowInUse);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            foreach (var child in wrapPanel.Children)
            {
                if (child != null)
                {
                    if (child is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)child).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)child).RegisterName1);
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)child).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)child).RegisterType);
                            rowInUse[((UCRegisterCheckBox)child).RegisterName1] = true;
                        }
                        else
                        {
                            rowInUse[((UCRegisterCheckBox)child).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets every property first and calls UpdateVisibilityAndHeaders last, so it sees the
        /// current data, selection and headers. Year rows show only the year.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_YLDS.Register.AsDataView();
            ucData.ItemsSelection = m_YLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each checkbox, the header at its column becomes the bare header plus the unit text
        /// for the unit byte stored under its register name. Any exception for one checkbox leaves
        /// that header unchanged and moves on to the next.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var child in wrapPanel.Children)
            {
                if (child != null)
                {
                    if (child is UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNo = ((UCRegisterCheckBox)child).ColumnNumber;
                            string registerName1 = ((UCRegisterCheckBox)child).RegisterName1;
                            headerListWithUnits[columnNo] = headerList[columnNo] + " " + clsUtils.UnitsForRegisters2((byte)m_YLDS.RegisterUnit[0][registerName1]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. Each pass reads one chunk from fromYear, and the next
        /// pass starts one past the last year found. With year1 = 1 and year2 = 15, the first chunk
        /// asks for all 15. If all 15 dates come back, lastReadYear equals endYear and the loop
        /// ends after one pass.
        /// </summary>
        private void ReadData()
        {
            UInt16 fromYear = year1;
            UInt16 endYear = year2;

            bConnectionLost = false;
            Progress = 0;

            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox fmsg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                fmsg.ShowDialog();

                blnFinishedReading = true;
                return;
            }

            // Number of years requested, used as the progress maximum. The combos allow at most
            // 15, under the 16-year chunk cap.
            int all = endYear - fromYear + 1;
            int firstYear = fromYear;

            ProgressMax = all;
            UInt16 lastReadYear = 0;
            bool bDone = false;

            bool dataFoundInPreviousRead = false;
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfYears(fromYear, endYear, ref lastReadYear, ref bDone, dataFoundInPreviousRead);
                // Published only after ReadSetOfYears has also read every register for the chunk.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                if (bDone || endYear == lastReadYear)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    fromYear = lastReadYear;
                    fromYear++;
                }

                // Progress counts the years already passed since the first requested year.
                try
                {
                    Progress = fromYear - firstYear;
                }
                catch
                {
                    Progress = ProgressMax;
                }


                if (bConnectionLost)
                {
                    FrmMessageBox fmsg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    fmsg.ShowDialog();

                    blnFinishedReading = true;
                    return;
                }

                // Later passes that find no dates then end quietly, without the "no data" message.
                dataFoundInPreviousRead = true;
            }
            // Reached only when the loop ends without a lost connection. The early returns above
            // finish the reading but leave Save disabled.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// The customer number is stored even when the read fails. The caller decides from the flag
        /// whether to go on.
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string sCustomerNo;
            bConnectionLost = !clsMain.ReadCustomerNo(out sCustomerNo);
            m_YLDS.CustomerNo.SetCustomerNo(sCustomerNo);
        }

        // Read 16 years each time
        private void ReadSetOfYears(UInt16 fromYear, UInt16 endYear, ref UInt16 lastFoundYear, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // The count is capped at 16 and fits in a byte. It is replaced below by the number of
            // dates actually returned.
            Byte numberOfYears = (Byte)Math.Min(16, endYear - fromYear + 1);
            List<double> dateList = new List<double>();
            List<YearLogDataSet.RegisterRow> rowList = new List<YearLogDataSet.RegisterRow>();
            string errorMessage = "";
            Byte unit = 0;

            YearLogDataSet.RegisterRow row;
            int year;
            int month;
            int day;

            // Dates
            bConnectionLost = !clsMain.GetHistYearData(1003, fromYear, numberOfYears, dateList, out unit, out errorMessage);
            numberOfYears = (Byte)dateList.Count;
            lastFoundYear = fromYear;
            lastFoundYear += (UInt16)(dateList.Count - 1);
            if (dateList.Count == 0)
            {
                lastFoundYear = fromYear;
                bDone = true;
            }

            if (bConnectionLost == false)
            {
                // The lock is held while rows are added, so UpdateData never sees the table change
                // during a copy.
                lock (tempLock)
                for (int i = 0; i < numberOfYears; i++)  // Loop over items from year unit
                {
                    double dDate = dateList[i];

                    // A zero date marks the end of the log. If index 6 of 10 is zero,
                    // lastFoundYear = fromYear + 6 and numberOfYears = 6. Setting numberOfYears to
                    // i also stops this loop, so the register reads cover only the rows created.
                    if (dDate == 0d)
                    {
                        lastFoundYear = fromYear;
                        lastFoundYear += (UInt16)i;
                        numberOfYears = (Byte)i;
                        bDone = true;
                    }
                    else
                    {
                        // The number's digits are read as YYMMDD. Dividing by 10000 gives the
                        // years after 2000, the middle two digits give the month and the last two
                        // give the day.
                        year = 2000 + (Convert.ToInt32(dDate) / 10000);
                        month = (Convert.ToInt32(dDate) % 10000) / 100;
                        day = Convert.ToInt32(dDate) % 100;
                        DateTime dt = new DateTime(year, month, day);
                        row = Registers_Temp.NewRegisterRow();
                        // Id holds the years-back offset of the row, not a calendar year.
                        row.Id = fromYear + i;
                        row.Date = dt;
                        Registers_Temp.AddRegisterRow(row);
                        rowList.Add(row);
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }

            // Try to read all the chosen years data
            if (bConnectionLost == false)
            {
                // Hack: Assume there are no gaps in the data read from the meter
                if (rowList.Count > 0)
                {
                    // Each checked register is read for the same start and count as the dates.
                    // Once one read fails, the remaining registers are skipped.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost)
                            ReadYearRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowList, fromYear, (ushort)numberOfYears);
                    }
                }
                else
                {
                    // Shown only when the very first pass finds no dates. It is displayed from the
                    // background thread.
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox fmsg = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedYears);
                        fmsg.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// The j-th returned value is written into rowArray[j], so values line up with date rows
        /// only by order. The register's unit byte is stored in the single unit row, and each value
        /// is scaled by clsUtils.GetRegisterValue with that unit and the register type. A failed
        /// call sets bConnectionLost, which the loops in ReadSetOfYears and ReadData check.
        /// </summary>
        private void ReadYearRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<YearLogDataSet.RegisterRow> rowArray, ushort fromYear, ushort numberOfYears)
        {
            Byte UnitType = 0;
            string errorMessage = "";
            List<double> yearLogData = new List<double>();

            bool success = clsMain.GetHistYearData(RegisterId, fromYear, (byte)numberOfYears, yearLogData, out UnitType, out errorMessage);

            if (success)
            {
                lock (tempLock)
                if (yearLogData.Count > 0)
                {
                    m_YLDS.RegisterUnit[0][RegisterName1] = UnitType;

                    for (Byte j = 0; j < yearLogData.Count; j++)
                    {
                        YearLogDataSet.RegisterRow row = rowArray[j];
                        decimal dVal = (decimal)yearLogData[j];
                        row[RegisterName1] = clsUtils.GetRegisterValue(dVal, UnitType, RegisterType);
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }
        #endregion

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

        #region Save/load
        /// <summary>
        /// Passes the row count and a title and file name prefix built from the short meter name to
        /// clsCommon.SaveData, together with btnSave.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog"); 
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, units and INFO text are applied before rebinding, so the
            // grid gets headers with units.
            if (clsCommon.LoadData(ucData, m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts each loaded row's INFO code to text. A row whose conversion throws keeps its
        /// old value, and the loop goes on.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (YearLogDataSet.RegisterRow row in m_YLDS.Register)
            {
                try
                { 
                    row.INFO = clsUtils.InfoCodeToString(row.INFO);
                }
                catch { }
            }
        }
        #endregion
    }
}
