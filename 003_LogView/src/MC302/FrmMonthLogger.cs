/*
 * Reads a range of monthly log records from the connected meter and shows them in a grid, and lets
 * the user save and load the resulting data set. A click on Read takes the month range from the
 * two combo boxes and records the checked registers. It then starts a background thread that reads
 * one month at a time into a staging table under a shared lock. A 500 ms dispatcher timer polls
 * flags set by that thread and copies newly completed rows into the bound data set on the UI
 * thread. When reading ends, the timer re-enables the buttons, and it enables Save only after an
 * uninterrupted read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;
using System.Windows.Threading;
using System.Threading;

namespace LogView.MC302
{
    /// <summary>
    /// Interaction logic for FrmMonthLogger.xaml
    /// </summary>
    public partial class FrmMonthLogger : UserControl
    {
        /// <summary>
        /// Staging table written by the background reader thread. UpdateData copies its rows into
        /// m_MLDS on the UI thread, and both sides touch it only inside registersLock.
        /// </summary>
        private MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        /// <summary>
        /// Data set bound to ucData: the shown Register rows, one RegisterUnit row holding each
        /// register's unit code, one RegisterInUse row of checked flags, and the serial number.
        /// InitializeData replaces it on every read.
        /// </summary>
        private MonthLogDataSet m_MLDS = new MonthLogDataSet();
        /// <summary>
        /// Set on the reader thread by ReadSerialNo, ReadSetOfMonths and ReadMonthRegister when a
        /// meter read fails; it stops both the month loop and the per-register loop.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Grid headings with unit suffixes. It starts as a copy of headerList so that UpdateUnits
        /// can rebuild any entry from the unsuffixed text at the same index.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();
        /// <summary>
        /// Month range of the current read, counted as months before today as in the combo boxes;
        /// btnRead_Click orders the two so that month1 &lt;= month2.
        /// </summary>
        private ushort month1;
        private ushort month2;
        /// <summary>
        /// Parallel lists with one entry per checked register, in wrapPanel order. SaveRegisters
        /// fills them and ReadSetOfMonths reads them by the same index.
        /// </summary>
        List<string> listRegisterName1;
        List<ushort> listRegisterId;
        List<UCRegisterCheckBox.ERegisterType> listRegisterType;
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        /// <summary>
        /// Guards Registers_Temp and the RegisterUnit row, which the reader thread writes while the
        /// timer copies from them.
        /// </summary>
        private readonly object registersLock = new object();
        /// <summary>
        /// Handshake flags set on the reader thread and reset by updateTimer_Tick, so that controls
        /// are only changed on the UI thread.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Number of staging rows whose register values are complete. ReadData sets it only after a
        /// whole set of months has been read, so UpdateData never copies half-filled rows.
        /// </summary>
        private int updatedCount = 0;

        public FrmMonthLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            UserControl_Loaded();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            // ToolTip
            cmbFrom.ToolTip = Language.Default.From;
            cmbTo.ToolTip = Language.Default.To;

            // Content
            btnRead.Content = Language.Default.Read;
            btnSelectAll.Content = Language.Default.SelectAll;
            btnSelectNone.Content = Language.Default.SelectNone;
            btnSave.Content = Language.Default.Save_;
            btnLoad.Content = Language.Default.Load;


            // Headings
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

            rcbV1.Caption = Language.Default.V1;
            headerList.Add(Language.Default.V1);

            rcbInfo.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);

            rcbHourCnt.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);

            rcbInfoHourCnt.Caption = Language.Default.InfoHourCounter;
            headerList.Add(Language.Default.InfoHourCounter);


            rcbFlow1MaxDate_Month.Caption = Language.Default.Flow1MaxDate;
            headerList.Add(Language.Default.Flow1MaxDate);

            rcbFlow1Max_Month.Caption = Language.Default.Flow1Max;
            headerList.Add(Language.Default.Flow1Max);

            rcbPower1MaxDate_Month.Caption = Language.Default.Power1MaxDate;
            headerList.Add(Language.Default.Power1MaxDate);

            rcbPower1Max_Month.Caption = Language.Default.Power1Max;
            headerList.Add(Language.Default.Power1Max);


            // The copy has no units yet; UpdateUnits appends them once the first rows arrive.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        private void UserControl_Loaded()
        {
            SetCmbMonths();
            // Restores the wrapPanel settings from the value that UserControl_Unloaded stores.
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC302CmbMonths, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Also called at the end of btnRead_Click, so these settings are stored on every read
            // and not only when the control unloads.
            Properties.Settings.Default.MC302CmbMonths = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        public void SetCmbMonths()
        {
            List<clsCmbItems> l = new List<clsCmbItems>();
            // Values 1 to 24 count months back from today, so value 1 is last month, shown as
            // month name and year. Both combos share this list.
            for (int i = 1; i <= 24; i++)
            {
                DateTime d = DateTime.Today.AddMonths(-i);
                l.Add(new clsCmbItems(i.ToString(), d.ToString("MMMM") + " " + d.Year));
            }
            cmbFrom.ItemsSource = l;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";
            cmbTo.ItemsSource = l;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        private int Progress
        {
            // Backed by the application-wide progress bar in clsMain, which is set from both the
            // UI thread and the reader thread.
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
            // Set our finished reading flag to false
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox dialog = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                dialog.ShowDialog();
                return;
            }

            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                return;

            // Save is enabled after a completed read, so the user can keep that data before
            // InitializeData replaces the data set.
            if (btnSave.IsEnabled)
            {
                btnSave.IsEnabled = false;
                FrmMessageBox dialog = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    btnSave_Click(null, null);
                }
            }

            // Start our timer
            if (updateTimer == null)
            {
                // The timer is created once and reused; each read restarts it, and
                // updateTimer_Tick stops it when the reader finishes.
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            updateTimer.Start();

            // Start our background thread
            this.Cursor = Cursors.Wait;
            // Example: From = 5 and To = 2 give month1 = 2 and month2 = 5 after the swap, so
            // ReadData walks upward from 2 to 5.
            month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
            month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
            if (month1 > month2)
            {
                ushort tmp = month1;
                month1 = month2;
                month2 = tmp;
            }
            // Order matters. InitializeData creates the new data set, SaveRegisters adds its
            // RegisterInUse row and fills the lists the reader needs, and UpdateUCData binds the
            // still-empty tables before the thread starts.
            InitializeData();
            SaveRegisters();
            UpdateUCData();
            // A new reader is started only when none exists yet or the last one has stopped.
            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
            {
                backgroundThread = new System.Threading.Thread(ReadData);
                // The reader thread creates and shows FrmMessageBox dialogs itself, and WPF UI
                // objects need an STA thread.
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }
            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// This tick will make sure that we are not returning too soon after
        /// starting to read the meter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // Rows are copied whenever the reader has completed a set, and once more on finish, so
            // the final set is shown before the buttons come back.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }

            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                // stop out timer
                updateTimer.Stop();
                // turn on our buttons
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true; ;
                // Hide animated bitmap
                imgReading.Visibility = Visibility.Hidden;
                // Show blank the progressbar
                Progress = 0;

            }

            // ReadData sets this flag only when it leaves its loop normally; its lost-connection
            // returns skip it, so Save stays disabled after a failed read.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }

        }

        private void UpdateData()
        {
            // The datagrid might not refresh every time we add a new row to
            // our Registers_Temp table.  Keep track of this refresh and update the
            // physical m_MLDS table with only the newly added rows.
            int old_RegisterCount = m_MLDS.Register.Count;

            // The lock covers the whole if statement, so the reader cannot add staging rows or
            // write units during the copy. Example: with 3 rows shown and updatedCount = 5, rows 3
            // and 4 are copied.
            lock (registersLock)
            if (updatedCount > old_RegisterCount)
            {
                // The reader stores units in the RegisterUnit row before updatedCount first rises,
                // so the headers get their unit suffixes together with the first copied rows.
                if (old_RegisterCount == 0)
                {
                    UpdateUnits();
                }

                for (int i = old_RegisterCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        MonthLogDataSet.RegisterRow row = m_MLDS.Register.NewRegisterRow();
                        row.ItemArray = Registers_Temp[i].ItemArray;
                        // The shown row holds Info as text converted by clsUtils, while the
                        // staging row keeps the value from the reader.
                        row.Info = clsUtils.MC302InfoCodeToString(row.Info);
                        m_MLDS.Register.AddRegisterRow(row);
                        // Rebinds ucData once after the first row is added, so the headers with
                        // units from UpdateUnits take effect.
                        if (m_MLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                ucData.SerialNo = m_MLDS.SerialNo.GetSerialNo();
            }
        }

        private void InitializeData()
        {
            // Create the data tables
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();
            // Add a row for RegisterUnit
            MonthLogDataSet.RegisterUnitRow row = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            m_MLDS.RegisterUnit.AddRegisterUnitRow(row);

            // These buttons stay disabled until updateTimer_Tick sees the reader finish.
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            // Show blank the progressbar
            Progress = 0;
        }

        private void SaveRegisters()
        {
            // One RegisterInUse row holds true or false for every register checkbox, in the column
            // named by its RegisterName1; ucData gets it as ItemsSelection.
            MonthLogDataSet.RegisterInUseRow row = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(row);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            foreach (var v in wrapPanel.Children)
            {
                if (v != null)
                {
                    if (v is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)v).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)v).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)v).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)v).RegisterType);
                            row[((UCRegisterCheckBox)v).RegisterName1] = true;
                        }
                        else
                        {
                            row[((UCRegisterCheckBox)v).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = m_MLDS.Register.AsDataView();
            ucData.ItemsSelection = m_MLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_MLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            // Sets the two format strings ucData uses: full month name with year, and the short
            // date pattern "d".
            ucData.DateStringFormat = "MMMM yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        private void UpdateUnits()
        {
            foreach (var v in wrapPanel.Children)
            {
                if (v != null)
                {
                    if (v is UCRegisterCheckBox)
                    {
                        try
                        {
                            // Example: a checkbox with ColumnNumber 4 gets headerList[4] plus the
                            // unit text for the byte code stored under its RegisterName1. Any
                            // exception leaves that header as it was.
                            int i = ((UCRegisterCheckBox)v).ColumnNumber;
                            string n = ((UCRegisterCheckBox)v).RegisterName1;
                            headerListWithUnits[i] = headerList[i] + " " + clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][n]);
                        }
                        catch { }
                    }
                }
            }
        }

        private void ReadData()
        {
            // Runs on the reader thread. It reads sets of months from month1 toward month2 and
            // signals the UI through updatedCount and UpdateDataGrid after each set. It stops at
            // month2, at the first empty month, or on a failed read.
            ushort currentMonth = month1;
            ushort endMonth = month2;
            bConnectionLost = false;

            Progress = 0;
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox dialog = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                dialog.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // Example: month1 = 2 and month2 = 5 give 4 months as the progress maximum.
            int numberOfMonths = (endMonth - currentMonth) + 1;
            int startMonth = currentMonth;
            ProgressMax = numberOfMonths;

            ushort lastFoundMonth = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfMonths(currentMonth, endMonth, ref lastFoundMonth, ref bDone, dataFoundInPreviousRead);
                // Published only after the whole set, register values included, has been read, so
                // UpdateData copies only complete rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                if (bDone || (endMonth == lastFoundMonth))
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    // The next set starts after the last month that held data. Example: with
                    // startMonth 2 and lastFoundMonth 3, the next set starts at 4 and Progress
                    // becomes 4 - 2 = 2.
                    currentMonth = lastFoundMonth;
                    currentMonth++;
                    // Later sets then skip the no-data message once data has been found.
                    dataFoundInPreviousRead = true;
                }


                try
                {
                    Progress = currentMonth - startMonth;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox dialog = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    dialog.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string serialno;
            // A failed read counts as a lost connection, and ReadData then ends with the
            // lost-connection message before the month loop.
            bConnectionLost = !clsMain.ReadSerialNo(out serialno);
            // The serial number is stored even after a failed read; UpdateData and UpdateUCData
            // pass it to ucData.
            m_MLDS.SerialNo.SetSerialNo(serialno);
        }

        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth, ref ushort lastFoundMonth, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Math.Min(1, ...) limits every set to one month when fromMonth <= endMonth. ReadData
            // therefore makes one date request plus one request per checked register for each
            // month.
            byte numberOfMonthToRead = (byte)Math.Min(1, endMonth - fromMonth + 1);
            List<decimal> saveData1 = new List<decimal>();
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>();
            string errorMessage = "";
            byte unit = 0;
            MonthLogDataSet.RegisterRow row;

            // Register 1003 is read first. Each nonzero value becomes one row's date, and the
            // number of values decides how many months the checked registers are read for.
            bool bSuccessfulRead = clsMain.GetHistMonthData(1003, fromMonth, numberOfMonthToRead, saveData1, out unit, out errorMessage);
            // The reply may hold fewer values than were asked for, so the returned count is used
            // from here on.
            numberOfMonthToRead = (byte)saveData1.Count;

            lastFoundMonth = fromMonth;
            // Example: fromMonth 4 with one value gives lastFoundMonth 4. With no values the
            // ushort arithmetic wraps to fromMonth - 1, but bDone is set in that case.
            lastFoundMonth += (ushort)(saveData1.Count - 1);

            if (bSuccessfulRead)
            {
                if (numberOfMonthToRead == 0)
                    bDone = true;
                for (int importCounter = 0; importCounter < numberOfMonthToRead; importCounter++)
                {
                    double input = (double)saveData1[importCounter];

                    if (input != 0)
                    {
                        // The value is split as decimal digits YYMMDD: the digits above the last
                        // four give years after 2000, the next two give the month and the last two
                        // give the day.
                        int requestedYear = 2000 + (Convert.ToInt32(input) / 10000);
                        int requestedMonth = (Convert.ToInt32(input) % 10000) / 100;
                        int requestedDay = (Convert.ToInt32(input) % 100);
                        DateTime registerDate =
                               new DateTime(requestedYear, requestedMonth, requestedDay);

                        lock (registersLock)
                        {
                            // Create a new record
                            row = Registers_Temp.NewRegisterRow();
                            // Id keeps the months-back index this row was read for.
                            row.Id = fromMonth + importCounter;
                            row.Date = registerDate;
                            Registers_Temp.AddRegisterRow(row);
                        }
                        rowArray.Add(row);
                    }
                    else
                    {
                        // A zero value ends reading: lastFoundMonth and the month count are cut
                        // back to the months before it, and those are the only months read for the
                        // registers.
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += (ushort)importCounter;
                        numberOfMonthToRead = (byte)importCounter;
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
                if (rowArray.Count > 0)
                {
                    // Each checked register is read for the same months and written into the rows
                    // just created; no further requests are made once a read has failed.
                    for (int col = 0; col < listRegisterName1.Count; col++)
                    {
                        if (!bConnectionLost)
                            ReadMonthRegister(listRegisterId[col], listRegisterName1[col], listRegisterType[col], rowArray, fromMonth, numberOfMonthToRead);
                    }
                }
                else
                {
                    // The message appears only if no earlier set found data, so a range that runs
                    // past the stored months ends without a message.
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox dialog = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedMonths);
                        dialog.ShowDialog();
                    }
                }
            }
        }

        private void ReadMonthRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte registerUnit = 0;
            string errorMessage = "";
            List<decimal> saveData1 = new List<decimal>();

            // Uses the same start month and count as the date read, and the values are matched to
            // rowArray by position.
            bool bSuccessfulRead = clsMain.GetHistMonthData(RegisterId, fromMonth, (byte)numberOfMonth, saveData1, out registerUnit, out errorMessage);

            if (bSuccessfulRead)
            {
                if (saveData1.Count > 0)
                {
                    lock (registersLock)
                    {
                        // The unit code goes into the single RegisterUnit row under the register's
                        // name. This is done under the lock because UpdateUnits reads that row on
                        // the UI thread.
                        m_MLDS.RegisterUnit[0][RegisterName1] = registerUnit;
                    }
                    for (byte importCounter = 0; importCounter < saveData1.Count; importCounter++)
                    {
                        MonthLogDataSet.RegisterRow row = rowArray[importCounter];
                        decimal input = saveData1[importCounter];
                        object value = clsUtils.GetRegisterValue(input, registerUnit, RegisterType);
                        lock (registersLock)
                        {
                            row[RegisterName1] = value;
                        }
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
            clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count,
              clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, the headers take units from the loaded RegisterUnit row,
            // the Info codes become text and the grid is rebound.
            if (clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count,
              clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        private void UpdateLanguage()
        {
            // Converts the Info field of each loaded row to text; a row that fails conversion
            // keeps its stored value.
            foreach (var v in m_MLDS.Register)
            {
                try
                {
                    v.Info = clsUtils.MC302InfoCodeToString(v.Info);
                }
                catch { }
            }
        }
    }
}
