/*
 * Reads yearly log registers from an MC601 meter into a grid, and saves or loads the results
 * through clsCommon. btnRead_Click checks the register and year choices and resets the data set.
 * It then starts a 500 ms DispatcherTimer on the UI thread and an STA background thread running
 * ReadData. ReadData fetches the customer number, then reads the years in chunks through
 * ReadSetOfYears and ReadYearRegister, staging rows in Registers_Temp under tempLock. The timer
 * watches the flags and updatedCount set by that thread and copies new rows into m_YLDS.Register
 * through UpdateData, which feeds ucData.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using LogView.Common;
using LogView.Common.Language;
using LogView.Properties;
using LogView.Templates;

namespace LogView.MC601
{
    public partial class FrmYearLogger : UserControl
    {
        /// <summary>
        /// Year range as combo values (years back from today), ordered so year1 &lt;= year2 before
        /// the background thread copies them at its start.
        /// </summary>
        private ushort year1;
        private ushort year2;

        /// <summary>
        /// Staging table filled by the background thread; UpdateData copies its rows into m_YLDS by
        /// index, and InitializeData replaces it on each read.
        /// </summary>
        private YearLogDataSet.RegisterDataTable Registers_Temp = new YearLogDataSet.RegisterDataTable();
        /// <summary>
        /// Guards Registers_Temp and the RegisterUnit writes shared between the reading thread and
        /// the UI timer.
        /// </summary>
        private readonly object tempLock = new object();

        /// <summary>
        /// Data set bound to ucData and used by save and load; its Register table is filled only on
        /// the UI thread, while CustomerNo and RegisterUnit are written by the reading thread.
        /// </summary>
        private YearLogDataSet m_YLDS = new YearLogDataSet();

        /// <summary>
        /// Set by the background read on a failed meter call; once true, ReadData stops and the
        /// remaining register reads in a chunk are skipped.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Same order as headerList, indexed by each checkbox's ColumnNumber; UpdateUnits appends
        /// the unit text to the matching entry.
        /// </summary>
        private System.Collections.Generic.List<string> headerListWithUnits = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<string> headerList = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Flags and count written by ReadData and polled by updateTimer_Tick, so grid work stays
        /// on the UI thread.
        /// </summary>
        System.Windows.Threading.DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool UpdateDataGrid = false;
        /// <summary>
        /// Row count of Registers_Temp after the latest chunk; UpdateData copies rows up to this
        /// index.
        /// </summary>
        int updatedCount = 0;

        /// <summary>
        /// Parallel lists built by SaveRegisters: the same index describes one checked register, in
        /// wrapPanel order.
        /// </summary>
        private System.Collections.Generic.List<string> listRegisterName1;
        private System.Collections.Generic.List<UInt16> listRegisterId;
        private System.Collections.Generic.List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// The hour counter checkbox is shown only for the MC601plus type; loading the year combos
        /// and settings happens here rather than on a Loaded event.
        /// </summary>
        public FrmYearLogger(FrmSelectTask.MC601MeterType mc601MeterType)
        {
            InitializeComponent();

            if (mc601MeterType == FrmSelectTask.MC601MeterType.MC601plus)
            {
                rcbHour.Visibility = Visibility.Visible;
            }
            else
            {
                rcbHour.Visibility = Visibility.Collapsed;
            }
            imgReading.Visibility = Visibility.Hidden;
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Positions in headerList matter: Id and Date come first, then the registers, and
        /// UpdateUnits looks entries up by column number; entries are appended, and the constructor
        /// calls this once.
        /// </summary>
        public void LocalizeMe()
        {
            cmbFrom.ToolTip = Language.Default.From;
            cmbTo.ToolTip = Language.Default.To;
            btnRead.Content = Language.Default.Read;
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
            rcbHour.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);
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

            // Put headerList in headerListWithUnits
            foreach (string item in headerList)
            {
                // A separate copy lets UpdateUnits rebuild each header from the plain caption, so
                // repeated reads do not stack units.
                headerListWithUnits.Add(item);
            }
        }

        private void UserControl_Loaded()
        {
            // Combo items must exist before the saved selection is restored into them.
            SetCmbYears();
            clsCommon.RestoreCmbSettings(Settings.Default.MC601CmbYears, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Also called from btnRead_Click, so the chosen range is saved on every read.
            Settings.Default.MC601CmbYears = clsCommon.GetCmbSettings(wrapPanel);
            Settings.Default.Save();
        }

        public void SetCmbYears()
        {
            System.Collections.Generic.List<clsCmbItems> cmbList = new System.Collections.Generic.List<clsCmbItems>();
            // Value i is the number of years back and the description is that calendar year, so
            // the current year is never offered; choosing "1" reads the previous year.
            for (int i = 1; i <= 15; i++)
            {
                DateTime d = DateTime.Today.AddYears(-i);
                cmbList.Add(new clsCmbItems(i.ToString(), d.Year.ToString()));
            }
            cmbFrom.ItemsSource = cmbList;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";
            cmbTo.ItemsSource = cmbList;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Wraps the shared progress bar on the clsMain instance; it is set from both the UI thread
        /// and the reading thread.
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

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox frmMB = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                frmMB.ShowDialog();
            }
            else
            {
                // Without both years chosen, the click does nothing.
                if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                    return;

                // An enabled Save button means the previous read is unsaved, so the user may save
                // it before InitializeData discards it.
                if (btnSave.IsEnabled == true)
                {
                    btnSave.IsEnabled = false;

                    FrmMessageBox frmMB = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? b = frmMB.ShowDialog();
                    if (b == true)
                    {
                        btnSave_Click(null, null);
                    }
                }
                // Created once and reused; each read restarts it, and the tick stops it when
                // reading ends.
                if (updateTimer == null)
                {
                    updateTimer = new System.Windows.Threading.DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();
                this.Cursor = System.Windows.Input.Cursors.Wait;
                year1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
                year2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
                // Swapping lets the user pick the range in either order; From 3 and To 1 becomes
                // year1 = 1 and year2 = 3.
                if (year1 > year2)
                {
                    ushort i = year1;
                    year1 = year2;
                    year2 = i;
                }
                // Order matters: fresh tables first, then the RegisterInUse row and register lists
                // that ReadData needs, then binding the grid to the new empty tables.
                InitializeData();
                SaveRegisters();
                UpdateUCData();
                // STA apartment is set because ReadData shows FrmMessageBox windows from this
                // thread.
                if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    backgroundThread = new Thread(new ThreadStart(ReadData));
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                UserControl_Unloaded(null, null);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // A final copy runs when reading finishes, even if no chunk signal is pending.
            if (UpdateDataGrid == true || blnFinishedReading == true)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            if (blnFinishedReading == true)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                // Re-enables the buttons that InitializeData disabled for the read.
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }
            if (blnEnableSaveButton == true)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies staged rows from the current grid count up to updatedCount; with 3 rows shown and
        /// updatedCount 7, rows 3 to 6 are added. The braceless lock covers the whole if block.
        /// </summary>
        private void UpdateData()
        {
            int m_LocalCount = m_YLDS.Register.Count;
            lock (tempLock)
            if (updatedCount > m_LocalCount)
            {
                if (m_LocalCount == 0)
                {
                    // Before the first row, units already read by ReadYearRegister are added to
                    // the headers, since updatedCount is raised only after a chunk's registers are
                    // read.
                    UpdateUnits();
                }
                for (int i = m_LocalCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        YearLogDataSet.RegisterRow registerRow = m_YLDS.Register.NewRegisterRow();
                        registerRow.ItemArray = Registers_Temp[i].ItemArray;
                        // The INFO column is turned from a code into display text as each row is
                        // copied.
                        registerRow.INFO = clsUtils.InfoCodeToString(registerRow.INFO);
                        m_YLDS.Register.AddRegisterRow(registerRow);
                        if (m_YLDS.Register.Count == 1)
                        {
                            // The grid is rebound once, after the first row, so the headers with
                            // units and the column visibility are refreshed.
                            UpdateUCData();
                        }
                    }
                }
                ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            }
        }

        private void InitializeData()
        {
            // Both tables are replaced, so the timer and grid never mix rows from an earlier read.
            Registers_Temp = new YearLogDataSet.RegisterDataTable();
            m_YLDS = new YearLogDataSet();
            // A single RegisterUnit row, addressed as RegisterUnit[0] by ReadYearRegister and
            // UpdateUnits, holds one unit per register column.
            YearLogDataSet.RegisterUnitRow registerUnitRow = m_YLDS.RegisterUnit.NewRegisterUnitRow();
            m_YLDS.RegisterUnit.AddRegisterUnitRow(registerUnitRow);

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Builds one RegisterInUse row with a true or false column per checkbox, and the lists of
        /// checked registers that ReadSetOfYears walks.
        /// </summary>
        private void SaveRegisters()
        {
            YearLogDataSet.RegisterInUseRow registerInUseRow = m_YLDS.RegisterInUse.NewRegisterInUseRow();
            m_YLDS.RegisterInUse.AddRegisterInUseRow(registerInUseRow);

            listRegisterName1 = new System.Collections.Generic.List<string>();
            listRegisterId = new System.Collections.Generic.List<UInt16>();
            listRegisterType = new System.Collections.Generic.List<UCRegisterCheckBox.ERegisterType>();
            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)o).Checked == true)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)o).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)o).RegisterType);
                            registerInUseRow[((UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            registerInUseRow[((UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            // Binds the grid to the Register and RegisterInUse views, so rows added later by
            // UpdateData appear without rebinding.
            ucData.ItemsSource = m_YLDS.Register.AsDataView();
            ucData.ItemsSelection = m_YLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Recomputes each header as caption plus unit from RegisterUnit[0]; any failure, such as
        /// an unset unit or an out-of-range column, leaves that header unchanged.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        try
                        {
                            int col = ((UCRegisterCheckBox)o).ColumnNumber;
                            string regName = ((UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[col] = headerList[col] + " " + clsUtils.UnitsForRegisters2((byte)m_YLDS.RegisterUnit[0][regName]);
                        }
                        catch { }
                    }
                }
            }
        }

        private void ReadData()
        {
            // Local copies keep the loop independent of later changes to year1 and year2 from the
            // UI.
            ushort from1 = year1;
            ushort to2 = year2;

            bConnectionLost = false;
            Progress = 0;
            // The field is passed by ref, so a failed customer number read sets bConnectionLost
            // here.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox frmMB = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                frmMB.ShowDialog();

                blnFinishedReading = true;
                return;
            }
            // Progress counts years: reading offsets 1 to 15 gives ProgressMax 15, and after a
            // chunk ending at offset 10, Progress is 11 - 1 = 10.
            int numberOfYears = to2 - from1 + 1;
            int iStartUpValue = from1;
            ProgressMax = numberOfYears;

            ushort lastFoundYear = 0;
            bool bDone = false;
            bool foundDataInPreviousRead = false;
            while (!bDone && !bConnectionLost)
            {
                // Each pass reads from from1; if the meter returns fewer years than asked, the
                // next pass starts after lastFoundYear.
                ReadSetOfYears(from1, to2, ref lastFoundYear, ref bDone, foundDataInPreviousRead);
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                // Reaching the end of the range or a year with no data ends the loop; either case
                // makes the next tick do the final grid copy.
                if (bDone == true || to2 == lastFoundYear)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    from1 = lastFoundYear;
                    ++from1;
                }
                // Any exception while setting the progress value is caught, and the bar is filled
                // instead.
                try
                {
                    Progress = from1 - iStartUpValue;
                }
                catch
                {
                    Progress = ProgressMax;
                }
                if (bConnectionLost)
                {
                    FrmMessageBox frmMB = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    frmMB.ShowDialog();

                    blnFinishedReading = true;
                    return;
                }
                // After the first pass, an empty chunk no longer shows the no-data message.
                foundDataInPreviousRead = true;
            }
            // Save is enabled only when reading ends without a lost connection.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// The ref parameter hides the field, so the result reaches the field through the caller;
        /// the number is stored even when the read fails.
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string sCustomerNo;
            bConnectionLost = !clsMain.ReadCustomerNo(out sCustomerNo);
            m_YLDS.CustomerNo.SetCustomerNo(sCustomerNo);
        }

        /// <summary>
        /// Register 1003 gives the log date of each year; one row is made per dated year, then each
        /// checked register is read for those same years.
        /// </summary>
        private void ReadSetOfYears(ushort fromYear, ushort endYear, ref ushort lastFoundYear, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // A request covers at most 16 years; a 15-year range fits in one request, while 20
            // years take at least two passes.
            byte num = (byte)Math.Min(16, ((endYear - fromYear + 1)));
            System.Collections.Generic.List<double> listValues = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<YearLogDataSet.RegisterRow> listRegisterRows = new System.Collections.Generic.List<YearLogDataSet.RegisterRow>();
            string sError = "";
            byte regUnit = 0;
            YearLogDataSet.RegisterRow row;
            bool bOk = clsMain.GetHistYearData(1003, fromYear, num, out listValues, out regUnit, out sError);
            // The count actually returned decides the chunk; 10 values from offset 1 give
            // lastFoundYear 10.
            num = (byte)listValues.Count;
            lastFoundYear = fromYear;
            lastFoundYear += (ushort)(listValues.Count - 1);
            // An empty reply ends the whole read.
            if (listValues.Count == 0) bDone = true;
            if (bOk)
            {
                lock (tempLock)
                for (int i = 0; i < num; i++)
                {
                    // Integer division by 10000 gives the two-digit year after 2000, the middle
                    // two digits are the month and the last two the day.
                    double dDate = listValues[i]; // yymmdd
                    if (dDate != 0)
                    {
                        int yy = 2000 + Convert.ToInt32(dDate) / 10000;
                        int mm = Convert.ToInt32(dDate) % 10000 / 100;
                        int dd = Convert.ToInt32(dDate) % 100;
                        // Month or day values outside the valid range throw here, on the reading
                        // thread.
                        DateTime datum = new DateTime(yy, mm, dd);
                        row = Registers_Temp.NewRegisterRow();
                        // Id holds the year offset, the same number the combos use.
                        row.Id = fromYear + i;
                        row.Date = datum;
                        Registers_Temp.AddRegisterRow(row);
                        listRegisterRows.Add(row);
                    }
                    else
                    {
                        // A zero date marks the first year without data: lastFoundYear points at
                        // it, and setting num to i ends the loop, so registers are read only for
                        // the years already dated.
                        lastFoundYear = fromYear;
                        lastFoundYear += (ushort)i;
                        num = (byte)i;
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
                if (listRegisterRows.Count > 0)
                {
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        // After a failed register read, the remaining registers in the chunk are
                        // skipped.
                        if (!bConnectionLost) ReadYearRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], listRegisterRows, fromYear, num);
                    }
                }
                else
                {
                    // The no-data message appears only when the first pass finds nothing.
                    if (dataFoundInPreviousRead == false)
                    {
                        FrmMessageBox frmMB = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedYears);
                        frmMB.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Value idx from the meter is written into rowArray[idx], so the reply is expected to line
        /// up with the rows built by ReadSetOfYears for the same start and count.
        /// </summary>
        private void ReadYearRegister(UInt16 RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, System.Collections.Generic.List<YearLogDataSet.RegisterRow> rowArray, ushort fromYear, ushort numberOfYears)
        {
            byte regunit = 0;
            string sError = "";
            System.Collections.Generic.List<double> listValues = new System.Collections.Generic.List<double>();
            bool bOk = clsMain.GetHistYearData(RegisterId, fromYear, (byte)numberOfYears, out listValues, out regunit, out sError);
            if (bOk)
            {
                lock (tempLock)
                if (listValues.Count > 0)
                {
                    // The reply's unit goes into the register's column of RegisterUnit[0], which
                    // UpdateUnits later reads for the header text.
                    m_YLDS.RegisterUnit[0][RegisterName1] = regunit; // first find out the unit
                    for (byte idx = 0; idx < listValues.Count; idx++)
                    {
                        YearLogDataSet.RegisterRow registerRow = rowArray[idx];
                        decimal v = (decimal)listValues[idx];
                        // The raw value is converted with the reply's unit and the register type
                        // before it is stored.
                        registerRow[RegisterName1] = clsUtils.GetRegisterValue(v, regunit, RegisterType);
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
            // Reading requires at least one checked register checkbox in wrapPanel.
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The row count, title and file name prefix built from the meter's short name are
            // passed to the shared save routine, which also receives the Save button.
            clsCommon.SaveData(m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, units and INFO text are rebuilt from the loaded data before
            // the grid is rebound.
            if (clsCommon.LoadData(ucData, m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog") == true)
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Turns INFO codes in loaded rows into display text; any row that fails to convert keeps
        /// its stored value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (YearLogDataSet.RegisterRow row in m_YLDS.Register)
            {
                try
                {
                     row.INFO = LogView.Common.clsUtils.InfoCodeToString(row.INFO);
                }
                catch { }
            }
        }
    }
}
