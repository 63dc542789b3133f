/*
 * Reads an MC601 meter's info log into a grid, and saves or reloads that data through clsCommon. A
 * read click resets the data set, records the checked registers and starts a background STA
 * thread. That thread walks info logs 1 to 50 in chunks of up to 16 and puts the rows into
 * Registers_Temp. The thread only sets fields (updatedCount, UpdateDataGrid, blnFinishedReading,
 * blnEnableSaveButton); a 500 ms DispatcherTimer on the UI thread polls them, copies finished rows
 * into m_ILDS.Registers and restores the buttons. registersTempLock guards the rows and the unit
 * row that both threads touch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;

using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;

namespace LogView.MC601
{
    /// <summary>
    /// Interaction logic for FrmInfoLogger.xaml
    /// </summary>
    public partial class FrmInfoLogger : UserControl
    {
        /// <summary>
        /// Staging table filled by the background thread; rows are only appended here, and
        /// UpdateData copies them into m_ILDS by position.
        /// </summary>
        public InfoLogDataSet.RegistersDataTable Registers_Temp = new InfoLogDataSet.RegistersDataTable();
        /// <summary>
        /// Data set bound to the grid and handed to save and load; InitializeData replaces it on
        /// every read, so the grid must be rebound through UpdateUCData.
        /// </summary>
        public InfoLogDataSet m_ILDS = new InfoLogDataSet();
        FrmSelectTask.MC601MeterType MeterType;

        bool bConnectionLost = false;

        /// <summary>
        /// Copy of headerList whose entries UpdateUnits extends with unit text; the grid gets this
        /// list, while headerList keeps the bare captions so units are not appended twice.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();

        DispatcherTimer updateTimer = null;
        Thread backgroundThread = null;
        /// <summary>
        /// Held by the reader thread while it adds rows or writes register values, and by
        /// UpdateData while it copies rows.
        /// </summary>
        private readonly object registersTempLock = new object();

        bool blnEnableSaveButton = false;
        bool blnFinishedReading = false;

        /// <summary>
        /// Set by the reader thread after each chunk and read by updateTimer_Tick; updatedCount is
        /// the row count of Registers_Temp at that moment.
        /// </summary>
        bool UpdateDataGrid = false;
        int updatedCount = 0;

        public FrmInfoLogger(FrmSelectTask.MC601MeterType mc601MeterType)
        {
            InitializeComponent();

            MeterType = mc601MeterType;
            if (mc601MeterType == FrmSelectTask.MC601MeterType.MC601plus)
            {
                rcbE1.Visibility = Visibility.Visible;
            }
            else
            {
                rcbE1.Visibility = Visibility.Collapsed;
            }

            imgReading.Visibility = Visibility.Hidden;

            // Called directly rather than from a Loaded event, so saved checkbox choices are
            // restored when the control is built.
            UserControl_Loaded();

            LocalizeMe();
            ucData.ChangeViewButtonVisible = false;
        }

        public void LocalizeMe()
        {
            btnRead.Content = Common.Language.Language.Default.Read;
            btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = Common.Language.Language.Default.SelectNone;
            btnSave.Content = Common.Language.Language.Default.Save_;
            btnLoad.Content = Common.Language.Language.Default.Load;

            // The position of each caption is the index UpdateUnits looks up with a checkbox's
            // ColumnNumber, so this order must match those numbers.
            headerList.Add("Id");
            headerList.Add(Common.Language.Language.Default.Date);

            rcbE1.Caption = Common.Language.Language.Default.E1;
            headerList.Add(Common.Language.Language.Default.E1);

            rcbInfo.Caption = Common.Language.Language.Default.Info;
            headerList.Add(Common.Language.Language.Default.Info);

            foreach (string h in headerList)
            {
                headerListWithUnits.Add(h);
            }
        }

        void UserControl_Loaded()
        {
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC601CmbInfo, wrapPanel);
        }
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.MC601CmbInfo = clsCommon.GetCmbSettings(wrapPanel);

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// These forward to the shared clsMain instance, which is how the reader thread moves the
        /// progress bar.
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

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                FrmMessageBox frmMesageBox = new FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, Common.Language.Language.Default.SelectRegisters);
                frmMesageBox.ShowDialog();
                return;
            }

            // If Save is enabled, the user may save the current data before InitializeData
            // discards it.
            if (btnSave.IsEnabled)
            {
                btnSave.IsEnabled = false;

                FrmMessageBox frmMesageBox = new FrmMessageBox(Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Common.Language.Language.Default.BeforeYouLoadANewSetOfData, Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                bool? result = frmMesageBox.ShowDialog();
                if (result == true)
                {
                    btnSave_Click(null, null);
                }
            }

            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += updateTimer_Tick;
                // The TimeSpan constructor takes 100 ns ticks, and 5,000,000 ticks times 100 ns
                // gives the interval.
                updateTimer.Interval = new TimeSpan(5 * 1000 * 1000); // = 500 millisec
            }
            updateTimer.Start();

            Cursor = Cursors.Wait;
            // InitializeData creates new tables, SaveRegisters fills the register lists the thread
            // reads, and UpdateUCData binds the grid to the still empty tables, all before the
            // thread starts.
            InitializeData();
            SaveRegisters();
            UpdateUCData();

            // A new reader starts only when none exists or the previous one has stopped.
            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
            {
                imgReading.Visibility = Visibility.Visible;
                backgroundThread = new Thread(ReadData);
                // STA is needed because ReadData shows FrmMessageBox windows on this thread.
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }

            // Reuses the unload handler to store the checkbox choices in the settings at once.
            UserControl_Unloaded(null, null);
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms while a read is active, turning the reader's flags
        /// into grid and button changes.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // Checking blnFinishedReading as well makes the last copy happen on the tick that ends
            // the read.
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                UpdateData();
            }
            if (blnFinishedReading)
            {
                blnFinishedReading = false;

                updateTimer.Stop();

                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;

                Progress = 0;
            }
            // blnEnableSaveButton is set only when ReadData runs to its end without losing the
            // connection.
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies rows from index m_ILDS.Registers.Count up to updatedCount - 1 out of
        /// Registers_Temp, turning INFO codes into text; with 16 rows shown and updatedCount 32,
        /// rows 16 to 31 are copied.
        /// </summary>
        void UpdateData()
        {
            int currentCount = m_ILDS.Registers.Count;
            // The lock covers the whole if statement, so the reader cannot write register values
            // into a row while its ItemArray is being copied.
            lock (registersTempLock)
            if (updatedCount > currentCount)
            {
                // Units are known only after register values are read, so the headers are updated
                // when the first batch arrives into an empty table.
                if (currentCount == 0)
                    UpdateUnits();
                for (int i = currentCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        InfoLogDataSet.RegistersRow newRow = m_ILDS.Registers.NewRegistersRow();
                        newRow.ItemArray = Registers_Temp[i].ItemArray;
                        newRow.INFO = clsUtils.InfoCodeToString(newRow.INFO);

                        m_ILDS.Registers.AddRegistersRow(newRow);
                        // The grid is rebound once, when the first row exists.
                        if (m_ILDS.Registers.Count == 1)
                            UpdateUCData();
                    }
                }
                ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();
            }
        }

        /// <summary>
        /// Fresh tables for each read; the single RegisterUnit row added here is the row 0 that
        /// ReadInfoLogRegister and UpdateUnits use for units.
        /// </summary>
        void InitializeData()
        {
            Registers_Temp = new InfoLogDataSet.RegistersDataTable();
            m_ILDS = new InfoLogDataSet();

            InfoLogDataSet.RegisterUnitRow RegisterUnitRowNew = m_ILDS.RegisterUnit.NewRegisterUnitRow();
            m_ILDS.RegisterUnit.AddRegisterUnitRow(RegisterUnitRowNew);

            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            Progress = 0;
        }
        /// <summary>
        /// Fills one RegisterInUse row with a true or false flag per checkbox, in the column named
        /// by RegisterName1. It also collects the checked boxes into listRegisterName1 and
        /// listRegisterId, the registers ReadSetOfInfoLogs reads.
        /// </summary>
        void SaveRegisters()
        {
            InfoLogDataSet.RegisterInUseRow RegisterInUseRowNew = m_ILDS.RegisterInUse.NewRegisterInUseRow();
            m_ILDS.RegisterInUse.AddRegisterInUseRow(RegisterInUseRowNew);

            listRegisterName1 = new List<string>();
            listRegisterId = new List<UInt16>();
            foreach (Object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)obj).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)obj).RegisterName1);
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)obj).RegisterId);

                            RegisterInUseRowNew[((UCRegisterCheckBox)obj).RegisterName1] = true;
                        }
                        else
                        {
                            RegisterInUseRowNew[((UCRegisterCheckBox)obj).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to the current m_ILDS tables; it has to run again whenever m_ILDS is
        /// replaced or loaded.
        /// </summary>
        void UpdateUCData()
        {
            ucData.ItemsSource = m_ILDS.Registers.AsDataView();
            ucData.ItemsSelection = m_ILDS.RegisterInUse.AsDataView();
            ucData.CustomerNo = m_ILDS.CustomerNo.GetCustomerNo();

            ucData.HeaderList = headerListWithUnits;

            // Only MC601plus reads a time of day; other meters get zero times, so their dates use
            // the short date format "d".
            if (MeterType == FrmSelectTask.MC601MeterType.MC601plus)
            {
                ucData.DateStringFormat = "";
            }
            else
            {
                ucData.DateStringFormat = "d";
            }
            ucData.DateTimeStringFormat = "d";

            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Appends the unit of each checkbox's register to the bare caption at its ColumnNumber. An
        /// exception for one checkbox, such as a missing unit that cannot be cast to byte or a
        /// column outside the header list, leaves that header as it was.
        /// </summary>
        void UpdateUnits()
        {
            foreach (Object obj in wrapPanel.Children)
            {
                if (obj != null)
                {
                    if (obj is UCRegisterCheckBox)
                    {
                        try
                        {
                            int ColumnNumber = ((UCRegisterCheckBox)obj).ColumnNumber;
                            string RegisterName1 = ((UCRegisterCheckBox)obj).RegisterName1;
                            headerListWithUnits[ColumnNumber] = headerList[ColumnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_ILDS.RegisterUnit[0][RegisterName1]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. It reads the customer number, then info logs 1 to 50
        /// chunk by chunk. It stops when a chunk ends at its own first entry or at entry 50, when
        /// an empty entry is met, or when a read fails.
        /// </summary>
        void ReadData()
        {
            UInt16 firstInfoLog = 1;
            UInt16 lastInfoLog = 50;

            bConnectionLost = false;

            Progress = 0;

            // Read Customer No.
            ReadCustomerNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox frmMesageBox = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter, Common.Language.Language.Default.Error);
                frmMesageBox.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            // nInfoLogToRead is 50, the progress maximum; progress counts the entries passed.
            int nInfoLogToRead = lastInfoLog - firstInfoLog + 1;
            int nInfoLogReadStart = (int)firstInfoLog;
            ProgressMax = nInfoLogToRead;

            UInt16 lastFoundInfoLog = 0;

            bool bDone = false;
            // The increment sets dataFoundInPreviousRead to true after the first pass, so the
            // no-data message can only appear for the first chunk.
            for (bool dataFoundInPreviousRead = false; !bDone && !bConnectionLost; dataFoundInPreviousRead = true)
            {
                // Read InfoLogs
                ReadSetOfInfoLogs(firstInfoLog, lastInfoLog, ref lastFoundInfoLog, ref bDone, dataFoundInPreviousRead);

                // updatedCount is set after the chunk's register reads, so UpdateData copies a
                // chunk's rows only once those reads are done.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;

                // Trace: chunks 1 to 16, 17 to 32 and 33 to 48 end at 16, 32 and 48, and each next
                // chunk starts one later. Chunk 49 to 50 ends at 50, which equals lastInfoLog and
                // stops. A chunk holding a single entry ends where it started and also stops.
                if (firstInfoLog == lastFoundInfoLog || lastInfoLog == lastFoundInfoLog)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    firstInfoLog = lastFoundInfoLog;
                    firstInfoLog++;
                }

                try
                {
                    // After chunk 1 to 16, firstInfoLog is 17, giving progress 16 of 50; if the
                    // setter throws, the bar is set to its maximum.
                    Progress = firstInfoLog - nInfoLogReadStart;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox frmMesageBox = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter, Common.Language.Language.Default.Error);
                    frmMesageBox.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }
            }

            // Reached when the loop ends through bDone, for example after an empty entry; this is
            // the path that enables Save.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        /// <summary>
        /// Sets the caller's flag when clsMain.ReadCustomerNo reports failure; the returned number
        /// is stored either way.
        /// </summary>
        void ReadCustomerNo(ref bool bConnectionLost)
        {
            string CustomerNo;

            bConnectionLost = !clsMain.ReadCustomerNo(out CustomerNo);

            m_ILDS.CustomerNo.SetCustomerNo(CustomerNo);
        }

        /// <summary>
        /// Reads up to 16 entries starting at fromInfoLog and adds a row for each non-zero date to
        /// Registers_Temp. It then reads every selected register for the same entries into those
        /// rows. lastFoundInfoLog tells ReadData where the chunk ended, bDone reports the end of
        /// the log, and bConnectionLost is set on a failed read.
        /// </summary>
        void ReadSetOfInfoLogs(UInt16 fromInfoLog, UInt16 endInfoLog, ref UInt16 lastFoundInfoLog, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Find out if there is any data
            byte nInfoLogsToDownLoad = (byte)Math.Min(16, (endInfoLog - fromInfoLog + 1));
            List<double> DateArray = new List<double>();
            List<double> TimeArray = new List<double>();
            List<InfoLogDataSet.RegistersRow> DateArray_Temp = new List<InfoLogDataSet.RegistersRow>();

            string errorMessage = "";
            byte unit = 0;
            // The first call supplies the dates, and its count sets how many entries exist; the
            // time read asks for exactly that many.
            bool read = clsMain.GetHistInfoData(0x3EB, fromInfoLog, nInfoLogsToDownLoad, out DateArray, out unit, out errorMessage);
            if (read)
            {
                // Read Time
                if (MeterType == FrmSelectTask.MC601MeterType.MC601plus)
                    read = clsMain.GetHistInfoData(0x3EA, fromInfoLog, (byte)DateArray.Count, out TimeArray, out unit, out errorMessage);
                else
                {
                    // Other meters get one zero per date, so their entries fall at midnight.
                    TimeArray = new List<double>();
                    for (int i = 0; i < DateArray.Count; i++)
                    {
                        TimeArray.Add(0);
                    }
                }
            }

            nInfoLogsToDownLoad = (byte)DateArray.Count;

            lastFoundInfoLog = fromInfoLog;
            // lastFoundInfoLog = fromInfoLog + count - 1, e.g. 17 + 16 - 1 = 32. With no entries
            // the ushort arithmetic wraps to fromInfoLog - 1, and bDone ends the loop.
            lastFoundInfoLog += (UInt16)(DateArray.Count - 1);
            if (DateArray.Count == 0)
                bDone = true;

            // Create rows
            if (read)
            {
                for (int index = 0; index < nInfoLogsToDownLoad; index++)
                {
                    double dateDouble = DateArray[index];
                    double timeDouble = TimeArray[index];
                    if (dateDouble != 0)
                    {
                        // Dates are YYMMDD in the 2000s and times HHMMSS, so 143005 gives hour 14,
                        // minute 30, second 5.
                        int year = 2000 + (Convert.ToInt32(dateDouble) / 10000);
                        int month = (Convert.ToInt32(dateDouble) % 10000) / 100;
                        int day = Convert.ToInt32(dateDouble) % 100;

                        int hour = Convert.ToInt32(timeDouble) / 10000;
                        int min = ((Convert.ToInt32(timeDouble) % 10000) / 100);
                        int sec = Convert.ToInt32(timeDouble) % 100;

                        DateTime date = new DateTime(year, month, day, hour, min, sec);

                        lock (registersTempLock)
                        {
                            InfoLogDataSet.RegistersRow DataRow = Registers_Temp.NewRegistersRow();
                            DataRow.Id = fromInfoLog + index;
                            DataRow.Date = date;
                            Registers_Temp.AddRegistersRow(DataRow);
                            // DateArray_Temp keeps this chunk's rows so the register values below
                            // can be written by position.
                            DateArray_Temp.Add(DataRow);
                        }
                    }
                    else
                    {
                        // A zero date marks the end of the log, and the chunk is cut to the
                        // entries before it. Setting nInfoLogsToDownLoad to index also ends this
                        // loop. With zeros from index 4 of a chunk starting at 17, entries 17 to
                        // 20 are kept and lastFoundInfoLog becomes 21.
                        lastFoundInfoLog = fromInfoLog;
                        lastFoundInfoLog += (UInt16)index;

                        nInfoLogsToDownLoad = (byte)index;

                        bDone = true;
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }

            if (bConnectionLost == false)
            {
                // Register values are read only when the chunk produced rows, using the possibly
                // shortened nInfoLogsToDownLoad as the count.
                if (DateArray_Temp.Count > 0)
                {
                    for (int index = 0; index < listRegisterName1.Count; index++)
                    {
                        // After a failed read, the remaining registers are skipped.
                        if (bConnectionLost == false)
                            ReadInfoLogRegister(listRegisterId[index], listRegisterName1[index], DateArray_Temp, fromInfoLog, nInfoLogsToDownLoad);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        FrmMessageBox frmMesageBox = new FrmMessageBox(Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        frmMesageBox.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Reads numberOfInfoLogs values of one register and writes value i into rowArray[i] under
        /// the column RegisterName1. rowArray must hold at least as many rows as values are
        /// returned.
        /// </summary>
        void ReadInfoLogRegister(UInt16 RegisterId, string RegisterName1, List<InfoLogDataSet.RegistersRow> rowArray, UInt16 fromInfoLog, UInt16 numberOfInfoLogs)
        {
            byte unit = 0;
            string errorMessage = "";
            List<double> dataFromArchiveList = new List<double>();

            bool read = clsMain.GetHistInfoData(RegisterId, fromInfoLog, (byte)numberOfInfoLogs, out dataFromArchiveList, out unit, out errorMessage);
            if (read)
            {
                lock (registersTempLock)
                if (dataFromArchiveList.Count > 0)
                {
                    // The unit is kept per register name in the single unit row, and
                    // UpdateUnits turns it into the unit shown in the header.
                    m_ILDS.RegisterUnit[0][RegisterName1] = unit;
                    for (byte index = 0; index < dataFromArchiveList.Count; index++)
                    {
                        rowArray[index][RegisterName1] = dataFromArchiveList[index];
                    }
                }
            }
            else
            {
                bConnectionLost = true;
            }
        }

        /// <summary>
        /// Parallel lists built by SaveRegisters on the UI thread before the reader starts; the
        /// same index gives a register's column name and id.
        /// </summary>
        private List<string> listRegisterName1;
        private List<UInt16> listRegisterId;

        bool IsAnyRCBChecked()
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
            clsCommon.SaveData(m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
        }

        /// <summary>
        /// After a successful load, the units and INFO texts are rebuilt from the loaded data and
        /// the grid is rebound to it.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog"))
            {
                Progress = 0;

                UpdateUnits();
                UpdateLanguage();

                UpdateUCData();
            }
        }

        /// <summary>
        /// Converts every INFO value with clsUtils.InfoCodeToString; a value whose conversion
        /// throws is left unchanged.
        /// </summary>
        void UpdateLanguage()
        {
            foreach (InfoLogDataSet.RegistersRow item in m_ILDS.Registers)
            {
                try
                {
                    item.INFO = clsUtils.InfoCodeToString(item.INFO);
                }
                catch
                {

                }
            }
        }
    }
}
