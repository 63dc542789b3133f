using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Keystone.Utilities.Registers;
using LogView.Templates;

namespace LogView.Common
{
    /// <summary>
    /// View of one standard logger. The register choices and columns come from the register ids
    /// the meter reports for the logger; records are numbered from the newest (1) back.
    /// Shared by the families: each one's FrmStandardLogger hands in its register enum, names and
    /// data folder, and reads the records and sets the progress through its clsMain.
    /// </summary>
    public abstract partial class FrmStandardLogger : UserControl
    {
        // Records asked for per request.
        private const ushort RecordsPerRequest = 10;

        // The family's register enum (e.g. MC603Registers): column names come from it.
        private readonly Type m_Registers;
        private readonly ushort m_DateId;
        private readonly ushort m_ClockId;
        private readonly string m_MeterNameShort;
        private readonly string m_DataDir;
        private readonly string m_LoggerName;
        private readonly List<ushort> m_RegisterIds;
        // The boxes in id order; the reader thread reads their names and types from this list.
        private readonly List<UCRegisterCheckBox> m_RegisterCheckBoxes = new List<UCRegisterCheckBox>();
        // The log's register columns: the logger's registers first (ColumnNumber 2 on), then every
        // other known register, so a file saved from another register set, or loaded in offline
        // mode (no register ids), keeps its columns. Columns a log does not fill are not in use.
        private List<string> m_ColumnNames;
        // The shown and saved log.
        private StandardLogDataSet m_DS;
        // Filled by the reader thread and shown when it has finished.
        private StandardLogDataSet m_ReadDS;
        private List<string> headerListWithUnits = new List<string>();
        private DispatcherTimer updateTimer = null;
        private Thread backgroundThread = null;
        private int m_From = 0;
        private int m_To = 0;
        private bool blnFinishedReading = false;
        private bool blnLostTheConnectionToTheMeter = false;

        /// <summary>
        /// DateId and ClockId are the family's date (1003) and clock (1002) registers; LoggerName is
        /// the logger type's name, as in the title and file names.
        /// </summary>
        protected FrmStandardLogger(Type Registers, ushort DateId, ushort ClockId, string MeterNameShort, string DataDir, string LoggerName,
            int NumberOfRecordsInLogger, List<ushort> RegisterIds)
        {
            InitializeComponent();
            imgReading.Visibility = Visibility.Hidden;
            m_Registers = Registers;
            m_DateId = DateId;
            m_ClockId = ClockId;
            m_MeterNameShort = MeterNameShort;
            m_DataDir = DataDir;
            m_LoggerName = LoggerName;
            m_RegisterIds = RegisterIds;

            // Record 1 is the newest. By default the whole logger is read.
            for (int i = 1; i <= NumberOfRecordsInLogger; i++)
            {
                cmbFrom.Items.Add(i);
                cmbTo.Items.Add(i);
            }
            if (NumberOfRecordsInLogger > 0)
            {
                cmbFrom.SelectedIndex = 0;
                cmbTo.SelectedIndex = NumberOfRecordsInLogger - 1;
            }

            // ColumnNumber is the column's place in the log: Id 0, Date 1, then the ids in order.
            foreach (ushort id in RegisterIds)
            {
                UCRegisterCheckBox rcb = new UCRegisterCheckBox();
                rcb.RegisterName1 = ColumnName(id);
                rcb.Caption = rcb.RegisterName1;
                rcb.RegisterId = id;
                rcb.RegisterType = ColumnType(rcb.RegisterName1) == typeof(DateTime) ? UCRegisterCheckBox.ERegisterType.Date : UCRegisterCheckBox.ERegisterType.Value;
                rcb.ColumnNumber = m_RegisterCheckBoxes.Count + 2;
                m_RegisterCheckBoxes.Add(rcb);
                wrapPanel.Children.Add(rcb);
            }

            m_ColumnNames = m_RegisterCheckBoxes.Select(rcb => rcb.RegisterName1)
                .Concat(Enum.GetValues(m_Registers).Cast<object>().Select(id => ColumnName(Convert.ToUInt16(id)))).Distinct().ToList();
            m_DS = NewDataSet();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            lblFrom.Content = Common.Language.Language.Default.From;
            lblTo.Content = Common.Language.Language.Default.To;
            btnRead.Content = Common.Language.Language.Default.Read;
            btnLoad.Content = Common.Language.Language.Default.Load;
            btnSave.Content = Common.Language.Language.Default.Save_;
            btnSelectAll.Content = Common.Language.Language.Default.SelectAll;
            btnSelectNone.Content = Common.Language.Language.Default.SelectNone;
            UpdateUCData();
        }

        /// <summary>
        /// The register's name in the family's register enum without "RID_", or "Register" and its id.
        /// The date register keeps its full name, since "Date" is the record's own column.
        /// </summary>
        private string ColumnName(ushort id)
        {
            string name = Enum.GetName(m_Registers, (int)id);
            return name == null ? "Register" + id : id == m_DateId ? name : name.Replace("RID_", "");
        }

        /// <summary>
        /// DateTime for the date registers (names with "Date"), else decimal.
        /// </summary>
        private static Type ColumnType(string name)
        {
            return name.Contains("Date") ? typeof(DateTime) : typeof(decimal);
        }

        private string Title
        {
            get { return m_MeterNameShort + " " + m_LoggerName; }
        }

        private string FileTag
        {
            get { return m_MeterNameShort + m_LoggerName; }
        }

        // The family's clsMain progress values.
        protected abstract int Progress { set; }

        protected abstract int ProgressMax { set; }

        // The family's clsMain readers, for this view's logger.
        protected abstract bool ReadSerialNo(out uint SerialNo);

        protected abstract bool GetLogLastEntryPastAbs(List<ushort> RegisterIds, ushort Offset, ushort NumberOfEntries, out List<List<KmpRegister>> Registers, out uint FirstLogId, out uint LatestLogId, out string ErrorMessage, out string StackTraceIfError);

        protected abstract bool GetLogIdPastAbs(List<ushort> RegisterIds, uint FromLogId, ushort NumberOfEntries, out List<List<KmpRegister>> Registers, out uint FirstLogId, out uint LatestLogId, out string ErrorMessage, out string StackTraceIfError);

        /// <summary>
        /// An empty log with its RegisterUnit and RegisterInUse rows (no register in use yet).
        /// </summary>
        private StandardLogDataSet NewDataSet()
        {
            StandardLogDataSet ds = new StandardLogDataSet(m_ColumnNames.Select(name => (name, ColumnType(name))));
            ds.RegisterUnit.AddRegisterUnitRow(ds.RegisterUnit.NewRegisterUnitRow());
            ds.RegisterInUse.AddRegisterInUseRow(ds.RegisterInUse.NewRegisterInUseRow());
            return ds;
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            if (!clsCommon.IsAnyRCBChecked(wrapPanel))
            {
                FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.SelectOneOrMoreRegisters, Common.Language.Language.Default.SelectRegisters);
                mBox.ShowDialog();
                return;
            }

            // No records (offline mode or a failed configuration read): nothing to choose from.
            if (cmbFrom.SelectedItem == null || cmbTo.SelectedItem == null)
            {
                FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                mBox.ShowDialog();
                return;
            }

            if (btnSave.IsEnabled)
            {
                btnSave.IsEnabled = false;
                FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" + Common.Language.Language.Default.BeforeYouLoadANewSetOfData, Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                if (mBox.ShowDialog() == true)
                {
                    btnSave_Click(null, null);
                }
            }

            m_From = Math.Min((int)cmbFrom.SelectedItem, (int)cmbTo.SelectedItem);
            m_To = Math.Max((int)cmbFrom.SelectedItem, (int)cmbTo.SelectedItem);

            // The registers ticked now are the ones filled; the rows are built on the reader thread.
            m_ReadDS = NewDataSet();
            foreach (UCRegisterCheckBox rcb in m_RegisterCheckBoxes)
            {
                m_ReadDS.RegisterInUse[0][rcb.RegisterName1] = rcb.Checked;
            }

            m_DS = NewDataSet();
            UpdateUCData();

            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Interval = new TimeSpan(5 * TimeSpan.TicksPerSecond / 10);
            }
            updateTimer.Start();

            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
            {
                btnRead.IsEnabled = btnLoad.IsEnabled = btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = false;
                imgReading.Visibility = Visibility.Visible;
                Cursor = Cursors.Wait;
                blnFinishedReading = false;
                blnLostTheConnectionToTheMeter = false;
                ProgressMax = (m_To - m_From + 1);
                Progress = 0;
                backgroundThread = new Thread(ReadData);
                backgroundThread.Start();
            }
        }

        /// <summary>
        /// Reader thread. The first request counts back from the newest record; the next ones go on
        /// from the log id before the oldest record received, so a record logged meanwhile does not
        /// shift the window. A failed request ends the read as a lost connection.
        /// </summary>
        private void ReadData()
        {
            string errorMessage, stackTraceIfError;
            List<List<KmpRegister>> registers;
            uint firstLogId, latestLogId;
            uint serialNo;
            int remaining = m_To - m_From + 1;

            bool ok = ReadSerialNo(out serialNo);
            if (ok)
            {
                m_ReadDS.SerialNo.SetSerialNo(serialNo.ToString());
                ok = GetLogLastEntryPastAbs(m_RegisterIds, (ushort)(m_From - 1), (ushort)Math.Min(RecordsPerRequest, remaining),
                    out registers, out firstLogId, out latestLogId, out errorMessage, out stackTraceIfError);
                while (ok)
                {
                    int received = registers.Count > 0 ? registers[0].Count : 0;
                    for (int k = 0; k < received && remaining > 0; k++, remaining--)
                    {
                        AddRow(registers, k);
                    }
                    Progress = m_To - m_From + 1 - remaining;

                    // Log ids count from 1, so none is older than firstLogId - received + 1 = 1.
                    if (received == 0 || remaining == 0 || firstLogId <= received) break;
                    ok = GetLogIdPastAbs(m_RegisterIds, firstLogId - (uint)received, (ushort)Math.Min(RecordsPerRequest, remaining),
                        out registers, out firstLogId, out latestLogId, out errorMessage, out stackTraceIfError);
                }
            }

            blnLostTheConnectionToTheMeter = !ok;
            blnFinishedReading = true;
        }

        /// <summary>
        /// Adds record k: its date and the ticked registers' values, whose units go to RegisterUnit.
        /// </summary>
        private void AddRow(List<List<KmpRegister>> registers, int k)
        {
            StandardLogDataSet.RegisterRow row = m_ReadDS.Register.NewRegisterRow();
            row["Date"] = RecordDate(registers, k);
            for (int i = 0; i < registers.Count && i < m_RegisterCheckBoxes.Count; i++)
            {
                UCRegisterCheckBox rcb = m_RegisterCheckBoxes[i];
                if (!(bool)m_ReadDS.RegisterInUse[0][rcb.RegisterName1]) continue;

                KmpRegister register = registers[i][k];
                m_ReadDS.RegisterUnit[0][rcb.RegisterName1] = register.Unit;
                decimal raw = register.ConvertToDecimal();
                object value = clsUtils.GetRegisterValue(raw, register.Unit, rcb.RegisterType);
                // A YYMMDD value in a register not named as a date stays the number its column holds.
                row[rcb.RegisterName1] = value is DateTime && rcb.RegisterType == UCRegisterCheckBox.ERegisterType.Value ? raw : value;
            }
            m_ReadDS.Register.AddRegisterRow(row);
        }

        /// <summary>
        /// Date register 1003 plus the time of clock register 1002 (hhmmss); a logger without 1003
        /// takes its first register counted in seconds since 2000 (unit 0x48). DBNull if neither.
        /// </summary>
        private object RecordDate(List<List<KmpRegister>> registers, int k)
        {
            object date = DBNull.Value;
            foreach (List<KmpRegister> register in registers)
            {
                if (register[k].RegisterId == m_DateId)
                {
                    date = register[k].ConvertToDateTime();
                    break;
                }
                if (register[k].Unit == 0x48 && date == DBNull.Value)
                {
                    date = register[k].ConvertToDateTime();
                }
            }
            foreach (List<KmpRegister> register in registers)
            {
                if (register[k].RegisterId == m_ClockId && date is DateTime)
                {
                    int hhmmss = (int)register[k].ConvertToDecimal();
                    date = ((DateTime)date).Date.Add(new TimeSpan(hhmmss / 10000, hhmmss / 100 % 100, hhmmss % 100));
                }
            }
            return date;
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (!blnFinishedReading) return;

            blnFinishedReading = false;
            updateTimer.Stop();
            m_DS = m_ReadDS;
            UpdateUCData();
            btnRead.IsEnabled = btnLoad.IsEnabled = btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
            imgReading.Visibility = Visibility.Hidden;
            Cursor = Cursors.Arrow;
            Progress = 0;

            // Records read before a lost connection are kept and may be saved.
            btnSave.IsEnabled = m_ReadDS.Register.Count > 0;
            if (blnLostTheConnectionToTheMeter)
            {
                FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.LostTheConnectionToTheMeter);
                mBox.ShowDialog();
            }
            else if (m_ReadDS.Register.Count == 0)
            {
                FrmMessageBox mBox = new FrmMessageBox(Common.Language.Language.Default.ThereIsNoDataInTheLogger);
                mBox.ShowDialog();
            }
        }

        /// <summary>
        /// Headers follow the shown log's columns, so a loaded file brings its own registers.
        /// Register headers get the unit held in RegisterUnit.
        /// </summary>
        private void UpdateUCData()
        {
            headerListWithUnits = new List<string>();
            foreach (DataColumn column in m_DS.Register.Columns)
            {
                string header = column.ColumnName == "Date" ? Common.Language.Language.Default.Date : column.ColumnName;
                if (m_DS.RegisterUnit.Count > 0 && m_DS.RegisterUnit.Columns.Contains(column.ColumnName) && !m_DS.RegisterUnit[0].IsNull(column.ColumnName))
                {
                    header = (header + " " + clsUtils.UnitsForRegisters2((byte)m_DS.RegisterUnit[0][column.ColumnName])).TrimEnd();
                }
                headerListWithUnits.Add(header);
            }

            ucData.ItemsSource = m_DS.Register.AsDataView();
            ucData.ItemsSelection = m_DS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_DS.SerialNo.GetSerialNo();
            ucData.HeaderList = headerListWithUnits;
            ucData.DateStringFormat = "";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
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
            clsCommon.SaveData(m_DS, m_DataDir, btnSave, m_DS.Register.Count, Title, FileTag);
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (clsCommon.LoadData(ucData, m_DS, m_DataDir, btnSave, m_DS.Register.Count, Title, FileTag))
            {
                Progress = 0;
            }
            UpdateUCData();
        }
    }
}
