/*
 * Reads monthly historical records from a meter for a chosen span of past months and shows them in
 * the ucData grid. A read starts in btnRead_Click, which resets the dataset, records the checked
 * register checkboxes and starts a background thread running ReadData. That thread fetches month
 * dates in batches of up to 16 and then each checked register's values for the batch, building
 * rows in Registers_Temp under registersLock. A 500 ms DispatcherTimer on the UI thread watches
 * the worker's flags, copies new rows into m_MLDS (bound to ucData), and restores the buttons when
 * reading ends. Saving and loading pass m_MLDS to clsCommon helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LogView.Common;
using LogView.Templates;
using System.Windows.Threading;

namespace LogView.MC602
{
    /// <summary>
    /// Interaction logic for FrmMonthLogger.xaml
    /// </summary>
    public partial class FrmMonthLogger : UserControl
    {
        /// <summary>
        /// Rows built by the reader thread. They are copied into m_MLDS by UpdateData on the UI
        /// thread, so access goes through registersLock. Replaced by InitializeData at every read.
        /// </summary>
        private MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        /// <summary>
        /// Taken by both the reader thread and the timer around Registers_Temp rows and the
        /// RegisterUnit row.
        /// </summary>
        private readonly object registersLock = new object();
        /// <summary>
        /// Dataset bound to ucData. InitializeData replaces it at each read, so UpdateUCData must
        /// rebind the grid afterwards.
        /// </summary>
        private MonthLogDataSet m_MLDS = new MonthLogDataSet();
        /// <summary>
        /// Set when a meter call returns false, by ReadCustomerNo, ReadSetOfMonths or
        /// ReadMonthRegister. ReadData's loop ends on it.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Indexed by each checkbox's ColumnNumber. UpdateUnits overwrites entries here with
        /// caption plus unit, while headerList keeps the plain captions.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        /// <summary>
        /// Created on the first read and reused after that. Started by each read and stopped by its
        /// own tick once reading finishes.
        /// </summary>
        DispatcherTimer updateTimer = null;

        System.Threading.Thread backgroundThread = null;
        /// <summary>
        /// Written by the reader thread and read and cleared by updateTimer_Tick. Set only at the
        /// normal end of ReadData, so Save is enabled only after a full read.
        /// </summary>
        Boolean blnEnableSaveButton = false;
        Boolean blnFinishedReading = false;
        Boolean UpdateDataGrid = false;
        /// <summary>
        /// Number of rows in Registers_Temp after the last finished batch. UpdateData copies rows
        /// up to this count.
        /// </summary>
        int updatedCount = 0;

        /// <summary>
        /// Month offsets back from today, taken from the combo values, where 1 is the previous
        /// month. After the swap in btnRead_Click, month1 &lt;= month2.
        /// </summary>
        ushort month1;
        ushort month2;

        /// <summary>
        /// Parallel lists with one entry per checked register, in wrapPanel order. The same index
        /// refers to the same register in all three.
        /// </summary>
        List<string> listRegisterName1;
        List<UInt16> listRegisterId;
        List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        #region Construction, Loaded, Localize

        public FrmMonthLogger()
        {
            this.InitializeComponent();

            imgReading.Visibility = Visibility.Hidden;  //Because it is visible in Blend for design purposes
            // Called directly from the constructor. The combos are filled before the saved
            // wrapPanel settings are restored.
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets the captions and builds headerList in column order. Id is 0, Date is 1, E1 is 2 and
        /// so on. UpdateUnits addresses these positions through each checkbox's ColumnNumber.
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

            headerList.Add("Id"); //Id
            headerList.Add(LogView.Common.Language.Language.Default.Date); //Date

            rcbE1.Caption = LogView.Common.Language.Language.Default.E1;
            headerList.Add(LogView.Common.Language.Language.Default.E1);
            rcbE2.Caption = LogView.Common.Language.Language.Default.E2;
            headerList.Add(LogView.Common.Language.Language.Default.E2);
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3;
            headerList.Add(LogView.Common.Language.Language.Default.E3);
            rcbE4.Caption = LogView.Common.Language.Language.Default.E4;
            headerList.Add(LogView.Common.Language.Language.Default.E4);
            rcbE5.Caption = LogView.Common.Language.Language.Default.E5;
            headerList.Add(LogView.Common.Language.Language.Default.E5);
            rcbE6.Caption = LogView.Common.Language.Language.Default.E6;
            headerList.Add(LogView.Common.Language.Language.Default.E6);
            rcbE7.Caption = LogView.Common.Language.Language.Default.E7;
            headerList.Add(LogView.Common.Language.Language.Default.E7);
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
            rcbV2.Caption = LogView.Common.Language.Language.Default.V2;
            headerList.Add(LogView.Common.Language.Language.Default.V2);
            rcbVA.Caption = LogView.Common.Language.Language.Default.VA;
            headerList.Add(LogView.Common.Language.Language.Default.VA);
            rcbVB.Caption = LogView.Common.Language.Language.Default.VB;
            headerList.Add(LogView.Common.Language.Language.Default.VB);
            rcbHour.Caption = LogView.Common.Language.Language.Default.HourCounter;
            headerList.Add(LogView.Common.Language.Language.Default.HourCounter);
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
            rcbMaxPower1DateMdr.Caption = LogView.Common.Language.Language.Default.Power1MaxDate;
            headerList.Add(LogView.Common.Language.Language.Default.Power1MaxDate);
            rcbMaxPower1Mdr.Caption = LogView.Common.Language.Language.Default.Power1Max;
            headerList.Add(LogView.Common.Language.Language.Default.Power1Max);
            rcbMinPower1DateMdr.Caption = LogView.Common.Language.Language.Default.Power1MinDate;
            headerList.Add(LogView.Common.Language.Language.Default.Power1MinDate);
            rcbMinPower1Mdr.Caption = LogView.Common.Language.Language.Default.Power1Min;
            headerList.Add(LogView.Common.Language.Language.Default.Power1Min);

            //Initialize headerListWithUnits
            foreach (string h in headerList)
            {
                // Starts as a plain copy, so columns without a known unit still show their
                // caption.
                headerListWithUnits.Add(h);
            }
        }
        private void UserControl_Loaded()
        {
            SetCmbMonths();
            // Restores the wrapPanel settings that UserControl_Unloaded saved into MC602CmbMonths.
            Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC602CmbMonths, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Also called from btnRead_Click, so the current selection is saved at every read and
            // not only on unload.
            Properties.Settings.Default.MC602CmbMonths = Common.clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        public void SetCmbMonths()
        {
            List<LogView.Common.clsCmbItems> months = new List<Common.clsCmbItems>();
            // Builds 36 items. Value "i" pairs with the month name and year of i months before
            // today, so "1" is the previous month and "36" is three years back.
            for (int i = 1; i <= 36; i++)
            {
                DateTime dt = DateTime.Today.AddMonths(-i);
                months.Add(new Common.clsCmbItems(i.ToString(), dt.ToString("MMMM") + " " + dt.Year));
            }

            //FROM
            cmbFrom.ItemsSource = months;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";
			
			//TO
            cmbTo.ItemsSource = months;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        #endregion

        #region Progress

        /// <summary>
        /// Forwards to the clsMain singleton's progress bar. It is set from both the UI thread and
        /// the reader thread.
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

        #region Button

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so a leftover flag from an earlier read cannot end the new one early.
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                Common.FrmMessageBox aFrmMessageBox = new Common.FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                aFrmMessageBox.ShowDialog();
            }
            else //1 or more checked
            {
                // Both ends of the range are required. Without them the click does nothing.
                if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                    return;

                // An enabled Save button means unsaved data from the last read. InitializeData is
                // about to replace m_MLDS, so the user is offered a save first.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    Common.FrmMessageBox aFrmMessageBox = new Common.FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (aFrmMessageBox.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                if(updateTimer == null)
                {
               
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += updateTimer_Tick;
                    updateTimer.Interval = TimeSpan.FromMilliseconds(500);
                }
                updateTimer.Start();
                this.Cursor = Cursors.Wait;

                // These values are the strings "1" to "36" from SetCmbMonths.
                month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
                month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());

                // Swaps so month1 is the nearer month. For example, From 5 and To 2 become 2 and
                // 5.
                if (month1 > month2)
                {
                    ushort temp = month1;
                    month1 = month2;
                    month2 = temp;
                }

                // The order matters. InitializeData makes a fresh dataset, and SaveRegisters fills
                // RegisterInUse and the lists the thread reads. UpdateUCData then binds the new
                // empty tables, all before the thread starts.
                InitializeData();
                SaveRegisters();
                UpdateUCData();
                // A new thread is started only when none exists or the last one has stopped.
                if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    backgroundThread = new System.Threading.Thread(ReadData);
                    // STA is set because the thread opens FrmMessageBox dialogs itself.
                    backgroundThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    backgroundThread.Start();
                }
                // Persists the checkbox selection by calling the unload handler directly.
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
        }

        void updateTimer_Tick(object sender, EventArgs e)
        {
            // The finished flag also forces a copy, so the last batch reaches the grid before the
            // timer stops.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }

            // Ends the read: stops polling, re-enables the buttons, hides the busy image and
            // resets progress.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;//v1.1.1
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
        /// Copies rows from curRowCount up to updatedCount - 1 out of Registers_Temp into m_MLDS.
        /// For example, with 16 rows shown and updatedCount 32, rows 16 to 31 are copied.
        /// </summary>
        private void UpdateData()
        {
            int curRowCount = m_MLDS.Register.Count;
            if (updatedCount > curRowCount)
            {
                // On the first copy the headers get their units before any rows show. The lock is
                // held because the reader thread writes RegisterUnit.
                if (curRowCount == 0) lock (registersLock) UpdateUnits();
                for (int j = curRowCount; j < updatedCount; j++)
                {
                    object[] items = null;
                    lock (registersLock)
                    {
                        // Only the values are taken under the lock. The new row is built and added
                        // to the bound table outside it.
                        if (Registers_Temp.Count > j) items = Registers_Temp[j].ItemArray;
                    }
                    if (items != null)
                    {
                        MonthLogDataSet.RegisterRow r = m_MLDS.Register.NewRegisterRow();
                        r.ItemArray = items;
                        // Turns the info code into display text in the grid copy only.
                        // Registers_Temp keeps the raw value.
                        r.INFO = Common.clsUtils.InfoCodeToString(r.INFO);
                        m_MLDS.Register.AddRegisterRow(r);
                        if (m_MLDS.Register.Count == 1) UpdateUCData(); //The first row has been added >> update ucData.  This must be now because of header text which is filled in during binding
                    }
                }
                // Refreshed after each batch so the grid shows the customer number read by the
                // thread.
                ucData.CustomerNo = m_MLDS.CustomerNo.GetCustomerNo();
            }
        }

        private void InitializeData()
        {
            // Creates one blank RegisterUnit row. ReadMonthRegister and UpdateUnits address it as
            // index 0.
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();
            MonthLogDataSet.RegisterUnitRow ru = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            m_MLDS.RegisterUnit.AddRegisterUnitRow(ru);
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;//v1.1.1
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        private void SaveRegisters()
        {
            // Makes one RegisterInUse row holding, for each checkbox, a true or false column named
            // after RegisterName1. UpdateUCData gives this row to ucData as ItemsSelection.
            MonthLogDataSet.RegisterInUseRow ri = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(ri);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<UInt16>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();
            //Go through all UCRegisterCheckBoxes
            foreach (object o in wrapPanel.Children)
            {
                // Children that are not UCRegisterCheckBox are skipped.
                if(o != null)
                {
                    if (o is UCRegisterCheckBox)
                    { 
					    if (((UCRegisterCheckBox)o).Checked)
					    {
						    listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
						    listRegisterId.Add((UInt16)((UCRegisterCheckBox)o).RegisterId);
						    listRegisterType.Add(((UCRegisterCheckBox)o).RegisterType);
							
						    ri[((UCRegisterCheckBox)o).RegisterName1] = true;
					    }
					    else
					    {
						    ri[((UCRegisterCheckBox)o).RegisterName1] = false;
					    }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            // Rebinding is needed whenever m_MLDS has been replaced, since ucData would otherwise
            // still show the old tables.
            ucData.ItemsSource = m_MLDS.Register.AsDataView();
            ucData.ItemsSelection = m_MLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_MLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "MMMM yyyy";
            ucData.DateTimeStringFormat = "d";
            // Called last so the visibility and headers use the sources and header list set above.
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Sets each checkbox's header to its caption plus the unit text from RegisterUnit[0]. Any
        /// exception is swallowed, for example a missing unit or a column number outside the list,
        /// and that header keeps its previous text.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object o in wrapPanel.Children)
            {
                if(o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)o).ColumnNumber;
                            string RegisterName1 = ((UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[columnNumber] =
                                headerList[columnNumber] + " " + Common.clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][RegisterName1]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. It copies month1 and month2 into locals and talks to the
        /// UI only through the shared flags and Progress.
        /// </summary>
        private void ReadData()
        {
            ushort fromMonth = month1;
            ushort endMonth = month2;
            bConnectionLost = false;
            Progress = 0;

            // The customer number is read first. A failure here stops the read before any months
            // are requested.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                Common.FrmMessageBox aFrmMessageBox = new Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                aFrmMessageBox.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // For example, months 1 to 36 give 36, which is used as the progress maximum.
            int numberOfMonths = endMonth - fromMonth + 1;
            int iProgressStart = fromMonth;
            ProgressMax = numberOfMonths;
            ushort lastFoundMonth = (UInt16)0;
            Boolean bDone = false;
            Boolean dataFoundInPreviousRead = false;
            // Each pass reads up to 16 months starting at fromMonth, and the next pass starts just
            // after lastFoundMonth. For months 1 to 36, the passes cover 1-16, 17-32 and then
            // 33-36. The last pass ends because endMonth equals lastFoundMonth.
            while (!bDone && !bConnectionLost)
            {
                ReadSetOfMonths(fromMonth, endMonth,
                    ref lastFoundMonth, ref bDone, dataFoundInPreviousRead);

                // The count is published only after the whole batch, including register values,
                // has been written. This way the timer copies complete rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                if (bDone || endMonth == lastFoundMonth)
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
                    // Progress counts months done. Any exception from the setter falls back to
                    // showing it full.
                    Progress = fromMonth - iProgressStart;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    Common.FrmMessageBox aFrmMessageBox = new Common.FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    aFrmMessageBox.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }

                // After a pass, a later empty batch no longer shows the no-data message.
                dataFoundInPreviousRead = true;
            }
            // Reached only when the loop ends without a lost connection.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }
        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string CustomerNo;

            // A false result from the meter counts as a lost connection. ReadData then shows the
            // lost-connection message and returns before the month loop.
            bConnectionLost = !clsMain.ReadCustomerNo(out CustomerNo);

            // The value is stored even when the read failed.
            m_MLDS.CustomerNo.SetCustomerNo(CustomerNo);
        }

        /// <summary>
        /// Reads the date register for up to 16 months. It makes one Registers_Temp row per
        /// non-zero date, then fills every checked register for those rows. The dates come as
        /// yymmdd numbers: year is 2000 + value / 10000, month is (value % 10000) / 100, and day is
        /// value % 100.
        /// </summary>
        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth,
            ref ushort lastFoundMonth, ref Boolean bDone, Boolean dataFoundInPreviousRead)
        {
            // Caps the batch at 16. For example, months 33 to 36 give 4.
            Byte numberOfrecords = (byte)Math.Min(16, endMonth - fromMonth + 1);
            List<double> foundTimes = new List<double>();
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>();
            String errorMessage = "";
            Byte unit = 0;
            MonthLogDataSet.RegisterRow rowTemp;

            Boolean bFound = clsMain.GetHistMonthData((UInt16)1003, fromMonth, numberOfrecords, foundTimes, out unit, out errorMessage);

            // Trimmed to what the meter actually returned.
            numberOfrecords = (byte)foundTimes.Count;
            // An empty answer ends the read. In that case the lastFoundMonth below is not used for
            // another pass.
            if (foundTimes.Count == 0) bDone = true;

            lastFoundMonth = fromMonth;
            lastFoundMonth += (ushort)(foundTimes.Count - 1);

            if (bFound)
            {
                for (int i = 0; i < numberOfrecords; i++)
                {
                    double foundTimeDouble = foundTimes[i];
                    // A zero date ends the stored data. The batch is cut at index i and the read
                    // is marked done.
                    if (foundTimeDouble != 0)
                    {
                        int year = 2000 + Convert.ToInt32(foundTimeDouble) / 10000;
                        int month = (Convert.ToInt32(foundTimeDouble) % 10000) / 100;
                        int day = (Convert.ToInt32(foundTimeDouble) % 100);
                        DateTime recordTime = new DateTime(year, month, day);

                        lock (registersLock)
                        {
                            rowTemp = Registers_Temp.NewRegisterRow();
                            // Id is the month offset back from today, not a row counter.
                            rowTemp.Id = fromMonth + i;
                            rowTemp.Date = recordTime;
                            Registers_Temp.AddRegisterRow(rowTemp);
                        }
                        // rowArray holds the same row objects, so ReadMonthRegister writes
                        // straight into Registers_Temp rows.
                        rowArray.Add(rowTemp);
                    }
                    else
                    {
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += (ushort)i;
                        numberOfrecords = (byte)i;
                        bDone = true;
                    }

                }
            }
            else
            {
                // A false result counts as a lost connection. The field is set directly because it
                // is not passed by ref.
                bConnectionLost = true;
            }

            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Makes one meter call per checked register. The calls stop after the first
                    // one that fails.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (!bConnectionLost)
                            ReadMonthRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromMonth, numberOfrecords);
                    }

                }
                else
                {
                    // The no-data message appears only when the very first batch is empty.
                    if (!dataFoundInPreviousRead)
                    {
                        Common.FrmMessageBox aFrmMessageBox = new Common.FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedMonths);
                        aFrmMessageBox.ShowDialog();
                    }
                }
            }

        }

        /// <summary>
        /// Reads numberOfMonth values of one register starting at fromMonth. Value j goes into
        /// rowArray[j] under the column named RegisterName1, converted with the unit and register
        /// type. The unit is also stored in RegisterUnit[0] for the headers.
        /// </summary>
        private void ReadMonthRegister(UInt16 RegisterId, String RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte unit = 0;
            string errorMessage = "";
            List<double> values = new List<double>();

            bool bSuccess = clsMain.GetHistMonthData(RegisterId, fromMonth, (byte)numberOfMonth, values, out unit, out errorMessage);
            if(bSuccess)
            {
                // An empty result leaves the register's column and unit unset without counting as
                // a failure.
                if (values.Count > 0)
                {
                    lock (registersLock)
                    {
                        m_MLDS.RegisterUnit[0][RegisterName1] = unit;
                    }
                    for (byte j = 0; j < values.Count; j++)
                    {
                        MonthLogDataSet.RegisterRow r = rowArray[j];
                        decimal rawValue = (decimal)values[j];
                        lock (registersLock)
                        {
                            r[RegisterName1] = Common.clsUtils.GetRegisterValue(rawValue, unit, RegisterType);
                        }
                    }
                }

            }
            else
            {
                bConnectionLost = true;
            }
        }

        private Boolean IsAnyRCBChecked()
        {
            // Checks the checkboxes inside wrapPanel.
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
            // Passes the dataset, its row count, the data directory and the Save button to
            // clsCommon. The meter name is used as a title and as a prefix.
            Common.clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }


        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load, m_MLDS holds the loaded data. Units, info texts and the
            // grid binding are then refreshed in that order.
            if (Common.clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }
        /// <summary>
        /// Runs InfoCodeToString over each row's INFO value. A row whose conversion throws keeps
        /// its current text.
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

        #endregion
    }
}
