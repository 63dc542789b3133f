/*
 * A WPF user control that reads a meter's hourly log for a chosen day range and the ticked
 * registers, shows the rows in a grid control, and saves or loads them as files. The Update button
 * asks the meter for its newest timestamp, which sets the date-picker limits and enables Read.
 * Read resets the dataset, records the ticked registers and starts a background thread; that
 * thread walks back one day at a time, fetching timestamps and then each register's values into a
 * scratch table. A 500 ms UI timer copies finished rows into the displayed dataset and converts
 * INFO codes and temperatures on the way. The two sides share the tables under registersLock and
 * hand off progress through plain bool and int fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using LogView.Common;
using LogView.Common.Language;
using Microsoft.Win32;
using System.Data;

namespace LogView.MC602
{
    /// <summary>
    /// Interaction logic for FrmHourlyLogger.xaml
    /// </summary>
    public partial class FrmHourlyLogger : UserControl
    {
        /// <summary>
        /// Scratch table written by the background thread with raw meter values; UpdateData copies
        /// rows from it into m_DLDS. InitializeData replaces it at the start of each read.
        /// </summary>
        public HourLogDataSet.RegisterDataTable Registers_Temp = new HourLogDataSet.RegisterDataTable();
        /// <summary>
        /// Dataset behind the grid and the save/load files: converted Register rows, one
        /// RegisterInUse row, one RegisterUnit row (index 0) and the customer number.
        /// </summary>
        public HourLogDataSet m_DLDS = new HourLogDataSet();

        /// <summary>
        /// Set by any failed meter call on the background thread; it ends the day loop in ReadData
        /// and the register loop in ReadFor24Hours.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Read range set by btnRead_Click before the thread starts: midnight of the first day to
        /// 23:00 of the last, possibly cut back to DisplayDateEnd.
        /// </summary>
        DateTime day_From;
        DateTime day___To;
        /// <summary>
        /// Parallel lists filled by SaveRegisters: the same index pairs a ticked register's column
        /// name with its meter id.
        /// </summary>
        List<string> listRegisterName1;
        List<UInt16> listRegisterId;
        private string m_fileExtension = "HourlyLog";
        /// <summary>
        /// Same indexes as headerList, with unit text appended by UpdateUnits; this is the list
        /// handed to the grid.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        /// <summary>
        /// Localized column titles in grid order: Id, Date, then one title per register.
        /// </summary>
        List<string> headerList = new List<string>();

        /// <summary>
        /// Initial picker limits (yesterday back to 64 days ago); btnUpdate_Click replaces them
        /// with a window ending at the meter's newest timestamp.
        /// </summary>
        private DateTime DisplayDateEnd = DateTime.Today.AddDays(-1);
        private DateTime DisplayDateStart = DateTime.Today.AddDays(-64);

        /// <summary>
        /// Created on the first read and reused for every later one.
        /// </summary>
        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;

        /// <summary>
        /// Set on the background thread and consumed and cleared by updateTimer_Tick on the UI
        /// thread.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;
        bool UpdateDataGrid = false;

        /// <summary>
        /// Count of Registers_Temp rows after the last fully read day; UpdateData copies rows up to
        /// this index.
        /// </summary>
        int updatedCount = 0;
        /// <summary>
        /// Running row Id across the whole read, also used as the progress value.
        /// </summary>
        int IdCounter = 0;
        /// <summary>
        /// Guards row creation in Registers_Temp, writes of register values and units, and the copy
        /// into m_DLDS.
        /// </summary>
        private readonly object registersLock = new object();

        public FrmHourlyLogger()
        {
            InitializeComponent();
            imgReading.Visibility = System.Windows.Visibility.Hidden;
            LocalizeMe();
            // Called directly rather than as an event handler, so Read starts disabled and the
            // saved checkbox states are restored as soon as the control is built.
            UserControl_Loaded();
        }

        /// <summary>
        /// Sets captions and builds headerList in column order. Each call appends to both header
        /// lists rather than replacing them.
        /// </summary>
        public void LocalizeMe()
        {
            Headline.Content = LogView.Common.Language.Language.Default.HourlyLog.ToString();
            dtpFrom.ToolTip = LogView.Common.Language.Language.Default.From.ToString();
            dtpTo.ToolTip = LogView.Common.Language.Language.Default.To.ToString();
            btnRead.Content = LogView.Common.Language.Language.Default.Read.ToString();
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll.ToString();
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone.ToString();
            btnSave.Content = LogView.Common.Language.Language.Default.Save_.ToString();
            btnLoad.Content = LogView.Common.Language.Language.Default.Load.ToString();
            // The Update text is shown with its periods removed.
            btnUpdate.Content = LogView.Common.Language.Language.Default.Update_.ToString().Replace(".", "");
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date.ToString());
            rcbE1.Caption = LogView.Common.Language.Language.Default.E1.ToString(); headerList.Add(LogView.Common.Language.Language.Default.E1.ToString());
            rcbE2.Caption = LogView.Common.Language.Language.Default.E2.ToString(); headerList.Add(LogView.Common.Language.Language.Default.E2.ToString());
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3.ToString(); headerList.Add(LogView.Common.Language.Language.Default.E3.ToString());
            rcbE4.Caption = LogView.Common.Language.Language.Default.E4.ToString(); headerList.Add(LogView.Common.Language.Language.Default.E4.ToString());
            rcbE5.Caption = LogView.Common.Language.Language.Default.E5.ToString(); headerList.Add(LogView.Common.Language.Language.Default.E5.ToString());
            rcbE6.Caption = LogView.Common.Language.Language.Default.E6.ToString(); headerList.Add(LogView.Common.Language.Language.Default.E6.ToString());
            rcbE7.Caption = LogView.Common.Language.Language.Default.E7.ToString(); headerList.Add(LogView.Common.Language.Language.Default.E7.ToString());
            rcbV1.Caption = LogView.Common.Language.Language.Default.V1.ToString(); headerList.Add(LogView.Common.Language.Language.Default.V1.ToString());
            rcbV2.Caption = LogView.Common.Language.Language.Default.V2.ToString(); headerList.Add(LogView.Common.Language.Language.Default.V2.ToString());
            rcbINA.Caption = LogView.Common.Language.Language.Default.InputA.ToString(); headerList.Add(LogView.Common.Language.Language.Default.InputA.ToString());
            rcbINB.Caption = LogView.Common.Language.Language.Default.InputB.ToString(); headerList.Add(LogView.Common.Language.Language.Default.InputB.ToString());
            rcbM1.Caption = LogView.Common.Language.Language.Default.M1.ToString(); headerList.Add(LogView.Common.Language.Language.Default.M1.ToString());
            rcbM2.Caption = LogView.Common.Language.Language.Default.M2.ToString(); headerList.Add(LogView.Common.Language.Language.Default.M2.ToString());
            rcbT1.Caption = LogView.Common.Language.Language.Default.T1.ToString(); headerList.Add(LogView.Common.Language.Language.Default.T1.ToString());
            rcbT2.Caption = LogView.Common.Language.Language.Default.T2.ToString(); headerList.Add(LogView.Common.Language.Language.Default.T2.ToString());
            rcbT3.Caption = LogView.Common.Language.Language.Default.T3.ToString(); headerList.Add(LogView.Common.Language.Language.Default.T3.ToString());
            rcbP1.Caption = LogView.Common.Language.Language.Default.P1.ToString(); headerList.Add(LogView.Common.Language.Language.Default.P1.ToString());
            rcbP2.Caption = LogView.Common.Language.Language.Default.P2.ToString(); headerList.Add(LogView.Common.Language.Language.Default.P2.ToString());
            rcbINFO.Caption = LogView.Common.Language.Language.Default.Info.ToString(); headerList.Add(LogView.Common.Language.Language.Default.Info.ToString());

            // A separate copy lets UpdateUnits rebuild each title from the plain one, so unit
            // suffixes never pile up.
            foreach(string header in headerList)
            {
                headerListWithUnits.Add(header);
            }
        }

        private void UserControl_Loaded()
        {
            btnRead.IsEnabled = false;
            // Read stays disabled until btnUpdate_Click has fetched the newest timestamp.
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC602CmbHours, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stores the checkbox states in the settings; btnRead_Click also calls this after
            // starting a read.
            Properties.Settings.Default.MC602CmbHours = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Passing UInt16.MaxValue for both timestamp words returns the logger's timestamps, and
        /// the first one is taken as the newest. Returns false with a localized message when the
        /// call fails or the list is empty; newestDate is then just the current time.
        /// </summary>
        private bool getNewestDate(out DateTime newestDate, out string ErrorMessage)
        {
            newestDate = DateTime.Now;
            ErrorMessage = "";
            List<DateTime> timestamps = new List<DateTime>();

            string error = "";

            bool success = clsMain.GetHistoricalHourDataTimeStamps(UInt16.MaxValue, UInt16.MaxValue, timestamps, out error);
            if (success)
            {
                if (timestamps.Count == 0)
                {
                    ErrorMessage = LogView.Common.Language.Language.Default.ThereIsNoDataInTheLogger;
                    return false;
                }
                newestDate = timestamps[0];
            }
            else
            {
                ErrorMessage = LogView.Common.Language.Language.Default.UnableToReadData;
                return false;
            }
            
            return true;
        }


        /// <summary>
        /// Proxies the shared progress bar on clsMain; written from both the UI thread and the
        /// background thread.
        /// </summary>
        private Int32 Progress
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

        private Int32 ProgressMax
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
        /// Checks that a register is ticked, offers to save unsaved data, normalizes the range,
        /// resets the dataset and starts the reader thread plus the UI polling timer.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blnFinishedReading = false;

                if (!IsAnyRCBChecked())
                {
                    FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                    fmb.ShowDialog();
                    return;
                }

                // An enabled Save button means the previous read is still unsaved; it is disabled
                // first because the data is about to be replaced.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? msgboxresult = fmb.ShowDialog();
                    if (msgboxresult == true)
                    {
                        btnSave_Click(null, null);
                    }
                }
                
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();
                this.Cursor = Cursors.Wait;
                
                // A cleared picker falls back to DisplayDateEnd.
                day_From = dtpFrom.SelectedDate ?? DisplayDateEnd;
                day___To = dtpTo.SelectedDate ?? DisplayDateEnd;
                
                // Swap so the loop in ReadData can walk back from day___To and stop below
                // day_From.
                if (day_From > day___To)
                {
                    DateTime swap = day_From;
                    day_From = day___To;
                    day___To = swap;
                }

                // For days 3 to 5 this gives day 3 00:00 to day 5 23:00. If DisplayDateEnd is day
                // 5 14:00, the clamp below ends the range at 14:00, and ReadData then asks for
                // each day at hour 14.
                day_From = new DateTime(day_From.Year, day_From.Month, day_From.Day, 0, 0, 0);
                day___To = new DateTime(day___To.Year, day___To.Month, day___To.Day, 23, 0, 0);

                if (day___To > DisplayDateEnd)
                {
                    day___To = DisplayDateEnd;
                }

                // InitializeData must run first: SaveRegisters adds its RegisterInUse row to the
                // new m_DLDS, and UpdateUCData binds the grid to the new, empty tables.
                InitializeData();
                
                SaveRegisters();
                UpdateUCData();

                // A new thread starts only when none exists or the previous one has stopped.
                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    imgReading.Visibility = System.Windows.Visibility.Visible;
                    backgroundThread = new Thread(ReadData);
                    // STA is needed because ReadData opens FrmMessageBox windows on this thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }

                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms. Copies new rows when a day has been read or the read
        /// has finished; on finish it stops itself, re-enables the buttons and resets progress.
        /// Save is enabled separately, only after a read completes without a lost connection.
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
                btnSelectNone.IsEnabled = btnRead.IsEnabled = btnSelectAll.IsEnabled = true;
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
        /// Uses the number of rows already in m_DLDS.Register as the start index into
        /// Registers_Temp and copies every row up to updatedCount.
        /// </summary>
        private void UpdateData()
        {
            int m_DLDS_Count = m_DLDS.Register.Count;
            if (updatedCount > m_DLDS_Count)
            {
                lock (registersLock)
                {
                // On the first batch the unit headers are built before any row appears, from the
                // units ReadFor24HoursRegister stored.
                if (m_DLDS_Count == 0)
                {
                    UpdateUnits();
                }
                for (int i = m_DLDS_Count; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        // Rows timestamped before day_From are dropped.
                        if (Registers_Temp[i].Date >= day_From)
                        {
                            HourLogDataSet.RegisterRow row = m_DLDS.Register.NewRegisterRow();
                            row.ItemArray = Registers_Temp[i].ItemArray;
                            // The displayed copy gets INFO as text and T1 to T3 run through
                            // TemperatureCalculation; Registers_Temp keeps the raw values.
                            row.INFO = clsUtils.InfoCodeToString(row.INFO);
                            row.T1 = clsUtils.TemperatureCalculation(row.T1);
                            row.T2 = clsUtils.TemperatureCalculation(row.T2);
                            row.T3 = clsUtils.TemperatureCalculation(row.T3);
                            m_DLDS.Register.AddRegisterRow(row);
                            // The grid is rebound once, when its first row arrives.
                            if (m_DLDS.Register.Count == 1)
                            {
                                UpdateUCData();
                            }
                        }
                    }
                }
                }
                ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Replaces both tables and adds the single RegisterUnit row that unit writes and
        /// UpdateUnits address as index 0. The Read and selection buttons stay disabled until the
        /// timer sees the read finish.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new HourLogDataSet.RegisterDataTable();
            m_DLDS = new HourLogDataSet();
            m_DLDS.Register.Clear();
            HourLogDataSet.RegisterUnitRow row = m_DLDS.RegisterUnit.NewRegisterUnitRow();
            m_DLDS.RegisterUnit.AddRegisterUnitRow(row);
            btnSelectNone.IsEnabled = btnRead.IsEnabled = btnSelectAll.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Writes one RegisterInUse row with a true/false column per checkbox, named by
        /// RegisterName1, and collects the ticked registers' names and ids for the reader thread.
        /// </summary>
        private void SaveRegisters()
        {
            HourLogDataSet.RegisterInUseRow row = m_DLDS.RegisterInUse.NewRegisterInUseRow();
            m_DLDS.RegisterInUse.AddRegisterInUseRow(row);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<UInt16>();

            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)o).Checked)
                        {
                            listRegisterName1.Add(((Templates.UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((UInt16)((Templates.UCRegisterCheckBox)o).RegisterId);
                            row[((Templates.UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            row[((Templates.UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            // Binds the grid to the current dataset; the empty format strings are passed through
            // to ucData as they are.
            ucData.ItemsSource = m_DLDS.Register.AsDataView();
            ucData.ItemsSelection = m_DLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_DLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// ColumnNumber is each checkbox's index into both header lists. The unit byte comes from
        /// RegisterUnit row 0 under the register's column name. Failures are swallowed, so a
        /// register with no usable unit keeps its previous title.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int index = ((Templates.UCRegisterCheckBox)o).ColumnNumber;
                            string registerName1 = ((Templates.UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[index] = headerList[index] + " " + clsUtils.UnitsForRegisters2((byte)m_DLDS.RegisterUnit[0][registerName1]);
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Background-thread loop: reads the customer number, then one day per pass from day___To
        /// back to day_From, publishing progress through the shared flags.
        /// </summary>
        private void ReadData()
        {
            bConnectionLost = false;
            Progress = 0;
           
            // A failed customer-number read sets the lost flag before any hour data is requested,
            // so the read ends with the lost-connection message before the loop.
            ReadCustomerNo(ref bConnectionLost);

            if (bConnectionLost)
            {
                FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                fmb.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            TimeSpan ts = day___To - day_From;
            // Hours in the range plus one: days 3 00:00 to 5 23:00 is 71 hours, so 72.
            ProgressMax = Convert.ToInt32(ts.TotalHours) + 1;

            bool finished = false;            
            
            IdCounter = 0;
            // day keeps the hour of day___To. With day 5 23:00 to day 3 00:00 the passes read days
            // 5, 4 and 3; one more step gives day 2 23:00, below day_From, which ends the loop.
            DateTime day = day___To;
            // False only on the first pass, so the "no data" message appears only when the newest
            // day is empty.
            bool dataFoundInPreviousRead = false;

            while (!finished && !bConnectionLost)
            {
                ReadFor24Hours(day, dataFoundInPreviousRead);
                // Published after the day's rows and all register values are written, so the timer
                // copies complete rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                day = day.AddDays(-1);
                dataFoundInPreviousRead = true;

                if (day < day_From)
                {
                    blnFinishedReading = true;
                    finished = true;
                }

                try
                {
                    Progress = IdCounter;
                }
                catch
                {
                    // If setting the progress throws, the bar is set to its maximum instead.
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    fmb.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }
            
            // Reached only when the loop ends without a lost connection.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadCustomerNo(ref bool bConnectionLost)
        {
            string customerNo;
            bConnectionLost = !(clsMain.ReadCustomerNo(out customerNo));
            // Stores whatever customerNo the call returned, even when it failed.
            m_DLDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// Encodes the day into two 16-bit words (high byte, low byte): year%100 and month, then
        /// day and hour. Year 24, month 3 gives 24*256+3 = 6147; day 5, hour 23 gives 5*256+23 =
        /// 1303.
        /// </summary>
        private void ReadFor24Hours(DateTime day, bool dataFoundInPreviousRead)
        {
            List<DateTime> timestamps = new List<DateTime>();
            List<HourLogDataSet.RegisterRow> rowArray = new List<HourLogDataSet.RegisterRow>();

            string error = "";

            HourLogDataSet.RegisterRow row;

            int year = (day.Year % 100);
            int month = day.Month;
            int date = day.Day;
            int hour = day.Hour;

            UInt16 timestamp1 = (ushort)(year * 256 + month);
            UInt16 timestamp2 = (ushort)(date * 256 + hour);

            bool success = clsMain.GetHistoricalHourDataTimeStamps(timestamp1, timestamp2, timestamps, out error);
            if (success)
            {
                // Each returned timestamp gets a row holding only Id and Date; rowArray keeps the
                // rows in timestamp order so register values can be matched by position.
                foreach (DateTime timestamp in timestamps)
                {
                    IdCounter++;
                    lock (registersLock)
                    {
                        row = Registers_Temp.NewRegisterRow();
                        row.Id = IdCounter;
                        row.Date = timestamp;
                        Registers_Temp.AddRegisterRow(row);
                    }
                    rowArray.Add(row);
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
                    // One request per ticked register, stopping the requests after any failure.
                    for (int tel = 0; tel < listRegisterName1.Count; tel++)
                    {
                        if (!bConnectionLost)
                            ReadFor24HoursRegister(listRegisterId[tel], listRegisterName1[tel], rowArray, timestamp1, timestamp2);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedHours);
                        fmb.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// The meter returns values in the same order as the timestamps, so values[i] fills
        /// rowArray[i] and any extra values are ignored. The unit goes into the single RegisterUnit
        /// row and is overwritten by each day's read.
        /// </summary>
        private void ReadFor24HoursRegister(ushort RegisterId, string RegisterName1, List<HourLogDataSet.RegisterRow> rowArray, UInt16 timestamp1, UInt16 timestamp2)
        {
            byte unit = 0;
            string error = "";
            List<double> values = new List<double>();

            bool success = clsMain.GetHistoricalHourData(RegisterId, timestamp1, timestamp2, values, out unit, out error);
            if (success)
            {
                if (values.Count > 0)
                {
                    lock (registersLock)
                    {
                        m_DLDS.RegisterUnit[0][RegisterName1] = unit;
                    }
                    for (byte i = 0; i < values.Count; i++)
                    {
                        if (rowArray.Count > i)
                        {
                            lock (registersLock)
                            {
                                rowArray[i][RegisterName1] = values[i];
                            }
                        }
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }

        }

        /// <summary>
        /// Keeps the picked date inside the display window; setting SelectedDate here raises this
        /// handler again, but the value is then in range, so it stops.
        /// </summary>
        private void dtpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpFrom.SelectedDate > DisplayDateEnd)
            {
                dtpFrom.SelectedDate = DisplayDateEnd;
            }

            if (dtpFrom.SelectedDate < DisplayDateStart)
            {
                dtpFrom.SelectedDate = DisplayDateStart;
            }
        }

        private void dtpTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtpTo.SelectedDate > DisplayDateEnd)
            {
                dtpTo.SelectedDate = DisplayDateEnd;
            }

            if (dtpTo.SelectedDate < DisplayDateStart)
            {
                dtpTo.SelectedDate = DisplayDateStart;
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
            // The row count, title and file extension are passed to clsCommon.SaveData together
            // with the Save button.
            clsCommon.SaveData(m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.HourlyLog, m_fileExtension);
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // After a successful load the unit headers, INFO texts and grid binding are rebuilt
            // for the loaded dataset.
            if (clsCommon.LoadData(ucData, m_DLDS, clsMain.DataDir, btnSave, m_DLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.HourlyLog, m_fileExtension))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Runs every row's INFO through InfoCodeToString; a row whose conversion throws keeps its
        /// current text.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (HourLogDataSet.RegisterRow row in m_DLDS.Register)
            {
                try
                {
                    row.INFO = clsUtils.InfoCodeToString(row.INFO);
                }
                catch{}
            }
        }

        /// <summary>
        /// Sets both pickers to a window from 57 days before the meter's newest timestamp up to
        /// that timestamp, selects the newest day, and swaps the Update button for Read. An error
        /// is shown only after the cursor has been restored.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            string error = "";
            DateTime newestDate;
            if (getNewestDate(out newestDate, out error))
            {
                DisplayDateEnd = newestDate;
                DisplayDateStart = newestDate.AddDays(-57);
                dtpFrom.DisplayDateStart = DisplayDateStart;
                dtpFrom.DisplayDateEnd = DisplayDateEnd;
                dtpFrom.SelectedDate = DisplayDateEnd;
                dtpTo.DisplayDateStart = DisplayDateStart;
                dtpTo.DisplayDateEnd = DisplayDateEnd;
                dtpTo.SelectedDate = DisplayDateEnd;
                btnRead.IsEnabled = true;
                btnRead.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Hidden;               
            }
            this.Cursor = Cursors.Arrow;

            if (error != "")
            {
                FrmMessageBox fmb = new FrmMessageBox(error);
                fmb.ShowDialog();
            }
            
        }

    }

}
