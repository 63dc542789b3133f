/*
 * Reads a meter's yearly log for a chosen range of past years and shows it in a data grid, with
 * each checked register as a column. A Read click resets the dataset, records the checked
 * registers and starts one STA background thread. That thread fetches date rows in batches of up
 * to 16 years, fills each row with register values, and publishes progress through shared flags
 * and a row count. A 500 ms DispatcherTimer on the UI thread polls those flags, copies finished
 * rows from the lock-guarded staging table into the bound dataset, and re-enables the buttons when
 * reading ends. Save and Load pass the same dataset to shared helpers.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;


namespace LogView.MC801
{
    using Language = LogView.Common.Language;

    public partial class FrmYearLogger
    {
        #region Local variables

        /// <summary>
        /// Staging table filled by the background thread; tempLock must be held when rows are added
        /// here or when they are copied out.
        /// </summary>
        private YearLogDataSet.RegisterDataTable Registers_Temp = new YearLogDataSet.RegisterDataTable();
        /// <summary>
        /// Guards Registers_Temp and the register writes into its rows, so the timer never copies a
        /// row while the reader thread is changing it.
        /// </summary>
        private readonly object tempLock = new object();
        /// <summary>
        /// Dataset bound to the grid and used by Save and Load; it is replaced on each Read and
        /// written only on the UI thread.
        /// </summary>
        private YearLogDataSet m_YLDS = new YearLogDataSet();
        /// <summary>
        /// Both hold the offset values of the year combo boxes, not calendar years; btnRead_Click
        /// orders them so year1 is never greater than year2.
        /// </summary>
        private ushort year1;
        private ushort year2;

        /// <summary>
        /// Set by the reader thread on any failed meter request; it stops further requests and ends
        /// the read loop.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Copy of headerList in which UpdateUnits rewrites register entries as caption plus unit;
        /// this copy is the one passed to the grid.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();
        /// <summary>
        /// Created on the first Read and reused afterwards, so its Tick handler is attached only
        /// once.
        /// </summary>
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        /// <summary>
        /// Written by the reader thread and acted on by the timer, because only the UI thread may
        /// change btnSave.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;

        /// <summary>
        /// Parallel lists, rebuilt by SaveRegisters, in which index i describes the same checked
        /// register in all three; ReadSetOfYears walks them together.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private List<Templates.UCRegisterCheckBox.ERegisterType> listRegisterType;
        /// <summary>
        /// Set by the reader after each batch; the timer clears it when it copies rows.
        /// </summary>
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Number of staged rows whose register values are complete; it is assigned only after a
        /// whole batch, including all registers, has been read.
        /// </summary>
        private int updatedCount = 0;

        #endregion

        /// <summary>
        /// Fills the year combos and restores saved checkbox states before LocalizeMe builds the
        /// column headers.
        /// </summary>
        public FrmYearLogger()
        {
            InitializeComponent();
            this.imgReading.Visibility = Visibility.Hidden;
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets localised captions and tooltips, then appends the grid headers in column order:
        /// index 0 is Id, 1 is Date, and the register captions follow, so a checkbox's ColumnNumber
        /// must match its position here.
        /// </summary>
        public void LocalizeMe()
        {
            // Localise header list

            this.cmbFrom.ToolTip = Language.Language.Default.From;
            this.cmbTo.ToolTip = Language.Language.Default.To;
            this.btnRead.Content = Language.Language.Default.Read;
            this.btnSelectAll.Content = Language.Language.Default.SelectAll;
            this.btnSelectNone.Content = Language.Language.Default.SelectNone;
            this.btnSave.Content = Language.Language.Default.Save_;
            this.btnLoad.Content = Language.Language.Default.Load;

            headerList.Add("Id");
            headerList.Add(Language.Language.Default.Date);
            rcbE1.Caption = Language.Language.Default.E1;
            headerList.Add(Language.Language.Default.E1);
            rcbE2.Caption = Language.Language.Default.E2;
            headerList.Add(Language.Language.Default.E2);
            rcbE3.Caption = Language.Language.Default.E3;
            headerList.Add(Language.Language.Default.E3);
            rcbE4.Caption = Language.Language.Default.E4;
            headerList.Add(Language.Language.Default.E4);
            rcbE5.Caption = Language.Language.Default.E5;
            headerList.Add(Language.Language.Default.E5);
            rcbE6.Caption = Language.Language.Default.E6;
            headerList.Add(Language.Language.Default.E6);
            rcbE7.Caption = Language.Language.Default.E7;
            headerList.Add(Language.Language.Default.E7);
            rcbE8.Caption = Language.Language.Default.E8;
            headerList.Add(Language.Language.Default.E8);
            rcbE9.Caption = Language.Language.Default.E9;
            headerList.Add(Language.Language.Default.E9);
            rcbTA2.Caption = Language.Language.Default.TA2;
            headerList.Add(Language.Language.Default.TA2);
            rcbTA3.Caption = Language.Language.Default.TA3;
            headerList.Add(Language.Language.Default.TA3);
            rcbV1.Caption = Language.Language.Default.V1;
            headerList.Add(Language.Language.Default.V1);
            rcbV2.Caption = Language.Language.Default.V2;
            headerList.Add(Language.Language.Default.V2);
            rcbINA.Caption = Language.Language.Default.InputA;
            headerList.Add(Language.Language.Default.InputA);
            rcbINB.Caption = Language.Language.Default.InputB;
            headerList.Add(Language.Language.Default.InputB);
            rcbINFO.Caption = Language.Language.Default.Info;
            headerList.Add(Language.Language.Default.Info);
            rcbMaxFlow1DateYear.Caption = Language.Language.Default.Flow1MaxDate;
            headerList.Add(Language.Language.Default.Flow1MaxDate);
            rcbMaxFlow1Year.Caption = Language.Language.Default.Flow1Max;
            headerList.Add(Language.Language.Default.Flow1Max);
            rcbMinFlow1DateYear.Caption = Language.Language.Default.Flow1MinDate;
            headerList.Add(Language.Language.Default.Flow1MinDate);
            rcbMinFlow1Year.Caption = Language.Language.Default.Flow1Min;
            headerList.Add(Language.Language.Default.Flow1Min);
            rcbMaxEff1DateYear.Caption = Language.Language.Default.Power1MaxDate;
            headerList.Add(Language.Language.Default.Power1MaxDate);
            rcbMaxEff1Year.Caption = Language.Language.Default.Power1Max;
            headerList.Add(Language.Language.Default.Power1Max);
            rcbMinEff1DateYear.Caption = Language.Language.Default.Power1MinDate;
            headerList.Add(Language.Language.Default.Power1MinDate);
            rcbMinEff1Year.Caption = Language.Language.Default.Power1Min;
            headerList.Add(Language.Language.Default.Power1Min);

            // The copy starts without units; UpdateUnits adds them once unit codes have been read
            // or loaded.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        /// <summary>
        /// Called directly from the constructor rather than as an event handler.
        /// </summary>
        private void UserControl_Loaded()
        {
            SetCmbYears();

            Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC801CmbYears, wrapPanel);
        }

        /// <summary>
        /// Persists the checkbox states of wrapPanel to user settings; btnRead_Click also calls it
        /// so the current selection is saved on every read.
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Properties.Settings.Default.MC801CmbYears = Common.clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Builds 15 items where Value is the number of years back (1 to 15) and Description is
        /// that calendar year. Both combos share the same list instance, and the selected Value,
        /// not the year text, is what btnRead_Click sends to the meter.
        /// </summary>
        public void SetCmbYears()
        {
            List<Common.clsCmbItems> lst = new List<Common.clsCmbItems>();

            for (int i = 1; i <= 15; i++)
            {
                DateTime dat;

                dat = DateTime.Today.AddYears(-i);
                lst.Add(new Common.clsCmbItems(i.ToString(), dat.Year.ToString()));
            }

            // cmb from
            this.cmbFrom.ItemsSource = lst;
            this.cmbFrom.DisplayMemberPath = "Description";
            this.cmbFrom.SelectedValuePath = "Value";

            // cmb to
            this.cmbTo.ItemsSource = lst;
            this.cmbTo.DisplayMemberPath = "Description";
            this.cmbTo.SelectedValuePath = "Value";
        }

        #region Local helper methods

        /// <summary>
        /// Both properties forward to the shared progress bar on clsMain; they are set from the
        /// reader thread as well as the UI thread.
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

        #endregion

        #region Read implementation

        /// <summary>
        /// Validates the selection and offers to save unsaved data. It then resets the dataset,
        /// records the checked registers, rebinds the grid and starts the reader thread, in that
        /// order, because ReadData depends on the lists that SaveRegisters builds.
        /// </summary>
        private void btnRead_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                Common.FrmMessageBox msg = new Common.FrmMessageBox(Language.Language.Default.SelectOneOrMoreRegisters, Language.Language.Default.SelectRegisters);
                msg.ShowDialog();
                return;
            }

            // Without both combo values no range exists, so nothing is read or reset.
            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                return;

            // work around
            if (btnSave.IsEnabled)
            {
                // Save is disabled before the prompt; a Yes answer runs the normal save through
                // btnSave_Click with null arguments.
                btnSave.IsEnabled = false;
                Common.FrmMessageBox msg2 = new Common.FrmMessageBox(Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Language.Language.Default.BeforeYouLoadANewSetOfData, Language.Language.Default.SaveData, System.Windows.MessageBoxButton.YesNo);
                bool? result2 = msg2.ShowDialog();
                if (result2 == true)
                    btnSave_Click(null, null);
            }

            if (this.updateTimer == null)
            {
                this.updateTimer = new DispatcherTimer();
                this.updateTimer.Tick += new EventHandler(updateTimer_Tick);
                this.updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }
            this.updateTimer.Start();
            this.Cursor = Cursors.Wait;

            // Example: picking offset 5 in From and 2 in To swaps them to year1 = 2, year2 = 5, so
            // the range runs from the more recent year back to the older one.
            this.year1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
            this.year2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());
            if (year1 > year2)
            {
                ushort tmp = this.year1;
                this.year1 = this.year2;
                this.year2 = tmp;
            }

            InitializeData();
            SaveRegisters();
            UpdateUCData();

            // A new reader is started only when none exists or the previous one has stopped, so
            // two readers never share the staging table.
            if (this.backgroundThread == null || this.backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                this.backgroundThread = new Thread(new ThreadStart(this.ReadData));
                // STA is needed because ReadData and ReadSetOfYears show FrmMessageBox dialogs
                // from this thread.
                this.backgroundThread.SetApartmentState(ApartmentState.STA);
                this.backgroundThread.Start();
            }

            // work around to ensure update date list
            this.UserControl_Unloaded(null, null);

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms during a read and performs every UI change the reader
        /// asks for through its flags. The finished flag also forces a final copy, so rows from the
        /// last batch are shown before the timer stops.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (this.UpdateDataGrid || this.blnFinishedReading)
            {
                this.UpdateDataGrid = false;
                this.UpdateData();
            }

            if (this.blnFinishedReading)
            {
                this.blnFinishedReading = false;
                this.updateTimer.Stop();
                this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = true;
                this.imgReading.Visibility = Visibility.Hidden;
                this.Progress = 0;
            }

            // Save is enabled only when ReadData reaches its normal end; early returns after a
            // lost connection leave it disabled.
            if (this.blnEnableSaveButton)
            {
                this.blnEnableSaveButton = false;
                this.btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Appends staged rows with indexes from the current grid row count up to updatedCount.
        /// Example: with 16 rows shown and updatedCount 20, rows 16 to 19 are copied and their INFO
        /// codes are turned into text.
        /// </summary>
        private void UpdateData()
        {
            int count = this.m_YLDS.Register.Count;

            lock (tempLock)
            if (this.updatedCount > count)
            {
                // On the first copy the unit codes are already in RegisterUnit, because
                // updatedCount is raised only after every register of the batch was read, so the
                // headers can get their units now.
                if (count == 0)
                {
                    UpdateUnits();
                }

                for (int i = count; i < updatedCount; i++)
                {
                    if (this.Registers_Temp.Count > i)
                    {
                        YearLogDataSet.RegisterRow row = this.m_YLDS.Register.NewRegisterRow();
                        row.ItemArray = this.Registers_Temp[i].ItemArray;
                        row.INFO = Common.clsUtils.InfoCodeToString(row.INFO);
                        this.m_YLDS.Register.AddRegisterRow(row);
                        // Rebinding after the first row refreshes column visibility and headers
                        // once data exists.
                        if (this.m_YLDS.Register.Count == 1)
                        {
                            this.UpdateUCData();
                        }
                    }
                }

                this.ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Replaces both tables so the previous read's rows never mix with the new ones. It also
        /// adds the single RegisterUnit row that ReadYearRegister and UpdateUnits index as row 0,
        /// and disables the buttons until the timer sees the read finish.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new YearLogDataSet.RegisterDataTable();
            m_YLDS = new YearLogDataSet();
            YearLogDataSet.RegisterUnitRow unitRow = m_YLDS.RegisterUnit.NewRegisterUnitRow();
            m_YLDS.RegisterUnit.AddRegisterUnitRow(unitRow);
            this.btnSelectAll.IsEnabled = this.btnSelectNone.IsEnabled = this.btnRead.IsEnabled = false;
            this.imgReading.Visibility = Visibility.Visible;
            this.Progress = 0;
        }

        /// <summary>
        /// Adds one RegisterInUse row and sets one flag per checkbox, true when checked. It also
        /// builds the parallel name, id and type lists that the reader thread iterates; only
        /// checked boxes enter the lists.
        /// </summary>
        private void SaveRegisters()
        {
            YearLogDataSet.RegisterInUseRow registerInUseRow = m_YLDS.RegisterInUse.NewRegisterInUseRow();
            m_YLDS.RegisterInUse.AddRegisterInUseRow(registerInUseRow);
            this.listRegisterName1 = new List<string>();
            this.listRegisterId = new List<ushort>();
            this.listRegisterType = new List<Templates.UCRegisterCheckBox.ERegisterType>();
            foreach (var rox in this.wrapPanel.Children)
            {
                if (rox != null)
                {
                    if (rox is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)rox).Checked)
                        {
                            this.listRegisterName1.Add(((Templates.UCRegisterCheckBox)rox).RegisterName1);
                            this.listRegisterId.Add((ushort)((Templates.UCRegisterCheckBox)rox).RegisterId);
                            this.listRegisterType.Add(((Templates.UCRegisterCheckBox)rox).RegisterType);
                            // The checkbox's RegisterName1 is used as the column name, so it must
                            // match a column of RegisterInUse and of Register.
                            registerInUseRow[((Templates.UCRegisterCheckBox)rox).RegisterName1] = true;
                        }
                        else
                        {
                            registerInUseRow[((Templates.UCRegisterCheckBox)rox).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Points the grid at the current dataset. The year column is formatted as "yyyy" and
        /// date-time columns as the culture's short date pattern "d".
        /// </summary>
        private void UpdateUCData()
        {
            this.ucData.ItemsSource = this.m_YLDS.Register.AsDataView();
            this.ucData.ItemsSelection = this.m_YLDS.RegisterInUse.AsDataView();
            this.ucData.CustomerNo = m_YLDS.CustomerNo.GetCustomerNo();
            this.ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "yyyy";
            ucData.DateTimeStringFormat = "d";
            this.ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Rebuilds each register header from its base caption plus the unit text for the code
        /// stored in the single RegisterUnit row. Because the base caption is reused, repeated
        /// calls never stack units.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var rcr in this.wrapPanel.Children)
            {
                if (rcr != null)
                {
                    if (rcr is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            // If the unit field is DBNull, for example for a register that was not
                            // read, the cast to byte throws and the catch leaves that header
                            // unchanged.
                            int nr = ((Templates.UCRegisterCheckBox)rcr).ColumnNumber;
                            string registerName = ((Templates.UCRegisterCheckBox)rcr).RegisterName1;
                            // Note: because all data for this read occurred at the same time, use the units of the first register
                            this.headerListWithUnits[nr] = headerList[nr] + " " + Common.clsUtils.UnitsForRegisters2((byte)this.m_YLDS.RegisterUnit[0][registerName]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reader thread body: it reads the customer number, then calls ReadSetOfYears until the
        /// meter reports no more data, the end offset is reached or the connection fails. It
        /// publishes rows through updatedCount and the flags that the timer polls.
        /// </summary>
        private void ReadData()
        {
            ushort numberOfYears;
            ushort lastFoundYear;
            bool bDone;
            // The range is copied locally; year1 and year2 are set on the UI thread before this
            // thread starts.
            ushort fromYear = this.year1;
            ushort endYear = this.year2;

            this.bConnectionLost = false;
            this.Progress = 0;

            // Read customer no
            ReadCustomerNo(ref bConnectionLost);
            if (this.bConnectionLost)
            {
                Common.FrmMessageBox msgLost = new Common.FrmMessageBox(Language.Language.Default.LostTheConnectionToTheMeter, Language.Language.Default.Error);
                msgLost.ShowDialog();
                this.blnFinishedReading = true;
                return;
            }

            // Example: offsets 1 to 15 give 15 years, which is also the progress maximum.
            numberOfYears = (ushort)(endYear - fromYear + 1);

            var oldfrom = fromYear;
            ProgressMax = numberOfYears;
            lastFoundYear = 0;
            bDone = false;
            bool dataFoundInPreviousRead = false;
            // Each pass reads at most 16 years starting at fromYear; the next pass starts one
            // offset after lastFoundYear.
            while (!bDone && !this.bConnectionLost)
            {
                // Read years registers
                ReadSetOfYears(fromYear, endYear, ref lastFoundYear, ref bDone, dataFoundInPreviousRead);
                // Raised only after ReadSetOfYears has filled every register of the batch, so the
                // timer never copies half-filled rows.
                this.updatedCount = this.Registers_Temp.Count;
                this.UpdateDataGrid = true;

                // Example: range 1 to 15 with ten dated rows returned gives lastFoundYear 10, so
                // the next pass starts at 11 and reads the last five.
                if (bDone || endYear == lastFoundYear)
                {
                    this.blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    fromYear = lastFoundYear;
                    fromYear++;
                }

                // Progress counts the offsets already passed; if the assignment throws, the bar is
                // set to its maximum instead.
                try
                {
                    this.Progress = fromYear - oldfrom;
                }
                catch
                {
                    this.Progress = this.ProgressMax;
                }

                if (this.bConnectionLost)
                {
                    Common.FrmMessageBox msg = new Common.FrmMessageBox(Language.Language.Default.LostTheConnectionToTheMeter, Language.Language.Default.Error);
                    msg.ShowDialog();
                    this.blnFinishedReading = true;
                    return;
                }
                // From the second pass on the no-data message is suppressed, so it can appear only
                // for the first batch.
                dataFoundInPreviousRead = true;
            }

            // Reached only when the loop ends without a lost connection.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// The result of clsMain.ReadCustomerNo becomes the caller's lost flag; the number is
        /// stored in the dataset even when the read failed.
        /// </summary>
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string customerNo;
            bConnectionLost = !clsMain.ReadCustomerNo(out customerNo);
            m_YLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// Reads the date register (id 1003) for up to 16 years from fromYear and adds one staged
        /// row per dated year. Then, if any rows were added, it reads each checked register for the
        /// same span into those rows. lastFoundYear and bDone tell ReadData where to continue or
        /// whether to stop.
        /// </summary>
        private void ReadSetOfYears(ushort fromYear, ushort endYear, ref ushort lastFoundYear, ref bool bDone, bool dataFoundInPreviousRead)
        {
            double tmpValue;
            byte numberOfYears;
            List<YearLogDataSet.RegisterRow> rowArray = new List<YearLogDataSet.RegisterRow>();
            string info;
            const byte maxNumberOfYearsToRead = 16;
            byte unit;

            // Example: fromYear 3 and endYear 15 request 13 years; a range wider than 16 is split
            // over several passes.
            numberOfYears = (byte)Math.Min(maxNumberOfYearsToRead, endYear - fromYear + 1);
            List<double> lst = new List<double>();

            bool connection = clsMain.GetHistYearData(1003, fromYear, numberOfYears, lst, out unit, out info);
            // The returned count replaces the requested one, so a shorter reply limits the
            // register reads.
            numberOfYears = (byte)lst.Count;
            if (connection && lst.Count == 0)
                bDone = true;

            // For a reply of n values this gives fromYear + n - 1; for an empty reply, under
            // default unchecked arithmetic, the ushort wraps to one below fromYear.
            lastFoundYear = fromYear;
            lastFoundYear += (ushort)(lst.Count - 1);
            
            if (connection)
            {
                for (int i = 0; i < numberOfYears; i++)
                {
                    tmpValue = lst[i];
                    if (tmpValue != 0)
                    {
                        int year;
                        int month;
                        int day;
                        // The value is read as six decimal digits: the first two are the year past
                        // 2000, the middle two the month and the last two the day.
                        year = 2000 + Convert.ToInt32(tmpValue) / 10000;
                        month = Convert.ToInt32(tmpValue) % 10000 / 100;
                        day = Convert.ToInt32(tmpValue) % 100;
                        DateTime tmp = new DateTime(year, month, day);
                        lock (tempLock)
                        {
                            YearLogDataSet.RegisterRow row = this.Registers_Temp.NewRegisterRow();
                            // Id holds the year offset (fromYear + i), not the calendar year.
                            row.Id = fromYear + i;
                            row.Date = tmp;
                            this.Registers_Temp.AddRegisterRow(row);
                            rowArray.Add(row);
                        }
                    }
                    else
                    {
                        // A zero date marks the end of the log. Setting numberOfYears to i ends
                        // the loop at the next check, so later values are ignored and the register
                        // reads cover only the rows before it.
                        lastFoundYear = fromYear;
                        lastFoundYear += (ushort)i;
                        numberOfYears = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                this.bConnectionLost = true;
            }

            // The register loop skips further requests once any request has lost the connection.
            if (!this.bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    for (int i = 0; i < this.listRegisterName1.Count; i++)
                    {
                        if (!this.bConnectionLost) this.ReadYearRegister(this.listRegisterId[i], this.listRegisterName1[i], this.listRegisterType[i], rowArray, fromYear, numberOfYears);
                    }
                }
                else
                {
                    // only show message if no data is found from first read.
                    if (!dataFoundInPreviousRead)
                    {
                        Common.FrmMessageBox msg = new Common.FrmMessageBox(Language.Language.Default.ThereIsNoDataForTheSelectedYears);
                        msg.ShowDialog();
                    }
                }
            }

        }


        /// <summary>
        /// Reads one register over the same span as the date rows and writes each value, converted
        /// by GetRegisterValue for its unit and type, into the staged row with the same index. It
        /// also stores the register's unit code in the single RegisterUnit row for later headers.
        /// </summary>
        private void ReadYearRegister(ushort RegisterId, string RegisterName1, Templates.UCRegisterCheckBox.ERegisterType RegisterType,
                                             List<YearLogDataSet.RegisterRow> rowArray, ushort fromYear, ushort numberOfYears)
        {
            byte unit;
            string info;
            List<double> lst = new List<double>();

            bool lConnection = clsMain.GetHistYearData(RegisterId, fromYear, (byte)numberOfYears, lst, out unit, out info);

            if (lConnection)
            {
                lock (tempLock)
                if (lst.Count > 0)
                {
                    this.m_YLDS.RegisterUnit[0][RegisterName1] = unit;
                    // Index i of the reply matches rowArray[i], because both start at fromYear.
                    for (byte i = 0; i < lst.Count ; i++)
                    {
                        YearLogDataSet.RegisterRow tmpRow = rowArray[i];
                        decimal value = (decimal)lst[i];
                        tmpRow[RegisterName1] = Common.clsUtils.GetRegisterValue(value, unit, RegisterType);
                    }
                }
            }
            else
            {
                this.bConnectionLost = true;
            }
        }

        /// <summary>
        /// Delegates the check over the checkboxes in wrapPanel to the shared helper.
        /// </summary>
        private bool IsAnyRCBChecked()
        {
            return Common.clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        private void btnSelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Common.clsCommon.SelectAll(wrapPanel);
        }

        private void btnSelectNone_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Common.clsCommon.SelectNone(wrapPanel);
        }

        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes the dataset, data folder, Save button and row count to the shared helper,
            // with a title and a file name prefix built from the meter's short name.
            Common.clsCommon.SaveData(m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog");
        }

        private void btnLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On a successful load, units, INFO text and grid binding are rebuilt from the loaded
            // dataset in the same way a read builds them.
            if (Common.clsCommon.LoadData(this.ucData, m_YLDS, clsMain.DataDir, btnSave, m_YLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Language.Default.YearlyLog, clsMain.MeterNameShort + "YearLog"))
            {
                this.Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts every row's INFO code to display text; a row whose conversion throws keeps its
        /// stored value.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (YearLogDataSet.RegisterRow row in m_YLDS.Register)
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
        #endregion
    }
}
