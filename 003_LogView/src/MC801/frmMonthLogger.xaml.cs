/*
 * File name:   frmMonthLogger.xaml.cs
*/

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using LogView.Templates;
using LogView.Common;
using LogView.Properties;
using LogView.Common.Language;

namespace LogView.MC801
{
    /// <summary>
    /// Interaction logic for frmMonthLogger.xaml
    /// </summary>
    public partial class FrmMonthLogger : UserControl
    {

        /// <summary>
        /// Staging table for rows built by the background reader. Only ReadSetOfMonths and
        /// ReadMonthRegister write to it, always under registersLock. UpdateData later copies its
        /// rows, on the UI thread, into m_MLDS.Register, the table the grid actually shows.
        /// </summary>
        private MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        /// <summary>
        /// Guards Registers_Temp and m_MLDS.RegisterUnit, which the reader thread fills while the
        /// timer tick reads them on the UI thread.
        /// </summary>
        private readonly object registersLock = new object();
        /// <summary>
        /// Data set that is bound to ucData and passed to save and load. InitializeData replaces it
        /// with a fresh instance before each read.
        /// </summary>
        private MonthLogDataSet m_MLDS = new MonthLogDataSet();

        /* Months to be read */
        private ushort month1;
        /// <summary>
        /// Each month is the "Value" of a combo item, a count of months back from today (1 to 24).
        /// btnRead_Click swaps the two so that month1 &lt;= month2.
        /// </summary>
        private ushort month2;

        /// <summary>
        /// Set on the reader thread by ReadCustomerNo, ReadSetOfMonths or ReadMonthRegister when a
        /// meter request fails. It stops the batch loop in ReadData and skips further register
        /// reads.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Same length and order as headerList. UpdateUnits rewrites its entries at each checkbox's
        /// ColumnNumber to the base caption plus a unit suffix, and ucData uses it as column
        /// headers.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        /// <summary>
        /// Localized captions in grid column order: "Id" at index 0, the date at index 1, then one
        /// entry per register checkbox.
        /// </summary>
        private List<string> headerList = new List<string>();

        /// <summary>
        /// Parallel lists built by SaveRegisters: index k in all three describes the same checked
        /// register, and ReadSetOfMonths passes them to ReadMonthRegister index by index.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Polls every 500 ms on the UI thread for the flags the reader thread sets. It exists only
        /// while a read is in progress: created once, started by btnRead_Click and stopped when
        /// blnFinishedReading is seen.
        /// </summary>
        private DispatcherTimer updateTimer = null;
        /// <summary>
        /// Runs ReadData. btnRead_Click starts a new one only when none exists or the last one has
        /// stopped.
        /// </summary>
        private Thread backgroundThread = null;


        /// <summary>
        /// Flags and counter written by ReadData on the reader thread and consumed by
        /// updateTimer_Tick. updatedCount is the number of rows in Registers_Temp after the latest
        /// batch, and UpdateData copies rows up to that index.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        private int updatedCount = 0;

        public FrmMonthLogger()
        {
            // The months combos must be filled by SetCmbMonths (via UserControl_Loaded) before
            // saved settings are restored into them. LocalizeMe then builds the header lists that
            // every later grid update relies on.
            InitializeComponent();

            imgReading.Visibility = System.Windows.Visibility.Hidden;

            UserControl_Loaded();

            LocalizeMe();

        }

        /// <summary>
        /// Sets control captions and builds headerList in the same order the grid columns appear,
        /// then copies it into headerListWithUnits as the starting headers before any units are
        /// known.
        /// </summary>
        public void LocalizeMe()
        {
            cmbFrom.ToolTip = Language.Default.From;
            cmbTo.ToolTip = Language.Default.To;
            btnRead.Content = Language.Default.Read;
            btnSelectAll.Content = Language.Default.SelectAll;
            btnSelectNone.Content = Language.Default.SelectNone;
            btnSave.Content = Language.Default.Save_;
            btnLoad.Content = Language.Default.Load; ;

            // Id and Date take indexes 0 and 1, so the first register caption sits at index 2.
            // UpdateUnits indexes these lists by each checkbox's ColumnNumber, so this order has
            // to match those numbers.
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
            rcbINFO.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);

            rcbMaxFlow1DateMdr.Caption = Language.Default.Flow1MaxDate;
            headerList.Add(Language.Default.Flow1MaxDate);

            rcbMaxFlow1Mdr.Caption = Language.Default.Flow1Max;
            headerList.Add(Language.Default.Flow1Max);

            rcbMinFlow1DateMdr.Caption = Language.Default.Flow1MinDate;
            headerList.Add(Language.Default.Flow1MinDate);

            rcbMinFlow1Mdr.Caption = Language.Default.Flow1Min;
            headerList.Add(Language.Default.Flow1Min);

            rcbMaxEff1DateMdr.Caption = Language.Default.Power1MaxDate;
            headerList.Add(Language.Default.Power1MaxDate);

            rcbMaxEff1Mdr.Caption = Language.Default.Power1Max;
            headerList.Add(Language.Default.Power1Max);

            rcbMinEff1DateMdr.Caption = Language.Default.Power1MinDate;
            headerList.Add(Language.Default.Power1MinDate);

            rcbMinEff1Mdr.Caption = Language.Default.Power1Min;
            headerList.Add(Language.Default.Power1Min);

            // A separate copy keeps the plain captions in headerList, so UpdateUnits can rebuild
            // each header as caption plus unit without units piling up on repeated calls.
            foreach (var item in headerList)
            {
                headerListWithUnits.Add(item);
            }
        }

        /// <summary>
        /// Called directly from the constructor rather than as an event handler. It fills the month
        /// lists, then restores the stored checkbox and combo state from Settings.MC801CmbMonths.
        /// </summary>
        private void UserControl_Loaded()
        {
            SetCmbMonths();

            clsCommon.RestoreCmbSettings(Settings.Default.MC801CmbMonths, wrapPanel);
        }

        /// <summary>
        /// Writes the current checkbox and combo state back to Settings and saves it. btnRead_Click
        /// also calls it, so the selection is stored on every read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Settings.Default.MC801CmbMonths = clsCommon.GetCmbSettings(wrapPanel);
            Settings.Default.Save();
        }

        /// <summary>
        /// Builds 24 items, one per past month. The value is i as a string and the description is
        /// that month's name plus its year, so i = 1 shows last month's name and year. Both combos
        /// share the same list instance.
        /// </summary>
        public void SetCmbMonths()
        {
            var monthOptions = new List<clsCmbItems>();
            for (int i = 1; i <= 24; i++)
            {
                DateTime previous_Month = DateTime.Today.AddMonths(-i);

                monthOptions.Add(new clsCmbItems(i.ToString(), previous_Month.ToString("MMMM") + " " + previous_Month.Year));
            }

            cmbFrom.ItemsSource = monthOptions;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";

            cmbTo.ItemsSource = monthOptions;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Passes straight through to the shared clsMain progress bar value. ReadData sets it from
        /// the reader thread.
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

        /// <summary>
        /// Passes through to clsMain's progress bar maximum. ReadData sets it to the number of
        /// months requested.
        /// </summary>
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
        /// Validates the selection, offers to save unsaved data, resets the data sets, records
        /// which registers are checked and binds the empty grid. It then starts ReadData on a
        /// background thread. The timer is started first so that it picks up the flags the reader
        /// sets.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                var x = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                x.ShowDialog();
                return;
            }

            // Returns silently, without a message, when either month combo has no selection.
            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                return;

            /* See if the user wishes to save current data */
            if (btnSave.IsEnabled)
            {
                // An enabled Save button means there is unsaved data. It is disabled here so the
                // prompt is not repeated. On "Yes" the data is saved before InitializeData
                // discards m_MLDS.
                btnSave.IsEnabled = false;
                FrmMessageBox ms = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                if (ms.ShowDialog() == true)
                {
                    btnSave_Click(null, null);
                }
            }

            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += updateTimer_Tick;
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }

            updateTimer.Start();

            Cursor = System.Windows.Input.Cursors.Wait;

            month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
            month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());

            // The range is read from the smaller offset upward, for example From = 5 and To = 2
            // becomes month1 = 2, month2 = 5.
            if (month1 > month2)
            {
                var temp = month2;
                month2 = month1;
                month1 = temp;
            }

            /* Initialize */
            InitializeData();

            /* Save the registers' names in the arrayList to be used later */
            SaveRegisters();

            // Binds the grid to the new, still empty tables so that old rows disappear right away.
            UpdateUCData();

            if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                backgroundThread = new Thread(new ThreadStart(ReadData));
                // The thread is STA because ReadData and ReadSetOfMonths can create and show
                // FrmMessageBox dialogs from it.
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }

            UserControl_Unloaded(null, null);

            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Runs on the UI thread. It copies any new rows into the grid, and when the reader has
        /// finished it restores the buttons, hides the reading image and resets the progress bar.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                // Runs before the finish handling below, so the last batch, flagged together with
                // blnFinishedReading, is still copied before the timer stops.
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

            // Set only at the normal end of ReadData, so Save is not enabled after a connection
            // loss or a failed customer-number read.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies the rows from index nData_Fetched up to updatedCount from Registers_Temp into
        /// m_MLDS.Register. For example, with 16 rows shown and updatedCount 24, rows 16 to 23 are
        /// added.
        /// </summary>
        private void UpdateData()
        {
            int nData_Fetched = m_MLDS.Register.Count;

            if (updatedCount > nData_Fetched)
            {
                // Before the first rows are copied, headers are rebuilt with units, because
                // ReadMonthRegister has stored unit codes in RegisterUnit by then.
                if (nData_Fetched == 0)
                {
                    lock (registersLock)
                        UpdateUnits();
                }

                lock (registersLock)
                for (int i = nData_Fetched; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        MonthLogDataSet.RegisterRow row = m_MLDS.Register.NewRegisterRow();

                        row.ItemArray = Registers_Temp[i].ItemArray;
                        // The copied INFO value is replaced by its text form through
                        // clsUtils.InfoCodeToString.
                        row.INFO = clsUtils.InfoCodeToString(row.INFO);

                        m_MLDS.Register.AddRegisterRow(row);
                        // After the first row is added the grid is rebound, so headers and column
                        // visibility reflect the units and register selection.
                        if (m_MLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }

                ucData.CustomerNo = m_MLDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Resets both tables and adds the single RegisterUnit row that ReadMonthRegister and
        /// UpdateUnits address as RegisterUnit[0]. Buttons are disabled until updateTimer_Tick sees
        /// the read finish.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();
            MonthLogDataSet.RegisterUnitRow regUnitRow = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            m_MLDS.RegisterUnit.AddRegisterUnitRow(regUnitRow);

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            imgReading.Visibility = System.Windows.Visibility.Visible;

            Progress = 0;
        }

        /// <summary>
        /// Creates the one RegisterInUse row, which has a boolean column per register named by
        /// RegisterName1 and is set true when that checkbox is checked. The checked registers are
        /// also recorded, in wrapPanel order, in the three parallel lists.
        /// </summary>
        private void SaveRegisters()
        {
            /* Find checked Register buttons */
            MonthLogDataSet.RegisterInUseRow regInUseRow = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(regInUseRow);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            foreach (var item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)item).Checked)
                        {	/* if checked then add to arraylist */
                            listRegisterName1.Add(((UCRegisterCheckBox)item).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)item).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)item).RegisterType);
                            
                            regInUseRow[((UCRegisterCheckBox)item).RegisterName1] = true;
                        } 
                        else
                        {
                            regInUseRow[((UCRegisterCheckBox)item).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds ucData to the current data set and header list and asks it to refresh column
        /// visibility and headers, which are driven by the RegisterInUse row.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_MLDS.Register.AsDataView();
            ucData.ItemsSelection = m_MLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_MLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "MMMM yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each register checkbox, sets the header at its ColumnNumber to the plain caption
        /// plus the unit text for the unit code stored in RegisterUnit[0]. Any exception, such as a
        /// register whose unit column was never filled and so cannot be cast to byte, is swallowed
        /// and that header is left unchanged.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)item).ColumnNumber;
                            string name1 = ((UCRegisterCheckBox)item).RegisterName1;

                            headerListWithUnits[columnNumber]
                                = headerList[columnNumber] + " "
                                + clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][name1]);
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread and copies the month range before looping. It reads the
        /// customer number first, then reads months in batches of at most 16, publishing
        /// updatedCount and UpdateDataGrid after each batch for the timer to pick up.
        /// </summary>
        private void ReadData()
        {
            var startMonth = this.month1;
            var endMonth = this.month2;

            /* Initialize progress bar */
            bConnectionLost = false;
            Progress = 0;

            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                var x = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                x.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // For months 1 to 24, totalMonth is 24. The first batch reads 1 to 16 and progress
            // becomes 17 - 1 = 16. The second reads 17 to 24, lastFoundMonth equals endMonth and
            // the loop ends.
            int totalMonth = endMonth - startMonth + 1;          /// progress bar
            int startProgressBar = startMonth;						// progress bar    
            ProgressMax = totalMonth;								// progress bar  

            ushort lastFoundMonth = 0;
            bool bDone = false;
            bool dataFoundIn_PreviousRead = false;
            while (bDone == false && !bConnectionLost)
            {
                ReadSetOfMonths(startMonth, endMonth, ref lastFoundMonth, ref bDone, dataFoundIn_PreviousRead);

                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // The loop ends when a batch hits an empty month or no data (bDone), or when it
                // reaches endMonth. Otherwise the next batch starts just after the last month
                // found.
                if (bDone == true || endMonth == lastFoundMonth)
                {
                    blnFinishedReading = true;
                    bDone = true;
                } 
                else
                {
                    startMonth = lastFoundMonth;
                    startMonth++;
                }

                try
                {
                    // If setting the progress throws, the bar is set to its maximum instead.
                    Progress = startMonth - startProgressBar;
                }
                catch
                {
                    Progress = ProgressMax;
                }
                // From the second batch on, ReadSetOfMonths no longer shows the "no data" message
                // when a batch comes back empty.
                dataFoundIn_PreviousRead = true;

                if (bConnectionLost)
                {
                    var x = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    x.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }

            blnEnableSaveButton = true;

            blnFinishedReading = true;
        }

        /// <summary>
        /// bConnectionLost becomes true when clsMain.ReadCustomerNo reports failure. Whatever
        /// customerNo it returned is still stored in the data set.
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string customerNo;

            bConnectionLost = !clsMain.ReadCustomerNo(out customerNo);

            m_MLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// The first request, for register id 1003, returns one value per month, and each value is
        /// turned into that month's row date. Then each checked register is read over the same
        /// months and written into those rows by position.
        /// </summary>
        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth, ref ushort lastFoundMonth, 
                                     ref bool bDone, bool dataFoundInPreviousRead)
        {
            // The batch covers at most 16 months, for example fromMonth 17 and endMonth 24 gives
            // 8.
            byte numberOfMonth = (byte)Math.Min(16, endMonth - fromMonth + 1);

            List<double> results = new List<double>();
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>();
            string strErrorMessage = "";
            byte iUnit = 0;
            MonthLogDataSet.RegisterRow registerRow;

            bool ret = clsMain.GetHistMonthData(1003, fromMonth, numberOfMonth, results, out iUnit, out strErrorMessage);

            /* Just in case it retrieves only a few months worth of data. It will usually retrieve 16 months at a time */
            numberOfMonth = (byte)results.Count;

            /* This in case this method finds some data before it times out the communication */
            lastFoundMonth = fromMonth;
            lastFoundMonth += (ushort)(results.Count - 1);
            if (results.Count == 0)
                bDone = true;

            if (ret)
            {
                for (int i = 0; i < numberOfMonth; i++)
                {
                    double d = results[i];
                    if (d != 0.0F)
                    {
                        // Each value is decoded as a packed number: year = 2000 + d / 10000, month
                        // = (d % 10000) / 100 and day = d % 100.
                        int iYear = 2000 + (Convert.ToInt32(d) / 10000);
                        int iMonth = ((Convert.ToInt32(d) % 10000) / 100);
                        int iDay = Convert.ToInt32(d) % 100;
                        DateTime date = new DateTime(iYear, iMonth, iDay);

                        lock (registersLock)
                        {
                            registerRow = Registers_Temp.NewRegisterRow();
                            // Id is the month offset, the same number shown in the combos, for
                            // example fromMonth 17 with i = 2 gives 19.
                            registerRow.Id = fromMonth + i;
                            registerRow.Date = date;
                            Registers_Temp.AddRegisterRow(registerRow);
                        }
                        // rowArray[i] corresponds to result index i, and ReadMonthRegister relies
                        // on this to place each register value in the right month.
                        rowArray.Add(registerRow);
                    }
                    else
                    {
                        // A zero value marks the first month with no data. Setting numberOfMonth
                        // to i ends the loop, because its condition re-reads numberOfMonth, and
                        // limits the register reads to the months before it.
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += (ushort)i;

                        numberOfMonth = (byte)i;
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
                    /* Take a snapshot of selected registers for each selected month */
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        // After one register read fails, the remaining registers in this batch are
                        // skipped.
                        if (bConnectionLost == false)
                            ReadMonthRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromMonth, numberOfMonth);
                    }
                }
                else
                {
                    // The "no data" message appears only if the first batch finds nothing, not
                    // when a later batch runs out.
                    if (!dataFoundInPreviousRead)
                    {
                        var x = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedMonths);
                        x.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one register over the same months as the date read. It stores the unit code in
        /// that register's RegisterUnit column, then writes each converted value into the row at
        /// the same index in rowArray.
        /// </summary>
        private void ReadMonthRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte iUnit = 0;
            string strErrorMessage = "";

            List<double> results = new List<double>();
            bool ret = clsMain.GetHistMonthData(RegisterId, fromMonth, (byte)numberOfMonth, results, out iUnit, out strErrorMessage);

            if (ret == true)
            {
                if (results.Count > 0)
                {
                    lock (registersLock)
                        m_MLDS.RegisterUnit[0][RegisterName1] = iUnit;

                    // A byte counter is used, which is enough because a batch holds at most 16
                    // months.
                    for (byte i = 0; i < results.Count; i++)
                    {
                        var registerRow = rowArray[i];

                        decimal value = ((decimal)results[i]);

                        lock (registersLock)
                            registerRow[RegisterName1] = clsUtils.GetRegisterValue(value, iUnit, RegisterType);
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }

        /// <summary>
        /// Delegates to clsCommon to check whether any register checkbox in wrapPanel is checked.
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
        /// Passes the current data set, data directory, Save button, row count, a display title and
        /// a file name prefix built from the meter's short name to clsCommon.SaveData.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }

        /// <summary>
        /// When clsCommon.LoadData reports success, the loaded data set is prepared for display:
        /// headers are rebuilt with units from its RegisterUnit row, INFO codes are converted to
        /// text and the grid is rebound.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            };
        }

        /// <summary>
        /// Converts the INFO field of every loaded row through clsUtils.InfoCodeToString. A row
        /// whose conversion throws is left as it was.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (var item in m_MLDS.Register)
            {
                try
                {
                    item.INFO = clsUtils.InfoCodeToString(item.INFO);
                }
                catch
                { }
            }
        }
    }
}
