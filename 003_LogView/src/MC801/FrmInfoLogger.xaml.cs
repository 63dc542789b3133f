/*
 * Reads up to 50 info-log entries from the connected meter and shows them in the ucData grid, and
 * lets the user save or load the result. A Read click resets the dataset, records which register
 * checkboxes are ticked, and starts ReadData on a background STA thread. That thread fetches
 * entries in batches of at most 16 through clsMain.GetHistInfoData and appends rows to
 * Registers_Temp under registersTempLock. A 500 ms DispatcherTimer on the UI thread copies the new
 * rows into m_ILDS.Registers, turning info codes into text, and restores the buttons once the
 * reader raises blnFinishedReading. The threads pass progress through updatedCount and the
 * UpdateDataGrid, blnFinishedReading and blnEnableSaveButton flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace LogView.MC801
{
    /// <summary>
    /// Interaction logic for FrmInfoLogger.xaml
    /// </summary>
    public partial class FrmInfoLogger : UserControl
    {
        #region Members

        /// <summary>
        /// Staging table that the reader thread fills; the UI thread reads it only inside
        /// registersTempLock.
        /// </summary>
        public InfoLogDataSet.RegistersDataTable Registers_Temp = new InfoLogDataSet.RegistersDataTable();
        /// <summary>
        /// Dataset bound to the grid and used by save and load; InitializeData replaces it with a
        /// new instance on every read.
        /// </summary>
        public InfoLogDataSet m_ILDS = new InfoLogDataSet();
        /// <summary>
        /// Set by the reader when the customer number or any GetHistInfoData call fails; ReadData
        /// and ReadSetOfInfoLogs check it to stop further requests.
        /// </summary>
        private bool bConnectionLost = false;

        /// <summary>
        /// Parallel lists built by SaveRegisters in wrapPanel order; index i in one matches index i
        /// in the other.
        /// </summary>
        List<string> listRegisterName1;
        List<ushort> listRegisterId;

        /// <summary>
        /// Grid headers: headerList holds the plain texts, and headerListWithUnits holds the same
        /// texts with units that UpdateUnits appends, indexed by checkbox ColumnNumber.
        /// </summary>
        List<string> headerListWithUnits = new List<string>();
        List<string> headerList = new List<string>();

        /// <summary>
        /// Created on the first read and reused; it stops itself once a read finishes.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer updateTimer = null;

        private Thread backgroundThread = null;

        /// <summary>
        /// Guards Registers_Temp rows and m_ILDS.RegisterUnit between the reader thread and the
        /// timer.
        /// </summary>
        private readonly object registersTempLock = new object();

        /// <summary>
        /// Handshake flags: the reader sets them, and updateTimer_Tick acts on them and clears them
        /// on the UI thread.
        /// </summary>
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Number of rows in Registers_Temp after the last batch; UpdateData copies rows up to this
        /// index.
        /// </summary>
        private int updatedCount = 0;

        #endregion

        public FrmInfoLogger()
        {
            InitializeComponent();
            imgReading.Visibility = System.Windows.Visibility.Hidden;
            // Restores the saved checkbox states from the constructor, before the headers are
            // built.
            UserControl_Loaded();
            LocalizeMe();
            ucData.ChangeViewButtonVisible = false;
        }

        public void LocalizeMe()
        {
            //Button
            btnRead.Content = Common.Language.Language.Default.Read;
            btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = Common.Language.Language.Default.SelectNone;

            btnSave.Content = Common.Language.Language.Default.Save_;
            btnLoad.Content = Common.Language.Language.Default.Load;

            // Header order is 0 Id, 1 Date, 2 Info; UpdateUnits indexes these lists by each
            // checkbox's ColumnNumber.
            headerList.Add("Id");
            headerList.Add(Common.Language.Language.Default.Date);

            // Header
            rcbInfo.Caption = Common.Language.Language.Default.Info;
            headerList.Add(Common.Language.Language.Default.Info);

            // Starts with a copy of the plain headers, so UpdateUnits can rebuild each entry from
            // headerList without stacking units.
            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }

        }

        #region Form functions

        /// <summary>
        /// Called from the constructor, not as a Loaded event handler.
        /// </summary>
        void UserControl_Loaded()
        {
            Common.clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC801CmbInfo, wrapPanel);
        }

        /// <summary>
        /// Also called directly by btnRead_Click, so the checkbox selection is persisted on every
        /// read.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.MC801CmbInfo = Common.clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Forwards to the progress bar held by the shared clsMain instance.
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
        /// Starts a read: it checks the selection, offers to save unsaved data, resets the dataset,
        /// binds the empty tables to the grid, then starts the reader thread.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;

            //Check if any Register has been select
            if (IsAnyRCBChecked() == false)
            {
                Common.FrmMessageBox q = new Common.FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, Common.Language.Language.Default.SelectRegisters);
                q.ShowDialog();
                return;
            }
            else
            {
                // An enabled Save button means the current data has not been saved yet.
                if (btnSave.IsEnabled)
                {
                    btnSave.IsEnabled = false;
                    Common.FrmMessageBox w = new Common.FrmMessageBox(Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Common.Language.Language.Default.BeforeYouLoadANewSetOfData, Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (w.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                if (updateTimer == null)
                {
                    updateTimer = new System.Windows.Threading.DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();

                this.Cursor = Cursors.Wait;
                // InitializeData must run before SaveRegisters, because SaveRegisters adds its row
                // to the new m_ILDS.
                InitializeData();
                SaveRegisters();
                UpdateUCData();

                //Start réading
                if (backgroundThread == null || backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    // A new thread starts only when no earlier reader is running or it has
                    // stopped.
                    imgReading.Visibility = System.Windows.Visibility.Visible;
                    backgroundThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReadData));
                    // STA is required because ReadData shows FrmMessageBox dialogs from this
                    // thread.
                    backgroundThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    backgroundThread.Start();
                }

                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs every 500 ms on the UI thread. The final copy happens before the finish handling,
        /// so rows from the last batch reach the grid before the timer stops.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                lock (registersTempLock)
                {
                    UpdateData();
                }
            }

            // Re-enables the buttons that InitializeData disabled.
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnRead.IsEnabled = btnSelectNone.IsEnabled = true;
                imgReading.Visibility = System.Windows.Visibility.Hidden;
                Progress = 0;
            }

            // Set only when ReadData leaves its loop normally, not on the lost-connection paths.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Appends the staged rows from index m_ILDS.Registers.Count up to updatedCount. For
        /// example, with 16 rows shown and updatedCount 32, rows 16 to 31 are copied. The caller
        /// holds registersTempLock.
        /// </summary>
        private void UpdateData()
        {
            int i = m_ILDS.Registers.Count;
            if (updatedCount > i)
            {
                // The units are read together with the first batch, so the headers get their units
                // just before the first rows appear.
                if (i == 0)
                {
                    UpdateUnits();
                }
                for (int c = i; c < updatedCount; c++)
                {
                    if (Registers_Temp.Count > c)
                    {
                        InfoLogDataSet.RegistersRow rr = m_ILDS.Registers.NewRegistersRow();
                        rr.ItemArray = Registers_Temp[c].ItemArray;

                        // Copied rows keep the raw info code until it is turned into display text
                        // here; staged rows stay raw.
                        rr.Info = Common.clsUtils.InfoCodeToString(rr.Info);

                        m_ILDS.Registers.AddRegistersRow(rr);

                        // Rebinds the grid once the first row exists.
                        if (m_ILDS.Registers.Count == 1)
                        {
                            UpdateUCData();
                        }
                    }
                }
                ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Starts with new, empty tables, so data from the previous read is dropped.
        /// </summary>
        private void InitializeData()
        {
            Registers_Temp = new InfoLogDataSet.RegistersDataTable();
            m_ILDS = new InfoLogDataSet();

            //Add RegisterUnit empty rows
            InfoLogDataSet.RegisterUnitRow reurow = m_ILDS.RegisterUnit.NewRegisterUnitRow();

            // One empty RegisterUnit row is needed so that RegisterUnit[0] can be indexed by
            // ReadInfoLogRegister and UpdateUnits.
            m_ILDS.RegisterUnit.AddRegisterUnitRow(reurow);

            btnSelectAll.IsEnabled = btnRead.IsEnabled = btnSelectNone.IsEnabled = false;
            Progress = 0;

        }

        /// <summary>
        /// Writes one RegisterInUse row with a true or false column per checkbox and fills the name
        /// and id lists that the reader loops over.
        /// </summary>
        private void SaveRegisters()
        {
            InfoLogDataSet.RegisterInUseRow reurow = m_ILDS.RegisterInUse.NewRegisterInUseRow();
            m_ILDS.RegisterInUse.AddRegisterInUseRow(reurow);
            listRegisterName1 = new List<string>();
            listRegisterId = new List<ushort>();

            foreach (var i in wrapPanel.Children)
            {
                if (i != null)
                {
                    if (i is Templates.UCRegisterCheckBox)
                    {
                        if (((Templates.UCRegisterCheckBox)i).Checked)
                        {
                            listRegisterName1.Add(((LogView.Templates.UCRegisterCheckBox)i).RegisterName1);
                            listRegisterId.Add((ushort)((LogView.Templates.UCRegisterCheckBox)i).RegisterId);
                            reurow[((LogView.Templates.UCRegisterCheckBox)i).RegisterName1] = true;
                        }
                        else
                        {
                            reurow[((LogView.Templates.UCRegisterCheckBox)i).RegisterName1] = false;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Points ucData at the current m_ILDS tables; it must be called again after m_ILDS is
        /// replaced or loaded.
        /// </summary>
        private void UpdateUCData()
        {
            //Set ucData  properties
            ucData.ItemsSource = m_ILDS.Registers.AsDataView();
            ucData.ItemsSelection = m_ILDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }
        /// <summary>
        /// Rebuilds each selected-column header as its plain text plus the unit stored for its
        /// register. Any failure, such as a unit still DBNull that cannot be cast to byte, is
        /// ignored and that header stays unchanged.
        /// </summary>
        private void UpdateUnits()
        {
            foreach (var i in wrapPanel.Children)
            {
                if (i != null)
                {
                    if (i is Templates.UCRegisterCheckBox)
                    {
                        try
                        {
                            int n = ((Templates.UCRegisterCheckBox)i).ColumnNumber;
                            string rn1 = ((Templates.UCRegisterCheckBox)i).RegisterName1;
                            headerListWithUnits[n] = headerList[n] + " " + Common.clsUtils.UnitsForRegisters2(((byte)m_ILDS.RegisterUnit[0][rn1]));
                        }
                        catch { }
                    }
                }

            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on the background thread and reads entries 1 to 50 in batches. From 1 to 50 with
        /// full replies, the batches are 1–16, 17–32, 33–48 and 49–50; at that point
        /// lastFoundInfoLog equals toInfoLog and the loop ends.
        /// </summary>
        private void ReadData()
        {
            int EndLog = 50;

            ushort fromInfoLog = 1;
            ushort toInfoLog = (ushort)EndLog;

            //Check if any Register has been select
            bConnectionLost = false;
            Progress = 0;

            // If the customer number cannot be read, bConnectionLost is set and the read ends
            // with the lost-connection message before the loop starts.
            ReadCustomerNo(ref bConnectionLost);

            // The reader stops here, before any log request, and the timer restores the UI.
            if (bConnectionLost)
            {
                Common.FrmMessageBox lost = new Common.FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter, Common.Language.Language.Default.Error);
                lost.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // se till att visa bara upp till sista setet Log rad
            int numberOfRegisters = toInfoLog - fromInfoLog + 1;
            int startOfRegister = fromInfoLog;
            ProgressMax = numberOfRegisters;

            // Index of the last entry returned by the latest batch; ReadSetOfInfoLogs sets it.
            ushort lastFoundInfoLog = 0;

            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            // The loop also ends when ReadSetOfInfoLogs sets bDone after an empty reply or a zero
            // date.
            while (bDone == false && bConnectionLost == false)
            {
                // dataFoundInPreviousRead is false only on the first call, so the "no data"
                // message can appear only for the first batch.
                ReadSetOfInfoLogs(fromInfoLog, toInfoLog, ref lastFoundInfoLog, ref bDone, dataFoundInPreviousRead);
                dataFoundInPreviousRead = true;
                // Publishes the new row count to the timer; ReadSetOfInfoLogs has already added
                // and filled the rows.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                if (fromInfoLog == lastFoundInfoLog || toInfoLog == lastFoundInfoLog)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    // The next batch starts just after the last entry found; after a full first
                    // batch of 1–16, it starts at 17.
                    fromInfoLog = lastFoundInfoLog;
                    fromInfoLog += 1;
                }


                // Progress is measured in entries: after the first full batch it is 17 − 1 = 16 of
                // 50.
                try
                {
                    Progress = fromInfoLog - startOfRegister;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                // check if there is och connection to the meter
                if (bConnectionLost)
                {
                    Common.FrmMessageBox m = new Common.FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter, Common.Language.Language.Default.Error);
                    m.ShowDialog();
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
            // The customer number is stored even when the read fails.
            bConnectionLost = (clsMain.ReadCustomerNo(out customerNo) == false);
            m_ILDS.CustomerNo.SetCustomerNo(customerNo);
        }

        /// <summary>
        /// Reads one batch of dates starting at fromInfoLog, adds a staged row per date, then fills
        /// each selected register column for those rows. It reports the last index found and
        /// whether reading should stop.
        /// </summary>
        private void ReadSetOfInfoLogs(ushort fromInfoLog, ushort endInfoLog, ref ushort lastFoundInfoLog, ref bool bDone, bool dataFoundInPreviousRead)
        {

            // The batch holds at most 16 entries, or fewer near the end: from 49 to 50 it holds 2.
            byte numberOfInfoLogs = (byte)Math.Min(16, endInfoLog - fromInfoLog + 1);
            List<double> dateArray = new List<double>();
            List<InfoLogDataSet.RegistersRow> rowArray = new List<InfoLogDataSet.RegistersRow>();

            string INFO = "";
            byte infoUnit = 0;
            InfoLogDataSet.RegistersRow rr;
            int YYYY, MM, DD;


            bool OK1 = clsMain.GetHistInfoData(1003, fromInfoLog, numberOfInfoLogs, dateArray, out infoUnit, out INFO);

            // The reply length replaces the requested count, so a short reply limits how many rows
            // are built.
            numberOfInfoLogs = (byte)dateArray.Count;
            lastFoundInfoLog = fromInfoLog;
            lastFoundInfoLog += (ushort)(dateArray.Count - 1);
            // An empty reply ends the reading.
            if (dateArray.Count == 0)
            {
                bDone = true;
            }

            if (OK1)
            {
                for (int i = 0; i < numberOfInfoLogs; i++)
                {
                    double d = dateArray[i];
                    // A zero date marks the end of the stored entries. Setting numberOfInfoLogs to
                    // i also ends this loop, and only the rows before it get register values.
                    if (d != 0)
                    {
                        // The value is decoded as a two-digit year after 2000 times 10000, plus
                        // month times 100, plus day.
                        YYYY = 2000 + Convert.ToInt32(d) / 10000;
                        MM = (Convert.ToInt32(d) % 10000) / 100;
                        DD = (Convert.ToInt32(d) % 100);
                        DateTime date = new DateTime(YYYY, MM, DD);

                        // Rows are added to the staging table under the lock, because the timer
                        // may be copying from it at the same moment.
                        lock (registersTempLock)
                        {
                            rr = Registers_Temp.NewRegistersRow();

                            rr.Id = fromInfoLog + i;
                            rr.Date = date;
                            Registers_Temp.AddRegistersRow(rr);
                            rowArray.Add(rr);
                        }
                    }
                    else
                    {
                        lastFoundInfoLog = fromInfoLog;
                        lastFoundInfoLog += (ushort)i;
                        numberOfInfoLogs = (byte)i;
                        bDone = true;

                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }


            // Register values are requested only for the rows just created; a lost connection
            // stops the remaining requests.
            if (bConnectionLost == false)
            {
                if (rowArray.Count > 0)
                {
                    for (int i = 0; i < listRegisterName1.Count; i++)
                    {
                        if (bConnectionLost == false)
                            ReadInfoLogRegister(listRegisterId[i], listRegisterName1[i], rowArray, fromInfoLog, numberOfInfoLogs);
                    }
                }
                else
                {
                    // No data was found in the entire interval request
                    if (dataFoundInPreviousRead == false)
                    {
                        Common.FrmMessageBox l = new Common.FrmMessageBox(Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        l.ShowDialog();
                    }
                }

            }
        }

        /// <summary>
        /// Fetches one register's values for the same range as the dates. It writes value i into
        /// rowArray[i] under that register's column and stores the register's unit.
        /// </summary>
        private void ReadInfoLogRegister(ushort RegisterId, string RegisterName1, List<InfoLogDataSet.RegistersRow> rowArray, ushort fromInfoLog, ushort numberOfInfoLogs)
        {
            byte infoUnit = 0;
            string INFO = "";
            List<double> dataArray = new List<double>();
            bool OK1 = clsMain.GetHistInfoData(RegisterId, fromInfoLog, (byte)numberOfInfoLogs, dataArray, out infoUnit, out INFO);
            if (OK1)
            {
                if (dataArray.Count > 0)
                {
                    lock (registersTempLock)
                    {
                        // The unit goes into the shared RegisterUnit row that UpdateUnits later
                        // reads.
                        m_ILDS.RegisterUnit[0][RegisterName1] = infoUnit;
                        for (byte i = 0; i < dataArray.Count; i++)
                        {
                            rowArray[i][RegisterName1] = dataArray[i];
                        }
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }

        }
        #endregion

        private bool IsAnyRCBChecked()
        {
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

        /// <summary>
        /// Hands the dataset and row count to clsCommon.SaveData, with the meter short name used in
        /// the title and file-name texts.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Common.clsCommon.SaveData(m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
        }

        /// <summary>
        /// After a successful load, the headers, info texts and grid binding are refreshed for the
        /// loaded data.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (Common.clsCommon.LoadData(ucData, m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateLanguage();
                UpdateUCData();
            }
        }

        /// <summary>
        /// Turns the info code of every row into display text, skipping any row where the
        /// conversion throws.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (InfoLogDataSet.RegistersRow rr in m_ILDS.Registers)
            {
                try
                {
                    rr.Info = Common.clsUtils.InfoCodeToString(rr.Info);
                }
                catch { }

            }
        }

    }

}
