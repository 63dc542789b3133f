/*
 * Logs a chosen set of meter registers at a fixed interval of minutes and shows each reading in
 * ucData. Start validates the inputs, builds a fresh dataset, records the checked registers, reads
 * the serial number and starts a System.Threading.Timer. That timer calls MakeLogEvent on a
 * thread-pool thread, which fills a row in Registers_Temp and sets plain bool flags. A
 * DispatcherTimer on the UI thread polls those flags every 500 ms, copies the newest row into
 * m_LLDS for display, and on finish tears the run down. Registers_Temp and m_LLDS.RegisterUnit are
 * shared between the two threads under registersTempLock.
 */
using LogView.Common;
using LogView.Templates;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Threading;
using System.Windows.Threading;
using System.Linq;

namespace LogView.PressureSensor
{
    public partial class FrmIntervalLogger : UserControl
    {
        /// <summary>
        /// Rows written by the logger timer thread; the UI thread only copies from it, and both do
        /// so under registersTempLock.
        /// </summary>
        private LiveLogDataSet.RegistersDataTable Registers_Temp = new LiveLogDataSet.RegistersDataTable();
        /// <summary>
        /// Guards Registers_Temp and the unit row in m_LLDS, which PlaceIntoRow writes on the timer
        /// thread and UpdateUnits reads on the UI thread.
        /// </summary>
        private readonly object registersTempLock = new object();
        /// <summary>
        /// Dataset bound to ucData: displayed rows, the single RegisterInUse and RegisterUnit rows,
        /// and the serial number. It is replaced on each start, so ucData has to be rebound
        /// afterwards.
        /// </summary>
        private LiveLogDataSet m_LLDS = new LiveLogDataSet();

        /// <summary>
        /// Parallel lists with one entry per checked register, in wrapPanel order. SaveRegisters
        /// rebuilds them on each start and MakeLogEvent reads them by the same index.
        /// </summary>
        private List<String> listRegisterName1;
        private List<UInt16> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;
        /// <summary>
        /// Same length and order as headerList. UpdateUnits overwrites entries with the base
        /// caption plus a unit, so the base text kept in headerList stops units from piling up.
        /// </summary>
        List<String> headerListWithUnits = new List<String>();
        List<String> headerList = new List<string>();

        /// <summary>
        /// updateTimer ticks on the UI thread; intervalLoggerTimer calls back on a thread-pool
        /// thread and exists only while a run is active.
        /// </summary>
        DispatcherTimer updateTimer = null;
        Timer intervalLoggerTimer = null;

        /// <summary>
        /// ProgressMax is twice this value because each reading advances Progress twice.
        /// </summary>
        private int m_nudNumberOfReadings = 0;                             // Number of attempts to read the data
        private int m_nudInterval = 0;                                     // Number of minutes between readings
        /// <summary>
        /// These flags are set by MakeLogEvent, ReadData or btnStart_Click, then read and cleared
        /// by updateTimer_Tick.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool blnUpdateDataGrid = false;
        private bool blnLostTheConnectionToTheMeter = false;


        /// <summary>
        /// Constructor
        /// </summary>
        public FrmIntervalLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            // Called directly rather than from a Loaded event, so the saved checkbox state is
            // restored as soon as the control is built.
            UserControl_Loaded();
            // LocalizeMe appends to the header lists, so their indices match the columns only when
            // it has run once.
            LocalizeMe();
        }

        /// <summary>
        /// Sets localized captions and builds headerList in column order: Id, Date, then the seven
        /// register captions. Each register checkbox gets the same caption as its header entry.
        /// </summary>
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

            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbP1Avg.Caption = LogView.Common.Language.Language.Default.PressureAverage;
            headerList.Add(LogView.Common.Language.Language.Default.PressureAverage);
            rcbP1Min.Caption = LogView.Common.Language.Language.Default.PressureMin;
            headerList.Add(LogView.Common.Language.Language.Default.PressureMin);
            rcbP1Max.Caption = LogView.Common.Language.Language.Default.PressureMax;
            headerList.Add(LogView.Common.Language.Language.Default.PressureMax);
            rcbP1Variance.Caption = LogView.Common.Language.Language.Default.PressureVariance;
            headerList.Add(LogView.Common.Language.Language.Default.PressureVariance);
            rcbP1Skewness.Caption = LogView.Common.Language.Language.Default.PressureSkewness;
            headerList.Add(LogView.Common.Language.Language.Default.PressureSkewness);
            rcbHourCounter.Caption = LogView.Common.Language.Language.Default.HourCounter;
            headerList.Add(LogView.Common.Language.Language.Default.HourCounter);
            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);

            // Copy so both lists share indices; units are added later by UpdateUnits.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        /// <summary>
        /// When the usercontrol is loaded, this function is called.
        /// </summary>
        private void UserControl_Loaded()
        {
            // Restores the saved state of the wrapPanel controls from the PressureMeterCmbInterval
            // setting; UserControl_Unloaded writes it back.
            Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.PressureMeterCmbInterval, wrapPanel);
        }

        /// <summary>
        /// When the usercontrol is unloaded, this function is called.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Also called at the end of btnStart_Click with null arguments, so the selection is
            // persisted on each start and stop.
            Properties.Settings.Default.PressureMeterCmbInterval = Common.clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Proxies the shared progress bar on clsMain; MakeLogEvent also writes it from the timer
        /// thread.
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

        /// <summary>
        /// The button toggles between start and stop, chosen by comparing its caption with the
        /// localized Start text. InitializeData changes the caption to Stop and updateTimer_Tick
        /// resets it.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {

            // Clears a finish flag that the poller may not yet have consumed, so it cannot end the
            // new run at once.
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                fmb.ShowDialog();
                return;
            }

            // Readings must be 1 to 9999. Non-numeric text fails TryParse and leaves the count at
            // 0, which the < 1 test rejects.
            if (!(int.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings) && m_nudNumberOfReadings <= 9999) || m_nudNumberOfReadings < 1)
            {
                return;
            }

            // Interval must be 1 to 1440 minutes, parsed the same way as the reading count;
            // invalid input returns silently, and ValidateNumbers marks the field red.
            if (!(int.TryParse(mtbInterval.Text, out m_nudInterval) && m_nudInterval <= 1440) || m_nudInterval < 1)
            {
                return;
            }

            // Created once and reused. It is started on the stop path too, so the finish flags set
            // below are handled within one 500 ms tick.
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
                // An enabled Save button means unsaved data remains from the last run. It is
                // disabled first, and a true dialog result means the user chose to save.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (fmb.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }
                
                // Order matters: InitializeData replaces m_LLDS, SaveRegisters adds its
                // RegisterInUse row to the new dataset, and UpdateUCData binds ucData to it. All
                // of this must happen before the logger timer fires.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                if (m_nudNumberOfReadings > 0)
                {
                    // On failure no timer is created, and the flags below make the next tick
                    // restore the controls and enable Save.
                    if (ReadSerialNo())
                    {
                        if (intervalLoggerTimer == null)
                        {
                            intervalLoggerTimer = new Timer(timerLogger_Tick);
                            // Due time 0 takes the first reading at once. The period is in
                            // milliseconds, for example an interval of 15 gives 60000 × 15 =
                            // 900000.
                            intervalLoggerTimer.Change(0, 60000 * m_nudInterval);
                        }
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                        FrmMessageBox frm = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter);
                        frm.ShowDialog();

                        blnFinishedReading = true;
                        blnEnableSaveButton = true;
                    }
                }
            }
            else
            {
                // Stop path: the poller disposes the logger timer and restores the controls on its
                // next tick.
                blnFinishedReading = true;
                blnEnableSaveButton = true;
            }

            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Every 500 ms on the UI thread. The data copy runs before the finish handling, so a final
        /// reading reaches the grid before polling stops.
        /// </summary>
        private void updateTimer_Tick(object sender, System.EventArgs e)
        {
            // Also refresh on finish while a reading is not yet shown, so the row of the final
            // reading is added before the timer stops.
            if (blnUpdateDataGrid || (blnFinishedReading && Registers_Temp.Count > m_LLDS.Registers.Count))
            {
                blnUpdateDataGrid = false;
                UpdateData();
            }

            // Ends the run: polling stops, no further readings are scheduled, and the controls
            // return to their idle state.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();

                if (intervalLoggerTimer != null)
                {
                    intervalLoggerTimer.Dispose();
                    intervalLoggerTimer = null;
                }

                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
                btnStart.Content = LogView.Common.Language.Language.Default.Start;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;

                // The lost-connection message is shown only after the controls are restored,
                // because ShowDialog blocks this tick.
                if (blnLostTheConnectionToTheMeter)
                {
                    blnLostTheConnectionToTheMeter = false;
                    this.Cursor = Cursors.Arrow;
                    FrmMessageBox frm = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter);
                    frm.ShowDialog();
                }
            }

            // Handled apart from the finish block because both the normal end and a failed start
            // set it.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; the state argument is not used.
        /// </summary>
        private void timerLogger_Tick(object sender)
        {
            MakeLogEvent();
        }


        #region Update data and units in DataGridView

        /// <summary>
        /// Copies only the newest row of Registers_Temp. Each reading sets blnUpdateDataGrid once,
        /// so one call normally adds one row.
        /// </summary>
        private void UpdateData()
        {
            //------------------------------------------
            // Update units in DataGridView first time
            //------------------------------------------
            if (m_LLDS.Registers.Count == 0)
            {
                lock (registersTempLock)
                    UpdateUnits();
            }

            //------------------------------------------
            // Update data in DataGridView
            //------------------------------------------
            lock (registersTempLock)
            if (Registers_Temp.Count > 0)
            {
                LiveLogDataSet.RegistersRow dr = m_LLDS.Registers.NewRegistersRow();
                // Copies the values. INFO is then turned from a code into display text, and the
                // temp row keeps the code.
                dr.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;
                dr.INFO = clsUtils.PressureMeterInfoCodeToString(dr.INFO);
                m_LLDS.Registers.AddRegistersRow(dr);

                // After the first row, rebinding hands ucData the header list that now carries
                // units.
                if (m_LLDS.Registers.Count == 1)
                {
                    UpdateUCData();
                }
            }
        }

        #endregion

        #region Initialize FrmIntervalLogger

        /// <summary>
        /// New tables discard the last run's data, which is why btnStart_Click offers to save
        /// first. RegisterUnit gets exactly one row, read as index 0 elsewhere. For example, 10
        /// readings give a ProgressMax of 20.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new LiveLogDataSet.RegistersDataTable();
            m_LLDS = new LiveLogDataSet();
            LiveLogDataSet.RegisterUnitRow dr = m_LLDS.RegisterUnit.NewRegisterUnitRow();
            m_LLDS.RegisterUnit.AddRegisterUnitRow(dr);

            ProgressMax = m_nudNumberOfReadings * 2;
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            btnStart.Content = LogView.Common.Language.Language.Default.Stop;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        /// <summary>
        /// Adds one RegisterInUse row with a boolean column per checkbox, named by RegisterName1,
        /// and rebuilds the parallel lists from the checked boxes only. Non-checkbox children of
        /// wrapPanel are skipped.
        /// </summary>
        private void SaveRegisters()
        {
            LiveLogDataSet.RegisterInUseRow dr = m_LLDS.RegisterInUse.NewRegisterInUseRow();
            m_LLDS.RegisterInUse.AddRegisterInUseRow(dr);

            listRegisterName1 = new List<String>();
            listRegisterId = new List<UInt16>();
            listRegisterType = new List<UCRegisterCheckBox.ERegisterType>();

            foreach (object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)obj).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)obj).RegisterName1);
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)obj).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)obj).RegisterType);

                            dr[((UCRegisterCheckBox)obj).RegisterName1] = true;
                        }
                        else
                        {
                            dr[((UCRegisterCheckBox)obj).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds ucData to the current m_LLDS tables. It is called after the dataset is replaced,
        /// after the first row arrives and after a load. "d" is the .NET standard short-date
        /// format.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_LLDS.Registers.AsDataView();
            ucData.ItemsSelection = m_LLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_LLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// When updating the DATAGRIDVIEW, this function is called. 
        /// The purpose is to update the Units on the column-headers in the end of every reading.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        try
                        {
                            int columnNumber = ((UCRegisterCheckBox)obj).ColumnNumber;
                            String registerName1 = ((UCRegisterCheckBox)obj).RegisterName1;
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_LLDS.RegisterUnit[0][registerName1]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The serial number is stored in the dataset even when the read fails; only the return
        /// value reports success.
        /// </summary>
        private bool ReadSerialNo()
        {
            String sSerialNo;
            bool b = clsMain.ReadSerialNo(out sSerialNo);

            m_LLDS.SerialNo.SetSerialNo(sSerialNo);

            return b;
        }

        #region Make the Log

        /// <summary>
        /// Runs on the timer thread. The row is added to Registers_Temp before any reads, so it
        /// already counts when updateTimer_Tick compares table sizes. Registers are then read in
        /// batches of 8, the date is stamped, and Progress decides whether the run is over.
        /// </summary>
        private void MakeLogEvent()
        {
            String sErrorMessage = "";

            List<UInt16> m_SelectedRegisters = new List<UInt16>();
            List<String> m_SelectedColumns = new List<String>();
            List<UCRegisterCheckBox.ERegisterType> m_RegisterTypes = new List<UCRegisterCheckBox.ERegisterType>();
            List<Double> m_Values = new List<double>();
            List<Byte> m_Units = new List<Byte>();

            LiveLogDataSet.RegistersRow dr;
            lock (registersTempLock)
            {
                dr = Registers_Temp.NewRegistersRow();
                Registers_Temp.AddRegistersRow(dr);
            }


            Progress++;

            bool bRead = true;

            // Once a batch fails, bRead is false and no more registers are queued.
            for (int i = 0; i < listRegisterName1.Count; i++)
            {
                if (bRead)
                {
                    m_SelectedRegisters.Add(listRegisterId[i]);
                    m_SelectedColumns.Add(listRegisterName1[i]);
                    m_RegisterTypes.Add(listRegisterType[i]);

                    // HCWs maksimale antal registre læst.
                    if (m_SelectedRegisters.Count == 8)
                    {
                        bRead = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegisterTypes, m_Values, m_Units, dr, sErrorMessage);
                    }
                }
            }

            // With 11 checked registers the loop reads 8 at i = 7 and this call reads the
            // remaining 3. With exactly 8 the list is already empty, so no call is made.
            if(bRead && m_SelectedRegisters.Count > 0)
            {
                // Læs til sidst registrene som ikke nåede op i de 8 læst tidligere.
                bRead = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegisterTypes, m_Values, m_Units, dr, sErrorMessage);
            }
            
            DateTime currentTime = DateTime.Now;
            // The reading is stamped with the local time at which it was taken.
            lock (registersTempLock)
                dr.Date = currentTime;

            Progress++;

            // Progress reaches twice the reading count after the last reading, for example 6 after
            // the third of 3 readings. A failed read also ends the run early.
            if (Progress == m_nudNumberOfReadings * 2 || !bRead)
            {
                Progress = 0;
                blnEnableSaveButton = true;
                blnFinishedReading = true;
            }

            // Set for every reading, including the last and failed ones, so the poller copies each
            // row.
            blnUpdateDataGrid = true;
        }

        /// <summary>
        /// Reads one batch through clsMain.GetData and writes each value into logData by matching
        /// index. On failure or an empty value list it sets the finish and lost-connection flags,
        /// returns false and leaves the batch lists intact.
        /// </summary>
        private bool ReadData(List<UInt16> m_SelectedRegisters, List<String> m_SelectedColumns, List<UCRegisterCheckBox.ERegisterType> m_RegidterTypes, List<Double> m_Values, List<Byte> m_Units, LiveLogDataSet.RegistersRow logData, string sErrorMessage)
        {
            m_Values.Clear();
            m_Units.Clear();
            bool b = clsMain.GetData(m_SelectedRegisters, out m_Values, out m_Units, out sErrorMessage);

            // An empty value list is treated like a failed read.
            if (b && m_Values.Count > 0)
            {
                for (int i = 0; i < m_SelectedRegisters.Count; i++)
                {
                    // Registret blev læst korrekt, og det blev placeret i raw data datarow logData.
                    // Klip lige fat i registret og skriv resultatet til dataTable
                    PlaceIntoRow(logData, m_SelectedColumns[i], m_RegidterTypes[i], (decimal)m_Values[i], m_Units[i]);
                }
            }
            else
            {
                blnFinishedReading = true;
                blnLostTheConnectionToTheMeter = true;
                return false;
            }

            // Registrene er blevet læst og behandlet, så fjern de behandlede registre fra listen
            m_SelectedRegisters.Clear();
            // The column list is cleared with the id list so the next batch starts at index 0 in
            // both.
            m_SelectedColumns.Clear();

            return b;
        }

        /// <summary>
        /// Under the lock, records the register's unit in RegisterUnit row 0, where the latest
        /// reading's unit wins. It then stores the converted value in the temp row.
        /// </summary>
        private void PlaceIntoRow(LiveLogDataSet.RegistersRow dr, string RegisterName1, Templates.UCRegisterCheckBox.ERegisterType RegisterType, decimal registerValue, byte Unit)
        {
            lock (registersTempLock)
            {
                m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
                dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType);
            }
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateNumbers();
        }

        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key triggers validation.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                ValidateNumbers();
            }
        }

        /// <summary>
        /// Resets both fields to white, then marks each one red if it fails the same range checks
        /// as btnStart_Click. For example, "0" parses but is below 1, and "abc" fails TryParse.
        /// Start is disabled while either field is invalid.
        /// </summary>
        void ValidateNumbers()
        {
            Boolean blnError = false;
            mtbInterval.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            mtbNumberOfReadings.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

            int txt = 0;
            if (!(int.TryParse(mtbInterval.Text, out txt) && txt <= 1440) || txt < 1)
            {
                mtbInterval.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                blnError = true;
            }

            txt = 0;
            if (!(int.TryParse(mtbNumberOfReadings.Text, out txt) && txt <= 9999) || txt < 1)
            {
                mtbNumberOfReadings.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                blnError = true;
            }

            btnStart.IsEnabled = !blnError;
        }
        #endregion

        /// <summary>
        /// True if at least one register checkbox in wrapPanel is checked; the start guard relies
        /// on it.
        /// </summary>
        private bool IsAnyRCBChecked()
        {
            return clsCommon.IsAnyRCBChecked(wrapPanel);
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
            // Saves m_LLDS to the data directory with a title and file name prefix built from the
            // meter's short name; the row count and Save button are passed along.
            Common.clsCommon.SaveData(m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // On success the code treats m_LLDS as holding the loaded rows. Units are rebuilt and
            // INFO codes converted before rebinding, so ucData shows headers with units and
            // readable info.
            if (Common.clsCommon.LoadData(ucData, m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts the INFO code of every row to display text. A row whose conversion throws keeps
        /// its current value.
        /// </summary>
        private void UpdateLanguage()
        {
            // Convert language code to string
            foreach (LiveLogDataSet.RegistersRow dr in m_LLDS.Registers)
            {
                try
                {
                    dr.INFO = clsUtils.PressureMeterInfoCodeToString(dr.INFO);
                }
                catch
                {
                }
            }
        }
    }
}
