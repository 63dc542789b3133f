/*
 * Takes live readings of the checked meter registers at a fixed interval and shows them in a grid
 * that can be saved and reloaded. A System.Threading.Timer calls MakeLogEvent on a pool thread
 * each interval; it reads the registers in batches of eight into a new row of Registers_Temp and
 * sets flags. A half-second DispatcherTimer on the UI thread polls those flags, copies the newest
 * row into m_LLDS for the grid, and on finish or lost connection disposes the logger timer and
 * restores the buttons. tempLock guards the rows and unit codes that both threads touch. Start
 * runs InitializeData and then SaveRegisters before the first tick, because MakeLogEvent reads the
 * register lists and the single RegisterUnit row these create.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LogView.Common;
using System.Windows.Media.Animation;

namespace LogView.MC603
{
    /// <summary>
    /// Interaction logic for FrmIntervalLogger.xaml
    /// </summary>
    public partial class FrmIntervalLogger : UserControl
    {
        #region private vars
        /// <summary>
        /// Rows are filled here by the logger thread. The UI thread copies each one into m_LLDS, so
        /// the grid never binds to a table that is still being written.
        /// </summary>
        private LiveLogDataSet.RegisterDataTable Registers_Temp = new LiveLogDataSet.RegisterDataTable();
        /// <summary>
        /// Held around every access to Registers_Temp, to rows of it and to m_LLDS.RegisterUnit, by
        /// both the logger thread and the UI tick.
        /// </summary>
        private readonly object tempLock = new object();
        private LiveLogDataSet m_LLDS = new LiveLogDataSet();
        /// <summary>
        /// These three lists run in parallel: entry i of each describes the same checked register,
        /// in wrapPanel order. SaveRegisters replaces them at each Start.
        /// </summary>
        private List<string> listRegisterName1 = null;
        private List<ushort> listRegisterId = null;
        private List<Templates.UCRegisterCheckBox.ERegisterType> listRegisterType = null;
        /// <summary>
        /// A copy of headerList in the same order, in which UpdateUnits appends a unit to a
        /// register's header once its unit is known.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();
        private System.Windows.Threading.DispatcherTimer updateTimer = null;
        private System.Threading.Timer intervalLoggerTimer = null;
        private int m_nudNumberOfReadings = 0;
        private int m_nudInterval = 0;
        /// <summary>
        /// These flags pass state from the logger thread to updateTimer_Tick, which acts on each
        /// one on the UI thread and then clears it.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool blnUpdateDataGrid = false;
        private bool blnLostTheConnectionToTheMeter = false;
        #endregion private vars

        public FrmIntervalLogger()
        {
            
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            LocalizeMe();
        }

        /// <summary>
        /// Sets the control texts and builds headerList as Id, Date, then one header per register
        /// in the order of the grid columns. UpdateUnits indexes both header lists by each
        /// checkbox's ColumnNumber, so this order must match those numbers, for example Id at 0,
        /// Date at 1 and E1 at 2.
        /// </summary>
        public void LocalizeMe()
        {
            #region Localize the text
            lblReadingsPrMinutes.Content = Common.Language.Language.Default.OneReadingPer;
            lblMinutes.Content = Common.Language.Language.Default.Minutes;
            lblNumberOfReadings.Content = Common.Language.Language.Default.NumberOfReadings;
            btnStart.Content = Common.Language.Language.Default.Start;
            btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = Common.Language.Language.Default.SelectNone;
            btnSave.Content = Common.Language.Language.Default.Save_;
            btnLoad.Content = Common.Language.Language.Default.Load; 
            #endregion Localize the text

            #region Localize datagrid
            headerList.Add("Id");
            headerList.Add(Common.Language.Language.Default.Date);

            rcbE1.Caption = Common.Language.Language.Default.E1; headerList.Add(Common.Language.Language.Default.E1);
            rcbE2.Caption = Common.Language.Language.Default.E2; headerList.Add(Common.Language.Language.Default.E2);
            rcbE3.Caption = Common.Language.Language.Default.E3; headerList.Add(Common.Language.Language.Default.E3);
            rcbE4.Caption = Common.Language.Language.Default.E4; headerList.Add(Common.Language.Language.Default.E4);
            rcbE5.Caption = Common.Language.Language.Default.E5; headerList.Add(Common.Language.Language.Default.E5);
            rcbE6.Caption = Common.Language.Language.Default.E6; headerList.Add(Common.Language.Language.Default.E6);
            rcbE7.Caption = Common.Language.Language.Default.E7; headerList.Add(Common.Language.Language.Default.E7);
            rcbE8.Caption = Common.Language.Language.Default.E8; headerList.Add(Common.Language.Language.Default.E8);
            rcbE9.Caption = Common.Language.Language.Default.E9; headerList.Add(Common.Language.Language.Default.E9);
            rcbTA2.Caption = Common.Language.Language.Default.TA2; headerList.Add(Common.Language.Language.Default.TA2);
            rcbTA3.Caption = Common.Language.Language.Default.TA3; headerList.Add(Common.Language.Language.Default.TA3);
            rcbV1.Caption = Common.Language.Language.Default.V1; headerList.Add(Common.Language.Language.Default.V1);
            rcbV2.Caption = Common.Language.Language.Default.V2; headerList.Add(Common.Language.Language.Default.V2);
            rcbVA.Caption = Common.Language.Language.Default.VA; headerList.Add(Common.Language.Language.Default.VA);
            rcbVB.Caption = Common.Language.Language.Default.VB; headerList.Add(Common.Language.Language.Default.VB);
            rcbM1.Caption = Common.Language.Language.Default.M1; headerList.Add(Common.Language.Language.Default.M1);
            rcbM2.Caption = Common.Language.Language.Default.M2; headerList.Add(Common.Language.Language.Default.M2);
            rcbT1.Caption = Common.Language.Language.Default.T1; headerList.Add(Common.Language.Language.Default.T1);
            rcbT2.Caption = Common.Language.Language.Default.T2; headerList.Add(Common.Language.Language.Default.T2);
            rcbT3.Caption = Common.Language.Language.Default.T3; headerList.Add(Common.Language.Language.Default.T3);
            rcbT4.Caption = Common.Language.Language.Default.T4; headerList.Add(Common.Language.Language.Default.T4);
            rcbT1_T2.Caption = Common.Language.Language.Default.T1_T2; headerList.Add(Common.Language.Language.Default.T1_T2);
            rcbP1.Caption = Common.Language.Language.Default.P1; headerList.Add(Common.Language.Language.Default.P1);
            rcbP2.Caption = Common.Language.Language.Default.P2; headerList.Add(Common.Language.Language.Default.P2);
            rcbFLOW1.Caption = Common.Language.Language.Default.Flow1; headerList.Add(Common.Language.Language.Default.Flow1);
            rcbFLOW2.Caption = Common.Language.Language.Default.Flow2; headerList.Add(Common.Language.Language.Default.Flow2);
            rcbEFFECT1.Caption = Common.Language.Language.Default.Effect1; headerList.Add(Common.Language.Language.Default.Effect1);
            rcbHour.Caption = Common.Language.Language.Default.HourCounter; headerList.Add(Common.Language.Language.Default.HourCounter);

            #endregion Localize datagrid

            // Starts as an exact copy so that registers without a known unit still get a header.
            foreach (string h in headerList) { headerListWithUnits.Add(h); }

        }

        #region events
        /// <summary>
        /// The progress values live in the clsMain.Instance() singleton, which also makes them
        /// visible outside this control.
        /// </summary>
        int Progress
        {
            get { return clsMain.Instance().ProgressBar; }
            set { clsMain.Instance().ProgressBar = value; }
        }

        int ProgressMax
        {
            get { return clsMain.Instance().ProgressBarMax; }
            set { clsMain.Instance().ProgressBarMax = value; }
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, Common.Language.Language.Default.SelectRegisters);
                mBox.ShowDialog();
                return;
            }

            // Start proceeds only with 1 to 9999 readings and an interval of 1 to 1440 minutes.
            // Any other value returns without a message.
            if (!(int.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings) && 9999 >= m_nudNumberOfReadings) || m_nudNumberOfReadings < 1) return;
            if (!(int.TryParse(mtbInterval.Text, out m_nudInterval) && 1440 >= m_nudInterval) || m_nudInterval < 1) return;

            // Created once and reused. Start and Stop both restart it, and it stops itself when a
            // run ends.
            if (updateTimer == null)
            {
                updateTimer = new System.Windows.Threading.DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                // 5,000,000 ticks of 100 ns each make 0.5 seconds.
                updateTimer.Interval = new TimeSpan(5000000);// .5 sec
            }

            updateTimer.Start();
            this.Cursor = Cursors.Wait;

            // The button caption tells the two modes apart. InitializeData sets it to Stop and the
            // UI tick sets it back to Start.
            if (btnStart.Content.ToString() == Common.Language.Language.Default.Start)
            {
                // Save is enabled only while unsaved data is shown, so the user is offered a save
                // before InitializeData discards it.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Common.Language.Language.Default.BeforeYouLoadANewSetOfData, Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    bool? dialogResult = mBox.ShowDialog();
                    if (dialogResult == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                // The order matters: InitializeData creates the fresh dataset, SaveRegisters
                // writes the selection into it, and UpdateUCData binds the grid to the new, still
                // empty tables.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                // Validation above has already ensured at least one reading, so this test always
                // passes here.
                if (m_nudNumberOfReadings > 0)
                {
                    if (ReadSerialNo())
                    {
                        if (intervalLoggerTimer == null)
                        {
                            // A due time of 0 takes the first reading at once. Later readings
                            // follow every interval minutes, so 15 minutes gives a period of
                            // 900000 ms.
                            intervalLoggerTimer = new System.Threading.Timer(timerLogger_Tick);
                            intervalLoggerTimer.Change(0, 60000 * m_nudInterval);
                        }
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                        FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter);
                        mBox.ShowDialog();
                        // Setting these flags lets the running updateTimer tear the run down on
                        // its next tick, just as a normal finish would.
                        blnFinishedReading = true;
                        blnEnableSaveButton = true;
                    }
                }
            }
            else
            {
                // This is the Stop path. The next UI tick ends the run, disposes the logger timer
                // and enables Save for the rows already read.
                blnFinishedReading = true;
                blnEnableSaveButton = true;
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs on the UI thread every half second. It is the only place that changes the grid and
        /// the buttons during a run.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            #region Update the GUI when new reading has been taken
            // Runs once more on finish, when a reading is not yet shown, so the last reading
            // reaches the table before the timers are torn down.
            if (blnUpdateDataGrid || (blnFinishedReading && Registers_Temp.Count > m_LLDS.Register.Count))
            {
                blnUpdateDataGrid = false;
                UpdateData();
            }

            // This is the teardown, run once per finish. The flag is cleared first, so later ticks
            // skip this block until the next Start.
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
                btnStart.Content = Common.Language.Language.Default.Start;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;
                // The message waits until here because ReadData runs on the logger thread and
                // cannot show a dialog.
                if (blnLostTheConnectionToTheMeter)
                {
                    blnLostTheConnectionToTheMeter = false;
                    this.Cursor = Cursors.Arrow;
                    FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter);
                    mBox.ShowDialog();
                }
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
            #endregion Update the GUI when new reading has been taken
        }

        /// <summary>
        /// Runs on a thread-pool thread, so nothing reached from here touches WPF controls
        /// directly.
        /// </summary>
        void timerLogger_Tick(object sender)
        {
            MakeLogEvent();
        }

        /// <summary>
        /// Copies only the newest row of Registers_Temp. One interval is at least a minute and a
        /// tick is half a second, so each reading is normally copied on its own tick.
        /// </summary>
        private void UpdateData()
        {
            lock (tempLock)
            {
                // The headers get their units once, before the first row is added, from the unit
                // codes PlaceIntoRow stored while taking that reading.
                if (m_LLDS.Register.Count == 0)
                {
                    UpdateUnits();
                }

                if (Registers_Temp.Count > 0)
                {
                    LiveLogDataSet.RegisterRow _Registers = m_LLDS.Register.NewRegisterRow();
                    // ItemArray copies the cell values into a row of m_LLDS, so the grid does not
                    // hold the row the logger thread writes.
                    _Registers.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;

                    m_LLDS.Register.AddRegisterRow(_Registers);

                    // On the first row the grid is bound again, so the headers with units computed
                    // above are shown.
                    if (m_LLDS.Register.Count == 1)
                    {
                        UpdateUCData();
                    }
                }
            }
        }

        private void InitializeData()
        {
            Registers_Temp = new LiveLogDataSet.RegisterDataTable();
            m_LLDS = new LiveLogDataSet();

            // Exactly one unit row is created per run, and PlaceIntoRow and UpdateUnits always
            // address it as RegisterUnit[0].
            LiveLogDataSet.RegisterUnitRow rut = m_LLDS.RegisterUnit.NewRegisterUnitRow();
            m_LLDS.RegisterUnit.AddRegisterUnitRow(rut);

            // MakeLogEvent raises Progress twice per reading, once before the read and once after
            // it, so 10 readings give a maximum of 20.
            ProgressMax = m_nudNumberOfReadings * 2;

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            btnStart.Content = Common.Language.Language.Default.Stop;
            imgReading.Visibility = Visibility.Visible;
            Progress = 0;
        }

        private void SaveRegisters()
        {
            // A single RegisterInUse row holds one boolean per register, in a column named by
            // RegisterName1. The grid uses it to show only the checked registers.
            LiveLogDataSet.RegisterInUseRow rit = m_LLDS.RegisterInUse.NewRegisterInUseRow();
            m_LLDS.RegisterInUse.AddRegisterInUseRow(rit);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<Templates.UCRegisterCheckBox.ERegisterType>();

            foreach (object o in wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)o).Checked)
                        {
                            listRegisterName1.Add(((Templates.UCRegisterCheckBox)o).RegisterName1);
                            listRegisterId.Add((ushort)((Templates.UCRegisterCheckBox)o).RegisterId);
                            listRegisterType.Add(((Templates.UCRegisterCheckBox)o).RegisterType);
                            rit[((Templates.UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            rit[((Templates.UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The grid receives views of the current m_LLDS tables. It is called again whenever m_LLDS
        /// is replaced, loaded, or gets its first row.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource = m_LLDS.Register.AsDataView();
            ucData.ItemsSelection = m_LLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_LLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each checkbox, the header at its ColumnNumber becomes the base header plus the unit
        /// text of the stored unit code. Any failure, such as a column number out of range or a
        /// unit cell that does not convert to byte, is caught, and that header keeps its current
        /// text.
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
                            int iColNo = ((Templates.UCRegisterCheckBox)o).ColumnNumber;
                            string str = ((Templates.UCRegisterCheckBox)o).RegisterName1;
                            headerListWithUnits[iColNo] = headerList[iColNo] + " " + clsUtils.UnitsForRegisters2((byte)m_LLDS.RegisterUnit[0][str]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// The serial number is stored in the dataset and shown in the grid even when the read
        /// fails. Only the returned flag tells the caller whether it succeeded.
        /// </summary>
        private bool ReadSerialNo()
        {
            UInt32 ui;
            bool b = clsMain.ReadSerialNo(out ui);
            m_LLDS.SerialNo.SetSerialNo(ui.ToString());
            ucData.SerialNo = ui.ToString();
            return b;
        }

        /// <summary>
        /// Takes one reading. The row is added to Registers_Temp before the meter is read, so its
        /// cells fill in as the batches return.
        /// </summary>
        private void MakeLogEvent()
        {
            String ErrorMessage = "";
            String StackTraceIfError = "";

            List<UInt16> m_SelectedRegisters = new List<UInt16>();
            List<string> m_SelectedColumns = new List<string>();
            List<Templates.UCRegisterCheckBox.ERegisterType> m_RegidterTypes = new List<Templates.UCRegisterCheckBox.ERegisterType>();
            List<decimal> m_Values = new List<decimal>();
            List<byte> m_Units = new List<byte>();

            LiveLogDataSet.RegisterRow sl;
            lock (tempLock)
            {
                sl = Registers_Temp.NewRegisterRow();
                Registers_Temp.AddRegisterRow(sl);
            }

            Progress++;

            bool blnSucceded = true;
            // Registers are requested eight per call. With 19 checked registers, the loop sends
            // two batches of 8, and the 3 left over are sent after the loop. Once a batch fails,
            // the rest are skipped.
            for (int i = 0; i < listRegisterName1.Count; i++)
            {
                if (blnSucceded)
                {
                    m_SelectedRegisters.Add(listRegisterId[i]);
                    m_SelectedColumns.Add(listRegisterName1[i]);
                    m_RegidterTypes.Add(listRegisterType[i]);

                    if (m_SelectedRegisters.Count == 8)
                    {
                        blnSucceded = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegidterTypes, m_Values, m_Units, sl, out ErrorMessage, out StackTraceIfError);
                        m_SelectedRegisters.Clear();
                        m_SelectedColumns.Clear();
                        m_RegidterTypes.Clear();
                    }
                }
            }

            if (blnSucceded && m_SelectedRegisters.Count > 0)
            {
                blnSucceded = ReadData(m_SelectedRegisters, m_SelectedColumns, m_RegidterTypes, m_Values, m_Units, sl, out ErrorMessage, out StackTraceIfError);
            }

            // The stamp is taken after all batches have returned, so it marks the end of the
            // reading.
            DateTime dtLocalTime = DateTime.Now;
            // The reading is stamped with the local time at which it was taken.
            lock (tempLock)
                sl.Date = dtLocalTime;
            Progress++;

            // The run ends after the last reading, for example at Progress 6 for 3 readings, or at
            // the first failed batch.
            if (Progress == m_nudNumberOfReadings * 2 || !blnSucceded)
            {
                Progress = 0;
                blnEnableSaveButton = true;
                blnFinishedReading = true;
            }

            blnUpdateDataGrid = true;
        }

        /// <summary>
        /// Writes value i of the reply into column i of the batch, so GetData must return the
        /// values in request order. A failure or an empty reply sets both flags, and the UI tick
        /// then stops the run and reports the lost connection.
        /// </summary>
        private bool ReadData(List<UInt16> m_SelectedRegisters, List<string> m_SelectedColumns, List<Templates.UCRegisterCheckBox.ERegisterType> m_RegidterTypes, List<decimal> m_Values, List<byte> m_Units, LiveLogDataSet.RegisterRow logData, out string ErrorMessage, out string StackTraceIfError)
        {
            m_Values.Clear();
            m_Units.Clear();

            bool b = clsMain.GetData(m_SelectedRegisters, out m_Values, out m_Units, out ErrorMessage, out StackTraceIfError);

            if (b && m_Values.Count > 0)
            {
                for (int i = 0; i < m_SelectedRegisters.Count; i++)
                { 
                    PlaceIntoRow(logData, m_SelectedColumns[i], m_RegidterTypes[i], m_Values[i], m_Units[i]);
                }
            }
            else
            {
                blnFinishedReading = true;
                blnLostTheConnectionToTheMeter = true;
                return false;
            }

            return b;
        }

        /// <summary>
        /// Each reading overwrites the register's unit code with the one the meter just reported.
        /// The raw value is converted through clsUtils.GetRegisterValue using that unit and the
        /// register type.
        /// </summary>
        private void PlaceIntoRow(LiveLogDataSet.RegisterRow dr, string RegisterName1, Templates.UCRegisterCheckBox.ERegisterType RegisterType, decimal registerValue, byte Unit)
        {
            lock (tempLock)
            {
                m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
                dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType);
            }
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateNumbers();
        }

        private void txt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                ValidateNumbers();
            }
        }

        /// <summary>
        /// Applies the same ranges as btnStart_Click, 1 to 1440 minutes and 1 to 9999 readings. It
        /// marks each bad field red and disables Start until both fields are valid.
        /// </summary>
        private void ValidateNumbers()
        {
            bool blnError = false;

            mtbInterval.Background = new SolidColorBrush(Colors.White);
            mtbNumberOfReadings.Background = new SolidColorBrush(Colors.White);

            int x = 0;
            if (!(int.TryParse(mtbInterval.Text, out x) && 1440 >= x) || x < 1)
            {
                mtbInterval.Background = new SolidColorBrush(Colors.Red);
                blnError = true;
            }

            int y = 0;
            if (!(int.TryParse(mtbNumberOfReadings.Text, out y) && 9999 >= y) || y < 1)
            {
                mtbNumberOfReadings.Background = new SolidColorBrush(Colors.Red);
                blnError = true;
            }

            btnStart.IsEnabled = !blnError;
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
            // Saves the whole dataset, including the unit and register-in-use rows, under
            // clsMain.DataDir. The row count and the titles built from MeterNameShort go to
            // clsCommon.SaveData.
            clsCommon.SaveData(m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Loaded rows keep their stored unit codes, which are turned back into header units here.
            if (clsCommon.LoadData(ucData, m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
            {
                // A loaded set is not a run in progress, so the progress shown is reset.
                Progress = 0;
                UpdateUnits();
                UpdateUCData();
            }
        }

        #endregion events
    }
}
