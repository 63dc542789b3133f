/*
 * Lets the user pick a range of past months and a set of meter registers, reads the monthly log
 * for them from the meter on a background thread, and shows the rows in the ucData grid, with save
 * to file and load from file. btnRead_Click sets up the tables, records the checked registers and
 * starts both a DispatcherTimer and the ReadData thread. ReadData fetches the dates and register
 * values in batches of up to 16 months into Registers_Temp under tempLock, then sets updatedCount
 * and flags. The timer polls those flags every half second and copies new rows into m_MLDS, which
 * the grid is bound to. Checkbox selections are kept in application settings and restored when the
 * control is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace LogView.MC402
{
    /// <summary>
    /// Interaction logic for FrmMonthLogger.xaml
    /// </summary>
    public partial class FrmMonthLogger : UserControl
    {
        /// <summary>
        /// Month offsets counted back from the current month, as stored in the combo values: 1 is
        /// last month and 24 is two years back. btnRead_Click orders them so that month1 &lt;=
        /// month2 before ReadData copies them.
        /// </summary>
        private ushort month1;
        private ushort month2;

        /// <summary>
        /// Staging table written by the ReadData thread. Its rows reach the displayed table only
        /// through UpdateData, which copies them under tempLock.
        /// </summary>
        MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        /// <summary>
        /// Guards Registers_Temp and the unit row between the reader thread and the UI thread.
        /// </summary>
        private readonly object tempLock = new object();
        /// <summary>
        /// Dataset bound to ucData. It is replaced on every read and filled by btnLoad_Click.
        /// </summary>
        MonthLogDataSet m_MLDS = new MonthLogDataSet();
        /// <summary>
        /// Set when the customer number, the date readout or a register readout fails. It stops the
        /// read loop in ReadData.
        /// </summary>
        bool bConnectionLost = false;
        List<string> listRegisterName1;
        List<ushort> listRegisterId;
        List<LogView.Templates.UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Header texts with unit suffixes, passed to ucData. headerList keeps the bare texts so
        /// that UpdateUnits can rebuild the suffix each time.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;

        /// <summary>
        /// These flags hand results from the reader thread to updateTimer_Tick, which applies them
        /// on the UI thread.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool UpdateDataGrid = false;
        /// <summary>
        /// Number of rows in Registers_Temp that are complete, with both dates and register values.
        /// UpdateData copies rows only up to this count.
        /// </summary>
        int updatedCount = 0;
      
        public FrmMonthLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            // Fills the month combos and restores the checkbox selection before the captions are
            // set.
            UserControl_Loaded(); 
            LocalizeMe();
        }
        public void LocalizeMe()
        {
            cmbFrom.ToolTip = LogView.Common.Language.Language.Default.From;
            cmbTo.ToolTip = LogView.Common.Language.Language.Default.To;
            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // Header order is Id, Date, then one entry per register. UpdateUnits indexes both
            // lists by each checkbox's ColumnNumber, so this order must match those column
            // numbers.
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

            rcbTA2.Caption = LogView.Common.Language.Language.Default.TA2;
            headerList.Add(LogView.Common.Language.Language.Default.TA2);

            rcbTA3.Caption = LogView.Common.Language.Language.Default.TA3;
            headerList.Add(LogView.Common.Language.Language.Default.TA3);

            rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
            headerList.Add(LogView.Common.Language.Language.Default.V1);

            rcbINA.Caption = LogView.Common.Language.Language.Default.InputA;
            headerList.Add(LogView.Common.Language.Language.Default.InputA);

            rcbINB.Caption = LogView.Common.Language.Language.Default.InputB;
            headerList.Add(LogView.Common.Language.Language.Default.InputB);

            rcbINFO.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);

                rcbMaxFlow1DateMdr.Caption = LogView.Common.Language.Language.Default.Flow1MaxDate;
                headerList.Add(LogView.Common.Language.Language.Default.Flow1MaxDate);
            rcbMaxFlow1Mdr.Caption = LogView.Common.Language.Language.Default.Flow1Max;
            headerList.Add(LogView.Common.Language.Language.Default.Flow1Max);

                rcbMinFlow1DateMdr.Caption = LogView.Common.Language.Language.Default.Flow1MinDate;
                headerList.Add(LogView.Common.Language.Language.Default.Flow1MinDate);
            rcbMinFlow1Mdr.Caption = LogView.Common.Language.Language.Default.Flow1Min;
            headerList.Add(LogView.Common.Language.Language.Default.Flow1Min);

                rcbMaxEff1DateMdr.Caption = LogView.Common.Language.Language.Default.Power1MaxDate;
                headerList.Add(LogView.Common.Language.Language.Default.Power1MaxDate);
            rcbMaxEff1Mdr.Caption = LogView.Common.Language.Language.Default.Power1Max;
            headerList.Add(LogView.Common.Language.Language.Default.Power1Max);

                rcbMinEff1DateMdr.Caption = LogView.Common.Language.Language.Default.Power1MinDate;
                headerList.Add(LogView.Common.Language.Language.Default.Power1MinDate);
            rcbMinEff1Mdr.Caption = LogView.Common.Language.Language.Default.Power1Min;
            headerList.Add(LogView.Common.Language.Language.Default.Power1Min);

            // Copied so that text without units is shown until units arrive from a read or a load.
            foreach (string s in headerList)
                headerListWithUnits.Add(s);
        }

        /// <summary>
        /// Called from the constructor, not from a Loaded event.
        /// </summary>
        private void UserControl_Loaded()
        {
            SetCmbMonths();
            Common.clsCommon.RestoreCmbSettings(LogView.Properties.Settings.Default.MC402CmbMonths, wrapPanel);
        }

        /// <summary>
        /// Stores the checkbox state. btnRead_Click also calls this directly, so the selection is
        /// saved on each read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LogView.Properties.Settings.Default.MC402CmbMonths = Common.clsCommon.GetCmbSettings(wrapPanel);
            LogView.Properties.Settings.Default.Save();
        }

        public void SetCmbMonths()
        {
            List<Common.clsCmbItems> clsCmbItemsList = new List<Common.clsCmbItems>();
            DateTime thisMonth;

            // Item value i is the month offset used as the start month for the meter readout; for
            // example, i = 1 describes the month before today. Both combos share the same list.
            for (int i = 1; i <= 24; i++)
            {
                thisMonth = DateTime.Today.AddMonths(-i);
                clsCmbItemsList.Add(new Common.clsCmbItems(i.ToString(), thisMonth.ToString("MMMM") + " " + thisMonth.Year));
            }
            cmbFrom.ItemsSource = clsCmbItemsList;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";

            cmbTo.ItemsSource = clsCmbItemsList;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Progress and ProgressMax forward to the shared progress bar on the clsMain instance.
        /// ReadData sets them from its own thread.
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

        //--------------------------------------------------------------------------------
        // DispatcherTimer
        //--------------------------------------------------------------------------------
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                LogView.Common.FrmMessageBox myMessageBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                myMessageBox.ShowDialog();
            }
            else
            {
                if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                    return;

                // The save button is disabled first. The user is then asked whether to save the
                // current data before InitializeData replaces m_MLDS.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    LogView.Common.FrmMessageBox myMessageBox = new LogView.Common.FrmMessageBox(
                        LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" +
                        LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData,
                        LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? result = myMessageBox.ShowDialog();

                    if (result == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                // The timer is created once and reused. 500 * 10000 ticks of 100 ns each give a
                // 0.5 s interval.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(500 * 10000);
                }
                
                updateTimer.Start();

                this.Cursor = Cursors.Wait;
                month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
                month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
                // The user may pick the range in either order; for example, From = 5 and To = 2
                // become month1 = 2 and month2 = 5.
                if (month1 > month2)
                {
                    ushort temp = month1;
                    month1 = month2;
                    month2 = temp;
                }
                // The order matters. InitializeData creates the new dataset, SaveRegisters adds
                // its RegisterInUse row and builds the register lists that ReadData uses, and
                // UpdateUCData binds the grid to the new, empty tables before the thread starts.
                InitializeData();
                SaveRegisters();
                UpdateUCData();
                // A new thread is started only when none has run yet or the last one has stopped.
                // STA is set because ReadData shows FrmMessageBox dialogs on this thread.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    backgroundThread = new Thread(new ThreadStart(ReadData));
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // Rows are copied before the finished branch runs, so the last batch is shown before
            // the buttons are enabled again.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = true;
                btnSelectNone.IsEnabled = true;
                btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
            }
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        private void UpdateData()
        {
            int dtgRows = m_MLDS.Register.Count;
            // The lock keeps the reader from adding rows to Registers_Temp during the copy. Only
            // rows from the displayed count up to updatedCount are copied; for example, 16 rows
            // shown and updatedCount 32 copies rows 16 to 31.
            lock (tempLock)
            if (updatedCount > dtgRows)
            {
                // Units are taken once, when the first rows arrive. By then ReadMonthRegister has
                // stored the units in RegisterUnit[0].
                if (dtgRows == 0)
                    UpdateUnits();
                for (int i = dtgRows; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        MonthLogDataSet.RegisterRow row = m_MLDS.Register.NewRegisterRow();
                        // Values are copied through ItemArray, and INFO is replaced by its text
                        // form here, so the staging table keeps the raw code.
                        row.ItemArray = Registers_Temp[i].ItemArray;
                        row.INFO = Common.clsUtils.InfoCodeToString(row.INFO);
                        m_MLDS.Register.AddRegisterRow(row);
                        // The first copied row rebinds the grid and headers to the table, which is
                        // no longer empty.
                        if (m_MLDS.Register.Count == 1)
                            UpdateUCData();
                    }  
                }
                ucData.CustomerNo = m_MLDS.CustomerNo.GetCustomerNo();
            }
        }

        private void InitializeData()
        {
            // Fresh tables are made on every read. The single RegisterUnit row is the row that
            // ReadMonthRegister and UpdateUnits address as RegisterUnit[0].
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();
            MonthLogDataSet.RegisterUnitRow row = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            
            m_MLDS.RegisterUnit.AddRegisterUnitRow(row);

            // These buttons stay disabled until updateTimer_Tick sees blnFinishedReading.
            btnSelectAll.IsEnabled = false;
            btnSelectNone.IsEnabled = false;
            btnRead.IsEnabled = false;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Builds three parallel lists in wrapPanel order, so index i of each refers to the same
        /// checked register. It also builds one RegisterInUse row whose column for each register
        /// name is true when that register is checked; ucData receives this row as ItemsSelection.
        /// </summary>
        private void SaveRegisters()
        {
            MonthLogDataSet.RegisterInUseRow row = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(row);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<LogView.Templates.UCRegisterCheckBox.ERegisterType>();

            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is LogView.Templates.UCRegisterCheckBox)
                    {
                        if (((LogView.Templates.UCRegisterCheckBox)o).Checked)
                        {
                            listRegisterName1.Add(((LogView.Templates.UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((ushort)((LogView.Templates.UCRegisterCheckBox)o).RegisterId);
                            listRegisterType.Add(((LogView.Templates.UCRegisterCheckBox)o).RegisterType);
                            row[((LogView.Templates.UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            row[((LogView.Templates.UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread and reads in batches until a batch reports done, the last
        /// month read equals endMonth, or the connection is lost. For months 1 to 40, ProgressMax
        /// is 40: batch 1 to 16 sets Progress to 16, batch 17 to 32 sets it to 32, and batch 33 to
        /// 40 reaches endMonth and ends the loop.
        /// </summary>
        private void ReadData()
        {
            ushort startMonth = month1;
            ushort endMonth = month2;
            bConnectionLost = false;

            Progress = 0;
            // A failed customer number read ends the read before any month is fetched.
            // blnFinishedReading lets the timer restore the buttons.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                LogView.Common.FrmMessageBox myMessageBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                myMessageBox.ShowDialog();
                blnFinishedReading = true;
                return;
            }
            int tempProgressMax = endMonth - startMonth + 1;
            int tempProgress = startMonth;
            ProgressMax = tempProgressMax;

            ushort lastFoundMonth = 0;
            bool bDone = false;
            bool bDataFoundInPreviousRead = false;

            while(!bDone && !bConnectionLost)
            {
                ReadSetOfMonths(startMonth, endMonth, ref lastFoundMonth, ref bDone, bDataFoundInPreviousRead);
                // Set only after ReadSetOfMonths has also filled the register values, so
                // UpdateData never copies a row that still lacks them.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                if (bDone || endMonth == lastFoundMonth)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    // The next batch starts one month after the last month that had data.
                    startMonth = lastFoundMonth;
                    startMonth++;
                }

                try
                {
                    Progress = startMonth - tempProgress;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                // After the first batch, ReadSetOfMonths no longer shows the no-data message when
                // a batch comes back empty.
                bDataFoundInPreviousRead = true;
                if (bConnectionLost)
                {
                    LogView.Common.FrmMessageBox myMessageBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    myMessageBox.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }
            // Reached only when the loop ends without a lost connection. The timer then enables
            // the save button.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string customerNo;
            // A false return marks the connection as lost. The number is stored in the dataset
            // either way.
            bConnectionLost = (!clsMain.ReadCustomerNo(out customerNo));
            m_MLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// Reads one batch. Values of register 1003 are read first, decoded as dates, and used to
        /// create one row per month; then each checked register is read for the same months into
        /// those rows. lastFoundMonth and bDone tell ReadData where the next batch starts, or that
        /// reading is over.
        /// </summary>
        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth, ref ushort lastFoundMonth, ref bool bDone, bool dataFoundInPreviousRead)
        {
            //Read Month log for all months
            byte NrOfReadoutsMdrData = (byte)Math.Min(16, (endMonth - fromMonth + 1));
            // At most 16 months are requested per call, fewer when the range is shorter; for
            // example, fromMonth 33 and endMonth 40 request 8.
            List<Double> MDRDateArray = new List<Double>();
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>();
            string errorMessage;
            byte m_MDRDateUnit = 0;
            MonthLogDataSet.RegisterRow row;

            bool found = clsMain.GetHistMonthData(1003, fromMonth, NrOfReadoutsMdrData, MDRDateArray, out m_MDRDateUnit, out errorMessage);
            // The meter may return fewer values than asked, and the returned count sets how many
            // months this batch covers; for example, 5 values from month 17 give lastFoundMonth
            // 21. An empty result ends reading.
            NrOfReadoutsMdrData = (byte)MDRDateArray.Count;
            lastFoundMonth = fromMonth;
            lastFoundMonth += (ushort)(MDRDateArray.Count - 1);
            if (MDRDateArray.Count == 0)
                bDone = true;

            if (found)
            {
                
                for (int i = 0; i < NrOfReadoutsMdrData; i++)
                {
                    double dblConvValue = MDRDateArray[i];
                    // Each value is read as YYMMDD: value / 10000 plus 2000 is the year, the next
                    // two digits are the month and the last two are the day. The row Id is the
                    // month offset, so the row for index i belongs to month fromMonth + i.
                    if (dblConvValue != 0.0)
                    {
                        int tempYear = 2000 + Convert.ToInt32(dblConvValue) / 10000;
                        int tempMonth = (Convert.ToInt32(dblConvValue) % 10000) / 100;
                        int tempDay = Convert.ToInt32(dblConvValue) % 100;

                        DateTime newDate = new DateTime(tempYear, tempMonth, tempDay);
                        
                        // Locked because UpdateData reads Registers_Temp from the UI thread.
                        // rowArray keeps this batch's rows so that register values can be placed
                        // by index.
                        lock (tempLock)
                        {
                            row = Registers_Temp.NewRegisterRow();

                            row.Id = fromMonth + i;
                            row.Date = newDate;

                            Registers_Temp.AddRegisterRow(row);
                            rowArray.Add(row);
                        }
                    }
                    else //no more data found
                    {
                        // A zero value is taken as the end of the data. lastFoundMonth becomes
                        // fromMonth + i, the count used for the register readouts becomes i, and
                        // bDone ends ReadData after this batch.
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += (ushort)i;
                        NrOfReadoutsMdrData = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // A failed date readout counts as a lost connection, and ReadData then shows the
                // error and stops.
                bConnectionLost = true;
            }

            if(!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Registers are read in the order of the parallel lists. After a failure, the
                    // remaining registers are skipped.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost)
                            ReadMonthRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromMonth, NrOfReadoutsMdrData);
                    }
                }
                else
                {
                    // The no-data message is shown only when the very first batch has no rows.
                    if (!dataFoundInPreviousRead)
                    {
                        LogView.Common.FrmMessageBox myMessageBox = new LogView.Common.FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedMonths);
                        myMessageBox.ShowDialog();
                    }
            }
        }
        }

        /// <summary>
        /// Reads numberOfMonth values of one register starting at fromMonth. Value j goes into
        /// rowArray[j], so the readout must return no more values than the batch has rows. The unit
        /// is written to the unit row under the register's name.
        /// </summary>
        private void ReadMonthRegister(ushort RegisterId, string RegisterName1, LogView.Templates.UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte unit = 0;
            string errorMessage = "";
            List<double> values = new List<double>();
            bool found = clsMain.GetHistMonthData(RegisterId, fromMonth, (byte)numberOfMonth, values, out unit, out errorMessage);
            if (found)
            {
                lock (tempLock)
                if (values.Count > 0)
                {
                    // The units are stored per register name in the single unit row.
                    // UpdateUnits turns them into the header unit later.
                    m_MLDS.RegisterUnit[0][RegisterName1] = unit;

                    for (byte j = 0; j < values.Count; j++)
                    {
                        // GetRegisterValue turns the raw value into its stored form, using the
                        // unit and the register type.
                        MonthLogDataSet.RegisterRow row = rowArray[j];
                        decimal value = (decimal)values[j];

                        row[RegisterName1] = Common.clsUtils.GetRegisterValue(value, unit, RegisterType);
                    }
                }
            }
            else
            {
                // A failed readout sets the shared flag, which makes ReadSetOfMonths skip the
                // remaining registers and makes ReadData stop.
                bConnectionLost = true;
            }
        }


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
        /// Passes the dataset, the data folder, the save button, the row count, a title and a file
        /// name prefix built from the meter's short name. The saving itself is done in
        /// clsCommon.SaveData.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            LogView.Common.clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // When LoadData reports success, the progress bar is cleared and the units, INFO texts
            // and bindings are refreshed, in that order.
            if (LogView.Common.clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }
        /// <summary>
        /// Turns the INFO codes of all rows into text. A row whose conversion throws keeps its
        /// value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (MonthLogDataSet.RegisterRow row in m_MLDS.Register)
            {
                try
                {
                     row.INFO = Common.clsUtils.InfoCodeToString(row.INFO);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Rebinds ucData to the current tables. It is called after InitializeData, when the first
        /// row arrives, and after a load, since InitializeData replaces m_MLDS.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_MLDS.Register.AsDataView();
            ucData.ItemsSelection = m_MLDS.RegisterInUse.AsDataView();
            
            ucData.CustomerNo = m_MLDS.CustomerNo.GetCustomerNo();
           
            ucData.HeaderList = headerListWithUnits;
            // The Date column shows month and year only. "d" is the .NET short date pattern.
            ucData.DateStringFormat = "MMMM yyyy";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Rebuilds each register header from its bare text plus the unit text for the unit stored
        /// in RegisterUnit[0]. Starting from headerList each time keeps units from stacking up on
        /// repeated calls.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is LogView.Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int column = ((LogView.Templates.UCRegisterCheckBox)o).ColumnNumber;
                            string RegisterName1 = ((LogView.Templates.UCRegisterCheckBox)o).RegisterName1;
                                // A checkbox whose column index is out of range, or whose unit
                                // cell is empty, throws and is skipped, leaving its header as it
                                // was.
                                headerListWithUnits[column] = headerList[column] + " " + LogView.Common.clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][RegisterName1]);
                        }
                        catch
                        { }
                    }
                }
            }
        }
    }
}
