/*
 * Reads a meter's configuration log into a data set and shows it in a grid, with the option to
 * save the result to disk or load it back. A Read click resets the data, records which register
 * checkboxes are ticked and starts a background STA thread. That thread reads the log dates in
 * chunks of up to 16 entries, then the ticked registers for each chunk, and adds the rows to
 * Registers_Temp under registersTempLock. It then sets the updatedCount, UpdateDataGrid,
 * blnEnableSaveButton and blnFinishedReading flags. A 500 ms dispatcher timer on the UI thread
 * polls these flags and copies new rows into m_CLDS. When reading finishes, the timer re-enables
 * the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LogView.Common;
using System.Threading;
using LogView.Templates;
using System.Data;

namespace LogView.MC302
{
    /// <summary>
    /// Interaction logic for FrmConfigurationLogger.xaml
    /// </summary>
    public partial class FrmConfigurationLogger : UserControl
    {
        #region Variable definitions
        /// <summary>
        /// Staging table that the reader thread fills. UpdateData copies its rows by index into
        /// m_CLDS.Register, so rows are only ever appended here, never reordered.
        /// </summary>
        public ConfigurationLogDataSet.RegisterDataTable Registers_Temp = new ConfigurationLogDataSet.RegisterDataTable();
        /// <summary>
        /// Data set bound to the grid. It is replaced on every read (InitializeData) and filled
        /// from Registers_Temp on the UI thread.
        /// </summary>
        public ConfigurationLogDataSet m_CLDS = new ConfigurationLogDataSet();
        /// <summary>
        /// Set by the reader methods whenever a meter request fails. It stops the remaining
        /// register reads and the chunk loop.
        /// </summary>
        private bool bConnectionLost = false;
        /// <summary>
        /// Same captions as headerList, but UpdateUnits may append a unit suffix to each one. This
        /// is the list the grid actually shows.
        /// </summary>
        private List<string> headerListWithUnits = new List<string>();
        private List<string> headerList = new List<string>();
        private System.Windows.Threading.DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        /// <summary>
        /// Index-aligned with listRegisterId: entry n of each list describes the same ticked
        /// checkbox, as built by SaveRegisters.
        /// </summary>
        private List<string> listRegisterName1;
        private List<UInt16> listRegisterId;
        private bool blnEnableSaveButton = false;
        private bool blnFinishedReading = false;
        /// <summary>
        /// Raised by the reader after each chunk and cleared by the timer tick that consumes it.
        /// </summary>
        private bool UpdateDataGrid = false;
        /// <summary>
        /// Row count of Registers_Temp as published by the reader after each chunk. UpdateData
        /// copies rows up to, but not including, this index.
        /// </summary>
        private int updatedCount = 0;
        /// <summary>
        /// Guards Registers_Temp, and the register units and row values written by the reader,
        /// against the UI thread reading them in UpdateData.
        /// </summary>
        private readonly object registersTempLock = new object();
        #endregion

        #region Constructor, LocalizeMe and UserControl_Loaded
        public FrmConfigurationLogger()
        {
            InitializeComponent();
            this.imgReading.Visibility = System.Windows.Visibility.Hidden;
            // Restores the checkbox states saved in settings before the captions are set.
            UserControl_Loaded();
            LocalizeMe();
            ucData.ChangeViewButtonVisible = false;
        }

        public void LocalizeMe()
        {
            this.btnRead.Content = Common.Language.Language.Default.Read;
            this.btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            this.btnSelectNone.Content = Common.Language.Language.Default.SelectNone;
            this.btnSave.Content = Common.Language.Language.Default.Save_;
            this.btnLoad.Content = Common.Language.Language.Default.Load;
            // The header order Id, Date, E1, E3, ConfigNo is the column order that a checkbox's
            // ColumnNumber indexes in UpdateUnits.
            this.headerList.Add("Id");
            this.headerList.Add(Common.Language.Language.Default.Date);
            this.rcbE1.Caption = Common.Language.Language.Default.E1;
            this.headerList.Add(Common.Language.Language.Default.E1);
            this.rcbE3.Caption = Common.Language.Language.Default.E3;
            this.headerList.Add(Common.Language.Language.Default.E3);
            this.rcbConfigNo.Caption = Common.Language.Language.Default.ConfigNo;
            this.headerList.Add(Common.Language.Language.Default.ConfigNo);
            // Starts the unit-bearing headers as plain copies. Units are added only after data
            // arrives.
            foreach (var h in this.headerList)
            {
                this.headerListWithUnits.Add(h);
            }
        }

        private void UserControl_Loaded()
        {
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.MC302CmbConfig, wrapPanel);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Persists the ticked checkboxes. btnRead_Click also calls this directly so the choice
            // is saved on every read.
            Properties.Settings.Default.MC302CmbConfig = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }
        #endregion

        // Handles the ProgressBar of the MainWindow from the FrmProgress UserControl
        #region Handle progress bar
        private int Progress
        {
            // Delegates to the shared main instance, so the progress bar belongs to the main
            // window rather than to this control.
            get { return clsMain.Instance().ProgressBar; }
            set { clsMain.Instance().ProgressBar = value; }
        }

        private int ProgressMax
        {
            get { return clsMain.Instance().ProgressBarMax; }
            set { clsMain.Instance().ProgressBarMax = value;}
        }
        #endregion

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            blnFinishedReading = false;
            if (!IsAnyRCBChecked())
            {
                // Nothing to read. The method stops here and starts no timer or thread.
                FrmMessageBox frmMessageBox = new FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, 
                    Common.Language.Language.Default.SelectRegisters);
                frmMessageBox.ShowDialog();
            }
            else
            {
                //If a previous set of data was loaded and a save button neeeds to be saved
                if (btnSave.IsEnabled)
                {
                    // The Save button is disabled before asking, so if the user answers No the
                    // unsaved data is simply dropped by InitializeData below.
                    btnSave.IsEnabled = false;
                    FrmMessageBox frmMessageBox = new FrmMessageBox(Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Common.Language.Language.Default.BeforeYouLoadANewSetOfData,
                        Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                    if (frmMessageBox.ShowDialog() == true)
                    {
                        btnSave_Click(null, null);
                    }
                }

                //Create a new updateTimer that updates the UCData every 500 milliseconds and start it
                if (updateTimer == null)
                {
                    // The timer is created once and reused on later reads. Only Start is repeated.
                    updateTimer = new System.Windows.Threading.DispatcherTimer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                    updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                }
                updateTimer.Start();

                //Set the cursor to show that something is going on
                this.Cursor = Cursors.Wait;
                
                //Initialize the data and sets the registers to be read
                InitializeData();
                // Must run after InitializeData, because it adds the RegisterInUse row to the new
                // m_CLDS and builds the register lists that ReadData uses.
                SaveRegisters();
                
                //Fill UCData the first time and create a new backgroundThread that reads data in the background.
                UpdateUCData();
                // A new reader is started only when none exists or the previous one has stopped,
                // so two readers never fill the same tables.
                if (backgroundThread == null || backgroundThread.ThreadState == (ThreadState.Stopped))
                {
                    imgReading.Visibility = System.Windows.Visibility.Visible;
                    backgroundThread = new Thread(new ThreadStart(ReadData));
                    backgroundThread.SetApartmentState(ApartmentState.STA);
                    backgroundThread.Start();
                }

                //Store the users configurationlog choices and set the cursor back to arrow
                UserControl_Unloaded(null, null);
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms while reading. It is the only place that moves reader
        /// results into the bound data set and UI.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            //Update the DataGrid when new data is added
            if (UpdateDataGrid || blnFinishedReading)
            {
                UpdateDataGrid = false;
                // Runs once more when blnFinishedReading is set, so rows from the last chunk are
                // copied even if UpdateDataGrid was already cleared.
                UpdateData();
            }

            //When finished stop the timer, enable the Read and Select Buttons and change the reading icon
            if (blnFinishedReading)
            {
                blnFinishedReading = false;
                updateTimer.Stop();
                btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = true;
                imgReading.Visibility = System.Windows.Visibility.Hidden;
                // Resetting the flag and stopping the timer leave the control ready for the next
                // Read click.
                Progress = 0;
            }
            
            //Enable the save button. This is not done automatic when the backgroud tread ends, because the UCData DataGrid does not always called add_rows
            //Only when reading from top of the group will the event be called
            if (blnEnableSaveButton)
            {
                blnEnableSaveButton = false;
                btnSave.IsEnabled = true;
            }
        }

        private void UpdateData()
        {
            // Rows already shown. Example: 16 shown and updatedCount 25 copies Registers_Temp rows
            // 16 to 24.
            int currentCount = m_CLDS.Register.Count;
            lock (registersTempLock)
            if (updatedCount > currentCount)
            {
                // On the first batch, the units read from the meter are now in RegisterUnit, so
                // the headers are rebuilt before the grid is rebound.
                if (currentCount == 0) UpdateUnits();
                //Add rows and Load UCData when new data is available 
                for (int i = currentCount; i < updatedCount; i++)
                {
                    if (Registers_Temp.Count > i)
                    {
                        // Rows are copied by value through ItemArray, so the bound table never
                        // shares row objects with the staging table.
                        ConfigurationLogDataSet.RegisterRow newRow = m_CLDS.Register.NewRegisterRow();
                        newRow.ItemArray = Registers_Temp[i].ItemArray;
                        m_CLDS.Register.AddRegisterRow(newRow);
                        // Rebinds when the first row lands so the grid picks up the updated
                        // headers and serial number.
                        if (m_CLDS.Register.Count == 1) UpdateUCData();
                    }
                }
                ucData.SerialNo = m_CLDS.SerialNo.GetSerialNo();
            }
        }

        private void InitializeData()
        {
            Registers_Temp = new ConfigurationLogDataSet.RegisterDataTable();
            m_CLDS = new ConfigurationLogDataSet();
            // A single unit row is created. Readers and UpdateUnits always address it as
            // RegisterUnit[0], with one column per register name.
            ConfigurationLogDataSet.RegisterUnitRow newRow = m_CLDS.RegisterUnit.NewRegisterUnitRow();
            m_CLDS.RegisterUnit.AddRegisterUnitRow(newRow);
            // The buttons stay disabled until the timer tick sees blnFinishedReading.
            btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
            Progress = 0;
        }

        private void SaveRegisters()
        {
            // One RegisterInUse row holds a true or false flag per register name. The grid uses it
            // through ItemsSelection.
            ConfigurationLogDataSet.RegisterInUseRow RegisterInUseRow = m_CLDS.RegisterInUse.NewRegisterInUseRow();
            m_CLDS.RegisterInUse.AddRegisterInUseRow(RegisterInUseRow);

            // make a list of the registers that are checked
            listRegisterName1 = new List<string>();
            listRegisterId = new List<UInt16>();
            foreach (object o in this.wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        if (((UCRegisterCheckBox)o).Checked)
                        {
                            listRegisterName1.Add(((UCRegisterCheckBox)o).RegisterName1);
                            // Only ticked registers go into the id and name lists, so the reader
                            // requests only those from the meter.
                            listRegisterId.Add((UInt16)((UCRegisterCheckBox)o).RegisterId);
                            RegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = true;
                        }
                        else
                        {
                            RegisterInUseRow[((UCRegisterCheckBox)o).RegisterName1] = false;
                        }
                    }
                }
            }
        }

        private void UpdateUCData()
        {
            ucData.ItemsSource = m_CLDS.Register.AsDataView();
            ucData.ItemsSelection = m_CLDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_CLDS.SerialNo.GetSerialNo();
            ucData.HeaderList = this.headerListWithUnits;
            // Dates in this log carry no time of day, so both formats use the short date pattern.
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        private void UpdateUnits()
        {
            // Adds the unit text for each register to the header at the checkbox's ColumnNumber.
            // The base text comes from headerList, so repeated calls do not stack suffixes.
            foreach (object o in this.wrapPanel.Children)
            {
                if (o != null)
                {
                    if (o is UCRegisterCheckBox)
                    {
                        try
                        {
                            int i = ((UCRegisterCheckBox)o).ColumnNumber;
                            string tmp = ((UCRegisterCheckBox)o).RegisterName1;
                            // Any exception here is swallowed, which leaves that header without a
                            // unit and lets the loop continue with the other checkboxes.
                            headerListWithUnits[i] = headerList[i] + " " + clsUtils.UnitsForRegisters2((byte)m_CLDS.RegisterUnit[0][tmp]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs on the background thread. It walks log entries 1 to 25 in chunks and stops at the
        /// first empty entry, at the end of the range or on a connection failure.
        /// </summary>
        private void ReadData()
        {
            UInt16 from = 1;
            UInt16 to = 25;
            Progress = 0;

            bConnectionLost = false;

            //Read the serial number of the meter
            ReadSerialNo(ref bConnectionLost);
            if (bConnectionLost)
            {
                FrmMessageBox frmMessageBox = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter,
                    Common.Language.Language.Default.Error);
                frmMessageBox.ShowDialog();
                blnFinishedReading = true;
                return;
            }

            //Calculate and set ProgressMax
            int max = ((to - from) + 1);
            int firstLog = from;
            ProgressMax = max;
            UInt16 lastFoundConfigurationLog = 0;
            bool bDone = false;
            bool dataFoundInPreviousRead = false;
            while (!bDone && !bConnectionLost)
            {
                // First pass: a 16-entry chunk with all dates present sets
                // lastFoundConfigurationLog to 16, so from becomes 17. The second pass requests 9
                // entries, and if all are found last becomes 25, which equals to and ends the
                // loop.
                ReadSetOfConfigurationLogs(from, to, ref lastFoundConfigurationLog, ref bDone, dataFoundInPreviousRead);
                // Published only after the whole chunk, including its register values, is in
                // Registers_Temp, so UpdateData never copies a half-filled chunk.
                updatedCount = Registers_Temp.Count;
                UpdateDataGrid = true;
                // Equality with from means the chunk returned at most one entry. Equality with to
                // means the range is exhausted. Either case ends reading.
                if (from == lastFoundConfigurationLog || to == lastFoundConfigurationLog)
                {
                    blnFinishedReading = true;
                    bDone = true;
                }
                else
                {
                    from = lastFoundConfigurationLog;
                    from++;
                }
                try
                {
                    // Example: after the first chunk, from is 17 and firstLog is 1, so Progress is
                    // 16 of 25.
                    Progress = from - firstLog;
                }
                catch
                {
                    Progress = ProgressMax;
                }

                if (bConnectionLost)
                {
                    FrmMessageBox frmMessageBox = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter,
                        Common.Language.Language.Default.Error);
                    frmMessageBox.ShowDialog();
                    blnFinishedReading = true;
                    return;
                }

                // From the second chunk on, an empty result is not reported as an empty logger.
                dataFoundInPreviousRead = true;
            }
            // The Save button is enabled only on a normal finish. The early returns above skip
            // this.
            blnEnableSaveButton = true;
            blnFinishedReading = true;
        }

        private void ReadSerialNo(ref bool bConnectionLost)
        {
            String SerialNo;
            // A false result from the meter marks the connection as lost, but the returned serial
            // number is stored either way.
            bConnectionLost = !clsMain.ReadSerialNo(out SerialNo);
            m_CLDS.SerialNo.SetSerialNo(SerialNo);
        }

        private void ReadSetOfConfigurationLogs(UInt16 fromConfigurationLog, UInt16 endConfigurationLog, ref UInt16 lastFoundConfigurationLog, ref bool bDone, bool dataFoundInPreviousRead)
        {
            // Requests at most 16 entries. Example: from 17 to 25 gives min(16, 9) = 9.
            byte read = (byte)Math.Min(16, endConfigurationLog - fromConfigurationLog + 1);

            List<decimal> DataReceived = new List<decimal>();
            //Date
            List<ConfigurationLogDataSet.RegisterRow> rowArray = new List<ConfigurationLogDataSet.RegisterRow>();
            string txt = "";
            byte unit = 0;

            // Request 1003 returns one value per log entry, and the code treats each value as a
            // packed date.
            bool bRetVal = clsMain.GetHistConfigData(1003, fromConfigurationLog, read, DataReceived, out unit, out txt);
            read = (byte)DataReceived.Count;
            lastFoundConfigurationLog = fromConfigurationLog;
            // Points at the last entry actually returned. With no values, the cast count minus one
            // is -1, Math.Max gives 0, and lastFoundConfigurationLog stays at from.
            lastFoundConfigurationLog = (UInt16)(lastFoundConfigurationLog + Math.Max((UInt16)DataReceived.Count - 1, 0));

            if (bRetVal)
            {
                for (int i = 0; i < read; i++)
                {
                    double yearMonthDay = (double)DataReceived[i];

                    if (yearMonthDay != 0)
                    {
                        // The packed value splits by digits: everything above the lowest four
                        // digits is added to 2000 as the year, the next two digits are the month
                        // and the last two are the day.
                        int year = 2000 + Convert.ToInt32(yearMonthDay) / 10000;
                        int month = (Convert.ToInt32(yearMonthDay) % (10000)) / 100;
                        int day = Convert.ToInt32(yearMonthDay) % 100;
                        DateTime date = new DateTime(year, month, day);

                        ConfigurationLogDataSet.RegisterRow Row;
                        lock (registersTempLock)
                        {
                            Row = Registers_Temp.NewRegisterRow();
                            // Log numbers are 1-based positions in the range, so the row's Id is
                            // the chunk start plus its offset.
                            Row.Id = (UInt16)(fromConfigurationLog + i);
                            Row.Date = date;
                            Registers_Temp.AddRegisterRow(Row);
                        }
                        rowArray.Add(Row);
                    }
                    else
                    {
                        // A zero date marks the end of the log. The last entry becomes this zero
                        // entry's position and read is cut to the entries before it, which limits
                        // the register requests that follow.
                        lastFoundConfigurationLog = fromConfigurationLog;
                        lastFoundConfigurationLog = (UInt16)(lastFoundConfigurationLog + (UInt16)(i));
                        read = (byte)i;
                        bDone = true;
                    }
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
                    //loop trough all registers in the controls panel and read data from each checked register
                    for (int nDx = 0; nDx < listRegisterName1.Count; nDx++)
                    {
                        // Each register is requested for the same start and count as the dates, so
                        // value i lines up with rowArray[i]. After one failure the remaining
                        // registers are skipped.
                        if (!bConnectionLost) ReadConfigurationLogRegister(listRegisterId[nDx], listRegisterName1[nDx], rowArray, fromConfigurationLog, read);
                    }
                }
                else
                {
                    if (!dataFoundInPreviousRead)
                    {
                        // Shown only when the very first chunk has no dated entries.
                        FrmMessageBox frmMessageBox = new FrmMessageBox(Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                        frmMessageBox.ShowDialog();
                    }
                }
            }
        }

        //Read a part of the registers
        private void ReadConfigurationLogRegister(UInt16 RegisterId, string RegisterName1, List<ConfigurationLogDataSet.RegisterRow> rowArray, UInt16 fromConfigurationLog, UInt16 numberOfConfigurationLogs)
        {
            // Values for one register across the chunk are written into the matching rows under
            // the lock, and the register's unit byte is stored along the way.
            byte unit = 0;
            string answer = "";
            List<decimal> DataReceived = new List<decimal>();

            bool bRetVal = clsMain.GetHistConfigData(RegisterId, fromConfigurationLog, (byte)numberOfConfigurationLogs, DataReceived, out unit, out answer);

            if (bRetVal)
            {
                //the number of values read
                lock (registersTempLock)
                if (DataReceived.Count > 0)
                {
                    // The unit returned here is stored as the unit byte that UpdateUnits
                    // turns into header text. There is one unit per register, not one per row.
                    m_CLDS.RegisterUnit[0][RegisterName1] = unit;
                    for (byte i = 0; i < DataReceived.Count; i++)
                    {
                        ConfigurationLogDataSet.RegisterRow Row = rowArray[i];
                        Row[RegisterName1] = DataReceived[i];
                    }
                }
                // Register 153 is combined with a second request, 168, for the same entries. The
                // two values are joined into one formatted string that replaces the stored value.
                if (RegisterId == 153)
                {
                    List<decimal> id = new List<decimal>();
                    bRetVal = clsMain.GetHistConfigData(168, fromConfigurationLog, (byte)numberOfConfigurationLogs, id, out unit, out answer);

                    lock (registersTempLock)
                    if (bRetVal)
                    {
                        m_CLDS.RegisterUnit[0][RegisterName1] = unit;
                        for (byte i = 0; i < id.Count; i++)
                        {
                            ConfigurationLogDataSet.RegisterRow Row = rowArray[i];
                            // The first value is padded to 5 digits and the second to 8, which
                            // gives 13 characters. Example: 12 and 345 give "0001200000345".
                            string tmp = Row[RegisterName1].ToString().PadLeft(5, '0') + id[i].ToString().PadLeft(8, '0');
                            if (tmp.Length == 13)
                            {
                                // Splits the 13 digits into groups of 1-1-3-1-1-1-2-3. The example
                                // becomes "0-0-012-0-0-0-00-345". A longer string is stored
                                // without dashes.
                                tmp = tmp.Substring(0, 1) + "-" + tmp.Substring(1, 1) + "-" + tmp.Substring(2, 3) + "-" + tmp.Substring(5, 1) + "-" + tmp.Substring(6, 1) + "-" + tmp.Substring(7, 1) + "-" + tmp.Substring(8, 2) + "-" + tmp.Substring(10, 3);
                            }
                            Row[RegisterName1] = tmp;
                        }
                    }
                    else
                    {
                        // A failed second request counts as a lost connection, like a failed first
                        // request.
                        bConnectionLost = true;
                    }
                };
            }
            else
            {
                bConnectionLost = true;
            }
        }

        private bool IsAnyRCBChecked()
        {
            return clsCommon.IsAnyRCBChecked(this.wrapPanel);
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectAll(this.wrapPanel);
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            clsCommon.SelectNone(this.wrapPanel);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current row count and the meter-specific title and file prefix. The
            // helper receives btnSave so it can change the button's state itself.
            clsCommon.SaveData(m_CLDS, clsMain.DataDir, btnSave, m_CLDS.Register.Rows.Count, clsMain.MeterNameShort + " " 
                + Common.Language.Language.Default.ConfigurationLog, clsMain.MeterNameShort + "ConfigurationLog");
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Loads into the existing m_CLDS. Only on success are the progress bar reset, the unit
            // headers rebuilt from the loaded units and the grid rebound.
            if (clsCommon.LoadData(ucData, m_CLDS, clsMain.DataDir, btnSave, m_CLDS.Register.Rows.Count, clsMain.MeterNameShort + " " 
                + Common.Language.Language.Default.ConfigurationLog, clsMain.MeterNameShort + "ConfigurationLog"))
            {
                Progress = 0;
                UpdateUnits();
                UpdateUCData();
            }
        }        
    }
}
