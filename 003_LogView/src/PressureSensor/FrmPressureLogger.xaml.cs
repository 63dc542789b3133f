/*
 * Reads the pressure event log from a connected meter, shows it in the ucData grid, and saves or
 * loads the whole data set. A Read click resets the data set, records which register checkboxes
 * are ticked, and starts ReadData on a background thread. That thread appends rows to
 * Register_Temp under registerTempLock and raises plain bool flags. A 500 ms DispatcherTimer on
 * the UI thread polls those flags, copies new rows into m_PLDS, sets the header units when the
 * first rows arrive, and re-enables the buttons once reading ends. Progress goes through the
 * shared clsMain progress bar properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LogView.Common;
using LogView.Common.Language;

namespace LogView.PressureSensor
{
    public partial class FrmPressureLogger : UserControl
    {
        /// <summary>
        /// Staging table written by the reading thread and copied by the UI thread; both sides take
        /// registerTempLock while touching it.
        /// </summary>
        public PressureLogDataSet.RegisterDataTable Register_Temp = new PressureLogDataSet.RegisterDataTable();
        /// <summary>
        /// Data set bound to the grid and passed to save and load; every Read replaces it with a
        /// fresh instance.
        /// </summary>
        public PressureLogDataSet m_PLDS = new PressureLogDataSet();
        /// <summary>
        /// Header texts shown in the grid. It starts as a copy of headerList, and UpdateUnits
        /// rewrites entries by column index to append unit text.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        /// <summary>
        /// Plain localized headers in column order: Id, Date, the six pressure values, Info,
        /// Samples. UpdateUnits always appends units to these base texts.
        /// </summary>
        private List<string> headerList = new List<string>();
        /// <summary>
        /// Names and ids of the ticked registers, rebuilt by SaveRegister on each Read.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        /// <summary>
        /// Flags set by the reading thread and reset by updateTimer_Tick on the UI thread once it
        /// has acted on them.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Row count of Register_Temp, published by the reader after each row; UpdateData copies
        /// rows up to this index.
        /// </summary>
        private int updatedCount = 0;
        private readonly object registerTempLock = new object();

        public FrmPressureLogger()
        {
            InitializeComponent();
            
            // The reading indicator and the register checkbox panel start hidden.
            imgReading.Visibility = Visibility.Hidden;
            wrapPanel.Visibility = Visibility.Hidden;

            UserControl_Loaded();
            LocalizeMe();
        }

        /// <summary>
        /// Sets button and checkbox captions from the current language and builds the header lists
        /// in the column order the grid expects. The Samples header carries its fixed mbar unit.
        /// </summary>
        public void LocalizeMe()
        {
            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;

            headerList.Add("Id");
            headerList.Add(LogView.Common.Language.Language.Default.Date);
            rcbAvg_Pmin.Caption = LogView.Common.Language.Language.Default.Avg_Pmin;
            headerList.Add(LogView.Common.Language.Language.Default.Avg_Pmin);
            rcbAvg_Pmax.Caption = LogView.Common.Language.Language.Default.Avg_Pmax;
            headerList.Add(LogView.Common.Language.Language.Default.Avg_Pmax);
            rcbAmp_Pmin.Caption = LogView.Common.Language.Language.Default.Amp_Pmin;
            headerList.Add(LogView.Common.Language.Language.Default.Amp_Pmin);
            rcbAmp_Pmax.Caption = LogView.Common.Language.Language.Default.Amp_Pmax;
            headerList.Add(LogView.Common.Language.Language.Default.Amp_Pmax);
            rcbAvg_VarSkew.Caption = LogView.Common.Language.Language.Default.Avg_VarSkew;
            headerList.Add(LogView.Common.Language.Language.Default.Avg_VarSkew);
            rcbAvg_AmpVar.Caption = LogView.Common.Language.Language.Default.Amp_VarSkew;
            headerList.Add(LogView.Common.Language.Language.Default.Amp_VarSkew);
            rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
            headerList.Add(LogView.Common.Language.Language.Default.Info);
            rcbSamples.Caption = LogView.Common.Language.Language.Default.Samples + " [mbar]";
            headerList.Add(LogView.Common.Language.Language.Default.Samples + " [mbar]");

            // The unit-bearing list starts identical to headerList, because the other columns'
            // units are only known after the meter reports them.
            foreach (string tempString in headerList)
            {
                headerListWithUnits.Add(tempString);
            }
        }

        private void UserControl_Loaded()
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Both properties forward to the application-wide progress bar on the clsMain singleton,
        /// so this control keeps no progress state of its own.
        /// </summary>
        private int Progress { set { clsMain.Instance().ProgressBar = value; } get { return clsMain.Instance().ProgressBar; } }
        private int ProgressMax { set { clsMain.Instance().ProgressBarMax = value; } get { return clsMain.Instance().ProgressBarMax; } }

        /// <summary>
        /// Refuses to start without a ticked register and offers to save unsaved data before
        /// reading. The save prompt must come before InitializeData, because that call replaces
        /// m_PLDS and the old rows would be lost.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            if (IsAnyRCBChecked() == false)
            {
                FrmMessageBox frmMessageBox = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
                frmMessageBox.ShowDialog();
            }
            else
            {
                //save data befor loadt the new data
                if (btnSave.IsEnabled == true)
                {
                    // The button is disabled before asking, so declining the prompt also drops the
                    // chance to save this set.
                    btnSave.IsEnabled = false;
                    FrmMessageBox frmMessageBox = new FrmMessageBox(LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData, LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (frmMessageBox.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                // The timer is created once and reused; later Reads only restart it.
                if (updateTimer == null)
                {
                    updateTimer = new DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();

                this.Cursor = System.Windows.Input.Cursors.Wait;
                // Order matters here. InitializeData creates the new data set, SaveRegister adds
                // its RegisterInUse row, and UpdateUCData then binds the grid to these fresh
                // tables.
                InitializeData();
                SaveRegister();
                UpdateUCData();

                if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
                {
                    imgReading.Visibility = Visibility.Visible;
                    // Start the thread
                    backgroundThread = new Thread(ReadData);
                    // STA apartment, since ReadData may show FrmMessageBox dialogs and WPF windows
                    // need an STA thread.
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }
                this.UserControl_Unloaded(null, null);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms and turns the reader's flags into UI work. When
        /// reading finishes, rows are copied one last time so that none added after the last
        /// UpdateDataGrid are missed; only then is the timer stopped, the buttons re-enabled and
        /// progress reset.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            if (UpdateDataGrid == true || blnFinishedReading == true)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            if (blnFinishedReading == true)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnRead.IsEnabled = btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;

                Progress = 0;
            }
            if (blnEnableSaveButton == true)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }
        /// <summary>
        /// Appends only rows not yet shown. For example, with 3 rows in m_PLDS and updatedCount 5,
        /// indices 3 and 4 are copied from Register_Temp. Nothing happens when no new rows were
        /// published.
        /// </summary>
        private void UpdateData()
        {
            //update the **existing** data
            int registern = m_PLDS.Register.Count;
            if (updatedCount > registern)
            {
                //update unit in the header if it is the first data to get displayed
                if (registern == 0)
                {
                    UpdateUnits();
                }

                //update the new data
                lock (registerTempLock)
                for (int i = registern; i < updatedCount; i++)
                {
                    // Skips indices that Register_Temp does not hold.
                    if (Register_Temp.Count > i)
                    {
                        PressureLogDataSet.RegisterRow regrow = m_PLDS.Register.NewRegisterRow();
                        regrow.ItemArray = Register_Temp[i].ItemArray;
                        // The copied row's INFO text is passed through
                        // PressureMeterInfoCodeToString again.
                        regrow.INFO = LogView.Common.clsUtils.PressureMeterInfoCodeToString(regrow.INFO);
                        m_PLDS.Register.AddRegisterRow(regrow);

                        // The first added row triggers a rebind, so the grid picks up its headers
                        // and selection once data is present.
                        if (m_PLDS.Register.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }

                ucData.SerialNo = m_PLDS.SerialNo.GetSerialNo();
            }
        }
        /// <summary>
        /// Discards both staging and displayed data and adds the single RegisterUnit row that
        /// UpdateUnits reads as row 0. The buttons stay disabled until the timer sees the read
        /// finish.
        /// </summary>
        private void InitializeData()
        {
            Register_Temp = new PressureLogDataSet.RegisterDataTable();
            m_PLDS = new PressureLogDataSet();
            PressureLogDataSet.RegisterUnitRow row = m_PLDS.RegisterUnit.NewRegisterUnitRow();
            m_PLDS.RegisterUnit.AddRegisterUnitRow(row);

            btnRead.IsEnabled = btnSelectNone.IsEnabled = btnSelectAll.IsEnabled = false;
            Progress = 0;
        }

        /// <summary>
        /// Writes one RegisterInUse row that records, for each register checkbox, whether it is
        /// ticked, using the checkbox RegisterName1 as the column name. It also collects the names
        /// and ids of the ticked ones and ignores children that are not UCRegisterCheckBox.
        /// </summary>
        private void SaveRegister()
        {
            PressureLogDataSet.RegisterInUseRow regrow = m_PLDS.RegisterInUse.NewRegisterInUseRow();
            m_PLDS.RegisterInUse.AddRegisterInUseRow(regrow);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();
                        foreach (object child in wrapPanel.Children)
            {
                if (child != null)
                {
                    if (child is LogView.Templates.UCRegisterCheckBox)
                    {
                        if (((LogView.Templates.UCRegisterCheckBox)child).Checked == true)
                        {
                            listRegisterName1.Add(((LogView.Templates.UCRegisterCheckBox)child).RegisterName1);
                            listRegisterId.Add((ushort)((LogView.Templates.UCRegisterCheckBox)child).RegisterId);
                            regrow[((LogView.Templates.UCRegisterCheckBox)child).RegisterName1] = true;
                        }
                        else
                        {
                            regrow[((LogView.Templates.UCRegisterCheckBox)child).RegisterName1] = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Binds the grid to views of the current m_PLDS tables, so it must run again whenever
        /// m_PLDS is replaced. Empty date formats are passed as they are.
        /// </summary>
        private void UpdateUCData()
        {
            //fill ucDatas.ItemsSource
            ucData.ItemsSource = m_PLDS.Register.AsDataView();
            ucData.ItemsSelection = m_PLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_PLDS.SerialNo.GetSerialNo();

            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "";
            ucData.UpdateVisibilityAndHeaders();
        }
        /// <summary>
        /// For each register checkbox, appends its register's unit to the header at the checkbox
        /// ColumnNumber. The unit code byte comes from RegisterUnit row 0, in the column named by
        /// RegisterName1. Any failure (missing row or column, bad index, other value type) leaves
        /// that header unchanged.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (object child in wrapPanel.Children)
            {
                if (child != null)
                {
                    if (child is LogView.Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int colKey = ((LogView.Templates.UCRegisterCheckBox)child).ColumnNumber;
                            string regKey = ((LogView.Templates.UCRegisterCheckBox)child).RegisterName1;
                            headerListWithUnits[colKey] = headerList[colKey] + " " + LogView.Common.clsUtils.UnitsForRegisters2(((byte)m_PLDS.RegisterUnit[0][regKey]));
                        }
                        catch
                        { ;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the background thread. It reads the serial number, then log rows 1 to 16 in
        /// order, stopping at the first failure, a row flagged empty, a row flagged as oldest, or
        /// after row 16. After each row it publishes the staging count and raises UpdateDataGrid;
        /// the finish flags are set in every case.
        /// </summary>
        private void ReadData()
        {
            Progress = 0;
            //read serial no
            bool ok = ReadSerialNo();
            // A failed serial read shows the message and skips the row loop, since ok stays false.
            if (!ok)
            {
                FrmMessageBox frm = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                frm.ShowDialog();
            }

            //read set of infos
            byte IntervalRow = 1;
            // At most sixteen rows, so the progress maximum matches the row counter.
            ProgressMax = 16;
            while (ok == true)
            {
                bool logIsEmpty;
                bool oldestLog;
                ok = ReadSetOfInfos(IntervalRow, out logIsEmpty, out oldestLog);
                if (!ok)
                {
                    FrmMessageBox frm = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
                    frm.ShowDialog();
                }
                else
                {
                    if (logIsEmpty == true)
                    {
                        FrmMessageBox frm = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        frm.ShowDialog();
                        ok = false;
                    }
                }
                // oldestLog is also true when the call failed, because ReadSetOfInfos defaults it
                // to true.
                if (oldestLog == true)
                {
                    ok = false;
                }
                if (IntervalRow == 16)
                {
                    ok = false;
                }

                updatedCount = Register_Temp.Count;
                UpdateDataGrid = true;
                // After row 4, for example, progress shows 4 of 16.
                try { Progress = IntervalRow; }
                catch { Progress = ProgressMax; }
                IntervalRow++;
            }
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }
        /// <summary>
        /// The serial number is stored in the data set even when the read reports failure.
        /// </summary>
        private bool ReadSerialNo()
        {
            string serialno;
            bool ok = clsMain.ReadSerialNo(out serialno);
            m_PLDS.SerialNo.SetSerialNo(serialno);
            return ok;
        }
        /// <summary>
        /// Fetches one log row through clsMain.GetPressureEvents and adds it to Register_Temp
        /// unless the info byte marks it empty. Both out flags start true, so a failed call reads
        /// as both empty and oldest.
        /// </summary>
        private bool ReadSetOfInfos(byte currentRow, out bool logIsEmpty, out bool oldestLog)
        {
            byte bInfo;
            DateTime dtTimestamp;
            ushort iInfocode;
            double dAvgPmax, dAvgPmin, dAmpPmax, dAmpPmin, dAvgVarSkew, dAvgAmpVar;
            List<ushort> lstusSamples;
            string errorMessage;
            bool ok = clsMain.GetPressureEvents(currentRow, out bInfo, out dtTimestamp, out iInfocode, out dAvgPmax, out dAvgPmin, out dAmpPmax, out dAmpPmin, out dAvgVarSkew, out dAvgAmpVar, out lstusSamples, out errorMessage);
            logIsEmpty = true;
            oldestLog = true;
            if (ok)
            {
                // Convert.ToInt32 with base 2 gives the mask 8; when that bit is clear, the row is
                // not treated as the oldest.
                if ((bInfo & Convert.ToInt32("00001000",2)) == 0)
                {
                    oldestLog = false;
                }
                // Mask 16 clear means the row is added. The lock keeps the UI thread from copying
                // while the row is written.
                lock (registerTempLock)
                if ((bInfo & Convert.ToInt32("00010000",2)) == 0)
                {
                    logIsEmpty = false;
                    PressureLogDataSet.RegisterRow regrow = Register_Temp.NewRegisterRow();
                    regrow.Id = currentRow;
                    regrow.Date = dtTimestamp;
                    regrow.INFO = LogView.Common.clsUtils.PressureMeterInfoCodeToString(iInfocode.ToString());
                    
                    // Values arrive as double and are stored in decimal columns.
                    regrow.Avg_Pmax = Convert.ToDecimal(dAvgPmax);
                    regrow.Avg_Pmin = Convert.ToDecimal(dAvgPmin);
                    regrow.Amp_Pmax = Convert.ToDecimal(dAmpPmax);
                    regrow.Amp_Pmin = Convert.ToDecimal(dAmpPmin);
                    regrow.Avg_VarSkew = Convert.ToDecimal(dAvgVarSkew);
                    regrow.Avg_AmpVar = Convert.ToDecimal(dAvgAmpVar);
                    // Samples are joined with ';' and the trailing separator is removed, so 12,
                    // 15, 9 gives "12;15;9". Having no samples gives an empty string.
                    string smpls = "";
                    if (lstusSamples != null && lstusSamples.Count > 0)
                    {
                        for (int i = 0; i < lstusSamples.Count; i++)
                        {
                            smpls = smpls + lstusSamples[i] + ";";
                        }
                        smpls = smpls.Remove(smpls.Length - 1);
                    }
                    regrow.Samples = smpls;
                    Register_Temp.AddRegisterRow(regrow);
                }
            }
            return ok;
        }

        private bool IsAnyRCBChecked() { return Common.clsCommon.IsAnyRCBChecked(wrapPanel); }
        private void btnSelectAll_Click(object sender, RoutedEventArgs e) { LogView.Common.clsCommon.SelectAll(wrapPanel); }
        private void btnSelectNone_Click(object sender, RoutedEventArgs e) { LogView.Common.clsCommon.SelectNone(wrapPanel); }
        /// <summary>
        /// Hands the whole data set and its row count to the shared save routine, with a localized
        /// title and a file name base built from the meter short name.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e) { LogView.Common.clsCommon.SaveData(m_PLDS, clsMain.DataDir, btnSave, m_PLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.PressureLog, clsMain.MeterNameShort + "PressureLog"); }
        /// <summary>
        /// After a successful load, header units, info code texts and the grid binding are
        /// refreshed from the loaded data. Nothing is refreshed when LoadData returns false.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (LogView.Common.clsCommon.LoadData(ucData, m_PLDS, clsMain.DataDir, btnSave, m_PLDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.PressureLog, clsMain.MeterNameShort + "PressureLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();//for InfoCode
                UpdateUCData();
            }
        }
        /// <summary>
        /// Re-runs each row's INFO through PressureMeterInfoCodeToString; a row whose conversion
        /// throws keeps its current text.
        /// </summary>
        private void UpdateLanguage()
        {
            //for InfoCode
            foreach (PressureLogDataSet.RegisterRow row in m_PLDS.Register)
            {
                try
                {
                    row.INFO = LogView.Common.clsUtils.PressureMeterInfoCodeToString(row.INFO);
                }
                catch { ;}
            }
        }
    }
}
