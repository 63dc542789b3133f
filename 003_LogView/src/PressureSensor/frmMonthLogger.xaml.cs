/*
 * Lets the user pick a range of past months and a set of registers, then reads the meter's monthly
 * history for that range and shows it in a data grid. The read runs on a separate STA thread: it
 * first reads the serial number, then requests the months in chunks of up to 16 and fills a
 * staging table under a lock. A 500 ms dispatcher timer on the UI thread watches flags set by that
 * thread and copies finished rows into the bound dataset. When the read ends, the timer re-enables
 * the buttons and resets the progress bar. Save and load hand the dataset to shared helpers, and
 * combo and checkbox choices are stored in the application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;

using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;


namespace LogView.PressureSensor
{
    /// <summary>
    /// Interaction logic for frmMonthLogger.xaml
    /// </summary>
    public partial class FrmMonthLogger : UserControl
    {
        #region Constructors

        /// <summary>
        /// Fills the month combos and restores saved settings before localizing, so captions and
        /// header lists are set up once per instance.
        /// </summary>
        public FrmMonthLogger()
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            // Called directly rather than from the Loaded event, so the combos already hold items
            // when the saved selection is restored.
            UserControl_Loaded();

            LocalizeMe();
        }
        #endregion


        #region Variables
        /// <summary>
        /// Start and end of the selected range as months-back indices (1 is the month before the
        /// current one); set on the UI thread and read by the worker when it starts.
        /// </summary>
        private ushort month1;
        private ushort month2;
        /// <summary>
        /// Name, id and type lists for the checked registers, built together in SaveRegisters; the
        /// same index refers to one register in all three.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private List<UCRegisterCheckBox.ERegisterType> listRegisterType;

        /// <summary>
        /// Staging table that the worker thread fills; the UI thread copies rows from it into
        /// m_MLDS, and both sides use registersTempLock.
        /// </summary>
        MonthLogDataSet.RegisterDataTable Registers_Temp = new MonthLogDataSet.RegisterDataTable();
        private readonly object registersTempLock = new object();
        /// <summary>
        /// Dataset bound to the grid; replaced on every read by InitializeData and filled by the
        /// load helper.
        /// </summary>
        MonthLogDataSet m_MLDS = new MonthLogDataSet();

        #region exception handling
        /// <summary>
        /// Set by the worker's read methods when a meter request fails; the month loop and the
        /// per-register loop stop once it is true.
        /// </summary>
        private bool bConnectionLost = false;
        #endregion

        #region localization
        /// <summary>
        /// headerList holds the plain column captions; headerListWithUnits is its copy, in which
        /// UpdateUnits appends a unit to each register's caption.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList          = new List<string>();
        #endregion
        #endregion


        #region Localization
        /// <summary>
        /// Appends to both header lists rather than replacing them, so it builds the headers
        /// correctly only when run once.
        /// </summary>
        public void LocalizeMe()
        {
            cmbFrom.ToolTip = LogView.Common.Language.Language.Default.From;
            cmbTo.ToolTip = LogView.Common.Language.Language.Default.To;

            btnRead.Content       = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content  = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content       = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content       = LogView.Common.Language.Language.Default.Load;

            // Header order matters: Id and Date come first, then the register captions in the
            // order the checkbox ColumnNumber values index into.
            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);

            rcbHourCounter.Caption = LogView.Common.Language.Language.Default.HourCounter;
            headerList.Add(LogView.Common.Language.Language.Default.HourCounter);
            rcbTempAmbientAvgMonth.Caption = LogView.Common.Language.Language.Default.TempAmbientAvg;
            headerList.Add(LogView.Common.Language.Language.Default.TempAmbientAvg);
            rcbTempAmbientMinMonth.Caption = LogView.Common.Language.Language.Default.TempAmbientMin;
            headerList.Add(LogView.Common.Language.Language.Default.TempAmbientMin);
            rcbTempAmbientMaxMonth.Caption = LogView.Common.Language.Language.Default.TempAmbientMax;
            headerList.Add(LogView.Common.Language.Language.Default.TempAmbientMax);


            // Starts the unit-aware headers as plain captions; they keep this form until units are
            // known from a read or a load.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        #endregion


        #region Private Methods


        private void UserControl_Loaded()
        {
            // set cmb
            SetCmbMonths();

            // Alle opgeslagen cmb´s instellen met de door de client opgeslagen gegevens
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.PressureMeterCmbMonths, wrapPanel);
        }
        
        /// <summary>
        /// Also called directly after a read starts, so the current combo and checkbox choices are
        /// persisted even without an unload.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.PressureMeterCmbMonths = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Both combos share one list of the last 36 months; each item's value is how many months
        /// back it lies and its text is the month name and year.
        /// </summary>
        public void SetCmbMonths()
        {
            List<clsCmbItems> li = new List<clsCmbItems>();

            for (int i = 1; i <= 36; i++)
            {
                DateTime dt = DateTime.Today.AddMonths(-i);
                li.Add(new clsCmbItems(i.ToString(), dt.ToString("MMMM") + " " + dt.Year));
            }

            cmbFrom.ItemsSource = li;
            cmbFrom.DisplayMemberPath = "Description";
            cmbFrom.SelectedValuePath = "Value";

            cmbTo.ItemsSource = li;
            cmbTo.DisplayMemberPath = "Description";
            cmbTo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Forwards to the progress bar held by the shared clsMain instance.
        /// </summary>
        int Progress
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

        int ProgressMax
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

        #region event handling
        /// <summary>
        /// Validates the choices, optionally saves earlier data, resets the datasets, then starts
        /// the worker thread and the polling timer.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so a flag left from an earlier read cannot make the first tick stop
            // the timer at once.
            blnFinishedReading = false;

            if (!IsAnyRCBChecked())
            {
                FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                fmb.ShowDialog();
                return;
            }

            if (cmbFrom.SelectedValue == null || cmbTo.SelectedValue == null)
                return;

            // An enabled save button means the current data has not been saved yet, so the user is
            // offered to save it before it is replaced.
            if (btnSave.IsEnabled)
            {
                FrmMessageBox fmb;
                btnSave.IsEnabled = false;
                fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                if (fmb.ShowDialog() == true)
                {
                    btnSave_Click(null, null);
                }
            }

            // The timer is created once and reused; each read only restarts it.
            if (updateTimer == null)
            {
                updateTimer = new System.Windows.Threading.DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }
            updateTimer.Start();

            this.Cursor = Cursors.Wait;

            month1 = Convert.ToUInt16(cmbFrom.SelectedValue.ToString());
            month2 = Convert.ToUInt16(cmbTo.SelectedValue.ToString());

            // Swapped so month1 is never greater than month2; choosing 12 then 3 reads months 3
            // through 12 back.
            if (month1 > month2)
            {
                ushort tmp = month1;
                month1 = month2;
                month2 = tmp;
            }

            // These must run before the thread starts: the worker uses the new tables and the
            // register lists that SaveRegisters builds.
            InitializeData();
            SaveRegisters();
            UpdateUCData();


            // A new thread is started only when none exists or the last one has stopped, so two
            // reads never run at once.
            if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                backgroundThread = new Thread(ReadData);
                backgroundThread.SetApartmentState(System.Threading.ApartmentState.STA);
                backgroundThread.Start();
            }

            UserControl_Unloaded(null, null);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Ticks every 500 ms on the UI thread and acts on the flags below, which the worker thread
        /// sets.
        /// </summary>
        System.Windows.Threading.DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        /// <summary>
        /// Set by the worker after a read with no lost connection; the tick then enables the save
        /// button.
        /// </summary>
        bool blnEnableSaveButton = false;
        bool blnFinishedReading  = false;

        /// <summary>
        /// UpdateDataGrid asks the tick to copy rows; updatedCount is how many staging rows are
        /// complete and may be copied.
        /// </summary>
        bool UpdateDataGrid = false;
        int updatedCount = 0;

        /// <summary>
        /// The worker never touches the grid; rows, buttons and progress reset all change here, on
        /// the UI thread.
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

                btnRead.IsEnabled = btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = true;
                imgReading.Visibility = System.Windows.Visibility.Hidden;
                Progress = 0;
            }

            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies only the staging rows between the rows already shown and updatedCount, so each
        /// tick adds just the new ones.
        /// </summary>
        private void UpdateData()
        {
            int registerCount = m_MLDS.Register.Count;

            if (updatedCount > registerCount)
            {
                // Before the first row is shown, headers get their units so the first bind already
                // shows them.
                if (registerCount == 0)
                    lock (registersTempLock)
                        UpdateUnits();

                lock (registersTempLock)
                for (int i = registerCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        MonthLogDataSet.RegisterRow dr = m_MLDS.Register.NewRegisterRow();
                        // Rows are copied by value through ItemArray, because a row cannot belong
                        // to two tables.
                        dr.ItemArray = Registers_Temp[i].ItemArray;
                        m_MLDS.Register.AddRegisterRow(dr);
                        // Rebinds once when the first row arrives so the grid sets its columns
                        // from data that now exists.
                        if (m_MLDS.Register.Count == 1)
                            UpdateUCData();
                    }
                }
                ucData.SerialNo = m_MLDS.SerialNo.GetSerialNo();
            }
        }

        /// <summary>
        /// Drops all rows from a previous read or load and adds the single RegisterUnit row that
        /// later code reaches as RegisterUnit[0].
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new MonthLogDataSet.RegisterDataTable();
            m_MLDS = new MonthLogDataSet();

            MonthLogDataSet.RegisterUnitRow rur = m_MLDS.RegisterUnit.NewRegisterUnitRow();
            m_MLDS.RegisterUnit.AddRegisterUnitRow(rur);

            btnRead.IsEnabled = btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = false;
            imgReading.Visibility = System.Windows.Visibility.Visible;

            Progress = 0;
        }

        /// <summary>
        /// Records in one RegisterInUse row which register columns are selected, and builds the
        /// parallel lists the worker reads from.
        /// </summary>
        private void SaveRegisters()
        {
            MonthLogDataSet.RegisterInUseRow riu = m_MLDS.RegisterInUse.NewRegisterInUseRow();
            m_MLDS.RegisterInUse.AddRegisterInUseRow(riu);

            listRegisterName1    = new List<string>();
            listRegisterId       = new List<ushort>();
            listRegisterType     = new List<UCRegisterCheckBox.ERegisterType>();

            foreach (object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)obj).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)obj).RegisterName1);
                            listRegisterId.Add((ushort)((UCRegisterCheckBox)obj).RegisterId);
                            listRegisterType.Add(((UCRegisterCheckBox)obj).RegisterType);

                            riu[((UCRegisterCheckBox)obj).RegisterName1] = true;
                        }
                        else
                        {
                            riu[((UCRegisterCheckBox)obj).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the rows, the selection row, serial number and unit-aware headers to the grid,
        /// then has it refresh visibility and headers.
        /// </summary>
        private void UpdateUCData()
        {
            ucData.ItemsSource              = m_MLDS.Register.AsDataView();
            ucData.ItemsSelection           = m_MLDS.RegisterInUse.AsDataView();
            ucData.SerialNo                 = m_MLDS.SerialNo.GetSerialNo();
            ucData.HeaderList               = headerListWithUnits;
            ucData.DateStringFormat         = "MMMM yyyy";
            ucData.DateTimeStringFormat     = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// For each register checkbox, replaces its caption at its ColumnNumber with the caption
        /// plus the unit text of the stored unit code; any failure leaves that caption unchanged.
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
                            string registerName1 = ((UCRegisterCheckBox)obj).RegisterName1;
                            headerListWithUnits[columnNumber] = headerList[columnNumber] + " " +
                                 clsUtils.UnitsForRegisters2((byte)m_MLDS.RegisterUnit[0][registerName1]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread: reads the serial number, then loops over chunks of months
        /// until the range is done or the connection is lost.
        /// </summary>
        private void ReadData()
        {
            ushort fromMonth = month1;
            ushort lastMonth = month2;

            bConnectionLost = false;
            Progress = 0;

            // A failed serial number read sets bConnectionLost, shows the lost-connection message
            // and ends the read before the month loop below.
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                fmb.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // Number of months in the range, e.g. months 3 to 7 back gives 5; used as the progress
            // maximum.
            var NumberOfMonths = (lastMonth - fromMonth + 1);

            int offset = fromMonth;

            ProgressMax = NumberOfMonths;

            ushort lastFoundMonth = 0;
            bool bDone = false;

            // False only for the first chunk, so the "no data" message is shown only when the very
            // first request finds nothing.
            bool dataFoundInPreviousRead = false;
            while (!bDone && !bConnectionLost)
            {
                // Reads one chunk starting at fromMonth; it reports the last month holding data
                // and sets bDone when data ran out.
                ReadSetOfMonths(fromMonth, lastMonth, ref lastFoundMonth, ref bDone, dataFoundInPreviousRead);

                // Set after the chunk's register values are filled, so the tick only copies
                // complete rows.
                updatedCount = Registers_Temp.Count;                             
                UpdateDataGrid = true;
                
                // For 1 to 36: chunks end at 16 and 32, moving fromMonth to 17 and 33; the third
                // chunk ends at 36, which equals lastMonth and ends the loop.
                if (fromMonth == lastFoundMonth || lastMonth == lastFoundMonth)//I found it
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
                    // Progress is months covered so far; after the first chunk of 1 to 36 it is 17
                    // - 1 = 16.
                    Progress = fromMonth - offset;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    fmb.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }

                // Every later chunk counts as a follow-up read, so running out of data then ends
                // quietly.
                dataFoundInPreviousRead = true;
            }

            // Reached only when the loop ends without a lost connection, so only then is saving
            // allowed.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadSerialNo(ref bool bConnectionLost)
        {
            string s;
            // The helper's success result is inverted into the lost-connection flag; the returned
            // string is stored either way.
            bConnectionLost = !clsMain.ReadSerialNo(out s);
            m_MLDS.SerialNo.SetSerialNo(s);
        }


        /// <summary>
        /// Requests up to 16 months from fromMonth, decodes each value as a date to make one
        /// staging row per month, then fills those rows register by register.
        /// </summary>
        private void ReadSetOfMonths(ushort fromMonth, ushort endMonth, ref ushort lastFoundMonth, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Capped at 16 months per request; from 17 to 36 this asks for min(16, 20) = 16.
            byte numberOfMonths = (byte)Math.Min(16, endMonth - fromMonth + 1);

            List<double> registers = new List<double>();
            MonthLogDataSet.RegisterRow row;
            List<MonthLogDataSet.RegisterRow> rowArray = new List<MonthLogDataSet.RegisterRow>();  //deze moet geinitialiseerd worden voor de readmonth

            string errorMessage = "";
            byte unit = 0;

            bool b = clsMain.GetHistMonthData(1003, fromMonth, numberOfMonths, registers, out unit, out errorMessage);
            // Reset to the count actually returned, which can be smaller than asked for.
            numberOfMonths = (byte)registers.Count;

            lastFoundMonth = fromMonth;
            // Last month covered is fromMonth plus returned count minus one, e.g. 17 with 16
            // values gives 32.
            lastFoundMonth += (ushort)(registers.Count - 1);
            if (registers.Count == 0)
                bDone = true;

            if (b)
            {
                int year, month, day;

                for (int i = 0; i < numberOfMonths; i++)
                {
                    double rVal = registers[i];
                    // The value is read as a YYMMDD number: 240315 gives year 2024, month 3, day
                    // 15.
                    year = 2000 + Convert.ToInt32(rVal) / 10000;
                    month = Convert.ToInt32(rVal) % 10000 / 100;
                    day = Convert.ToInt32(rVal) % 100;

                    // A zero month or day marks the end of stored data; rows are only made for
                    // entries before it.
                    if (month > 0 && day > 0)
                    {
                        DateTime dt = new DateTime(year, month, day);

                        lock (registersTempLock)
                        {
                            row = Registers_Temp.NewRegisterRow();
                            // Id is the months-back index of the row, so rows keep their place in
                            // the range.
                            row.Id = fromMonth + i;
                            row.Date = dt;
                            Registers_Temp.AddRegisterRow(row);
                        }
                        rowArray.Add(row);
                    }
                    else
                    {
                        // Marks the month of the empty entry as last found and shrinks
                        // numberOfMonths to i, which also ends this loop and limits the register
                        // reads to the valid rows.
                        lastFoundMonth = fromMonth;
                        lastFoundMonth += ((ushort)i);

                        numberOfMonths = (byte)i;
                        bDone = true;
                    }
                }
            }
            else
            {
                // A failed date request counts as a lost connection and no register is read.
                bConnectionLost = true;
                return;
            }


            if (!bConnectionLost)
            {
                if (rowArray.Count > 0)
                {
                    // Reads each checked register for the same months, stopping early once a
                    // request has failed.
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (bConnectionLost == false)
                            ReadMonthRegister(listRegisterId[i], listRegisterName1[i], listRegisterType[i], rowArray, fromMonth, numberOfMonths);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox fmb = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataForTheSelectedMonths);
                        fmb.ShowDialog();
                    }
                }

            }
        }

        /// <summary>
        /// Fetches one register for the chunk's months and writes each converted value into the
        /// staging row at the same index.
        /// </summary>
        private void ReadMonthRegister(ushort RegisterId, string RegisterName1, UCRegisterCheckBox.ERegisterType RegisterType, List<MonthLogDataSet.RegisterRow> rowArray, ushort fromMonth, ushort numberOfMonth)
        {
            byte unit = 0;
            string errorMessage = "";
            List<double> registers = new List<double>();
            // numberOfMonth is the count of valid date rows, so each returned value lines up with
            // rowArray by index.
            bool b = clsMain.GetHistMonthData(RegisterId, fromMonth, (byte)numberOfMonth, registers, out unit, out errorMessage);

            if (b)
            {
                if (registers.Count > 0)
                {
                    // The unit byte returned with a register is stored as its unit code and
                    // later turned into the header unit.
                    lock (registersTempLock)
                        m_MLDS.RegisterUnit[0][RegisterName1] = unit;

                    for (byte i = 0; i < registers.Count; i++)
                    {
                        MonthLogDataSet.RegisterRow rr = rowArray[i];

                        decimal Value = (decimal)registers[i];

                        lock (registersTempLock)
                            rr[RegisterName1] = clsUtils.GetRegisterValue(Value, unit, RegisterType);
                    }
                }
            }
            else
            {
                bConnectionLost = true;
                return;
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

        /// <summary>
        /// Hands the dataset, data folder, row count and file naming texts to the shared save
        /// helper.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SaveData(m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog");
        }
        /// <summary>
        /// After a successful load the progress bar is cleared and headers and bindings are rebuilt
        /// from the loaded data and units.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_MLDS, clsMain.DataDir, btnSave, m_MLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.MonthlyLog, clsMain.MeterNameShort + "MonthLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        private void UpdateLanguage()
        {
        }
        #endregion      
    }
}
