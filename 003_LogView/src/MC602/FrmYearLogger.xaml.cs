/*
 * Reads yearly logged register values for a range of past years from a meter and shows them in a
 * data grid, with saving and loading of the resulting data set. btnRead_Click checks the
 * selection, resets the tables, records the checked registers and binds the grid, then starts
 * ReadData on a background STA thread. ReadData fetches the customer number and then calls
 * ReadSetOfYears in a loop: one request returns a date per year, and one request per selected
 * register returns its values for those same years, all written into Registers_Temp under
 * tempLock. The reader reports back only through flags and updatedCount, which a DispatcherTimer
 * on the UI thread polls to copy finished rows into m_YLDS and to re-enable the buttons.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using LogView.Templates;

namespace LogView.MC602
{
    /// <summary>
    /// Interaction logic for FrmYearLogger.xaml
    /// </summary>
    public partial class FrmYearLogger : UserControl
    {
        /// <summary>
        /// Staging table filled by the background reader; UpdateData copies its rows into m_YLDS on
        /// the UI thread, and InitializeData replaces it for each new read.
        /// </summary>
        YearLogDataSet.RegisterDataTable Registers_Temp = new YearLogDataSet.RegisterDataTable();
        /// <summary>
        /// Held while Registers_Temp rows or the RegisterUnit cells are written by the reader, and
        /// while UpdateData copies them.
        /// </summary>
        private readonly object tempLock = new object();

        /// <summary>
        /// Set when any meter request fails; ReadData and ReadSetOfYears check it after each step
        /// to stop reading.
        /// </summary>
        bool bConnectionLost = false;
        /// <summary>
        /// Both years hold the selected combo values, ordered in btnRead_Click so year1 &lt;=
        /// year2; ReadData copies them when it starts.
        /// </summary>
        ushort year1;
        ushort year2;

        /// <summary>
        /// Kept in the same order as headerList; UpdateUnits appends unit text to register entries,
        /// and this list is what the grid shows as headers.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();
        YearLogDataSet m_YLDS = new YearLogDataSet();
        /// <summary>
        /// Polling timer, created once and reused across reads.
        /// </summary>
        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        /// <summary>
        /// Written by the background thread and read and cleared by updateTimer_Tick, which acts on
        /// them on the UI thread.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool UpdateDataGrid = false;
        /// <summary>
        /// Number of Registers_Temp rows that are complete, published only after a whole set of
        /// years and all its register values has been read.
        /// </summary>
        int updatedCount = 0;
        
        /// <summary>
        /// These three lists are index-aligned, one entry per checked register, built by
        /// SaveRegisters and walked by ReadSetOfYears.
        /// </summary>
        List<string> listRegisterName1;
        List<ushort> listRegisterId;
        List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        public FrmYearLogger()
        {
            InitializeComponent();

            imgReading.Visibility = Visibility.Hidden;

            // Called directly rather than from the Loaded event, so the combos are filled before
            // the saved settings are restored.
            UserControl_Loaded();
            // Each call appends 27 entries to headerList and headerListWithUnits without clearing
            // them first.
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            cmbFrom.ToolTip = Common.Language.Language.Default.From;
            cmbTo.ToolTip = Common.Language.Language.Default.To;
            btnRead.Content = Common.Language.Language.Default.Read;
            btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = Common.Language.Language.Default.SelectNone;
            btnSave.Content = Common.Language.Language.Default.Save_;
            btnLoad.Content = Common.Language.Language.Default.Load;

            // The add order sets the list indexes (Id 0, Date 1, E1 2, and so on); UpdateUnits
            // looks entries up by each check box's ColumnNumber, so the two must agree.
            headerList.Add("Id");
            headerList.Add(Common.Language.Language.Default.Date);
            rcbE1.Caption = Common.Language.Language.Default.E1; headerList.Add(Common.Language.Language.Default.E1);
            rcbE2.Caption = Common.Language.Language.Default.E2; headerList.Add(Common.Language.Language.Default.E2);
            rcbE3.Caption = Common.Language.Language.Default.E3; headerList.Add(Common.Language.Language.Default.E3);
            rcbE4.Caption = Common.Language.Language.Default.E4; headerList.Add(Common.Language.Language.Default.E4);
            rcbE5.Caption = Common.Language.Language.Default.E5; headerList.Add(Common.Language.Language.Default.E5);
            rcbE6.Caption = Common.Language.Language.Default.E6; headerList.Add(Common.Language.Language.Default.E6);
            rcbE7.Caption = Common.Language.Language.Default.E7; headerList.Add(Common.Language.Language.Default.E7);
            rcbE8.Caption = Common.Language.Language.Default.E8; headerList.Add(Common.Language.Language.Default.E8);
            rcbE9.Caption = Common.Language.Language.Default.E9; headerList.Add(Common.Language.Language.Default.E9);
            rcbTA2.Caption = Common.Language.Language.Default.TA2 ; headerList.Add(Common.Language.Language.Default.TA2);
            rcbTA3.Caption = Common.Language.Language.Default.TA3; headerList.Add(Common.Language.Language.Default.TA3);
            rcbV1.Caption = Common.Language.Language.Default.V1; headerList.Add(Common.Language.Language.Default.V1);
            rcbV2.Caption = Common.Language.Language.Default.V2; headerList.Add(Common.Language.Language.Default.V2);
            rcbVA.Caption = Common.Language.Language.Default.VA; headerList.Add(Common.Language.Language.Default.VA);
            rcbVB.Caption = Common.Language.Language.Default.VB; headerList.Add(Common.Language.Language.Default.VB);
            rcbHour.Caption = Common.Language.Language.Default.HourCounter; headerList.Add(Common.Language.Language.Default.HourCounter);
            rcbINFO.Caption = Common.Language.Language.Default.Info; headerList.Add(Common.Language.Language.Default.Info);
            rcbMaxFlow1DateYear.Caption = Common.Language.Language.Default.Flow1MaxDate; headerList.Add(Common.Language.Language.Default.Flow1MaxDate);
            rcbMaxFlow1Year.Caption = Common.Language.Language.Default.Flow1Max; headerList.Add(Common.Language.Language.Default.Flow1Max);
            rcbMinFlow1DateYear.Caption = Common.Language.Language.Default.Flow1MinDate; headerList.Add(Common.Language.Language.Default.Flow1MinDate);
            rcbMinFlow1Year.Caption = Common.Language.Language.Default.Flow1Min; headerList.Add(Common.Language.Language.Default.Flow1Min);
            rcbMaxPower1DateYear.Caption = Common.Language.Language.Default.Power1MaxDate; headerList.Add(Common.Language.Language.Default.Power1MaxDate);
            rcbMaxPower1Year.Caption = Common.Language.Language.Default.Power1Max; headerList.Add(Common.Language.Language.Default.Power1Max);
            rcbMinPower1DateYear.Caption = Common.Language.Language.Default.Power1MinDate; headerList.Add(Common.Language.Language.Default.Power1MinDate);
            rcbMinPower1Year.Caption = Common.Language.Language.Default.Power1Min; headerList.Add(Common.Language.Language.Default.Power1Min);

            //since the output will be a DataTable, the labels will be the headers
            //we just copy from headerList to headerListWithUnits
            foreach (string h in headerList) { headerListWithUnits.Add(h); }
        }

        private void UserControl_Loaded()
        {
            SetCmbYears();
            // Restores the wrapPanel control settings saved under MC602CmbYears, which
            // UserControl_Unloaded writes back.
            Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC602CmbYears, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Also called directly from btnRead_Click, so the current selection is stored at each
            // read and not only on unload.
            Properties.Settings.Default.MC602CmbYears = Common.clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Adds available year values to the combo boxes
        /// </summary>
        public void SetCmbYears()
        {
            List<Common.clsCmbItems> cmbItems = new List<Common.clsCmbItems>();
            // Each item's value is the offset i (1 to 15) and its description is the calendar
            // year; for example, item 1 shows last year. SelectedValue is therefore the number of
            // years back, and that offset is what the reads use.
            for (int i = 1; i <= 15; i++)
            {
                DateTime d = DateTime.Today.AddYears(-i);
                cmbItems.Add(new Common.clsCmbItems(i.ToString(), d.Year.ToString()));
            }
            cmbFrom.ItemsSource = cmbItems;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";
            cmbTo.ItemsSource = cmbItems;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Both properties forward to the shared progress bar on clsMain and are set from the UI
        /// thread and from the reader thread.
        /// </summary>
        private int Progress { get { return clsMain.Instance().ProgressBar; } set { clsMain.Instance().ProgressBar = value; } }
        private int ProgressMax { get { return clsMain.Instance().ProgressBarMax; } set { clsMain.Instance().ProgressBarMax = value; } }
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            // The read needs at least one checked register and both combo selections; otherwise it
            // returns before anything is reset.
            if (!IsAnyRCBChecked()) { Common.FrmMessageBox mb = new Common.FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, Common.Language.Language.Default.SelectRegisters); mb.ShowDialog(); return; }
            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null) return;
            // An enabled Save button means the current data has not been saved, so the user may
            // save it before InitializeData discards m_YLDS.
            if (btnSave.IsEnabled) { btnSave.IsEnabled = false; Common.FrmMessageBox mb = new Common.FrmMessageBox(Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Common.Language.Language.Default.BeforeYouLoadANewSetOfData, Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo); if (mb.ShowDialog() == true) { btnSave_Click(null, null); } }
            // TimeSpan ticks are 100 ns, so 5,000,000 ticks make the timer fire every 0.5 seconds.
            if (updateTimer == null) { updateTimer = new DispatcherTimer(); updateTimer.Tick += updateTimer_Tick; updateTimer.Interval = new TimeSpan(5000 * 1000L); }
            updateTimer.Start();
            this.Cursor = Cursors.Wait;

            year1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
            year2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
            // Orders the offsets so the loop in ReadData counts upward; choosing 5 and 2 reads
            // offsets 2 to 5.
            if (year1 > year2) { ushort swap = year1; year1 = year2; year2 = swap; }

            // The order matters: fresh tables first, then the in-use row and register lists that
            // ReadData needs, then binding the grid to the new empty tables.
            InitializeData();
            SaveRegisters();
            UpdateUCData();

            // STA apartment lets the reader thread show the FrmMessageBox dialogs itself; a new
            // thread starts only if none exists or the previous one has stopped.
            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped) { backgroundThread = new Thread(ReadData); backgroundThread.SetApartmentState(ApartmentState.STA); backgroundThread.Start(); }
            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // Copies rows when the reader has flagged new data, and once more on finish so the
            // last batch is not missed.
            if (UpdateDataGrid || blnFinishedReading) { UpdateDataGrid = false; UpdateData(); }
            // The finish flag stops polling, re-enables the buttons the read disabled, hides the
            // reading image and resets progress.
            if (blnFinishedReading) { blnFinishedReading = false; updateTimer.Stop(); btnRead.IsEnabled = btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true; imgReading.Visibility = Visibility.Hidden; Progress = 0; }
            // ReadData raises this flag only when its loop ends without a lost connection, so
            // partial reads leave Save disabled.
            if (blnEnableSaveButton) { blnEnableSaveButton = false; btnSave.IsEnabled = true; }
        }

        private void UpdateData()
        {  
            // Rows already shown are skipped; with 3 rows in m_YLDS and updatedCount 7, rows 3 to
            // 6 are copied.
            int CurrentRowCount = m_YLDS.Register.Count;
            lock (tempLock)
            if (updatedCount > CurrentRowCount)
            {
                // Unit suffixes are built once, on the first batch, from the units
                // ReadYearRegister stored while reading that batch.
                if (CurrentRowCount == 0) UpdateUnits();
                for (int i = CurrentRowCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        YearLogDataSet.RegisterRow row = m_YLDS.Register.NewRegisterRow();
                        row.ItemArray = Registers_Temp[i].ItemArray;
                        // Registers_Temp keeps the raw INFO code; only the displayed copy is
                        // converted to text.
                        row.INFO = Common.clsUtils.InfoCodeToString(row.INFO);
                        m_YLDS.Register.AddRegisterRow(row);
                        // Rebinding after the first row re-runs UpdateVisibilityAndHeaders so the
                        // grid picks up the unit headers.
                        if (m_YLDS.Register.Count == 1) { UpdateUCData(); }
                    }
                }
                ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            }
        }

        private void InitializeData()
        {
            // The single RegisterUnit row added here is row 0, which ReadYearRegister writes and
            // UpdateUnits reads.
            Registers_Temp = new YearLogDataSet.RegisterDataTable();
            m_YLDS = new YearLogDataSet();
            YearLogDataSet.RegisterUnitRow row = m_YLDS.RegisterUnit.NewRegisterUnitRow();
            m_YLDS.RegisterUnit.AddRegisterUnitRow(row);
            // These stay disabled until updateTimer_Tick sees blnFinishedReading.
            btnRead.IsEnabled = btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        private void SaveRegisters()
        {
            // One row holds true or false per register name; it travels with the data set into
            // saved files and is bound as the grid's ItemsSelection.
            YearLogDataSet.RegisterInUseRow newRegisterInUseRow = m_YLDS.RegisterInUse.NewRegisterInUseRow();
            m_YLDS.RegisterInUse.AddRegisterInUseRow(newRegisterInUseRow);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            //Find which UCRegisterCheckBox has been checked (has the user wanted to see enery, volume or power units?)
            //Build a list of selected UCRegisterCheckBox containing their RegisterName1
            //Save the selected UCRegisterCheckBox settings in the datatable since it will be saved into the file
            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)o).Checked)
                        {
                            // The three Add calls keep the lists aligned by index for
                            // ReadSetOfYears.
                            listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)o).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)o).RegisterType);
                            newRegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else { newRegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = false; }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = ((DataTable)m_YLDS.Register).AsDataView();
            ucData.ItemsSelection = ((DataTable)m_YLDS.RegisterInUse).AsDataView();
            ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            // Year-only format for the Date column; DateTimeStringFormat is the short date
            // pattern.
            ucData.DateStringFormat = "yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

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
                            int index = ((UCRegisterCheckBox)o).ColumnNumber;
                            string regName = ((UCRegisterCheckBox)o).RegisterName1;
                            // Header text becomes the base header, a space and the unit string for
                            // the stored unit id; any failure leaves that header unchanged.
                            headerListWithUnits[index] = headerList[index] + " " + Common.clsUtils.UnitsForRegisters2((byte)m_YLDS.RegisterUnit[0][regName]);
                        }
                        catch { } //if number of checkbox on is less than selected, numbers will be off
                    }
                }
            }
        }

        private void ReadData()
        {
            // Local copies let the loop move yearFrom forward without touching the fields.
            ushort yearFrom = year1;
            ushort yearEnd = year2;
            bConnectionLost = false;

            Progress = 0;

            // A failed customer number read ends the read with the lost-connection message, and Save
            // stays disabled.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost) { Common.FrmMessageBox mbLost = new Common.FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter, Common.Language.Language.Default.Error); mbLost.ShowDialog(); blnFinishedReading = true; return; }

            // Offsets 2 to 5 give 4 years, so the progress bar runs from 0 to 4.
            int iNumberOfYears = yearEnd - yearFrom + 1;
            int yearStart = yearFrom;
            ProgressMax = iNumberOfYears;

            // Set by ReadSetOfYears to the last offset covered by the latest request.
            ushort lastFoundYear = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfYears(yearFrom, yearEnd, ref lastFoundYear,ref bDone, dataFoundInPreviousRead);
                // Published only after the register values of this set are written, so UpdateData
                // never copies a row before its values exist.
                updatedCount = Registers_Temp.Count;

                UpdateDataGrid = true;

                // Reading stops when ReadSetOfYears reports the end or the requested end was
                // reached; otherwise it continues after the last found year. For example, asking 1
                // to 15 and getting 10 dates resumes at 11.
                if (bDone || yearEnd == lastFoundYear) { blnFinishedReading = true; bDone = true; }
                else { yearFrom = lastFoundYear; yearFrom++; dataFoundInPreviousRead = true; }

                // Progress counts the years covered; starting at 1 and resuming at 11 shows 10.
                try { Progress = yearFrom - yearStart; } catch { Progress = ProgressMax; }

                // The dialog is shown from the reader thread, and blnFinishedReading still lets
                // the timer restore the buttons.
                if (bConnectionLost) { Common.FrmMessageBox mb = new Common.FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter, Common.Language.Language.Default.Error); mb.ShowDialog(); blnFinishedReading = true; return; }
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string sCustomerNo;
            // A false return from the meter call marks the connection as lost.
            bConnectionLost = !clsMain.ReadCustomerNo(out sCustomerNo);
            // Stored even on failure; UpdateData copies it to the grid header.
            m_YLDS.CustomerNo.SetCustomerNo(sCustomerNo);
        }

        private void ReadSetOfYears(ushort fromYear, ushort endYear, ref ushort lastFoundYear, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // At most 16 years per request; offsets 1 to 15 give 15.
            byte yearsToRead = (byte)Math.Min(16, endYear - fromYear + 1);
            List<Double> dateArray = new List<Double>();
            List<YearLogDataSet.RegisterRow> rowArray = new List<YearLogDataSet.RegisterRow>();
            string localizedMessage = "";
            byte unit = 0;

            // This request fills dateArray with numeric dates, one per year, which are decoded
            // below.
            bool bSuccess = clsMain.GetHistYearData(1003, fromYear, yearsToRead, dateArray, out unit, out localizedMessage);
            // The meter may return fewer dates than asked, so the count comes from the result.
            yearsToRead = (byte)dateArray.Count;
            // lastFoundYear becomes fromYear + count - 1; from 3 with 5 dates it is 7.
            lastFoundYear = fromYear;
            lastFoundYear += (ushort)(dateArray.Count - 1);

            if (bSuccess)
            {
                if (dateArray.Count == 0) bDone = true;
                for (int n = 0; n < yearsToRead; n++)
                {
                    double date = dateArray[n];
                    if (date != 0)
                    {
                        // The value is read as YYMMDD; 150630 gives year 2015, month 6, day 30.
                        int register_year = 2000 + Convert.ToInt32(date) / 10000;
                        int register_month = (Convert.ToInt32(date) % 10000) / 100;
                        int register_day = Convert.ToInt32(date) % 100;
                        DateTime dt = new DateTime(register_year, register_month, register_day);
                        lock (tempLock)
                        {
                            YearLogDataSet.RegisterRow row = Registers_Temp.NewRegisterRow();
                            // Id holds the year offset, matching the combo values, not the
                            // calendar year.
                            row.Id = fromYear + n;
                            row.Date = dt;
                            Registers_Temp.AddRegisterRow(row);
                            rowArray.Add(row);
                        }
                    }
                    else
                    {
                        // A zero date marks the end; setting yearsToRead to n ends the for loop
                        // and limits the register reads to the years that had dates.
                        lastFoundYear = fromYear; lastFoundYear += (ushort)n;
                        yearsToRead = (byte)n; //there won't be more data
                        bDone = true;
                    }
                }
            }
            else { bConnectionLost = true; }

            if (!bConnectionLost)
            {
                //If YLDS is empty (we didn't find any year with data), there is no need to keep parsing data for other registers
                if (rowArray.Count > 0)
                {
                    for (int n = 0; n < listRegisterName1.Count; n++) //all registers
                    {
                        if (!bConnectionLost) ReadYearRegister(listRegisterId[n], listRegisterName1[n], listRegisterType[n], rowArray, fromYear, yearsToRead);
                    }
                }
                else
                {
                    // Shown only if no earlier pass in this read found data, so an empty follow-up
                    // request stays silent.
                    if (!dataFoundInPreviousRead) { Common.FrmMessageBox mb = new Common.FrmMessageBox(Common.Language.Language.Default.ThereIsNoDataForTheSelectedYears); mb.ShowDialog(); }
                }
            }
        }

        private void ReadYearRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<YearLogDataSet.RegisterRow> rowArray, ushort fromYear, ushort numberOfYears)
        {
            byte unitId = 0;
            string localized = "";
            List<Double> dataArray = new List<Double>();

            // Uses the same start and count as the date request, so dataArray[i] lines up with
            // rowArray[i].
            bool readRegisterOk = clsMain.GetHistYearData(RegisterId, fromYear, (byte)numberOfYears, dataArray, out unitId, out localized);

            if (readRegisterOk)
            {
                lock (tempLock)
                if (dataArray.Count > 0)
                {
                    // One unit per register, stored in the single RegisterUnit row for UpdateUnits
                    // and for saving.
                    m_YLDS.RegisterUnit[0][RegisterName1] = unitId;

                    // Indexing rowArray by i relies on the meter returning no more values than
                    // there are dated rows.
                    for (byte i = 0; i < dataArray.Count; i++)
                    {
                        YearLogDataSet.RegisterRow row = rowArray[i];
                        decimal dataValue = (decimal)dataArray[i];
                        // The raw value is converted using the register's unit id and register
                        // type before it is stored in the row.
                        row[RegisterName1] = Common.clsUtils.GetRegisterValue(dataValue, unitId, RegisterType);
                    }
                }
            }
            else { bConnectionLost = true; }
        }

        bool IsAnyRCBChecked()
        {
            return Common.clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            Common.clsCommon.SelectAll(wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            Common.clsCommon.SelectNone(wrapPanel);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Passes the row count along with a display title and a base file name built from the
            // meter's short name.
            Common.clsCommon.SaveData(m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, unit headers, INFO text and the grid binding are rebuilt
            // from the loaded data set.
            if (Common.clsCommon.LoadData(ucData, m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog")) { Progress = 0; UpdateUnits(); UpdateLanguage(); UpdateUCData(); }
        }

        /// <summary>
        /// Loaded rows hold INFO codes, so each is converted to text; a row that fails keeps its
        /// stored value.
        /// </summary>
        private void UpdateLanguage() { foreach (YearLogDataSet.RegisterRow row in m_YLDS.Register) { try { row.INFO = Common.clsUtils.InfoCodeToString(row.INFO); } catch { } } }
    }
}
