/*
 * Lets the user pick a range of past months, reads each month's record and the checked registers
 * from the meter on a background thread, and shows the results in a data grid that can be saved
 * and reloaded. The read button's handler prepares fresh tables and the register selection, then
 * starts ReadData, which fetches months in batches of up to 16 into a staging table under a lock.
 * A 500 ms dispatcher timer on the UI thread polls the flags the worker sets and copies newly
 * staged rows into the displayed dataset. Column headers are built once from localized captions,
 * and units are appended to them when the first rows arrive or after a load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;
using LogView.Properties;
using System.Threading;

namespace LogView.MC21
{
    // FrmMonthLogger (hist months)
    public partial class FrmMonthLogger : UserControl
    {
        /// <summary>
        /// Staging table written by the background thread; UpdateData copies its rows into m_MLDS
        /// on the UI thread, both under registersTempLock.
        /// </summary>
        private MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        /// <summary>
        /// Dataset bound to the grid and passed to save and load; replaced with a new instance on
        /// every read.
        /// </summary>
        private MonthLogDataSet m_MLDS = new MonthLogDataSet();
        private bool bConnectionLost = false;
        /// <summary>
        /// Months-back indexes chosen in the combo boxes; btnRead_Click swaps them so month1 is
        /// never greater than month2.
        /// </summary>
        private ushort month1;
        private ushort month2;
        // Registers to read
        private List<string> listRegisterName1;
        /// <summary>
        /// Parallel to listRegisterName1 and listRegisterType: index i in all three lists describes
        /// the same checked register.
        /// </summary>
        private List<ushort> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Header texts indexed by column number; UpdateUnits rewrites entries here with a unit
        /// suffix while headerList keeps the bare text.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();
        private System.Windows.Threading.DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        /// <summary>
        /// Flags set by the background thread and cleared by updateTimer_Tick, which is the only
        /// place that acts on them in the UI.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Number of staged rows that are complete (all registers read); UpdateData copies only
        /// rows below this index.
        /// </summary>
        private int updatedCount = 0;
        private readonly object registersTempLock = new object();

        public FrmMonthLogger()
        {
            // UserControl_Loaded fills the combo boxes and restores the saved checkbox states
            // before LocalizeMe builds the header lists.
            InitializeComponent();
            this.imgReading.Visibility = Visibility.Hidden;
            this.UserControl_Loaded();
            this.LocalizeMe();
        }

        /// <summary>
        /// Sets localized captions and appends one header per column in grid column order: Id,
        /// Date, then one per register checkbox. UpdateUnits indexes both lists by a checkbox's
        /// ColumnNumber, so the add order here decides which header each column receives.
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
            rcbV1.Caption = Language.Default.V1;
            headerList.Add(Language.Default.V1);							
            rcbV1R.Caption = Language.Default.V1Reverse;
            headerList.Add(Language.Default.V1Reverse);						
            rcbMaxFlow1DateMdr.Caption = Language.Default.Flow1MaxDate;
            headerList.Add(Language.Default.Flow1MaxDate);						
            rcbMaxFlow1Mdr.Caption = Language.Default.Flow1Max;
            headerList.Add(Language.Default.Flow1Max);						
            rcbMinFlow1DateMdr.Caption = Language.Default.Flow1MinDate;
            headerList.Add(Language.Default.Flow1MinDate);						
            rcbMinFlow1Mdr.Caption = Language.Default.Flow1Min;
            headerList.Add(Language.Default.Flow1Min);						
            rcbHourCounter.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);						
            rcbInfo.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);							
            rcbTempAmbientAvgMonth.Caption = Language.Default.TempAmbientAvg;
            headerList.Add(Language.Default.TempAmbientAvg);					
            rcbTempAmbientMinMonth.Caption = Language.Default.TempAmbientMin;
            headerList.Add(Language.Default.TempAmbientMin);					
            rcbTempAmbientMaxMonth.Caption = Language.Default.TempAmbientMax;
            headerList.Add(Language.Default.TempAmbientMax);					
            rcbTempMediaAvgMonth.Caption = Language.Default.TempMediaAvg;
            headerList.Add(Language.Default.TempMediaAvg);					
            rcbTempMediaMinMonth.Caption = Language.Default.TempMediaMin;
            headerList.Add(Language.Default.TempMediaMin);						
            rcbTempMediaMaxMonth.Caption = Language.Default.TempMediaMax;
            headerList.Add(Language.Default.TempMediaMax);
          
            // Copy to all
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        /// <summary>
        /// Shows or collapses the ambient and media temperature checkboxes from the clsMain flags,
        /// then restores the checked states stored in settings.
        /// </summary>
        private void UserControl_Loaded()
        {
            SetCmbMonths();

            // buttons
            if (clsMain.ShowAmbientTemp)
            {
                rcbTempAmbientAvgMonth.Visibility = rcbTempAmbientMinMonth.Visibility = rcbTempAmbientMaxMonth.Visibility = Visibility.Visible;
            }
            else
            {
                rcbTempAmbientAvgMonth.Visibility = rcbTempAmbientMinMonth.Visibility = rcbTempAmbientMaxMonth.Visibility = Visibility.Collapsed;
            }

            if (clsMain.ShowMediaTemp)
            {
                rcbTempMediaAvgMonth.Visibility = rcbTempMediaMinMonth.Visibility = rcbTempMediaMaxMonth.Visibility = Visibility.Visible;
            }
            else
            {
                rcbTempMediaAvgMonth.Visibility = rcbTempMediaMinMonth.Visibility = rcbTempMediaMaxMonth.Visibility = Visibility.Collapsed;
            }

            clsCommon.RestoreCmbSettings(Settings.Default.MC21CmbMonths, wrapPanel);
            return;
        }

        /// <summary>
        /// Persists the checkbox states; btnRead_Click also calls this directly with null arguments
        /// so the selection is saved at each read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

            Settings.Default.MC21CmbMonths = clsCommon.GetCmbSettings(wrapPanel);
            Settings.Default.Save();

            return;
        }

        /// <summary>
        /// Offers the last 36 months, newest first: the value is how many months back (1 to 36) and
        /// the text is month name plus year. For example, i = 1 is the month before today's month.
        /// Both combo boxes share the same list instance.
        /// </summary>
        public void SetCmbMonths()
        {
            List<clsCmbItems> monthNames = new List<clsCmbItems>();
            for (int i = 1; i <= 36; i++)
            {
                DateTime d = DateTime.Today.AddMonths(-i);
                monthNames.Add(new clsCmbItems(i.ToString(), d.ToString("MMMM") + " " + d.Year));
            }
            cmbFrom.ItemsSource = monthNames;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";
           
            cmbTo.ItemsSource = monthNames;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";          
            
        }

        /// <summary>
        /// Forwards to the shared progress bar value owned by clsMain.Instance().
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

        /// <summary>
        /// Validates the selection, optionally saves unsaved data, then resets the tables and
        /// starts the background read. The wait cursor covers only this synchronous setup, not the
        /// read itself.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {

            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox mb = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                mb.ShowDialog();
            }
            else
            {
                if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                    return;

                // An enabled save button marks data not yet saved, so the user is offered to save
                // it before InitializeData discards the dataset.
                if (btnSave.IsEnabled == true)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox mb = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? ok = mb.ShowDialog();
                    if (ok == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                if (updateTimer == null)
                {
                    updateTimer = new System.Windows.Threading.DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    // TimeSpan ticks are 100 ns, so 5,000,000 ticks give the 500 ms polling
                    // interval.
                    updateTimer.Interval = new TimeSpan(5000000); // 500ms
                }
                updateTimer.Start();

                this.Cursor = System.Windows.Input.Cursors.Wait;
                month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
                month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
                // Example: From = 5 and To = 2 become month1 = 2 and month2 = 5, the smaller value
                // being the more recent month.
                if (month1 > month2)
                {
                    ushort tmp = month1;
                    month1 = month2;
                    month2 = tmp;
                }

                // Order matters: InitializeData creates the new dataset that SaveRegisters adds
                // the selection row to, and UpdateUCData then binds the grid to these new tables.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                // A new worker starts only when none exists or the previous one has stopped. STA
                // is set because ReadData opens FrmMessageBox dialogs from this thread.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    backgroundThread = new Thread(new ThreadStart(this.ReadData));
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }

                this.UserControl_Unloaded(null, null);
                this.Cursor = System.Windows.Input.Cursors.Arrow;

            }
            return;
        }

        /// <summary>
        /// Runs on the UI thread: copies staged rows when the worker signals new data or
        /// completion, and on completion stops polling, re-enables the buttons and resets progress.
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

                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                this.Progress = 0;
            }
            // blnEnableSaveButton is set only when ReadData ends without a lost connection, so an
            // interrupted read leaves saving disabled.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies staged rows with indexes from the current display count up to updatedCount. For
        /// example, with 16 rows shown and updatedCount = 32, rows 16 to 31 are copied and their
        /// INFO codes are converted to text. The lock covers the whole if statement that follows
        /// it.
        /// </summary>
        private void UpdateData()
        {
            int m_MLDS_count = m_MLDS.Register.Count;
            lock (registersTempLock)
            if (updatedCount > m_MLDS_count)
            {
                // Units are known once the first batch is staged, so headers gain their unit
                // suffix before the first rows are shown.
                if (m_MLDS_count == 0)
                {
                    UpdateUnits();
                }

                for (int i = m_MLDS_count; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        MonthLogDataSet.RegisterRow r = m_MLDS.Register.NewRegisterRow();
                        r.ItemArray = Registers_Temp[i].ItemArray;
                        r.INFO = clsUtils.MC21InfoCodeToString(r.INFO);
                        m_MLDS.Register.AddRegisterRow(r);
                        // The grid is rebound when the first row arrives so its headers and
                        // visibility are refreshed with real data.
                        if (m_MLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                ucData.SerialNo = m_MLDS.SerialNo.GetSerialNo();
            }
        }

        /// <summary>
        /// Creates empty tables for a new read and adds the single RegisterUnit row that
        /// ReadMonthRegister and UpdateUnits address as RegisterUnit[0].
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();

            // add no reg date to registerunit
            MonthLogDataSet.RegisterUnitRow registerUnitRow = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            m_MLDS.RegisterUnit.AddRegisterUnitRow(registerUnitRow);

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            this.Progress = 0;
        }

        /// <summary>
        /// Adds one RegisterInUse row holding true or false per register name, which the grid uses
        /// for column visibility, and builds the parallel lists of checked registers in wrap panel
        /// order that ReadSetOfMonths iterates.
        /// </summary>
        private void SaveRegisters()
        {
            MonthLogDataSet.RegisterInUseRow selectionRow = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(selectionRow);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            foreach (object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)obj).Checked)
                        {
                            // Name1
                            listRegisterName1.Add(((UCRegisterCheckBox)obj).RegisterName1);
                            // Id
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)obj).RegisterId);
                            // Type
                            listRegisterType.Add(((UCRegisterCheckBox)obj).RegisterType);

                            selectionRow[((UCRegisterCheckBox)obj).RegisterName1] = true;
                        }
                        else
                        {
                            selectionRow[((UCRegisterCheckBox)obj).RegisterName1] = false;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Binds the grid to the current dataset and headers; dates are shown as month and year,
        /// date-time values as short dates.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = this.m_MLDS.Register.AsDataView();
            ucData.ItemsSelection = this.m_MLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_MLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "MMMM yyyy";
            ucData.DateTimeStringFormat = "d"; //change to only show date (OCT 08)
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Sets each register's header to its bare text plus the unit stored in RegisterUnit[0].
        /// Any exception, for example an unread register whose unit cell holds no byte to unbox, is
        /// swallowed and leaves that header unchanged.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)obj).ColumnNumber;
                            string name1 = ((UCRegisterCheckBox)obj).RegisterName1;
                            this.headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][name1]);
                        }

                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is run through a background thread
        /// </summary>
        private void ReadData()
        {
            // Local copies let the loop advance fromMonth without changing the selection fields.
            ushort fromMonth = month1;
            ushort endMonth = month2;

            this.bConnectionLost = false;
            this.Progress = 0;

            /* 1. Read serial number */
            ReadSerialNo(ref this.bConnectionLost);
            // Without a serial number the read stops; blnFinishedReading lets the timer restore
            // the buttons.
            if (bConnectionLost)
            {
                FrmMessageBox mb = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                mb.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // to calculate progress
            int nMonths = endMonth - fromMonth + 1;
            int origMonth = fromMonth;
            this.ProgressMax = nMonths;

            ushort lastFoundMonth = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            // Each pass reads up to 16 months starting at fromMonth. For 1 to 36 with all data
            // present, passes cover 1-16, 17-32 and 33-36; lastFoundMonth becomes 16, 32 and then
            // 36, which equals endMonth and ends the loop.
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfMonths(fromMonth, endMonth, ref lastFoundMonth, ref bDone, dataFoundInPreviousRead);
                //Signal to update the UI. Rows added more than 1 time when second pages is select in month logger
                updatedCount = this.Registers_Temp.Count;
                UpdateDataGrid = true;
                // lastFoundMonth equal to fromMonth means the batch held at most one month or
                // stopped at its first entry; equal to endMonth means the range is complete.
                if (fromMonth == lastFoundMonth || endMonth == lastFoundMonth)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    fromMonth = lastFoundMonth;
                    fromMonth++;
                }

                try
                {
                    // Progress counts the months consumed so far, e.g. 16 after the first pass
                    // from month 1; if setting it throws, the bar is set to its maximum.
                    Progress = fromMonth - origMonth;
                }
                catch (Exception)
                {
                    Progress = this.ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox mb = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    mb.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }

                // After the first pass, an empty batch no longer shows the no-data message, since
                // earlier months were found.
                dataFoundInPreviousRead = true;
            }

            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// Stores whatever serial number string was returned, even when the read failed and the
        /// flag reports a lost connection.
        /// </summary>
        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string sn;
            bConnectionLost = !clsMain.ReadSerialNo(out sn);
            m_MLDS.SerialNo.SetSerialNo(sn);
        }

        /// <summary>
        /// Reads register 1003, whose values this method decodes as dates, for up to 16 months,
        /// stages one row per month up to the first zero value, then reads each selected register
        /// for those months. A failed request sets bConnectionLost.
        /// </summary>
        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth, ref ushort lastFoundMonth, ref bool bDone, bool dataFoundInPreviousRead)
        {
            byte nMonths = (byte)Math.Min(16, endMonth - fromMonth + 1);
            List<double> doubleArray = new List<double>();
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>();
            string text = "";
            byte unit = 0;
           
            bool success = clsMain.GetHistMonthData(1003, fromMonth, nMonths, doubleArray, out unit, out text);
            // The meter may return fewer values than requested, so the count actually returned
            // drives the rest of the method.
            nMonths = (byte)doubleArray.Count;

            lastFoundMonth = fromMonth;
            // Example: fromMonth = 17 with 16 values gives lastFoundMonth = 32; with no values it
            // stays at fromMonth.
            lastFoundMonth += (ushort)Math.Max(doubleArray.Count - 1, 0);

            if (success)
            {
                for (int i = 0; i < nMonths; i++)
                {
                    double value = doubleArray[i];
                    if (value != 0)
                    {
                        // The value is decoded as YYMMDD with years from 2000; for example 240315
                        // gives 15 March 2024.
                        int year = 2000 + Convert.ToInt32(value) / 10000;
                        int month = (Convert.ToInt32(value) % 10000) / 100;
                        int day = (Convert.ToInt32(value) % 100);

                        DateTime d = new DateTime(year, month, day);
                        MonthLogDataSet.RegisterRow row;
                        lock (registersTempLock)
                        {
                            row = Registers_Temp.NewRegisterRow();                       
                            // Id is the months-back index, so the row order matches the combo box
                            // values.
                            row.Id = fromMonth + i;
                            row.Date = d;

                            Registers_Temp.AddRegisterRow(row);
                        }

                        rowArray.Add(row);
                    }
                    else
                    {
                        // A zero value marks the first month without data: lastFoundMonth becomes
                        // that month, and setting nMonths to i ends the loop at its next check, so
                        // only months before it are staged and later register reads ask for
                        // exactly that many months.
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += (ushort)i;
                        nMonths = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                this.bConnectionLost = true;
            }

            if (!this.bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // registers to read
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        // Once one register read fails, the remaining registers are skipped.
                        if (!this.bConnectionLost)
                            this.ReadMonthRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromMonth, nMonths);
                    }
                }
                else
                {
                    // There was no data for the selected months
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox mb = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedMonths);
                        mb.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one register for the staged months and writes each value, converted by
        /// clsUtils.GetRegisterValue using the returned unit and register type, into the row at the
        /// same index. The unit is stored per register name in RegisterUnit[0] for the headers.
        /// </summary>
        private void ReadMonthRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte unit = 0;
            string text = "";
            List<double> doubleArray = new List<double>();
            bool success = clsMain.GetHistMonthData(RegisterId, fromMonth, (byte)numberOfMonth, doubleArray, out unit, out text);

            if (success)
            {
                // The lock covers the whole if statement, so UpdateData never copies a row while
                // its values are being written.
                lock (registersTempLock)
                if (doubleArray.Count > 0)
                {
                    m_MLDS.RegisterUnit[0][RegisterName1] = unit;
                    for (byte i = 0; i < doubleArray.Count; i++)
                    {
                        MonthLogDataSet.RegisterRow row = rowArray[i];
                        decimal value = (decimal)doubleArray[i];
                        row[RegisterName1] = clsUtils.GetRegisterValue(value, unit, RegisterType);
                    }

                }
            }
            else
            {
                bConnectionLost = true;
            }
        }

        /// <summary>
        /// The three helpers below act on the checkboxes in wrapPanel through clsCommon.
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
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Passes the dataset, row count, a title and a file name prefix built from the meter
            // name to clsCommon.SaveData, along with the save button.
            clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load the headers gain units from the loaded RegisterUnit row,
            // INFO codes are converted to text and the grid is rebound.
            if (clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                this.Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts each row's INFO code to text in the current language; any row that fails to
        /// convert keeps its value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (MonthLogDataSet.RegisterRow row in m_MLDS.Register)
            {
                try
                {
                    row.INFO = clsUtils.MC21InfoCodeToString(row.INFO);
                }
                catch (Exception) { }
            }
        }


    }
}
