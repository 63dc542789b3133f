/*
 * Reads monthly logged register values from a meter into a grid, for a user-chosen range of past
 * months and set of register checkboxes. A read click resets the data set, records the checked
 * registers, and starts a background thread. That thread requests dates in chunks of at most 16
 * months, then each checked register for those dates, writing rows into a staging table under a
 * shared lock. A 500 ms dispatcher timer on the UI thread copies completed rows into the displayed
 * data set, adds units to the headers and restores the buttons when the thread's finished flag is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LogView.Templates;
using LogView.Common;
using LogView.Common.Language;
using LogView.Properties;

namespace LogView.MC601
{
    /// <summary>
    /// Interaction logic for FrmMonthLogger.xaml
    /// </summary>
    public partial class FrmMonthLogger : UserControl
    {
        /// <summary>
        /// Staging table filled by the background read thread. Its rows are only touched under
        /// tempLock and are copied by index into m_MLDS.Register, so both tables must keep the same
        /// row order.
        /// </summary>
        private MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        /// <summary>
        /// Data set shown in the grid and used by save and load. InitializeData replaces it on
        /// every read, and its RegisterUnit and RegisterInUse tables each hold one row with a
        /// column per register name.
        /// </summary>
        private MonthLogDataSet m_MLDS = new MonthLogDataSet();
        /// <summary>
        /// Range of months back from today, as chosen in the combo boxes. btnRead_Click swaps them
        /// so month1 &lt;= month2, and ReadData copies both before it starts.
        /// </summary>
        private ushort month1;
        private ushort month2;
        /// <summary>
        /// Parallel lists built by SaveRegisters: entry i of each list describes the same checked
        /// register, in wrapPanel order.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;
        /// <summary>
        /// Set when a meter call fails. Once it is true, ReadSetOfMonths and ReadMonthRegister
        /// issue no further calls.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Grid headers. headerListWithUnits starts as a copy of headerList, and UpdateUnits
        /// rewrites its entries by column number as base header plus unit text.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        /// <summary>
        /// Flags raised by the background thread and cleared by updateTimer_Tick, which is the only
        /// place the UI reacts to them.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Number of Registers_Temp rows whose register values are complete. It is set after each
        /// chunk, so UpdateData never copies a row still being filled.
        /// </summary>
        private int updatedCount = 0;
        /// <summary>
        /// Guards Registers_Temp and m_MLDS.RegisterUnit, which the read thread and UpdateData both
        /// use.
        /// </summary>
        private readonly object tempLock = new object();

        /// <summary>
        /// Constructor.
        /// </summary>
        public FrmMonthLogger(FrmSelectTask.MC601MeterType mc601MeterType)
        {
            InitializeComponent();
            // The hour counter register is only offered for the MC601plus meter type.
            if (mc601MeterType == FrmSelectTask.MC601MeterType.MC601plus)
            {
                rcbHour.Visibility = Visibility.Visible;
            }
            else
            {
                rcbHour.Visibility = Visibility.Collapsed;
            }
            imgReading.Visibility = Visibility.Hidden;
            // Called directly rather than from a Loaded event, so the month lists and saved
            // checkbox choices exist before LocalizeMe runs.
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets the captions and appends every header to headerList in grid column order, Id and
        /// Date first. Each call appends another full set; the constructor calls it once.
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

            rcbE1.Caption = Language.Default.E1;  // Register name
            headerList.Add(Language.Default.E1);  // header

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

            // Units are not known until data is read, so the unit-less headers are copied in as
            // entries for UpdateUnits to overwrite.
            foreach (string header in headerList) headerListWithUnits.Add(header);
        }

        private void UserControl_Loaded()
        {
            SetCmbMonths();

            // Restores which register checkboxes were checked from the saved setting.
            clsCommon.RestoreCmbSettings(Settings.Default.MC601CmbMonths, wrapPanel);
        }

        /// <summary>
        /// Save setting when user control is closed.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Persists the current checkbox selection. btnRead_Click also calls this, so the
            // selection is kept at every read.
            Settings.Default.MC601CmbMonths = clsCommon.GetCmbSettings(wrapPanel);
            Settings.Default.Save();
        }

        /// <summary>
        /// Set the months in the comboboxes
        /// </summary>
        public void SetCmbMonths()
        {
            List<clsCmbItems> list = new List<clsCmbItems>();

            // Value i means i months before today, so value 1 is the previous month and 24 the
            // oldest offered. These numbers are sent to the meter as month indexes.
            for (int i = 1; i <= 24; i++)
            {
                DateTime d = DateTime.Today.AddMonths(-i);
                list.Add(new clsCmbItems(i.ToString(), d.ToString("MMMM") + " " + d.Year));
            }

            cmbFrom.ItemsSource = list;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";

            // Both combo boxes share one list instance.
            cmbTo.ItemsSource = list;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Forwards to the progress bar held by the clsMain singleton; the read thread also sets
        /// it.
        /// </summary>
        private int Progress
        {
            get
            {
                return ((clsMain.Instance()).ProgressBar);
            }
            set
            {
                (clsMain.Instance()).ProgressBar = value;
            }
        }

        private int ProgressMax
        {
            get
            {
                return ((clsMain.Instance()).ProgressBarMax);
            }
            set
            {
                (clsMain.Instance()).ProgressBarMax = value;
            }
        }

        /// <summary>
        /// Start reading the data from the meter
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox dlg = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                dlg.ShowDialog();
            }
            else
            {
                if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                    return;

                // ask to save if there is unsaved data 
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox dlg = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (dlg.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }
                // timer to update data in DataGrid
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += updateTimer_Tick;
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500); // update every 0.5 seconds
                }
                updateTimer.Start();
                Cursor = Cursors.Wait;
                month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
                month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());

                // Example: From value 5 and To value 2 become month1 = 2 and month2 = 5, so
                // reading always runs from the more recent index upward.
                if (month1 > month2)
                {
                    ushort tempMonth = month1;
                    month1 = month2;
                    month2 = tempMonth;
                }


                // Order matters here. InitializeData creates the new data set, SaveRegisters adds
                // its RegisterInUse row and the register lists ReadData needs, and UpdateUCData
                // binds the grid to the new, empty tables.
                InitializeData();
                SaveRegisters();
                UpdateUCData();


                // read data in a background thread, so the UI is available during the read
                if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    backgroundThread = new Thread(new ThreadStart(ReadData));
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                UserControl_Unloaded(null, null); // save settings in app config
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Update data in DataGrid
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // When the finished flag is set, UpdateData runs once more, so the last rows are
            // copied before the timer stops.
            if (UpdateDataGrid || blnFinishedReading) // update Data if there is new data or when there is no new data and we finished reading
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            // Reading has ended: stop polling, re-enable the buttons disabled by InitializeData,
            // hide the busy image and reset the progress bar.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }
            // Save is enabled only after a read that ran to its end; the connection-lost paths of
            // ReadData return without setting this flag.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }


        /// <summary>
        /// Update data in DataGrid
        /// </summary>
        private void UpdateData()
        {
            // Rows already shown. Rows from this index up to updatedCount - 1 are new in
            // Registers_Temp.
            int count = m_MLDS.Register.Count;
            // The lock covers the whole if statement, including UpdateUnits, which reads
            // RegisterUnit values written by the read thread.
            lock (tempLock)
            if (updatedCount > count)
            {
                // Before the first batch is shown, units are filled into the headers, since
                // RegisterUnit was set while that batch was read.
                if (count == 0)
                {
                    UpdateUnits();
                }
                for (int i = count; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        // cannot move rows between DataTables, so we must create a new Row and copy the items value
                        MonthLogDataSet.RegisterRow Row = m_MLDS.Register.NewRegisterRow();
                        // Copying ItemArray transfers every column value from the staging row;
                        // index i matches between the two tables.
                        Row.ItemArray = Registers_Temp[i].ItemArray;
                        //translate info code to text
                        Row.INFO = clsUtils.InfoCodeToString(Row.INFO);
                        m_MLDS.Register.AddRegisterRow(Row);
                        // Rebinding after the first row lets the grid refresh its visibility and
                        // headers, with units now included.
                        if (m_MLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                // The customer number read at the start of ReadData is pushed to the display on
                // every batch.
                ucData.CustomerNo = m_MLDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Initilaize internal data sets.
        /// </summary>
        private void InitializeData()
        {
            // Fresh tables for each read. RegisterUnit gets its single row here, which
            // ReadMonthRegister and UpdateUnits address as RegisterUnit[0].
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();
            MonthLogDataSet.RegisterUnitRow Row = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            m_MLDS.RegisterUnit.AddRegisterUnitRow(Row);
            // These buttons stay disabled until updateTimer_Tick sees the finished flag.
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }


        /// <summary>
        /// Save the registers to m_MLDS.RegisterInUse  and  listRegisterId, listRegisterType
        /// </summary>
        private void SaveRegisters()
        {
            // One RegisterInUse row records true or false for every checkbox under its
            // RegisterName1. UpdateUCData passes it to the grid as ItemsSelection.
            MonthLogDataSet.RegisterInUseRow Row = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(Row);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            // Children of wrapPanel that are not register checkboxes are skipped; list order
            // follows the panel's child order.
            foreach (var v in wrapPanel.Children)
            {
                if (v != null)
                {
                    if (v is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)v).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)v).RegisterName1);
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)v).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)v).RegisterType);
                            Row[((UCRegisterCheckBox)v).RegisterName1] = true;
                        }
                        else
                        {
                            Row[((UCRegisterCheckBox)v).RegisterName1] = false;
                        }
                    }
                }
            }
        }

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
        /// Update units for selected registers
        /// </summary>
        private void UpdateUnits()
        {
            // Each checkbox's ColumnNumber indexes both header lists, and its RegisterName1 names
            // the RegisterUnit column holding the unit code stored by ReadMonthRegister.
            foreach (var v in wrapPanel.Children)
            {
                if (v != null)
                {
                    if (v is UCRegisterCheckBox)
                    {
                        // Any exception from the lookup, the byte cast or the header index is
                        // ignored, and that header stays as it was.
                        try
                        {
                            int ColumnNumber = ((UCRegisterCheckBox)v).ColumnNumber;
                            string RegisterName = ((UCRegisterCheckBox)v).RegisterName1;
                            headerListWithUnits[ColumnNumber] = headerList[ColumnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][RegisterName]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Read the data from the selected months.
        /// </summary>
        private void ReadData()
        {
            // Runs on the background thread. The local copies advance with each chunk, while first
            // keeps the starting index for the progress value.
            ushort fromMonth = month1;
            ushort toMonth = month2;
            bConnectionLost = false;
            Progress = 0;

            // A failed customer number read ends the read with an error before any month is
            // requested.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox dlg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                dlg.ShowDialog();
                // Setting the finished flag lets updateTimer_Tick stop the timer and re-enable the
                // UI; Save stays disabled.
                blnFinishedReading = true;
                return;
            }

            // Example: month1 = 1 and month2 = 24 give a total of 24. The first pass asks for 16
            // months; if all are found, lastFoundMonth is 16. The next pass starts at 17 and asks
            // for 8, and ends with lastFoundMonth 24 equal to toMonth, so the loop stops.
            int total = (toMonth - fromMonth + 1);
            int first = fromMonth;
            ProgressMax = total;
            ushort lastFoundMonth = 0;
            bool done = false;
            bool DataFoundInPreviousRead = false;
            while (!done && !bConnectionLost)
            {
                //Call the read function
                ReadSetOfMonths(fromMonth, toMonth, ref lastFoundMonth, ref done, DataFoundInPreviousRead);
                // Published only after ReadSetOfMonths has filled every checked register for this
                // chunk, so UpdateData copies only complete rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // get ready for the next read
                if (done || toMonth == lastFoundMonth)
                {
                    blnFinishedReading = true;
                    done = true;
                }
                else
                {
                    //Set the first month to the last month found.
                    fromMonth = lastFoundMonth;
                    fromMonth++;
                }

                // update progress bar
                try
                {
                    // Progress counts the months passed since the start; if the setter throws, the
                    // catch sets the maximum instead.
                    Progress = fromMonth - first;
                }
                catch { Progress = ProgressMax; }


                if (bConnectionLost)
                {
                    FrmMessageBox dlg = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter, Language.Default.Error);
                    dlg.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
                // This is true after the first pass whether or not rows were found, so the no-data
                // message can only appear on the first pass.
                DataFoundInPreviousRead = true;
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// Read the .Customer No from the meter
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            // The ref parameter is the bConnectionLost field passed by ReadData. It becomes true
            // when clsMain reports a failed read, and the customer number is stored either way.
            string customerNo;
            bConnectionLost = !clsMain.ReadCustomerNo(out customerNo);
            m_MLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// Call the clsMain method which communicates with the meter
        /// </summary>
        /// <param name="fromMonth">First month</param>
        /// <param name="endMonth">Last month</param>
        /// <param name="lastFoundMonth">Last month where data were found</param>
        /// <param name="bDone">Done with the reading process?</param>
        /// <param name="dataFoundInPreviousRead">True - Data were found in previous read.</param>
        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth, ref ushort lastFoundMonth, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // At most 16 months per request. Example: fromMonth 17 and endMonth 24 give 8.
            byte numberOfMonths = (byte)Math.Min(16, endMonth - fromMonth + 1);
            List<double> date;
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>(numberOfMonths);
            string message;
            byte unitCode;
            // The dates for the chunk are fetched first with id 1003, and each nonzero value is
            // decoded below as a packed date.
            bool result = clsMain.GetHistMonthData(1003, fromMonth, numberOfMonths, out date, out unitCode, out message);
            // From here numberOfMonths is the count actually returned, and lastFoundMonth assumes
            // all of them hold data until a zero date says otherwise. An empty list ends the whole
            // read.
            numberOfMonths = (byte)date.Count; // number of months/dates found
            lastFoundMonth = fromMonth;
            lastFoundMonth += (ushort)(date.Count - 1);
            if (date.Count == 0)
                bDone = true;

            if (result)
            {
                for (int i = 0; i < numberOfMonths; i++)
                {
                    double d = date[i];
                    if (d != 0) // if there are data
                    {
                        // The value is taken as YYMMDD: the quotient by 10000, plus 2000, is the
                        // year, the middle two digits are the month and the last two are the day.
                        int year = 2000 + Convert.ToInt32(d) / 10000;
                        int month = (Convert.ToInt32(d) % 10000) / 100;
                        int day = Convert.ToInt32(d) % 100;
                        DateTime dt = new DateTime(year, month, day);
                        // Rows are added under the lock because UpdateData reads Registers_Temp
                        // from the UI thread. Id is the row's month index.
                        lock (tempLock)
                        {
                            MonthLogDataSet.RegisterRow Row = Registers_Temp.NewRegisterRow();
                            Row.Id = fromMonth + i;
                            Row.Date = dt;
                            Registers_Temp.AddRegisterRow(Row);
                            rowArray.Add(Row);
                        }
                    }
                    else
                    {
                        // A zero date means there is no data from this month on. lastFoundMonth
                        // becomes this month's index, the count is cut to i so the loop ends, and
                        // reading finishes.
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += (ushort)i;

                        numberOfMonths = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // A failed date request is treated as a lost connection, and ReadData then shows
                // the error.
                bConnectionLost = true;
            }

            // go though the selected ucRegisterCheckbox and read the appropiat registers
            if (!bConnectionLost)
            {
                // Each register is read with its own request over the same months, in
                // SaveRegisters order, stopping at the first failure.
                if (rowArray.Count > 0)
                {
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost) ReadMonthRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromMonth, numberOfMonths);
                    }
                }
                else // no data!
                {
                    // Only the first pass reports missing data; later empty passes end silently.
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox dlg = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedMonths);
                        dlg.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Read one register for the given months and store the values in the rows
        /// </summary>
        private void ReadMonthRegister(UInt16 RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte unitCode;
            string message;
            List<double> regmonths;

            // Requests this register for the same months as the date rows, using the count trimmed
            // at the first zero date.
            bool result = clsMain.GetHistMonthData(RegisterId, fromMonth, (byte)numberOfMonth, out regmonths, out unitCode, out message);
            if (result)
            {
                // The lock covers the unit write and all row writes. Value i goes into
                // rowArray[i], which is the row for month fromMonth + i.
                lock (tempLock)
                if (regmonths.Count > 0)
                {
                    // The unit code from the latest request is kept for each register in the
                    // single RegisterUnit row.
                    m_MLDS.RegisterUnit[0][RegisterName1] = unitCode;
                    for (byte i = 0; i < regmonths.Count; i++)
                    {
                        MonthLogDataSet.RegisterRow Row = rowArray[i];
                        decimal data = (decimal)regmonths[i];
                        // clsUtils.GetRegisterValue turns the raw value into the stored value,
                        // using the unit code and register type.
                        Row[RegisterName1] = clsUtils.GetRegisterValue(data, unitCode, RegisterType);
                    }
                }
            }
            else
            {
                // Sets the field, which stops the remaining register reads in ReadSetOfMonths and
                // ends ReadData.
                bConnectionLost = true;
            }
        }

        #region UI - Check boxes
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
        #endregion UI - Check boxes

        #region UI - Save load
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

            // Passes the data set, its row count, the file title and the file name prefix to the
            // common save helper, which also receives btnSave.
            clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // On a successful load the display is rebuilt: units come from the loaded RegisterUnit
            // row, INFO codes are translated to text, then the grid is rebound.
            if (clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }
        private void UpdateLanguage()
        {
            // Each loaded row's INFO goes through InfoCodeToString, as UpdateData does for rows
            // that were read; a row that throws keeps its value.
            foreach (MonthLogDataSet.RegisterRow Row in m_MLDS.Register)
            {
                try // translate at loaded data 
                {
                    Row.INFO = clsUtils.InfoCodeToString(Row.INFO);
                }
                catch { }
            }
        }
        #endregion UI - Save load
    }
}
