using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using Microsoft.Win32;
using System.Threading;
using LogView.Common;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.Data.OleDb;
using LogView.Common.Language;
using System.Security.Permissions;

namespace LogView.READyGateway
{
    /// <summary>
    /// Interaction logic for FrmHourLogger.xaml
    /// </summary>
    public partial class FrmHourLogger : UserControl
    {
        #region Variables

        private int hour1;
        private int hour2;

        public HourLogDataSet.RegisterDataTable Registers_Temp = new HourLogDataSet.RegisterDataTable();
        public HourLogDataSet m_HLDS = new HourLogDataSet();
        private bool bConnectionLost = false;

        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;

        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;

        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;

        bool UpdateDataGrid = false;
        int updatedCount = 0;
        private readonly object dataLock = new object();

        #endregion Variables

        public FrmHourLogger()
        {
            InitializeComponent();

            imgReading.Visibility = System.Windows.Visibility.Collapsed;
            this.UserControl_Loaded();
            LocalizeMe();
        }

        #region UserControl Event Handler

        public void LocalizeMe()
        {
            cmbFrom.ToolTip = LogView.Common.Language.Language.Default.From;
            cmbTo.ToolTip = LogView.Common.Language.Language.Default.To;

            btnRead.Content = LogView.Common.Language.Language.Default.Read;

            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;

            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // The order here must match the ColumnNumber values of the check boxes: Id 0, Date 1,
            // V1 2, V1Reverse 3, Info 4.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);

            rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
            headerList.Add(LogView.Common.Language.Language.Default.V1);
            
            rcbV1R.Caption = LogView.Common.Language.Language.Default.V1Reverse;
            headerList.Add(LogView.Common.Language.Language.Default.V1Reverse);

            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);

            // This starts as a copy without units. UpdateUnits later fills in the register
            // columns.
            foreach (string header in headerList)
            {
                headerListWithUnits.Add(header);
            }
        }

        private void UserControl_Loaded()
        {
            SetCmbHours();
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.READyGatewayCmbHours, wrapPanel);
        }

        public void SetCmbHours()
        {
            List<clsCmbItems> hours = new List<clsCmbItems>();

            for (int i = 1; i <= 1392 ; i++)
            {
                hours.Add(new clsCmbItems(i.ToString(), i.ToString()));
            }

            // Both boxes share the same list of hour numbers.
            cmbFrom.ItemsSource = hours;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";

            cmbTo.ItemsSource = hours;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The check box selection is stored in the settings and restored when the control
            // loads.
            Properties.Settings.Default.READyGatewayCmbHours = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        #endregion UserControl Event Handler

        #region Controls Event Handler

        /// <summary>
        /// This maps to the shared progress bar in clsMain. The background thread also sets it.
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

        #region Button Handler

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            // If nothing is selected to be read then exit event handler.
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox frmMessage = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                frmMessage.ShowDialog();
                return;
            }

            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
            {
                return;
            }

            // Save is enabled only while read or loaded data exists. The user gets a chance to
            // save it before the tables are replaced.
            if (btnSave.IsEnabled == true)
            {
                btnSave.IsEnabled = false;
                FrmMessageBox frmMessage = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                bool? result = frmMessage.ShowDialog();
                if (result == true)
                {
                    btnSave_Click(null, null);
                }
            }

            // The timer is created once and reused on every read. It polls the background flags
            // every 500 ms.
            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }
            updateTimer.Start();

            this.Cursor = System.Windows.Input.Cursors.Wait;
            //Load Hour Records from the meter on a background thread

            hour1 = Convert.ToInt32(cmbFrom.SelectedValue.ToString());
            hour2 = Convert.ToInt32(cmbTo.SelectedValue.ToString());

            // Swapping the values lets From be later than To.
            if (hour1 > hour2)
            {
                int h = hour1;
                hour1 = hour2;
                hour2 = h;
            }

            InitializeData();

            SaveRegisters();

            UpdateUCData();

            // Has not read data as yet...
            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
            {
                imgReading.Visibility = System.Windows.Visibility.Visible;

                backgroundThread = new Thread(ReadData);
                // The thread may show FrmMessageBox dialogs. WPF windows need an STA thread.
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }

            // This persists the register selection on each read, not just when the control
            // unloads.
            UserControl_Unloaded(null, null);   // Save settings
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        void updateTimer_Tick(object sender, EventArgs e)
        {
            // If when loading hour logs to screen is completed
            // or when the hour log data is been read and a row of the register table
            // has been read then show the data the register table
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                this.UpdateData();
            }
            // If completed then the set progress bar to zero and show complete buttons.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;

                // The timer stops only after the finishing tick, which also re-enables the
                // buttons.
                updateTimer.Stop();

                btnRead.IsEnabled = btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = true;
                imgReading.Visibility = System.Windows.Visibility.Collapsed;
                Progress = 0;
            }
            // If enable save button is true then enable save button
            // for all updates to archives to occure.
            if (blnEnableSaveButton == true)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        #endregion Button Handler

        #endregion Control Event Handler

        #region Read Data

        /// <summary>
        /// Is called by the main thread to copy newly read rows
        /// into the hour log table that is shown.
        /// </summary>
        private void UpdateData()
        {
            int UIDataRows = m_HLDS.Register.Count;
            // Only rows beyond those already shown are copied. A row is copied only once it exists
            // in Registers_Temp.
            lock (dataLock)
            if (updatedCount > UIDataRows)
            {
                // Units are applied to the headers once, before the first row, when the unit row
                // already holds the first block's codes.
                if (UIDataRows == 0)
                {
                    this.UpdateUnits();
                }
                for (int i = UIDataRows; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        HourLogDataSet.RegisterRow registerRow = m_HLDS.Register.NewRegisterRow();
                        registerRow.ItemArray = Registers_Temp[i].ItemArray;

                        // Info is converted only in the shown table. Registers_Temp keeps the raw
                        // value.
                        registerRow.Info = clsUtils.MAG8000Info(registerRow.Info);

                        m_HLDS.Register.AddRegisterRow(registerRow);

                        // The grid is rebound after the first row so that the headers show the
                        // units.
                        if (m_HLDS.Register.Count == 1)
                        {
                            this.UpdateUCData();
                        }
                    }
                }
                ucData.SerialNo = m_HLDS.SerialNo.GetSerialNo();
            }
        }

        /// <summary>
        /// Sets up all table and rows necessary for data to be read from hour log.
        /// </summary>
        private void InitializeData()
        {
            // Each read starts from new tables. Earlier results are dropped unless they were
            // saved.
            this.Registers_Temp = new HourLogDataSet.RegisterDataTable();
            this.m_HLDS = new HourLogDataSet();

            // Add to RegisterUnit row so that a row exists
            HourLogDataSet.RegisterUnitRow unitRow = m_HLDS.RegisterUnit.NewRegisterUnitRow();
            m_HLDS.RegisterUnit.AddRegisterUnitRow(unitRow);

            // Disable buttons
            btnRead.IsEnabled = btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = false;
            Progress = 0;
            
        }

        /// <summary>
        /// Gets all check boxes that are checked and keeps
        /// these registers to be read from the meter
        /// </summary>
        private void SaveRegisters()
        {
            //Set default Register In Use for All
            HourLogDataSet.RegisterInUseRow inUseRow = m_HLDS.RegisterInUse.NewRegisterInUseRow();
            // A single row holds one true/false flag per register column, keyed by RegisterName1.
            m_HLDS.RegisterInUse.AddRegisterInUseRow(inUseRow);

            // List box of columns names
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();

            foreach (object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)obj).Checked == true)
                        {
                            listRegisterName1.Add(((Templates.UCRegisterCheckBox)obj).RegisterName1);
                            listRegisterId.Add((ushort)((Templates.UCRegisterCheckBox)obj).RegisterId);
                            inUseRow[((Templates.UCRegisterCheckBox)obj).RegisterName1] = true;
                        }
                        else
                        {
                            inUseRow[((Templates.UCRegisterCheckBox)obj).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = m_HLDS.Register.AsDataView();
            ucData.ItemsSelection = m_HLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_HLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            // "d" is the short date pattern.
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        private void UpdateUnits()
        {
            foreach (object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int index = ((Templates.UCRegisterCheckBox)obj).ColumnNumber;
                            string RegisterName1 = ((Templates.UCRegisterCheckBox)obj).RegisterName1;

                            // ColumnNumber indexes both header lists. If the lookup or the byte
                            // cast fails, the header keeps its previous text.
                            headerListWithUnits[index] = headerList[index] + " " + clsUtils.UnitsForRegisters2((byte)m_HLDS.RegisterUnit[0][RegisterName1]);
                        }
                        catch { }
                    }
                }
            }
        }


        private void ReadData()
        {
            ushort fromHour = (ushort)hour1;
            ushort endHour = (ushort)hour2;
            bConnectionLost = false;

            // Set progress bar to zero when about to read data
            this.Progress = 0;

            // Read serial number. Only needs to be done once so there is no need
            // to read the serial number in subsequent read.
            ReadSerialNo(ref bConnectionLost);

            if (bConnectionLost)
            {
                FrmMessageBox frmMessage = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                frmMessage.ShowDialog();

                blnFinishedReading = true;
                return;
            }

            int numberOfHours = endHour - fromHour + 1;
            int loopBeginningHour = fromHour;
            ProgressMax = (numberOfHours);

            ushort lastFoundHour = 0;
            bool bAllDataHasBeenRead = false;

            bool dataFoundInPreviousRead = false;

            while (!bAllDataHasBeenRead && !bConnectionLost)
            {
                ReadSetOfHours(fromHour, endHour, ref lastFoundHour, ref bAllDataHasBeenRead, dataFoundInPreviousRead);

                // These two fields hand over to the UI timer. Rows are copied to the shown table
                // only on a timer tick.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // The read is done when the block ended on its first hour or reached endHour. For
                // example, 1 to 40 reads 1–16, 17–32 and then 33–40, and 40 equals endHour.
                if (fromHour == lastFoundHour || endHour == lastFoundHour)
                {
                    blnFinishedReading = true;
                    bAllDataHasBeenRead = true;
                }
                else
                {
                    // The next block starts right after the last hour found.
                    fromHour = lastFoundHour;
                    fromHour++;
                }

                try
                {
                    // Progress counts the hours advanced from the start hour. Its maximum is the
                    // total number of hours.
                    Progress = (fromHour - loopBeginningHour);
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox frmMessage = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    frmMessage.ShowDialog();

                    blnFinishedReading = true;
                    return;
                }

                // From now on an empty block no longer shows the "no data" message.
                dataFoundInPreviousRead = true;
            }

            // This is reached only when no connection loss happened inside the loop, because that
            // path returns early without enabling Save.
            this.blnEnableSaveButton = true;
            this.blnFinishedReading = true; // Finished, add data to grid
        }

        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string SerialNo;

            bConnectionLost = !clsMain.ReadSerialNo(clsMain.enumDestinationAddress.Meter, out SerialNo);

            m_HLDS.SerialNo.SetSerialNo(SerialNo);
        }

        /// <summary>
        /// Try and read from a start hour up to an endhour. The number of hours should 
        /// not be more than 16 as the Energy Meter only reads up to 16 hours at
        /// a time so this byte must not be larger than 16 hours.
        /// </summary>
        /// <param name="fromHour">Beginning of hour that need to be read.</param>
        /// <param name="endHour">End or last hour that need to be read.</param>
        /// <param name="lastFoundHour">Last found hour is the last hour read.</param>
        /// <param name="bDone">Has all the hours been read.</param>
        /// <param name="dataFoundInPreviousRead">Has a previous read already been done.</param>
        private void ReadSetOfHours(ushort fromHour, ushort endHour, ref ushort lastFoundHour, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // A single request covers at most 16 hours. For example, hours 10 to 50 give 41, so
            // only 10 to 25 are asked for in this call.
            byte numberOfHours = (byte)Math.Min(16, (endHour - fromHour + 1));

            List<double> listDateTime = new List<double>();
            List<double> listTime = new List<double>();

            List<HourLogDataSet.RegisterRow> rowArray = new List<HourLogDataSet.RegisterRow>();

            string Info = "";
            byte bUnit = 0;

            // The first call decides how many hours exist. The second call then asks for exactly
            // that many values, so the two lists line up by index.
            bool getHistHourDataResult = clsMain.GetHistHourData(clsMain.enumDestinationAddress.Meter, 1003, fromHour, numberOfHours, listDateTime, out bUnit, out Info);

            if (getHistHourDataResult)
            {
                getHistHourDataResult = clsMain.GetHistHourData(clsMain.enumDestinationAddress.Meter, 1002, fromHour, ((byte)listDateTime.Count), listTime, out bUnit, out Info);
            }

            // The count is what the meter actually returned. It can be lower than the 16 that were
            // requested.
            numberOfHours = (byte)listDateTime.Count;
            lastFoundHour = fromHour;
            // This is the last hour of the block if every date turns out nonzero. For example,
            // fromHour 10 with 16 values gives 25.
            lastFoundHour = (ushort)(lastFoundHour + ((ushort)Math.Max(0, listDateTime.Count - 1)));

            if (getHistHourDataResult)
            {
                // Read each value that was read from meter and put into row of table for UI.
                for (int i = 0; i < numberOfHours; i++)
                {
                    double tempDateTime = listDateTime[i];
                    double tempTime = listTime[i];

                    // A zero date marks an hour with no record. Reading stops at the first such
                    // hour.
                    if (tempDateTime != 0)
                    {
                        // The date value is decoded as yymmdd. For example, 240315 gives 15 March
                        // 2024.
                        int iYear = (Convert.ToInt32(tempDateTime) / 10000 + 2000);
                        int iMonth = (Convert.ToInt32(tempDateTime) % 10000) / 100;
                        int iDay = (Convert.ToInt32(tempDateTime) % 100);

                        // The second value is decoded as hhmmss. For example, 143005 gives
                        // 14:30:05.
                        int iHour = Convert.ToInt32(tempTime) / 10000;
                        int iMinutes = (Convert.ToInt32(tempTime) % 10000) / 100;
                        int iSeconds = Convert.ToInt32(tempTime) % 100;

                        DateTime dateTime = new DateTime(iYear, iMonth, iDay, iHour, iMinutes, iSeconds);

                        
                        lock (dataLock)
                        {
                            HourLogDataSet.RegisterRow hourLogRow = Registers_Temp.NewRegisterRow();
                            // The Id is the meter hour number, not the position in the table.
                            hourLogRow.Id = fromHour + i;
                            hourLogRow.Date = dateTime;
                            Registers_Temp.AddRegisterRow(hourLogRow);
                            rowArray.Add(hourLogRow);
                        }
                    }
                    else
                    {
                        // Here lastFoundHour is the empty hour itself. Setting numberOfHours to i
                        // ends the loop and limits the register reads to the rows found.
                        lastFoundHour = fromHour;
                        lastFoundHour = (ushort)(lastFoundHour + ((ushort)i));
                        numberOfHours = (byte)i;
                        // bDone stops the outer loop in ReadData even when lastFoundHour matches
                        // neither bound.
                        bDone = true;
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }

            // There is nothing to do if connection is down. Do not try and read registers.
            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Loop for each checkbox that was checked and saved and see if has any data
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        // Once one register read fails, the remaining registers of this block are
                        // skipped.
                        if (!bConnectionLost) ReadHourRegister(listRegisterId[i], listRegisterName1[i], rowArray, fromHour, numberOfHours);
                    }
                }
                else
                {
                    // The "no data" message appears only when the very first block is empty. A
                    // later empty block just ends the read.
                    if (!dataFoundInPreviousRead)
                    {
                        // There was no data found in either the previous
                        // or first read so put up message that there is no data found
                        // for these hours
                        FrmMessageBox frmMessage = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedHours);
                        frmMessage.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Loop trough the register row array and assign a row for each hour that has a date and time.
        /// </summary>
        /// <param name="RegisterId">EM Register Id</param>
        /// <param name="RegisterName1">EM Register name 1.</param>
        /// <param name="rowArray">Array of rows that has been assigned.</param>
        /// <param name="fromHour">From hour</param>
        /// <param name="numberOfHours">Total number of hours that need to be read.</param>
        private void ReadHourRegister(ushort RegisterId, string RegisterName1, List<HourLogDataSet.RegisterRow> rowArray, ushort fromHour, ushort numberOfHours)
        {            
            byte UnitCode = 0;
            string info = "";

            List<double> tempLD = new List<double>();
            bool getHistHourDataResult;
            
            // Gateway registers are read from the gateway, all others from the meter.
            if (RegisterName1.ToLower().StartsWith("gateway"))
            {
                getHistHourDataResult = clsMain.GetHistHourData(clsMain.enumDestinationAddress.Gateway, RegisterId, fromHour, ((byte)numberOfHours), tempLD, out UnitCode, out info);
                
            }
            else
            {
                getHistHourDataResult = clsMain.GetHistHourData(clsMain.enumDestinationAddress.Meter, RegisterId, fromHour, ((byte)numberOfHours), tempLD, out UnitCode, out info);
               
            }    

            if (getHistHourDataResult)
            {
                lock (dataLock)
                if (tempLD.Count > 0)
                {
                    // There is only one unit row. Each block overwrites the unit with the latest
                    // code returned for this register.
                    m_HLDS.RegisterUnit[0][RegisterName1] = UnitCode;

                    // Read each value that was read from meter and put into row of table for UI.
                    for(byte i = 0; i < tempLD.Count; i++)
                    {
                        // Value i belongs to rowArray[i]. This holds because rowArray has one row
                        // per hour from fromHour with no gaps, ending at the first zero date.
                        rowArray[i][RegisterName1] = tempLD[i];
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
            clsCommon.SaveData(m_HLDS, clsMain.DataDir, btnSave, m_HLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.HourlyLog, clsMain.MeterNameShort + "HourLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_HLDS, clsMain.DataDir, btnSave, m_HLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.HourlyLog, clsMain.MeterNameShort + "HourLog"))
            {
                // After a load, the units are applied first, then the Info text is converted, then
                // the grid is rebound to the loaded tables.
                Progress = 0;
                this.UpdateUnits();
                this.UpdateLanguage();
                this.UpdateUCData();
            }
        }

        private void UpdateLanguage()
        {
            foreach (HourLogDataSet.RegisterRow row in m_HLDS.Register)
            {
                try
                {
                    // Rows whose Info cannot be converted keep their value.
                    row.Info = clsUtils.MAG8000Info(row.Info);
                }
                catch { }
            }
        }

        #endregion Read Data
    }
}
