/*
 * Reads yearly log records from a meter on a background thread and shows them in a grid, where
 * they can also be saved or loaded. The register checkboxes in wrapPanel choose the columns, and
 * the two combos choose a range of years counted back from today. btnRead_Click resets the
 * datasets, records the checked registers and starts both ReadData and a 500 ms DispatcherTimer.
 * ReadData adds rows to Registers_Temp under registersTempLock and sets shared flags. On the UI
 * thread, the timer's UpdateData copies those rows into m_YLDS, the dataset bound to ucData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;

using LogView.Common;
using LogView.Common.Language;

namespace LogView.MC302
{
    public partial class FrmYearLogger : UserControl
    {
        /// <summary>
        /// Staging table filled by the background thread. It is only touched under
        /// registersTempLock, and the UI timer copies its rows into m_YLDS.
        /// </summary>
        YearLogDataSet.RegisterDataTable Registers_Temp = new YearLogDataSet.RegisterDataTable();
        /// <summary>
        /// Dataset bound to ucData and passed to the save and load helpers. InitializeData replaces
        /// it on every read.
        /// </summary>
        YearLogDataSet m_YLDS = new YearLogDataSet();
        /// <summary>
        /// Set by ReadSerialNo, ReadSetOfYears or ReadYearRegister when a meter call fails; the
        /// ReadData loop stops on it.
        /// </summary>
        bool bConnectionLost = false;

        /// <summary>
        /// Number of years back taken from cmbFrom, not a calendar year; btnRead_Click makes sure
        /// it is not larger than year2.
        /// </summary>
        ushort year1;
        ushort year2;

        /// <summary>
        /// These three lists are parallel: the same index holds the name, id and type of one
        /// checked register, and ReadSetOfYears walks them by index.
        /// </summary>
        List<string> listRegisterName1;
        List<ushort> listRegisterId;
        List<Templates.UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Headers shown by ucData. UpdateUnits rebuilds each entry from headerList plus a unit, so
        /// units are never appended twice.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        System.Windows.Threading.DispatcherTimer updateTimer = null;

        System.Threading.Thread backgroundThread = null;
        private readonly object registersTempLock = new object();

        /// <summary>
        /// The flags and counter below are written by the background thread and read and reset by
        /// updateTimer_Tick on the UI thread.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool UpdateDataGrid = false;
        int updatedCount = 0;
 
        /// <summary>
        /// The constructor calls UserControl_Loaded itself, so the year combos are filled and the
        /// saved settings restored before LocalizeMe runs.
        /// </summary>
        public FrmYearLogger()
        {
            InitializeComponent();
            imgReading.Visibility = System.Windows.Visibility.Hidden;
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Each call adds to headerList and headerListWithUnits. Their order (Id, Date, then the
        /// registers) must match each checkbox's ColumnNumber, because UpdateUnits indexes both
        /// lists by it.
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

            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbE1.Caption = LogView.Common.Language.Language.Default.E1;
            headerList.Add(LogView.Common.Language.Language.Default.E1);
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3;
            headerList.Add(LogView.Common.Language.Language.Default.E3);
            rcbE8.Caption = LogView.Common.Language.Language.Default.E8;
            headerList.Add(LogView.Common.Language.Language.Default.E8);
            rcbE9.Caption = LogView.Common.Language.Language.Default.E9;
            headerList.Add(LogView.Common.Language.Language.Default.E9);
            rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
            headerList.Add(LogView.Common.Language.Language.Default.V1);
            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);
            rcbHourCnt.Caption = LogView.Common.Language.Language.Default.HourCounter;
            headerList.Add(LogView.Common.Language.Language.Default.HourCounter);
            rcbInfoHourCnt.Caption = LogView.Common.Language.Language.Default.InfoHourCounter;
            headerList.Add(LogView.Common.Language.Language.Default.InfoHourCounter);
            rcbFlow1MaxDate_Year.Caption = LogView.Common.Language.Language.Default.Flow1MaxDate;
            headerList.Add(LogView.Common.Language.Language.Default.Flow1MaxDate);
            rcbFlow1Max_Year.Caption = LogView.Common.Language.Language.Default.Flow1Max;
            headerList.Add(LogView.Common.Language.Language.Default.Flow1Max);
            rcbPower1MaxDate_Year.Caption = LogView.Common.Language.Language.Default.Power1MaxDate;
            headerList.Add(LogView.Common.Language.Language.Default.Power1MaxDate);
            rcbPower1Max_Year.Caption = LogView.Common.Language.Language.Default.Power1Max;
            headerList.Add(LogView.Common.Language.Language.Default.Power1Max);
            foreach (string strHeader in headerList)
            {
                headerListWithUnits.Add(strHeader);
            }
        }

        #region Event Handlers
        /// <summary>
        /// SetCmbYears runs first so the combos have their items before the saved settings are
        /// applied.
        /// </summary>
        private void UserControl_Loaded()
        {
            SetCmbYears();
            LogView.Common.clsCommon.RestoreCmbSettings(LogView.Properties.Settings.Default.MC302CmbYears, this.wrapPanel);
        }

        /// <summary>
        /// Also called directly from btnRead_Click, so the current selection is persisted at every
        /// read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LogView.Properties.Settings.Default.MC302CmbYears = LogView.Common.clsCommon.GetCmbSettings(this.wrapPanel);
            LogView.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Item values are 1 to 15 years back and each description is that calendar year; if today
        /// is in year Y, value 3 is shown as Y-3. Both combos share one list.
        /// </summary>
        public void SetCmbYears()
        {
            List<LogView.Common.clsCmbItems> listItem = new List<LogView.Common.clsCmbItems>();
            for (int iCount = 1; iCount <= 15; iCount++)
            {
                DateTime dt = DateTime.Today.AddYears(-iCount);
                listItem.Add(new LogView.Common.clsCmbItems(iCount.ToString(), dt.Year.ToString()));
            }

            cmbFrom.ItemsSource = listItem;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";

            cmbTo.ItemsSource = listItem;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Forwards to the shared progress bar in clsMain; it is also set from the background
        /// thread in ReadData.
        /// </summary>
        int Progress
        {
            get { return clsMain.Instance().ProgressBar; }
            set { clsMain.Instance().ProgressBar = value; }
        }

        int ProgressMax
        {
            get { return clsMain.Instance().ProgressBarMax; }
            set { clsMain.Instance().ProgressBarMax = value; }
        }

        /// <summary>
        /// Order matters: validate, offer to save the old data, start the timer, reset the
        /// datasets, record the checked registers, bind the grid, then start the reader thread.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                fmb.ShowDialog();
                return;
            }

            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                return;

            // btnSave is enabled only after a completed read or a load, so this asks before that
            // data is discarded by InitializeData.
            if (btnSave.IsEnabled == true)
            {
                btnSave.IsEnabled = false;
                FrmMessageBox fmbSaveOrNot = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" +
                    LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                if (fmbSaveOrNot.ShowDialog() == true)
                {
                    this.btnSave_Click(null, null);
                }
            }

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

            // Values are counts of years back. Choosing from 5 and to 2 gives year1 = 2 and year2
            // = 5, and the read starts at the nearer year.
            if (year1 > year2)
            {
                ushort temp = year1;
                year1 = year2;
                year2 = temp;
            }

            InitializeData();
            SaveRegisters();
            UpdateUCData();

            // A new thread is started only if none exists or the last one has stopped. STA is
            // needed because ReadData opens FrmMessageBox windows, and WPF windows require an STA
            // thread.
            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
            {
                backgroundThread = new Thread(this.ReadData);
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }

            UserControl_Unloaded(null, null);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms. When reading has finished, UpdateData runs first, so
        /// the last rows are copied before the timer stops and the buttons are re-enabled.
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
                imgReading.Visibility = System.Windows.Visibility.Hidden;
                Progress = 0;
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies only the rows not yet shown. For example, with 2 rows in m_YLDS and updatedCount
        /// at 4, indexes 2 and 3 are copied from Registers_Temp. The lock applies to the whole if
        /// statement.
        /// </summary>
        private void UpdateData()
        {
            int m_YLDSCount = m_YLDS.Register.Count;
            lock (registersTempLock)
            if (updatedCount > m_YLDSCount)
            {
                // Before the first row is copied, the headers are rebuilt with units from
                // RegisterUnit, which ReadYearRegister has already filled.
                if (m_YLDSCount == 0)
                    UpdateUnits();
                for (int iCount = m_YLDSCount; iCount < updatedCount; iCount++)
                {
                    if (Registers_Temp.Count > iCount)
                    {
                        YearLogDataSet.RegisterRow m_YLDSR = m_YLDS.Register.NewRegisterRow();
                        m_YLDSR.ItemArray = Registers_Temp[iCount].ItemArray;
                        // The Info value is passed through MC302InfoCodeToString before display;
                        // UpdateLanguage does the same for loaded data.
                        m_YLDSR.Info = LogView.Common.clsUtils.MC302InfoCodeToString(m_YLDSR.Info);
                        m_YLDS.Register.AddRegisterRow(m_YLDSR);
                        // Rebinds the grid once the first row exists, so ucData applies the new
                        // headers and visibility.
                        if (m_YLDS.Register.Count == 1)
                            UpdateUCData();
                    }
                }
                ucData.SerialNo = m_YLDS.SerialNo.GetSerialNo();
            }

        }

        /// <summary>
        /// Starts a read from empty tables. Exactly one RegisterUnit row is added, because
        /// UpdateUnits and ReadYearRegister index RegisterUnit[0].
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new YearLogDataSet.RegisterDataTable();
            m_YLDS = new YearLogDataSet();

            YearLogDataSet.RegisterUnitRow m_YLDSRU = m_YLDS.RegisterUnit.NewRegisterUnitRow();

            m_YLDS.RegisterUnit.AddRegisterUnitRow(m_YLDSRU);

            btnSelectAll.IsEnabled
                = btnSelectNone.IsEnabled
                = btnRead.IsEnabled
                = false;

            imgReading.Visibility = System.Windows.Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Fills the parallel register lists from the checked boxes and records each box's state as
        /// true or false in one RegisterInUse row. Columns are addressed by RegisterName1, so each
        /// checkbox name must be a column there.
        /// </summary>
        private void SaveRegisters()
        {
            YearLogDataSet.RegisterInUseRow row = m_YLDS.RegisterInUse.NewRegisterInUseRow();
            m_YLDS.RegisterInUse.AddRegisterInUseRow(row);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<Templates.UCRegisterCheckBox.ERegisterType>();

            foreach (var c in wrapPanel.Children)
            {
                if (c != null)
                {
                    if (c is LogView.Templates.UCRegisterCheckBox)
                    {
                        if (((LogView.Templates.UCRegisterCheckBox)c).Checked)
                        {
                            listRegisterName1.Add(((LogView.Templates.UCRegisterCheckBox)c).RegisterName1);
                            listRegisterId.Add((ushort)((LogView.Templates.UCRegisterCheckBox)c).RegisterId);
                            listRegisterType.Add(((LogView.Templates.UCRegisterCheckBox)c).RegisterType);
                            row[((LogView.Templates.UCRegisterCheckBox)c).RegisterName1] = true;
                        }
                        else
                        {
                            row[((LogView.Templates.UCRegisterCheckBox)c).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds ucData to the current m_YLDS. Dates are shown with only the year ("yyyy"), and
        /// date-time values use the short date pattern "d".
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_YLDS.Register.AsDataView();
            ucData.ItemsSelection = m_YLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_YLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Replaces each checkbox's header with its base name plus the unit stored for that
        /// register. Any exception for one checkbox, for example a missing unit value, is swallowed
        /// and that header is left as it was.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var c in wrapPanel.Children)
            {
                if (c != null)
                {
                    if (c is LogView.Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int iCol = ((LogView.Templates.UCRegisterCheckBox)c).ColumnNumber;
                            string RegisterName1 = ((LogView.Templates.UCRegisterCheckBox)c).RegisterName1;
                            headerListWithUnits[iCol] = headerList[iCol] + " " + LogView.Common.clsUtils.UnitsForRegisters2((byte)m_YLDS.RegisterUnit[0][RegisterName1]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. It reads one set of years per pass until ReadSetOfYears
        /// reports the end or the last year read equals endYear. After each pass it publishes
        /// updatedCount and UpdateDataGrid for the timer.
        /// </summary>
        private void ReadData()
        {
            ushort fromYear = year1;
            ushort endYear = year2;

            bConnectionLost = false;

            Progress = 0;

            // A failed serial-number read sets bConnectionLost, and the read ends here with the
            // lost-connection message.
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                fmb.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // For a range of 2 to 5 years back, this gives 4.
            int maximumProgress = endYear - fromYear + 1;

            int startYear = fromYear;

            ProgressMax = maximumProgress;

            ushort lastFoundYear = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;

            while (!bDone && !bConnectionLost)
            {
                ReadSetOfYears(fromYear, endYear, ref lastFoundYear, ref bDone, dataFoundInPreviousRead);
                // updatedCount is raised only after ReadSetOfYears has also filled the register
                // values, so the timer never copies a half-filled row.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                
                // If the complete data range has been read, exit by setting bDone = true;
                if (bDone || endYear == lastFoundYear)  
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    // The next pass starts one year after the last one found; for example, a
                    // lastFoundYear of 3 makes fromYear 4.
                    fromYear = lastFoundYear;
                    fromYear++;
                }

                try
                {
                    // Measured from the first requested year. When the loop ends at endYear,
                    // fromYear is not advanced, so the bar can stop short of ProgressMax before
                    // the timer resets it to 0.
                    Progress = (fromYear - startYear);
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    fmb.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }

                // After the first pass, an empty read no longer shows the no-data message.
                dataFoundInPreviousRead = true;
            }
            // The save button is enabled only on this path. Exits caused by a lost connection skip
            // it.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// The parameter shadows the field of the same name, and ReadData passes that field by
        /// reference. The serial number is stored even when the read fails.
        /// </summary>
        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string serialNo;
            bConnectionLost = !clsMain.ReadSerialNo(out serialNo);
            m_YLDS.SerialNo.SetSerialNo(serialNo);

        }

        private void ReadSetOfYears(ushort fromYear, ushort endYear, ref ushort lastFoundYear, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Math.Min caps each request at one year. For fromYear 2 and endYear 5, this is min(1,
            // 4) = 1.
            byte numberOfYears = (byte)Math.Min(1, endYear - fromYear + 1);
            List<decimal> dateValues = new List<decimal>();
            List<YearLogDataSet.RegisterRow> rowArray = new List<YearLogDataSet.RegisterRow>();
            string message = "";
            byte dateUnits = 0;
            YearLogDataSet.RegisterRow Register_TempR;

            int y, m, d;

            // Register 1003's values are treated as dates. The count actually returned replaces
            // the requested count.
            bool success = clsMain.GetHistYearData(1003, fromYear, numberOfYears, dateValues, out dateUnits, out message);
            numberOfYears = (byte)dateValues.Count;
            
            lastFoundYear = fromYear;
            // lastFoundYear = fromYear + count - 1. A successful read with a count of 0 ends the
            // read through bDone below.
            lastFoundYear += (ushort)(dateValues.Count - 1);

            if (success)
            {
                if (numberOfYears == 0)
                    bDone = true;
                // Each nonzero value is decoded as yymmdd. For example, 230115 gives year 2023,
                // month 1, day 15, and the row Id is fromYear plus its position.
                for (int iCount = 0; iCount < numberOfYears; iCount++)
                {
                    double dVal = (double)dateValues[iCount];
                    if (dVal != 0)
                    {
                        y = 2000 + (Convert.ToInt32((decimal)dVal) / 10000);
                        m = (Convert.ToInt32((decimal)dVal) % 10000) / 100;
                        d = (Convert.ToInt32((decimal)dVal) % 100);
                        DateTime dt = new DateTime(y, m, d);

                        lock (registersTempLock)
                        {
                            Register_TempR = Registers_Temp.NewRegisterRow();
                            Register_TempR.Id = fromYear + iCount;
                            Register_TempR.Date = dt;
                            Registers_Temp.AddRegisterRow(Register_TempR);
                        }
                        rowArray.Add(Register_TempR);
                    }
                    else
                    {
                        // A zero value marks the end. Setting numberOfYears to iCount also ends
                        // this for loop, and only the rows before the zero get register values.
                        lastFoundYear = fromYear;
                        lastFoundYear += (ushort)iCount;
                        numberOfYears = (byte)iCount;
                        bDone = true;
                    }
                }
            }
            else
            {
                // Here bConnectionLost is the field, so ReadData's loop sees it.
                bConnectionLost = true;
            }
            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Each checked register is read for the same years as the date rows. Once one
                    // read fails, the remaining registers are skipped.
                    for (int iNo = 0; iNo < listRegisterName1.Count; iNo++)
                    {
                        if (!bConnectionLost)
                            ReadYearRegister(listRegisterId[iNo],
                                             listRegisterName1[iNo],
                                             listRegisterType[iNo],
                                             rowArray,
                                             fromYear,
                                             numberOfYears);
                    }
                }
                else
                {
                    // The no-data message appears only when the very first pass of a read finds no
                    // rows.
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedYears);
                        fmb.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one register for the given years and writes its converted values into the matching
        /// rows of rowArray by position. The unit is stored in the single RegisterUnit row under
        /// the register's name.
        /// </summary>
        private void ReadYearRegister(ushort RegisterId, string RegisterName1, Templates.UCRegisterCheckBox.ERegisterType RegisterType, List<YearLogDataSet.RegisterRow> rowArray, ushort fromYear, ushort numberOfYears)
        {
            byte unit = 0;
            string errorMessage = "";
            List<decimal> Values = new List<decimal>();
            bool success = clsMain.GetHistYearData(RegisterId,
                                                   fromYear,
                                                   (byte)numberOfYears,
                                                   Values,
                                                   out unit,
                                                   out errorMessage);
            if (success)
            {
                // The lock covers the whole if statement, because the rows written here already
                // belong to Registers_Temp.
                lock (registersTempLock)
                if (Values.Count > 0)
                {
                    m_YLDS.RegisterUnit[0][RegisterName1] = unit;
                    for (byte iRegCount = 0; iRegCount < Values.Count; iRegCount++)
                    {
                        YearLogDataSet.RegisterRow row = rowArray[iRegCount];
                        decimal value = Values[iRegCount];

                        // GetRegisterValue turns the raw value into the stored cell value using
                        // the unit and register type.
                        row[RegisterName1] = LogView.Common.clsUtils.GetRegisterValue(value, unit, RegisterType);
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }
#endregion

        #region General Methods

        /// <summary>
        /// Returns true if any of the checkboxes is checked
        /// </summary>
        /// <returns></returns>
        private bool IsAnyRCBChecked()
        {
            return LogView.Common.clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SelectAll(wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SelectNone(wrapPanel);
        }

        /// <summary>
        /// Passes the dataset, data folder, save button, row count and a meter-specific title and
        /// file name prefix to the shared save helper.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SaveData(m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, the units, Info texts and grid binding are refreshed from
            // the loaded dataset.
            if (LogView.Common.clsCommon.LoadData(ucData, m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }
        #endregion

        /// <summary>
        /// Re-runs MC302InfoCodeToString on every row's Info value. A failure on one row leaves
        /// that row unchanged.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (YearLogDataSet.RegisterRow row in m_YLDS.Register)
            {
                try
                {
                    row.Info = LogView.Common.clsUtils.MC302InfoCodeToString(row.Info);
                }
                catch { }
            }
        }

        
    }
}
