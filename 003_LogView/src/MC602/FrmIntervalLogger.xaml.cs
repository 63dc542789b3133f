/*
 * Logs a chosen set of meter registers at a fixed interval of whole minutes, for a chosen number
 * of readings, and shows them in a grid. Start checks the input, builds a fresh data set and the
 * lists of checked registers, reads the customer number, and then starts a thread-pool timer whose
 * callback takes one reading per tick. Each reading fills a new row of Registers_Temp under
 * m_TableLock and raises flags. A 500 ms DispatcherTimer on the UI thread polls those flags,
 * copies the newest row into the bound data set, and at the end of a run disposes the logger timer
 * and restores the buttons. Save and Load go through clsCommon on the same data set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;
using System.Data;
using System.Windows.Threading;
using System.Threading;

namespace LogView.MC602
{
    /// <summary>
    /// Interaction logic for FrmIntervalLogger.xaml
    /// </summary>
    public partial class FrmIntervalLogger : UserControl
    {
        #region Variables
        /// <summary>
        /// Registers_Temp is filled by the logger thread. m_LLDS is the data set bound to the grid.
        /// Both are shared between the threads only while m_TableLock is held.
        /// </summary>
        private LiveLogDataSet.RegistersDataTable Registers_Temp = new LiveLogDataSet.RegistersDataTable();
        private LiveLogDataSet m_LLDS = new LiveLogDataSet();
        /// <summary>
        /// PlaceIntoRow also writes m_LLDS.RegisterUnit under this lock, and UpdateData reads it
        /// under the same lock on the UI thread.
        /// </summary>
        private readonly object m_TableLock = new object();

        /// <summary>
        /// Starts as a copy of headerList. UpdateUnits rewrites the entry at each checkbox's
        /// ColumnNumber as the plain header plus its unit text, always starting from headerList, so
        /// unit suffixes never pile up.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        /// <summary>
        /// updateTimer ticks on the UI thread and is the only path by which logged data reaches
        /// controls. intervalLoggerTimer fires on the thread pool and exists only while a run is
        /// active.
        /// </summary>
        private DispatcherTimer updateTimer = null;
        private Timer intervalLoggerTimer = null;

        /// <summary>
        /// Set by btnStart_Click from the text boxes: number of readings in 1..9999, and interval
        /// in minutes in 1..1440.
        /// </summary>
        private int m_nudNumberOfReadings = 0;
        private int m_nudInterval = 0;

        /// <summary>
        /// Parallel lists filled by SaveRegisters in wrapPanel order, holding only checked
        /// registers. The same index in each list refers to the same register.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Set by the logger thread or by Start and Stop. Read and cleared only by
        /// updateTimer_Tick, which turns them into UI changes.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool blnUpdateDataGrid = false;
        private bool blnLostTheConnectionToTheMeter = false;
        #endregion

        /// <summary>
        /// UserControl_Loaded is called directly here, so the stored panel state is restored before
        /// LocalizeMe sets captions. LocalizeMe appends to both header lists, so they are built
        /// only by this call.
        /// </summary>
        public FrmIntervalLogger()
        {
            InitializeComponent();
            imgReading.Visibility = System.Windows.Visibility.Collapsed;

            UserControl_Loaded();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            lblReadingsPrMinutes.Content = LogView.Common.Language.Language.Default.OneReadingPer;
            lblMinutes.Content = LogView.Common.Language.Language.Default.Minutes;
            lblNumberOfReadings.Content = LogView.Common.Language.Language.Default.NumberOfReadings;
            btnStart.Content = LogView.Common.Language.Language.Default.Start;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            // The index order here is Id, Date, then the registers. UpdateUnits indexes both
            // header lists by each checkbox's ColumnNumber, so this order has to match those
            // column numbers.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbE1.Caption = LogView.Common.Language.Language.Default.E1; headerList.Add(LogView.Common.Language.Language.Default.E1);
            rcbE2.Caption = LogView.Common.Language.Language.Default.E2; headerList.Add(LogView.Common.Language.Language.Default.E2);
            rcbE3.Caption = LogView.Common.Language.Language.Default.E3; headerList.Add(LogView.Common.Language.Language.Default.E3);
            rcbE4.Caption = LogView.Common.Language.Language.Default.E4; headerList.Add(LogView.Common.Language.Language.Default.E4);
            rcbE5.Caption = LogView.Common.Language.Language.Default.E5; headerList.Add(LogView.Common.Language.Language.Default.E5);
            rcbE6.Caption = LogView.Common.Language.Language.Default.E6; headerList.Add(LogView.Common.Language.Language.Default.E6);
            rcbE7.Caption = LogView.Common.Language.Language.Default.E7; headerList.Add(LogView.Common.Language.Language.Default.E7);
            rcbE8.Caption = LogView.Common.Language.Language.Default.E8; headerList.Add(LogView.Common.Language.Language.Default.E8);
            rcbE9.Caption = LogView.Common.Language.Language.Default.E9; headerList.Add(LogView.Common.Language.Language.Default.E9);
            rcbTA2.Caption = LogView.Common.Language.Language.Default.TA2; headerList.Add(LogView.Common.Language.Language.Default.TA2);
            rcbTA3.Caption = LogView.Common.Language.Language.Default.TA3; headerList.Add(LogView.Common.Language.Language.Default.TA3);
            rcbV1.Caption = LogView.Common.Language.Language.Default.V1; headerList.Add(LogView.Common.Language.Language.Default.V1);
            rcbV2.Caption = LogView.Common.Language.Language.Default.V2; headerList.Add(LogView.Common.Language.Language.Default.V2);
            rcbVA.Caption = LogView.Common.Language.Language.Default.VA; headerList.Add(LogView.Common.Language.Language.Default.VA);
            rcbVB.Caption = LogView.Common.Language.Language.Default.VB; headerList.Add(LogView.Common.Language.Language.Default.VB);
            rcbM1.Caption = LogView.Common.Language.Language.Default.M1; headerList.Add(LogView.Common.Language.Language.Default.M1);
            rcbM2.Caption = LogView.Common.Language.Language.Default.M2; headerList.Add(LogView.Common.Language.Language.Default.M2);
            rcbT1.Caption = LogView.Common.Language.Language.Default.T1; headerList.Add(LogView.Common.Language.Language.Default.T1);
            rcbT2.Caption = LogView.Common.Language.Language.Default.T2; headerList.Add(LogView.Common.Language.Language.Default.T2);
            rcbT3.Caption = LogView.Common.Language.Language.Default.T3; headerList.Add(LogView.Common.Language.Language.Default.T3);
            rcbT4.Caption = LogView.Common.Language.Language.Default.T4; headerList.Add(LogView.Common.Language.Language.Default.T4);
            rcbT1_T2.Caption = LogView.Common.Language.Language.Default.T1_T2; headerList.Add(LogView.Common.Language.Language.Default.T1_T2);
            rcbP1.Caption = LogView.Common.Language.Language.Default.P1; headerList.Add(LogView.Common.Language.Language.Default.P1);
            rcbP2.Caption = LogView.Common.Language.Language.Default.P2; headerList.Add(LogView.Common.Language.Language.Default.P2);
            rcbFLOW1.Caption = LogView.Common.Language.Language.Default.Flow1; headerList.Add(LogView.Common.Language.Language.Default.Flow1);
            rcbFLOW2.Caption = LogView.Common.Language.Language.Default.Flow2; headerList.Add(LogView.Common.Language.Language.Default.Flow2);
            rcbEFFECT1.Caption = LogView.Common.Language.Language.Default.Effect1; headerList.Add(LogView.Common.Language.Language.Default.Effect1);
            rcbHour.Caption = LogView.Common.Language.Language.Default.HourCounter; headerList.Add(LogView.Common.Language.Language.Default.HourCounter);
            // A separate copy keeps the plain names in headerList, so unit text can be reapplied
            // later from a clean base.
            foreach (string k in headerList)
            {
                headerListWithUnits.Add(k);
            }
        }

        private void UserControl_Loaded()
        {
            // Restores the wrapPanel state kept in MC602CmbInterval. It is the counterpart of
            // GetCmbSettings in UserControl_Unloaded.
            clsCommon.RestoreCmbSettings(LogView.Properties.Settings.Default.MC602CmbInterval, wrapPanel);
        }
        /// <summary>
        /// Also called directly from btnStart_Click with null arguments, which persists the panel
        /// state on every Start or Stop press.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LogView.Properties.Settings.Default.MC602CmbInterval = clsCommon.GetCmbSettings(wrapPanel);
            LogView.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Forwards to the progress bar held by the clsMain singleton. Each reading adds two steps
        /// to it, one before reading and one after.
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

        #region Start
        /// <summary>
        /// Acts as both Start and Stop, chosen by comparing the button text with the localized
        /// Start text. InitializeData switches the text to Stop.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            // With no register checked, it only shows a message and leaves timers and data
            // untouched.
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox frmMB = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                frmMB.ShowDialog();
            }
            else
            {

                // Start accepts 1 to 9999 readings. Out-of-range or non-numeric input returns
                // without a message.
                if ((Int32.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings) && m_nudNumberOfReadings <= 9999) && m_nudNumberOfReadings >= 1)
                {
                }
                else
                {
                    return;
                }

                // The interval is in minutes, from 1 up to 1440, which is one day. As above, bad
                // input returns silently.
                if ((Int32.TryParse(mtbInterval.Text, out m_nudInterval) && m_nudInterval <= 1440) && m_nudInterval >= 1)
                {
                }
                else
                {
                    return;
                }

                // The poll timer is created once and reused. It is started on both Start and Stop,
                // so that a Stop's flags get processed on the next tick.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();

                this.Cursor = Cursors.Wait;

                if (btnStart.Content.ToString() == LogView.Common.Language.Language.Default.Start)
                {
                    // An enabled Save button means the previous run's data is still unsaved. The
                    // prompt has to come before InitializeData replaces m_LLDS.
                    if (btnSave.IsEnabled)
                    {
                        btnSave.IsEnabled = false;

                        FrmMessageBox frmMB = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                        if (frmMB.ShowDialog() == true)
                        {
                            btnSave_Click(null, null);
                        }
                    }

                    // The order matters: InitializeData creates the new data set, SaveRegisters
                    // records the selection into it, and UpdateUCData binds the grid to the new,
                    // empty tables.
                    InitializeData();
                    SaveRegisters();
                    UpdateUCData();

                    if (m_nudNumberOfReadings > 0)
                    {
                        if (ReadCustomerNo())
                        {
                            // Change(0, period) takes the first reading at once and then one every
                            // interval. For example, 15 minutes gives 60 * 1000 * 15 = 900000 ms.
                            // The timer is only created when it is null, because updateTimer_Tick
                            // disposes it and sets it to null at the end of a run.
                            if (intervalLoggerTimer == null)
                            {
                                intervalLoggerTimer = new Timer(timerLogger_Tick);
                                intervalLoggerTimer.Change(0, (60 * 1000) * m_nudInterval);
                            }
                        }
                        else
                        {
                            // If the customer number cannot be read, no logger timer starts. The
                            // flags make the next poll tick reset the UI and enable Save.
                            this.Cursor = Cursors.Arrow;
                            FrmMessageBox frmMB = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter);
                            frmMB.ShowDialog();
                            blnFinishedReading = true;
                            blnEnableSaveButton = true;
                        }
                    }
                }
                else
                {
                    // Stop path: the next poll tick disposes the logger timer and resets the
                    // controls.
                    blnFinishedReading = true;
                    blnEnableSaveButton = true;
                }

                UserControl_Unloaded(null, null);

                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms and turns the worker's flags into grid updates and
        /// control changes.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // A finished run forces one last copy when the final reading has not reached the grid
            // yet.
            if (blnUpdateDataGrid || (blnFinishedReading && Registers_Temp.Count > m_LLDS.Registers.Count))
            {
                // Each UpdateData call copies only the newest row of Registers_Temp, so one copy
                // is made for each time the flag is seen.
                blnUpdateDataGrid = false;
                UpdateData();
            }

            if (blnFinishedReading)
            {
                // Cleared first, so the end-of-run teardown runs once per run.
                blnFinishedReading = false;

                updateTimer.Stop();
                if (intervalLoggerTimer != null)
                {
                    intervalLoggerTimer.Dispose();
                    intervalLoggerTimer = null;
                }

                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
                btnStart.Content = LogView.Common.Language.Language.Default.Start;
                imgReading.Visibility = System.Windows.Visibility.Collapsed;
                Progress = 0;

                // The lost-connection message comes after the controls are reset, so the dialog
                // appears over a stopped logger.
                if (blnLostTheConnectionToTheMeter)
                {
                    blnLostTheConnectionToTheMeter = false;
                    this.Cursor = Cursors.Arrow;
                    FrmMessageBox frmMB = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter);
                    frmMB.ShowDialog();
                }
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it touches no controls. Results go through
        /// Registers_Temp, Progress and the flags.
        /// </summary>
        private void timerLogger_Tick(object sender)
        {
            MakeLogEvent();
        }

        /// <summary>
        /// When the grid is still empty, this first rebuilds the unit headers from RegisterUnit row
        /// 0, which PlaceIntoRow has filled. It then copies the values of the newest temp row into
        /// a new bound row. On the first row it rebinds the grid so the unit headers show.
        /// </summary>
        private void UpdateData()
        {
            lock (m_TableLock)
            {
                if (m_LLDS.Registers.Count == 0)
                {
                    UpdateUnits();
                }
                if (Registers_Temp.Count > 0)
                {
                    LiveLogDataSet.RegistersRow dr = m_LLDS.Registers.NewRegistersRow();
                    dr.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;
                    m_LLDS.Registers.AddRegistersRow(dr);
                    if (m_LLDS.Registers.Count == 1)
                    {
                        UpdateUCData();
                    }
                }
            }
        }

        /// <summary>
        /// New instances are made rather than clearing the old ones, so UpdateUCData must rebind.
        /// One empty RegisterUnit row is added because PlaceIntoRow and UpdateUnits both index
        /// RegisterUnit[0].
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new LiveLogDataSet.RegistersDataTable();
            m_LLDS = new LiveLogDataSet();

            LiveLogDataSet.RegisterUnitRow drUnit = m_LLDS.RegisterUnit.NewRegisterUnitRow();
            m_LLDS.RegisterUnit.AddRegisterUnitRow(drUnit);

            // Two progress steps per reading: for example, 10 readings gives a maximum of 20.
            // MakeLogEvent ends the run when Progress reaches this value.
            ProgressMax = m_nudNumberOfReadings * 2;
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            btnStart.Content = LogView.Common.Language.Language.Default.Stop;
            imgReading.Visibility = System.Windows.Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Writes one RegisterInUse row, with a true or false cell per checkbox in the column named
        /// by its RegisterName1. Only checked registers go into the three parallel lists.
        /// </summary>
        private void SaveRegisters()
        {
            LiveLogDataSet.RegisterInUseRow drRegisters = m_LLDS.RegisterInUse.NewRegisterInUseRow();
            m_LLDS.RegisterInUse.AddRegisterInUseRow(drRegisters);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            foreach (Object item in wrapPanel.Children)
            {
                if (item != null)
                {
                    if (item is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)item).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)item).RegisterName1); 
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)item).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)item).RegisterType);
                            drRegisters[((UCRegisterCheckBox)item).RegisterName1] = true;
                        }
                        else
                        {
                            drRegisters[((UCRegisterCheckBox)item).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to views of the current data set. DateTimeStringFormat "d" is the .NET
        /// short date pattern. UpdateVisibilityAndHeaders applies the selection and header list.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_LLDS.Registers.AsDataView();
            ucData.ItemsSelection = m_LLDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_LLDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat =  "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Builds each header as the plain header plus a space plus the unit text for that
        /// register's byte in RegisterUnit row 0. Any exception for one checkbox is swallowed, so a
        /// register whose unit cell is still empty keeps its previous header, and the loop goes on.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (Object uc in wrapPanel.Children)
            {
                if (uc != null)
                {
                    if (uc is UCRegisterCheckBox)
                    {

                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)uc).ColumnNumber;
                            string registerName1 = ((UCRegisterCheckBox)uc).RegisterName1;
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_LLDS.RegisterUnit[0][registerName1]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// The customer number is stored in the data set and the grid even when the read fails.
        /// Only the returned flag tells the caller about success.
        /// </summary>
        private bool ReadCustomerNo()
        {
            string customerNo = "";
            bool blnSuccess = clsMain.ReadCustomerNo(out customerNo);
            m_LLDS.CustomerNo.SetCustomerNo(customerNo);
            ucData.CustomerNo = customerNo;
            return blnSuccess;
        }

        /// <summary>
        /// One call is one reading. The empty row is added to Registers_Temp under the lock before
        /// any register is read, so the row count grows even if a read fails.
        /// </summary>
        private void MakeLogEvent()
        {
            string sErrorMessage = "";

            //Create lists to hold our data characteristics
            List<ushort> m_SelectedRegisters = new List<ushort>();
            List<string> m_SelectedColumns = new List<string>();
            List<UCRegisterCheckBox.ERegisterType> m_RegisterTypes = new List<UCRegisterCheckBox.ERegisterType>();

            //Create lists and variables to hold our retrieved meter data
            List<double> m_Values = new List<double>();
            List<byte> m_Units = new List<byte>();
            LiveLogDataSet.RegistersRow logData;
            lock (m_TableLock)
            {
                logData = Registers_Temp.NewRegistersRow();
                Registers_Temp.AddRegistersRow(logData);
            }

            Progress += 1;

            bool success = true;
            // Registers are gathered in batches. When eight are collected, ReadData reads them and
            // then clears the batch lists. The rest are read after the loop, so 19 registers give
            // reads of 8, 8 and 3. After a failed read, the loop keeps going but adds nothing.
            for (int i = 0; i < listRegisterName1.Count; i++)
            {
                if (success)
                {
                    m_SelectedRegisters.Add(listRegisterId[i]);
                    m_SelectedColumns.Add(listRegisterName1[i]);
                    m_RegisterTypes.Add(listRegisterType[i]);

                    if (m_SelectedRegisters.Count == 8)
                    {
                        success = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegisterTypes, m_Values, m_Units, logData, sErrorMessage);
                    }
                }
            }
            // With an exact multiple of eight, the lists are already empty here and no extra read
            // is made.
            if (success && m_SelectedRegisters.Count > 0)
            {
                success = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegisterTypes, m_Values, m_Units, logData, sErrorMessage);
            }

            DateTime dt = DateTime.Now;
            // The reading is stamped with the local time at which it was taken.
            lock (m_TableLock)
            {
                logData.Date = dt;
            }

            // The run ends when Progress reaches readings * 2 after the last reading (for example,
            // 6 after the third of 3 readings), or as soon as a read fails.
            Progress += 1;
            if (Progress == m_nudNumberOfReadings * 2 || !success)
            {
                Progress = 0;
                blnEnableSaveButton = true;
                blnFinishedReading = true;
            }
            
            // Set last, so the poll tick copies the row only after its values and date are in
            // place.
            blnUpdateDataGrid = true;
        }
        /// <summary>
        /// Asks clsMain.GetData for the batch with 63 as its first argument. The values are placed
        /// by index, so it relies on one value and unit per requested register, in the same order.
        /// The out arguments rebind only the local parameters, so the caller's value and unit lists
        /// just end up cleared. On failure it raises the flags that stop the run and show the
        /// lost-connection message.
        /// </summary>
        private bool ReadData(List<ushort> m_SelectedRegisters, List<string> m_SelectedColumns, List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes, List<double> m_Values, List<byte> m_Units, LiveLogDataSet.RegistersRow logData, string sErrorMessage)
        {
            m_Values.Clear();
            m_Units.Clear();

            bool success = clsMain.GetData(63, m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);
            if (success && m_Values.Count > 0)
            {
                for (int i = 0; i < m_SelectedRegisters.Count; i++)
                {
                    PlaceIntoRow(logData, m_SelectedColumns[i], m_RegidterTypes[i], (Decimal)m_Values[i], m_Units[i]);

                }
            }
            else
            {
                blnFinishedReading = true;
                blnLostTheConnectionToTheMeter = true;
                return false;
            }

            // Clearing the batch lists lets MakeLogEvent start collecting the next group of eight.
            m_SelectedRegisters.Clear();
            m_SelectedColumns.Clear();
            m_RegidterTypes.Clear();

            return success;
        }

        /// <summary>
        /// Records the register's unit, where the last reading wins, and stores the value as
        /// converted by clsUtils.GetRegisterValue for that unit and register type. This is done
        /// under the lock because the UI thread reads both tables.
        /// </summary>
        private void PlaceIntoRow(LiveLogDataSet.RegistersRow dr, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, Decimal registerValue, Byte Unit)
        {
            lock (m_TableLock)
            {
                m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
                dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType);
            }
        }

        #endregion

        /// <summary>
        /// The entry fields are checked on focus loss and on Enter.
        /// </summary>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateNumbers();
        }

        private void txt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                ValidateNumbers();
            }
        }

        /// <summary>
        /// Applies the same ranges as btnStart_Click. Both fields are reset to white first, so only
        /// the fields that fail now turn red. For example, an interval of "0" turns that field red
        /// and disables Start until both fields are valid.
        /// </summary>
        private void ValidateNumbers()
        {
            bool hasError = false;

            mtbInterval.Background = new SolidColorBrush(Colors.White);
            mtbNumberOfReadings.Background = new SolidColorBrush(Colors.White);

            int i;
            if ((Int32.TryParse(mtbInterval.Text, out i) && i <= 1440) && i >= 1)
            {
            }
            else
            {
                mtbInterval.Background = new SolidColorBrush(Colors.Red);
                hasError = true;
            }

            int j;
            if ((Int32.TryParse(mtbNumberOfReadings.Text, out j) && j <= 9999) && j >= 1)
            {
            }
            else
            {
                mtbNumberOfReadings.Background = new SolidColorBrush(Colors.Red);
                hasError = true;
            }

            btnStart.IsEnabled = !hasError;
        }

        /// <summary>
        /// These selection helpers delegate to clsCommon on the register checkboxes in wrapPanel.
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
        /// Saves the current data set under the data directory, passing the row count and the
        /// meter-specific title and name.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
        }

        /// <summary>
        /// Loads into the current data set. On success, it resets the progress bar, rebuilds the
        /// unit headers from the loaded RegisterUnit row, and rebinds the grid.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateUCData();
            }
        }

    }
}
