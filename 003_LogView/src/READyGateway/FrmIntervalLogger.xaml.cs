using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using LogView.Common;
using LogView.Properties;
using LogView.Common.Language;

namespace LogView.READyGateway
{
    /// <summary>
    /// FrmIntervalLogger
    /// </summary>
    public partial class FrmIntervalLogger : UserControl
    {
        private LiveLogDataSet.RegisterDataTable Registers_Temp = new LiveLogDataSet.RegisterDataTable();
        private readonly object registersTempLock = new object();
        private LiveLogDataSet m_LLDS = new LiveLogDataSet();

        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        private DispatcherTimer updateTimer = null;
        /// <summary>
        /// Runs MakeLogEvent on a thread-pool thread, so it never touches controls. It hands
        /// results to the UI only through the bln flags, which updateTimer_Tick reads every half
        /// second.
        /// </summary>
        private System.Threading.Timer intervalLoggerTimer = null;

        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private List<Templates.UCRegisterCheckBox.ERegisterType> listRegisterType;

        private int m_nudNumberOfReadings = 0;
        private int m_nudInterval = 0; //The integer value of the interval in minutes between readings

        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool blnUpdateDataGrid = false;
        private bool blnLostTheConnectionToTheMeter = false;

        /// <summary>
        /// The constructor of UCIntervalLogger called when the class is initialized
        /// </summary>
        public FrmIntervalLogger()
        {
            InitializeComponent();

            // Hidden until a run starts; InitializeData shows it.
            imgReading.Visibility = Visibility.Hidden;

            // The saved checkbox selection is restored before the captions are set.
            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Localize the user interface
        /// </summary>
        public void LocalizeMe()
        {
            lblReadingsPrMinutes.Content = Language.Default.OneReadingPer;
            lblMinutes.Content = Language.Default.Minutes;
            lblNumberOfReadings.Content = Language.Default.NumberOfReadings;

            btnStart.Content = Language.Default.Start;
            btnSelectAll.Content = Language.Default.SelectAll;
            btnSelectNone.Content = Language.Default.SelectNone;
            btnSave.Content = Language.Default.Save_;
            btnLoad.Content = Language.Default.Load;

            // Entries are appended, so the header order must follow the checkbox column numbers,
            // and a second call adds a second set.
            headerList.Add("Id");
            headerList.Add(Language.Default.Date);

            rcbV1.Caption = Language.Default.V1;
            headerList.Add(Language.Default.V1);
            rcbV1R.Caption = Language.Default.V1Reverse;
            headerList.Add(Language.Default.V1Reverse);

            rcbHourCounter.Caption = Language.Default.HourCounter;
            headerList.Add(Language.Default.HourCounter);

            rcbGatewayHourCounter.Caption = Language.Default.HourCounter + " (Gateway)";
            headerList.Add(Language.Default.HourCounter + " (Gateway)");

            rcbInfo.Caption = Language.Default.Info;
            headerList.Add(Language.Default.Info);

            rcbGatewayInfo.Caption = Language.Default.Info + " (Gateway)";
            headerList.Add(Language.Default.Info + " (Gateway)");


            rcbGatewayTempAmbientInstant.Caption = Language.Default.TempAmbient + " (Gateway)";
            headerList.Add(Language.Default.TempAmbient + " (Gateway)");

            // The copy starts without units; UpdateUnits fills them in after the first reading or
            // a load.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        /// <summary>
        /// UserControl_Loaded
        /// Restore the selected checkboxes
        /// </summary>
        private void UserControl_Loaded()
        {
            clsCommon.RestoreCmbSettings(Settings.Default.READyGatewayCmbInterval, wrapPanel);
        }

        /// <summary>
        /// UserControl_Unloaded
        /// Save the selected checkboxes on exit
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Settings.Default.READyGatewayCmbInterval = clsCommon.GetCmbSettings(wrapPanel);
            Settings.Default.Save();
        }

        #region "Properties"

        /// <summary>
        /// Show the progress during reading the data
        /// </summary>
        private int Progress
        {
            // The progress bar belongs to clsMain, so this shows on the main window.
            get { return clsMain.Instance().ProgressBar; }
            set { clsMain.Instance().ProgressBar = value; }
        }

        /// <summary>
        /// The maximum progress for the ProgressBar
        /// </summary>
        private int ProgressMax
        {
            get { return clsMain.Instance().ProgressBarMax; }
            set { clsMain.Instance().ProgressBarMax = value; }
        }
        #endregion //Properties

        #region "Events"

        /// <summary>
        /// The start button handling
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox msgBox = new FrmMessageBox(Language.Default.SelectOneOrMoreRegisters, Language.Default.SelectRegisters);
                msgBox.ShowDialog();
                return;
            }

            //Convert the strings to integers for the interval read and number of reads
            //(This is done to prevent the crash in the case of a single character input)

            //Check the number of readings
            if (!int.TryParse(mtbNumberOfReadings.Text, out m_nudNumberOfReadings) || m_nudNumberOfReadings > 9999 || m_nudNumberOfReadings < 1) return;

            //Check the interval text
            if (!int.TryParse(mtbInterval.Text, out m_nudInterval) || m_nudInterval > 1440 || m_nudInterval < 1) return;


            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                // TimeSpan ticks are 100 ns, so 5,000,000 ticks make 0.5 s.
                updateTimer.Interval = new TimeSpan(5000000);  //0.5  second
            }
            updateTimer.Start();

            this.Cursor = Cursors.Wait;

            // The button caption serves as the run state. InitializeData sets it to Stop, and a
            // click while it reads Stop only raises the finish flags; updateTimer_Tick does the
            // actual stopping.
            if (btnStart.Content.ToString() == Language.Default.Start)
            {
                // An enabled Save button means the previous run's data is unsaved. The question is
                // asked before InitializeData discards that data.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;

                    FrmMessageBox msgBox = new FrmMessageBox(Language.Default.DoYouWishToSaveTheData + "\r\n" +
                                                             Language.Default.BeforeYouLoadANewSetOfData, Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (msgBox.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }
                // The order matters here. InitializeData replaces m_LLDS first, so SaveRegisters
                // adds its in-use row and builds the read lists into the new set, and the grid is
                // then bound to it.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                if (m_nudNumberOfReadings > 0)
                {

                    if (ReadSerialNo())
                    {
                        ///Create a single reusable timer
                        if (intervalLoggerTimer == null)
                        {
                            intervalLoggerTimer = new System.Threading.Timer(new System.Threading.TimerCallback(timerLogger_Tick));

                            //Read immediately, then once every interval
                            intervalLoggerTimer.Change(0, 60000 * m_nudInterval);
                        }
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;

                        FrmMessageBox msgBox = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                        msgBox.ShowDialog();
                        blnFinishedReading = true;
                        blnEnableSaveButton = true;
                    }
                }
            }
            else
            {
                blnFinishedReading = true;
                blnEnableSaveButton = true;
            }

            //Save the settings
            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The timer that is used to update the grid while the reading is in progress
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // One last copy runs when finished with a reading not yet shown, so the final reading
            // reaches the grid before the timers stop.
            if (blnUpdateDataGrid || (blnFinishedReading && Registers_Temp.Count > m_LLDS.Register.Count))
            {
                blnUpdateDataGrid = false;
                UpdateData();
            }

            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();

                if (intervalLoggerTimer != null)
                {
                    intervalLoggerTimer.Dispose();
                    // The timer is set back to null so the next Start creates a fresh one with the
                    // new interval.
                    intervalLoggerTimer = null;
                }

                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
                btnStart.Content = Language.Default.Start;
                imgReading.Visibility = Visibility.Hidden;
                Progress = 0;

                if (blnLostTheConnectionToTheMeter)
                {
                    blnLostTheConnectionToTheMeter = false;
                    this.Cursor = Cursors.Arrow;

                    FrmMessageBox msgBox = new FrmMessageBox(Language.Default.LostTheConnectionToTheMeter);
                    msgBox.ShowDialog();
                }
            }

            //Here the btnSave needs to become available, but it can not be done in the timer_event function, because that
            //function is run in a separate thread, so the btnSave needs to be enable in the timer
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// The Timer used to collect the data
        /// </summary>
        private void timerLogger_Tick(object sender)
        {
            MakeLogEvent();
        }

        /// <summary>
        /// Update the online grid
        /// </summary>
        private void UpdateData()
        {
            // An empty display table means this is the first reading. PlaceIntoRow has just filled
            // the unit row, so the headers get their units now.
            if (m_LLDS.Register.Count == 0)
            {
                lock (registersTempLock)
                    UpdateUnits();
            }

            lock (registersTempLock)
            if (Registers_Temp.Count > 0)
            {
                LiveLogDataSet.RegisterRow RegisterRow = m_LLDS.Register.NewRegisterRow();
                // Only the newest row of Registers_Temp is copied into the displayed set. The
                // timer thread keeps appending raw rows there, and this grid tick picks up the
                // last one.
                RegisterRow.ItemArray = Registers_Temp[Registers_Temp.Count - 1].ItemArray;

                // Make human readable
                RegisterRow.Info = clsUtils.MAG8000Info(RegisterRow.Info);
                RegisterRow.GatewayInfo = clsUtils.READyGatewayInfo(RegisterRow.GatewayInfo);

                m_LLDS.Register.AddRegisterRow(RegisterRow);

                // Update the display if first reading
                if (m_LLDS.Register.Count == 1)
                {
                    UpdateUCData();
                }
            }
        }

        /// <summary>
        /// Initialize the row data
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new LiveLogDataSet.RegisterDataTable();

            m_LLDS = new LiveLogDataSet();

            // Add one row for Unit since it cannot be longer added when we start the reading.
            LiveLogDataSet.RegisterUnitRow RegisterUnitRow = m_LLDS.RegisterUnit.NewRegisterUnitRow();
            m_LLDS.RegisterUnit.AddRegisterUnitRow(RegisterUnitRow);

            // For example, 10 readings give a maximum of 20.
            ProgressMax = m_nudNumberOfReadings * 2; //2 = The number of times in the loop that the timers increase the form progress bar

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
            btnStart.Content = Language.Default.Stop;
            imgReading.Visibility = Visibility.Visible;

            Progress = 0;
        }

        /// <summary>
        /// Save the selected registers
        /// </summary>
        private void SaveRegisters()
        {
            LiveLogDataSet.RegisterInUseRow riu = m_LLDS.RegisterInUse.NewRegisterInUseRow();
            m_LLDS.RegisterInUse.AddRegisterInUseRow(riu);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
            listRegisterType = new List<Templates.UCRegisterCheckBox.ERegisterType>();

            foreach (object UCObject in wrapPanel.Children)
            {
                if (UCObject != null)
                {
                    if (UCObject is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)UCObject).Checked)
                        {
                            listRegisterName1.Add(((Templates.UCRegisterCheckBox)UCObject).RegisterName1);
                            listRegisterId.Add((ushort)((Templates.UCRegisterCheckBox)UCObject).RegisterId);
                            listRegisterType.Add(((Templates.UCRegisterCheckBox)UCObject).RegisterType);

                            // RegisterName1 is used as a column name in RegisterInUse, Register
                            // and RegisterUnit, so it must exist in all three.
                            riu[((Templates.UCRegisterCheckBox)UCObject).RegisterName1] = true;
                        }
                        else riu[((Templates.UCRegisterCheckBox)UCObject).RegisterName1] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the visibility and headers of the grid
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
        /// Updates the UNITs in the header
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object UCObject in wrapPanel.Children)
            {
                if (UCObject != null)
                {
                    if (UCObject is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int intColumnNumber = ((Templates.UCRegisterCheckBox)UCObject).ColumnNumber;
                            string strRegisterName = ((Templates.UCRegisterCheckBox)UCObject).RegisterName1;

                            // ColumnNumber indexes headerList, so each checkbox's column number
                            // must match the header order built in LocalizeMe. Any failure, such
                            // as a unit not read yet, leaves that header as it was.
                            headerListWithUnits[intColumnNumber] = headerList[intColumnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_LLDS.RegisterUnit[0][strRegisterName]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read the meter serial number
        /// </summary>
        private bool ReadSerialNo()
        {
            string sSerialNo;
            bool Ack = clsMain.ReadSerialNo(clsMain.enumDestinationAddress.Meter, out sSerialNo);
            // The out text is stored as the serial number whether or not the read was
            // acknowledged.
            m_LLDS.SerialNo.SetSerialNo(sSerialNo);
            return Ack;
        }

        /// <summary>
        /// Make the actual log event/read
        /// This is where the interval log gets the new data
        /// </summary>
        private void MakeLogEvent()
        {
            string sErrorMessage = "";

            //Add a new row into the datatable
            LiveLogDataSet.RegisterRow RegisterRow;
            lock (registersTempLock)
            {
                RegisterRow = Registers_Temp.NewRegisterRow();
                Registers_Temp.AddRegisterRow(RegisterRow);
            }
            Progress++;

            bool Ack = true;
            //Get the Value of the selected registers
            for (int i = 0; i < listRegisterName1.Count; i++)
            {
                // After the first failed register, the remaining registers are not read, so their
                // columns stay empty in this row.
                if (Ack)
                {
                    Ack = ReadData(listRegisterId[i], listRegisterName1[i], listRegisterType[i], RegisterRow, out sErrorMessage);
                }
            }

            //Insert the date
            DateTime now = System.DateTime.Now;
            // The reading is stamped with the local time at which it was taken.
            lock (registersTempLock)
                RegisterRow.Date = now;

            Progress++;

            // Two increments per reading means N readings end when Progress reaches 2*N. For 3
            // readings that is 6, on the third tick. A failed read ends the run early.
            if (Progress == m_nudNumberOfReadings * 2 || !Ack) //2 = The number of times in the loop that the timers increase the form progress bar
            {
                Progress = 0;
                blnEnableSaveButton = true;
                blnFinishedReading = true;
            }

            blnUpdateDataGrid = true;
        }

        /// <summary>
        /// Read the data from the meter for the selected registers
        /// </summary>
        private bool ReadData(ushort RegisterId, string RegisterName1, Templates.UCRegisterCheckBox.ERegisterType RegisterType, LiveLogDataSet.RegisterRow logData, out string sErrorMessage)
        {
            List<ushort> registerIds = new List<ushort> { RegisterId};
            List<double> registerValues;
            List<byte> registerUnits;

            bool Ack;

            // The destination is chosen by name alone. Any RegisterName1 starting with "gateway",
            // in any case, is read from the gateway and the rest from the meter.
            if (RegisterName1.ToLower().StartsWith("gateway"))
                Ack = clsMain.GetData(clsMain.enumDestinationAddress.Gateway, registerIds, out registerValues, out registerUnits, out sErrorMessage);
            else
                Ack = clsMain.GetData(clsMain.enumDestinationAddress.Meter, registerIds, out registerValues, out registerUnits, out sErrorMessage);

            // An acknowledged reply with no values counts as a failure. The run stops and the
            // lost-connection message is shown on the next grid tick.
            if (Ack && registerValues.Count > 0)
            {  
                //Convert the data:
                PlaceIntoRow(logData, RegisterName1, RegisterType, (decimal)registerValues[0], registerUnits[0]);
            }
            else
            {
                blnFinishedReading = true;      //Stop the timer
                blnLostTheConnectionToTheMeter = true;  //Show message on stop
                return false;
            }

            return Ack;
        }

        /// <summary>
        /// Place the DYNAMIC data into the DataGrid
        /// </summary>
        private void PlaceIntoRow(LiveLogDataSet.RegisterRow dr, string RegisterName1, Templates.UCRegisterCheckBox.ERegisterType RegisterType, decimal registerValue, byte Unit)
        {
            // Each read overwrites the single unit row with its register's latest unit.
            lock (registersTempLock)
            {
                m_LLDS.RegisterUnit[0][RegisterName1] = Unit;
                dr[RegisterName1] = clsUtils.GetRegisterValue(registerValue, Unit, RegisterType); 
            }
        }

        /// <summary>
        /// The Callback that handles the errorprovider readings
        /// </summary>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateNumbers();
        }

        /// <summary>
        /// The Callback that handles the errorprovider readings
        /// </summary>
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return ||e.Key == Key.Return)
            {
                ValidateNumbers();
            }
        }

        /// <summary>
        /// Validates the interval and the number of readings
        /// </summary>
        private void ValidateNumbers()
        {
            mtbInterval.Background = new SolidColorBrush(Colors.White); ;
            mtbNumberOfReadings.Background = new SolidColorBrush(Colors.White);

            bool blnEnableButton = true;

            int IntervalValue;
            if (!int.TryParse(mtbInterval.Text, out IntervalValue) || IntervalValue > 1440 || IntervalValue < 1)
            {
                mtbInterval.Background = new SolidColorBrush(Colors.Red);
                blnEnableButton = false;
            }

            int MaxValue;
            // The number of readings accepted here is 1 to 9999, and the interval is checked above
            // as 1 to 1440 minutes.
            if (!int.TryParse(mtbNumberOfReadings.Text, out MaxValue) || MaxValue > 9999 || MaxValue < 1)
            {
                mtbNumberOfReadings.Background = new SolidColorBrush(Colors.Red);
                blnEnableButton = false;
            }

            // enable/disable the Start button
            btnStart.IsEnabled = blnEnableButton;
        }

        /// <summary>
        /// Returns true if any check box is checked
        /// </summary>
        private bool IsAnyRCBChecked()
        {
            return clsCommon.IsAnyRCBChecked(wrapPanel);
        }

        /// <summary>
        /// SelectAll
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(wrapPanel);
        }

        /// <summary>
        /// SelectNone
        /// </summary>
        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(wrapPanel);
        }

        /// <summary>
        /// btnSave_Click
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog");
        }

        /// <summary>
        /// btnLoad_Click
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_LLDS, clsMain.DataDir, btnSave, m_LLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + Language.Default.IntervalLog, clsMain.MeterNameShort + "IntervalLog"))
            {
                // UpdateUnits runs after loading so the headers take the units from the loaded
                // unit row. The Info codes are then translated and the grid is rebound.
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        // Update the language in the encriptic values retreived.
        private void UpdateLanguage()
        {
            // Loaded rows hold raw Info codes. A row whose conversion fails keeps its value.
            foreach (LiveLogDataSet.RegisterRow rr in m_LLDS.Register)
            {
                try
                {
                    rr.Info = clsUtils.MAG8000Info(rr.Info);
                    rr.GatewayInfo = clsUtils.READyGatewayInfo(rr.GatewayInfo);
                }
                catch
                { }
            }
        }

        #endregion //Events
    }
}
