/*
 * Reads a range of monthly history records from a meter, and from the gateway for registers whose
 * name starts with "gateway", on a background thread, and shows them in a data grid. The Read
 * button takes a month range from two combo boxes, resets the dataset, records which register
 * check boxes are ticked and starts ReadData on its own thread. ReadData fetches dates in batches
 * of up to 16 months into Registers_Temp, then fills each selected register column for that batch.
 * The worker hands results to the UI through Registers_Temp, updatedCount and a few flags. A
 * DispatcherTimer on the UI thread copies new rows into m_MLDS under registersTempLock and
 * re-enables the buttons once reading ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.READyGateway
{
    /// <summary>
    /// Interaction logic for frmMonthLogger.xaml
    /// </summary>
    public partial class FrmMonthLogger : UserControl
    {
        /// <summary>
        /// Rows built by the background thread. UpdateData copies them into m_MLDS on the UI
        /// thread, and both sides take registersTempLock while touching them.
        /// </summary>
        private MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        private readonly object registersTempLock = new object();
        /// <summary>
        /// Dataset bound to ucData and used by Save and Load; InitializeData replaces it at the
        /// start of every read.
        /// </summary>
        private MonthLogDataSet m_MLDS = new MonthLogDataSet();

        /// <summary>
        /// Month offsets taken from the combo values, where 1 is the month before today;
        /// btnRead_Click swaps them so month1 is never larger than month2.
        /// </summary>
        private ushort month1;
        private ushort month2;
        /// <summary>
        /// Set by the worker when the serial number or any history request fails, which ends the
        /// read loop.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Starts as a copy of headerList; UpdateUnits appends unit text to the entries at each
        /// check box's ColumnNumber.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>(); // with no units
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;

        /// <summary>
        /// Both flags are set by the worker thread and consumed and cleared by updateTimer_Tick on
        /// the UI thread.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;

        /// <summary>
        /// Set after each batch, so that the next timer tick copies rows up to updatedCount, the
        /// Registers_Temp row count at that moment.
        /// </summary>
        private bool UpdateDataGrid = false;
        int updatedCount = 0;

        /// <summary>
        /// Register names
        /// </summary>
        private List<string> listRegisterName1;

        /// <summary>
        /// Register IDs
        /// </summary>
        private List<ushort> listRegisterId;

        /// <summary>
        /// Register types
        /// </summary>
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FrmMonthLogger()
        {
            InitializeComponent();

            imgReading.Visibility = Visibility.Hidden;
            // Called directly instead of as a Loaded handler, so the combos are filled and saved
            // settings restored during construction.
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Builds headerList in grid column order (Id, Date, then one entry per register).
        /// UpdateUnits indexes it by each check box's ColumnNumber, so the order must match those
        /// numbers.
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
            rcbV1.Caption = Language.Default.V1; headerList.Add(Language.Default.V1);
            rcbV1R.Caption = Language.Default.V1Reverse; headerList.Add(Language.Default.V1Reverse);
            rcbMaxFlow1Month.Caption = Language.Default.Flow1Max; headerList.Add(Language.Default.Flow1Max);
            rcbHourCounter.Caption = Language.Default.HourCounter; headerList.Add(Language.Default.HourCounter);
            rcbInfo.Caption = Language.Default.Info; headerList.Add(Language.Default.Info);
            rcbGatewayTempAmbientAvgMonth.Caption = Language.Default.TempAmbientAvg + " (Gateway)"; headerList.Add(Language.Default.TempAmbientAvg + " (Gateway)");
            rcbGatewayTempAmbientMinMonth.Caption = Language.Default.TempAmbientMin + " (Gateway)"; headerList.Add(Language.Default.TempAmbientMin + " (Gateway)");
            rcbGatewayTempAmbientMaxMonth.Caption = Language.Default.TempAmbientMax + " (Gateway)"; headerList.Add(Language.Default.TempAmbientMax + " (Gateway)");
            foreach (string s in headerList)
            {
                headerListWithUnits.Add(s);
            }
        }

        #region User control

        private void UserControl_Loaded()
        {
            SetCmbMonths();
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.READyGatewayCmbMonths, wrapPanel);
        }

        /// <summary>
        /// Persists the settings read from wrapPanel. btnRead_Click also calls it directly after
        /// starting a read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.READyGatewayCmbMonths = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Offers the 36 previous months, each item's value being how many months back it lies: 1
        /// is last month and 12 is the same month a year earlier. Both combos share the same list
        /// instance.
        /// </summary>
        public void SetCmbMonths()
        {
            List<clsCmbItems> l = new List<clsCmbItems>();
            for (int i = 1; i <= 36; i++)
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

        #endregion

        #region Properties

        /// <summary>
        /// Forwards to the shared progress bar in clsMain; ReadData sets it from the worker thread
        /// as well.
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

        #endregion

        #region Read

        /// <summary>
        /// Validates the selection, prepares a fresh dataset and binds it, then starts ReadData and
        /// the timer that moves its results to the grid.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox m = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                m.ShowDialog();
            }
            else
            {
                // With either month unselected the click returns silently, after the register
                // check has already passed.
                if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                {
                    return;
                }

                //  Let the user save the data before he continues
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox f = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" +
                        Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (f.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                //  Timer for update during background read
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    // 5,000,000 ticks of 100 ns is a 0.5 second interval.
                    updateTimer.Interval = new TimeSpan(5000000);
                }
                updateTimer.Start();
                this.Cursor = Cursors.Wait;

                month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
                month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
                // Example: From = 5 and To = 2 give month1 = 2 and month2 = 5.
                if (month1 > month2) { ushort t = month1; month1 = month2; month2 = t; }

                // InitializeData must run first, because it creates the m_MLDS that SaveRegisters
                // adds its RegisterInUse row to and that UpdateUCData binds.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                // A new thread starts only when none exists or the previous one has stopped.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    backgroundThread = new Thread(ReadData);
                    // WPF windows such as the FrmMessageBox dialogs shown from ReadData need an
                    // STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs every 0.5 s on the UI thread. It copies new rows after each batch or at the end,
        /// and on finish stops itself, re-enables the buttons, hides the reading image and resets
        /// progress.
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
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies rows with index from the current grid row count up to updatedCount. Example:
        /// after a first batch of 16, rows 0 to 15 are copied; if the next batch brings
        /// updatedCount to 25, rows 16 to 24 follow. Each batch's register values are filled before
        /// updatedCount is raised, so copied rows are complete.
        /// </summary>
        private void UpdateData()
        {
            int oldRowCount = m_MLDS.Register.Count;
            if (updatedCount > oldRowCount)
            {
                lock (registersTempLock)
                {
                // Unit suffixes are computed once, when the first rows arrive and the worker has
                // already stored the units.
                if (oldRowCount == 0)
                {
                    UpdateUnits();
                }

                for (int i = oldRowCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        MonthLogDataSet.RegisterRow newRow = m_MLDS.Register.NewRegisterRow();
                        newRow.ItemArray = Registers_Temp[i].ItemArray;
                        // The Info column is converted through MAG8000Info on its way into the
                        // shown dataset.
                        newRow.Info = clsUtils.MAG8000Info(newRow.Info);
                        m_MLDS.Register.AddRegisterRow(newRow);
                        // The grid is rebound once, when the first row exists.
                        if (m_MLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                }
                ucData.SerialNo = m_MLDS.SerialNo.GetSerialNo();
            }
        }

        /// <summary>
        /// Replaces both tables and adds the single RegisterUnit row that ReadMonthRegister writes
        /// and UpdateUnits reads as RegisterUnit[0].
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();

            MonthLogDataSet.RegisterUnitRow newRegisterUntiRow = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            m_MLDS.RegisterUnit.AddRegisterUnitRow(newRegisterUntiRow);

            // The buttons stay disabled until updateTimer_Tick sees blnFinishedReading.
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Marks every register check box in the RegisterInUse row, in the column named by its
        /// RegisterName1, as ticked or not. It also fills three parallel lists (name, id and type
        /// at the same index) for the ticked ones, which ReadSetOfMonths walks for each batch.
        /// </summary>
        private void SaveRegisters()
        {
            //  Save seleted registers
            MonthLogDataSet.RegisterInUseRow RegisterInUseRow = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(RegisterInUseRow);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();
            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)o).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)o).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)o).RegisterType);

                            RegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            RegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds ucData to the current dataset's views and headers and sets the month-style date
        /// format.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_MLDS.Register.AsDataView();
            ucData.ItemsSelection = m_MLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_MLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "MMMM yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Rebuilds each register header as its base text plus the unit text derived from the
        /// stored unit byte. Any exception, for example for a column without a stored unit, is
        /// swallowed and leaves that header unchanged.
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
                            int ColumnNumber = ((UCRegisterCheckBox)o).ColumnNumber;
                            string key = ((UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[ColumnNumber] = headerList[ColumnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][key]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Worker thread body. It reads the serial number, then calls ReadSetOfMonths repeatedly,
        /// moving startMonth past the last month found, until a batch reaches the range end,
        /// returns no further month, or a request fails.
        /// </summary>
        private void ReadData()
        {
            // Working copies, so advancing startMonth does not change the fields.
            ushort startMonth = month1;
            ushort endMonth = month2;

            ushort lastFoundMonth = 0;

            bConnectionLost = false;
            Progress = 0;

            // A failure here ends the read at once, with the dialog shown from this thread.
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox fSerial = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter,
                    Language.Default.Error);
                fSerial.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            //  Compute progress bar max value
            int monthsCount = endMonth - startMonth + 1;
            int tempProgress = startMonth;
            ProgressMax = monthsCount;

            bool bDone = false, dataFoundInPreviousRead = false;
            while (!(bDone || bConnectionLost))
            {
                //  Call function that reads data
                ReadSetOfMonths(startMonth, endMonth, ref lastFoundMonth, ref bDone, dataFoundInPreviousRead);
                // Later passes pass true, so the "no data" message only appears when the first
                // pass finds nothing.
                dataFoundInPreviousRead = true;
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // Example with range 1 to 30: the first batch finds 16 months, so lastFoundMonth
                // is 16 and the next start is 17. The second finds 14, so lastFoundMonth is 30,
                // which equals the end, and the loop stops. A batch returning one value or none
                // also leaves lastFoundMonth equal to startMonth and stops.
                if ((startMonth == lastFoundMonth) || (endMonth == lastFoundMonth))
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    startMonth = lastFoundMonth;
                    startMonth++;
                }

                // If setting the progress throws, the bar is set to its maximum instead.
                try
                {
                    Progress = startMonth - tempProgress;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                //  Bad communication
                if (bConnectionLost)
                {
                    FrmMessageBox f = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter,
                        Language.Default.Error);
                    f.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }

            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// The parameter is passed the bConnectionLost field by reference. The answer is stored in
        /// the dataset even when the request failed.
        /// </summary>
        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string sAnswer;
            bConnectionLost = !clsMain.ReadSerialNo(clsMain.enumDestinationAddress.Meter, out sAnswer);
            m_MLDS.SerialNo.SetSerialNo(sAnswer);
        }

        /// <summary>
        /// Requests register 1003 from the meter for up to 16 months from fromMonth; each non-zero
        /// value is a date packed as decimal digits. Each date becomes a row whose Id is its month
        /// offset, and then every selected register is read for the same months into those rows.
        /// </summary>
        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth, ref ushort lastFoundMonth, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Example: fromMonth 17 and endMonth 30 request 14 months; a range of 30 or more is
            // capped at 16.
            byte numberOfMonth = (byte)Math.Min(16, endMonth - fromMonth + 1);
            //  Year / month / day
            List<double> Values = new List<double>(16);
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>(16);
            string sInfo = "";

            byte ReadUnit2 = 0;
            bool bSuccessfull = clsMain.GetHistMonthData(clsMain.enumDestinationAddress.Meter, 1003, fromMonth, numberOfMonth, Values, out ReadUnit2, out sInfo);
            // The loop and the register reads below use the count actually returned, and
            // lastFoundMonth becomes the offset of the last value. Example: fromMonth 17 with 14
            // values gives 30.
            numberOfMonth = (byte)Values.Count;
            lastFoundMonth = fromMonth;
            lastFoundMonth += (ushort)Math.Max(0, Values.Count - 1);

            if (bSuccessfull)
            {
                for (int i = 0; i < numberOfMonth; i++)
                {
                    double d = Values[i];
                    // The digits split as year = 2000 + d / 10000, month = the next two digits and
                    // day = the last two.
                    if (d != 0)
                    {
                        int year = 2000 + Convert.ToInt32(d) / 10000;
                        int month = (Convert.ToInt32(d) % 10000) / 100;
                        int day = Convert.ToInt32(d) % 100;
                        DateTime Timestamp = new DateTime(year, month, day);
                        lock (registersTempLock)
                        {
                        MonthLogDataSet.RegisterRow NewRow = Registers_Temp.NewRegisterRow();
                        NewRow.Id = fromMonth + i;
                        NewRow.Date = Timestamp;
                        Registers_Temp.AddRegisterRow(NewRow);

                        //  Save a row for the columns
                        rowArray.Add(NewRow);
                        }
                    }
                    else
                    {
                        // A zero value ends the stored history. lastFoundMonth becomes that
                        // offset, the register reads are cut to the i months before it and the
                        // outer loop is told to stop.
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += (ushort)i;
                        numberOfMonth = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // A failed date request sets the field, so no registers are read and ReadData
                // stops.
                bConnectionLost = true;
            }

            //  Read a data for the columns
            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        // Once one register request fails, the remaining registers of the batch
                        // are skipped.
                        if (!bConnectionLost) ReadMonthRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromMonth, numberOfMonth);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox f = new FrmMessageBox(Language.Default.ThereIsNoDataForTheSelectedMonths);
                        f.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one register's values for the batch, from the gateway when its name starts with
        /// "gateway" in any letter case, otherwise from the meter. The unit byte is stored in
        /// RegisterUnit[0] under the register name, and each value, converted by GetRegisterValue,
        /// goes into the matching row's column.
        /// </summary>
        private void ReadMonthRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte Unit = 0;
            string Info = "";
            List<double> Values = new List<double>(16);

            bool bSuccessfull = false;
            if (RegisterName1.ToLower().StartsWith("gateway"))
            {
                bSuccessfull = clsMain.GetHistMonthData(clsMain.enumDestinationAddress.Gateway, RegisterId, fromMonth, (byte)numberOfMonth, Values, out Unit, out Info);
            }
            else
            {
                bSuccessfull = clsMain.GetHistMonthData(clsMain.enumDestinationAddress.Meter, RegisterId, fromMonth, (byte)numberOfMonth, Values, out Unit, out Info);
            }

            if (bSuccessfull)
            {
                // An empty successful answer leaves the rows and the unit untouched.
                if (Values.Count > 0)
                {
                    //  Save a register for telling which registers are in use
                    lock (registersTempLock)
                    {
                        m_MLDS.RegisterUnit[0][RegisterName1] = Unit;
                    }

                    for (byte l = 0; l < Values.Count; l++)
                    {
                        MonthLogDataSet.RegisterRow row = rowArray[l];
                        decimal d = Convert.ToDecimal(Values[l]);
                        lock (registersTempLock)
                        {
                            row[RegisterName1] = clsUtils.GetRegisterValue(d, Unit, RegisterType);
                        }
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }

        #endregion

        #region Select all - none

        /// <summary>
        /// The check box helpers in clsCommon all work on the check boxes inside wrapPanel.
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

        #endregion

        #region Save - load data

        /// <summary>
        /// Passes the dataset, its row count, the dialog title and the file name prefix to
        /// clsCommon.SaveData. btnRead_Click also calls this with null arguments.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count,
                clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }

        /// <summary>
        /// After a successful load, the unit headers are rebuilt and Info texts re-converted from
        /// the loaded data before the grid is rebound.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count,
                clsMain.MeterNameShort + " " + Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts every row's Info through MAG8000Info. A row whose conversion throws keeps its
        /// text.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (MonthLogDataSet.RegisterRow r in m_MLDS.Register)
            {
                try
                {
                    r.Info = clsUtils.MAG8000Info(r.Info);
                }
                catch { }
            }
        }
        #endregion
    }
}
