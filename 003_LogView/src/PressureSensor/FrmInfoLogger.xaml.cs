/*
 * Lets the user pick registers, read the meter's info log into a table on a background thread, and
 * save or load such tables. A read begins when the user clicks Read. That prepares a fresh data
 * set, records the ticked registers, and starts a worker thread. The worker fetches entries in
 * batches of up to 16 into Registers_Temp under tempLock, then raises flags. A 500 ms dispatcher
 * timer polls those flags on the UI thread and copies new rows into m_ILDS, which feeds the grid.
 * When the finish flag is seen, the timer stops, re-enables the buttons and clears the progress
 * value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data;
using Lang = LogView.Common.Language.Language;
using System.Threading;
using LogView.Common;
using LogView.Templates;
using System.Collections.Generic;

namespace LogView.PressureSensor
{
  public partial class FrmInfoLogger : UserControl
  {
    #region Initialization

    /// <summary>
    /// Names and ids of the ticked registers, filled by SaveRegisters in matching order so index i
    /// of each list refers to the same register.
    /// </summary>
    private List<string> listRegisterName1;
    private List<ushort> listRegisterId;

    /// <summary>
    /// Worker-side buffer of read rows; every access from either thread takes tempLock.
    /// </summary>
    public InfoLogDataSet.RegistersDataTable Registers_Temp = new InfoLogDataSet.RegistersDataTable();
    private readonly object tempLock = new object();
    /// <summary>
    /// Data set bound to the grid and used by save and load; rows reach it only through UpdateData
    /// on the UI thread.
    /// </summary>
    public InfoLogDataSet m_ILDS = new InfoLogDataSet();
    private bool bConnectionLost = false;

    /// <summary>
    /// Grid headers; entries are replaced by UpdateUnits with the header text plus the unit of the
    /// register in that column.
    /// </summary>
    private List<string> headerListWithUnits = new List<string>();
    private List<string> headerList = new List<string>();
    private DispatcherTimer updateTimer = null;
    private Thread backgroundThread = null;
    bool blnEnableSaveButton = false;
    /// <summary>
    /// Flags written by the worker thread and consumed by updateTimer_Tick, so UI controls are only
    /// touched on the dispatcher thread.
    /// </summary>
    bool blnFinishedReading = false;
    bool UpdateDataGrid = false;

    /// <summary>
    /// Number of Registers_Temp rows the worker has finished, including their register values;
    /// UpdateData copies up to this count.
    /// </summary>
    int updatedCount = 0;

    public FrmInfoLogger()
    {
      InitializeComponent();
      imgReading.Visibility = Visibility.Hidden;
      UserControl_Loaded();
      LocalizeMe();
      ucData.ChangeViewButtonVisible = false;
    }
    /// <summary>
    /// Appends to both header lists rather than resetting them, so the three headers exist once, as
    /// added by the constructor.
    /// </summary>
    public void LocalizeMe()
    {
      btnRead.Content = Lang.Default.Read;
      btnSelectAll.Content = Lang.Default.SelectAll;
      btnSelectNone.Content = Lang.Default.SelectNone;
      btnSave.Content = Lang.Default.Save_;
      btnLoad.Content = Lang.Default.Load;
      headerList.Add("Id");
      headerList.Add(Lang.Default.Date);

      rcbInfo.Caption = Lang.Default.Info;
      headerList.Add(Lang.Default.Info);

      foreach (string item in headerList)
      {
        headerListWithUnits.Add(item);
      }
    }

    private void UserControl_Loaded()
    {
    }

    #endregion

    #region Unloaded

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    #endregion

    #region Read data from PRIVITIA

    private int Progress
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

    private int ProgressMax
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

    /// <summary>
    /// Starts a read: asks for at least one ticked register, offers to save unsaved data, then
    /// resets the data set and starts the worker unless one is still running.
    /// </summary>
    private void btnRead_Click(object sender, RoutedEventArgs e)
    {
      blnFinishedReading = false;
      if (IsAnyRCBChecked() == false)
      {
        FrmMessageBox frmMessageBox
           = new FrmMessageBox(Lang.Default.SelectOneOrMoreRegisters,
                               Lang.Default.SelectRegisters);
        frmMessageBox.ShowDialog();
      }
      else
      {
        // Save stays disabled until a read finishes or data is saved, so enabled here means there
        // is data from the last read that may be lost.
        if (btnSave.IsEnabled == true)
        {
          btnSave.IsEnabled = false;
          FrmMessageBox frmMessageBox
             = new FrmMessageBox(Lang.Default.DoYouWishToSaveTheData + "\r\n" + Lang.Default.BeforeYouLoadANewSetOfData,
                                 Lang.Default.SaveData, MessageBoxButton.YesNo);
          if (frmMessageBox.ShowDialog() == true)
            btnSave_Click(null, null);
        }

        #region Starting timer and thread

        if (updateTimer == null)
        {
          updateTimer = new DispatcherTimer();
          updateTimer.Tick += new EventHandler(updateTimer_Tick);
          updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
        }
        updateTimer.Start();
        this.Cursor = Cursors.Wait;

        // Must run before SaveRegisters, which adds its RegisterInUse row to the new data set
        // created here.
        InitializeData();

        SaveRegisters();

        UpdateUCData();

        if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped)
        {
          imgReading.Visibility = Visibility.Visible;
          backgroundThread = new Thread(ReadData);
          // The worker shows FrmMessageBox windows, and WPF windows need an STA thread.
          backgroundThread.SetApartmentState(ApartmentState.STA);
          backgroundThread.Start();
        }
        #endregion

        UserControl_Unloaded(null, null);
        this.Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// Runs on the UI thread; a final UpdateData on finish catches rows from the last batch even if
    /// UpdateDataGrid was already cleared.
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
        btnRead.IsEnabled = btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = true;
        imgReading.Visibility = Visibility.Hidden;
        Progress = 0;
      }

      if (blnEnableSaveButton)
      {
        blnEnableSaveButton = false;
        btnSave.IsEnabled = true;
      }
    }

    /// <summary>
    /// Copies rows from index m_ILDS.Registers.Count up to updatedCount out of Registers_Temp,
    /// turning Info codes into text. On the first copy it fills unit headers and rebinds the grid
    /// once the first row exists. Example: 16 rows copied, worker reports 32, rows 16 to 31 are
    /// added.
    /// </summary>
    private void UpdateData()
    {
      int count = m_ILDS.Registers.Count;
      if (updatedCount > count)
      {
        if (count == 0)
        {
          lock (tempLock)
            UpdateUnits();
        }
        lock (tempLock)
        for (int i = count; i < updatedCount; i++)
        {
          if (Registers_Temp.Count > i)
          {
            InfoLogDataSet.RegistersRow row = m_ILDS.Registers.NewRegistersRow();
            row.ItemArray = Registers_Temp[i].ItemArray;
            row.Info = clsUtils.PressureMeterInfoCodeToString(row.Info);
            m_ILDS.Registers.AddRegistersRow(row);
            if (m_ILDS.Registers.Count == 1)
            {
              UpdateUCData();
            }
          }
        }
        ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
      }
    }

    /// <summary>
    /// Replaces both tables so rows from an earlier read are dropped; the single RegisterUnit row
    /// is the one later indexed as RegisterUnit[0].
    /// </summary>
    private void InitializeData()
    {
      Registers_Temp = new InfoLogDataSet.RegistersDataTable();
      m_ILDS = new InfoLogDataSet();
      InfoLogDataSet.RegisterUnitRow row = m_ILDS.RegisterUnit.NewRegisterUnitRow();
      m_ILDS.RegisterUnit.AddRegisterUnitRow(row);
      btnSelectAll.IsEnabled = btnSelectNone.IsEnabled = btnRead.IsEnabled = false;
      Progress = 0;
    }

    /// <summary>
    /// Marks each checkbox's register column in a new RegisterInUse row as true or false; the grid
    /// uses this row as ItemsSelection.
    /// </summary>
    private void SaveRegisters()
    {
      InfoLogDataSet.RegisterInUseRow row = m_ILDS.RegisterInUse.NewRegisterInUseRow();
      m_ILDS.RegisterInUse.AddRegisterInUseRow(row);
      listRegisterName1 = new List<string>();
      listRegisterId = new List<ushort>();
      foreach (object child in wrapPanel.Children)
      {
        if (child != null)
        {
          if (child is UCRegisterCheckBox)
          {
            if (((UCRegisterCheckBox)child).Checked)
            {
              listRegisterName1.Add(((UCRegisterCheckBox)child).RegisterName1);
              listRegisterId.Add((ushort)((UCRegisterCheckBox)child).RegisterId);
              row[((UCRegisterCheckBox)child).RegisterName1] = true;
            }
            else
            {
              row[((UCRegisterCheckBox)child).RegisterName1] = false;
            }
          }
        }
      }
    }

    private void UpdateUCData()
    {
      ucData.ItemsSource = m_ILDS.Registers.AsDataView();
      ucData.ItemsSelection = m_ILDS.RegisterInUse.AsDataView();
      ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
      ucData.HeaderList = headerListWithUnits;
      ucData.DateStringFormat = "";
      ucData.DateTimeStringFormat = "d";
      ucData.UpdateVisibilityAndHeaders();
    }

    /// <summary>
    /// Adds unit text from RegisterUnit[0] to each checkbox's header column. Any failure, such as
    /// an unset unit or a column number outside the header list, is swallowed and that header keeps
    /// its old text.
    /// </summary>
    private void UpdateUnits()
    {
      foreach (object child in wrapPanel.Children)
      {
        if (child != null)
        {
          if (child is UCRegisterCheckBox)
          {
            try
            {
              int columnNumber = ((UCRegisterCheckBox)child).ColumnNumber;
              string RegisterName1 = ((UCRegisterCheckBox)child).RegisterName1;
              headerListWithUnits[columnNumber] = headerList[columnNumber] + " " + clsUtils.UnitsForRegisters2((byte)m_ILDS.RegisterUnit[0][RegisterName1]);
            }
            catch { }
          }
        }
      }
    }

    #endregion

    #region

    /// <summary>
    /// Worker thread body: reads the serial number, then log entries 1 to 50 in batches until the
    /// log ends, an error occurs or entry 50 is reached.
    /// </summary>
    private void ReadData()
    {
      ushort fromInfo = 1;
      ushort toInfo = 50;

      bConnectionLost = false;
      Progress = 0;
      ReadSerialNo(ref bConnectionLost);
      if (bConnectionLost)
      {
        FrmMessageBox frmMessageBox
          = new FrmMessageBox(Lang.Default.LostTheConnectionToTheMeter,
                              Lang.Default.Error);
        frmMessageBox.ShowDialog();
        blnFinishedReading = true;
        return;
      }

      // 50 entries, so ProgressMax is 50 and Progress counts entries passed.
      int count2 = toInfo - fromInfo + 1;
      int firstFromInfo = fromInfo;
      ProgressMax = count2;

      ushort lastFoundInfoLog = 0;
      bool bDone = false;
      // False only for the first batch, so the no-data message appears only when the log is empty
      // from the start.
      bool dataFoundInPreviousRead = false;
      while (!bDone && !bConnectionLost)
      {
        ReadSetOfInfos(fromInfo, toInfo, ref lastFoundInfoLog, ref bDone, dataFoundInPreviousRead);

        // Set after the whole batch, register values included, so the timer never copies rows
        // still being filled.
        updatedCount = Registers_Temp.Count;
        UpdateDataGrid = true;

        // Reading stops when the batch ends at or before its start (nothing or one entry found)
        // or reaches toInfo. Otherwise the next batch starts one past it: 1-16, 17-32, 33-48,
        // 49-50.
        if (lastFoundInfoLog <= fromInfo || toInfo == lastFoundInfoLog)
        {
          blnFinishedReading = true;
          bDone = true;
        }
        else
        {
          fromInfo = lastFoundInfoLog;
          fromInfo++;
        }
        try
        {
          // Example: after batch 1 to 16, fromInfo is 17 and progress is 16 of 50.
          Progress = fromInfo - firstFromInfo;
        }
        catch
        {
          Progress = ProgressMax;
        }

        if (bConnectionLost)
        {
          FrmMessageBox frmMessageBox
            = new FrmMessageBox(Lang.Default.LostTheConnectionToTheMeter,
                                Lang.Default.Error);
          frmMessageBox.ShowDialog();
          blnFinishedReading = true;
          return;
        }
        dataFoundInPreviousRead = true;
      }
      blnEnableSaveButton = true;
      blnFinishedReading = true;
    }

    private void ReadSerialNo(ref bool bConnectionLost)
    {
      string SerialNo;
      // A failed serial read sets bConnectionLost, and ReadData then shows the lost-connection
      // message and ends before any log entries are requested.
      bConnectionLost = !clsMain.ReadSerialNo(out SerialNo);
      m_ILDS.SerialNo.SetSerialNo(SerialNo);
    }

    /// <summary>
    /// Reads one batch of up to 16 entries starting at fromInfoLog. It fetches dates, then times
    /// for as many entries as dates came back, then each ticked register for the rows found.
    /// lastFoundInfoLog is set to the last entry found, and a failed request sets bConnectionLost.
    /// </summary>
    private void ReadSetOfInfos(ushort fromInfoLog, ushort endInfoLog, ref ushort lastFoundInfoLog, ref bool bDone, bool dataFoundInPreviousRead)
    {
      // Example: from 49 to 50 asks for Math.Min(16, 2) = 2 records.
      byte recordsToRead = (byte)Math.Min((short)16, endInfoLog - fromInfoLog + 1);
      List<double> arrValuesDate = new List<double>();
      List<double> arrValuesTime = new List<double>();
      List<InfoLogDataSet.RegistersRow> rowArray = new List<InfoLogDataSet.RegistersRow>();

      string ErrorMessage = "";
      byte UnitId = 0;

      const ushort DateId = 1003;
      const ushort TimeId = 1002;
      bool bSuccess = clsMain.GetHistInfoData(DateId, fromInfoLog, recordsToRead, arrValuesDate, out UnitId, out ErrorMessage);
      if (bSuccess)
        bSuccess = clsMain.GetHistInfoData(TimeId, fromInfoLog, (byte)arrValuesDate.Count, arrValuesTime, out UnitId, out ErrorMessage);

      recordsToRead = (byte)arrValuesDate.Count;
      lastFoundInfoLog = fromInfoLog;
      // With no dates returned this is fromInfoLog minus one, which ReadData treats as the end of
      // the log.
      lastFoundInfoLog = (ushort)((int)lastFoundInfoLog + arrValuesDate.Count - 1);
      if (bSuccess)
      {
        for (int index = 0; index < (int)recordsToRead; ++index)
        {
          double number1 = arrValuesDate[index];
          double number2 = arrValuesTime[index];

          // Date and time come as decimal-packed numbers: 240315 gives year 2024, month 3, day 15,
          // and 143005 gives 14:30:05.
          int Year = 2000 + Convert.ToInt32(number1) / 10000;
          int Month = (Convert.ToInt32(number1 % 10000) / 100);
          int Day = (Convert.ToInt32(number1 % 100));
          int Hour = Convert.ToInt32(number2) / 10000;
          int Minute = (Convert.ToInt32(number2 % 10000) / 100);
          int Second = (Convert.ToInt32(number2 % 100));

          // A zero month or day marks an empty slot. Setting recordsToRead to index ends the loop
          // there, and register reads are limited to the rows already found.
          if (Month > 0 && Day > 0)
          {
            DateTime dateTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
            InfoLogDataSet.RegistersRow row;
            lock (tempLock)
            {
              row = this.Registers_Temp.NewRegistersRow();
              // Id is the entry number in the meter's log, starting at fromInfoLog.
              row.Id = fromInfoLog + index;
              row.Date = dateTime;
              this.Registers_Temp.AddRegistersRow(row);
            }
            rowArray.Add(row);
          }
          else
          {
            lastFoundInfoLog = fromInfoLog;
            lastFoundInfoLog = (ushort)((int)lastFoundInfoLog + index);
            recordsToRead = (byte)index;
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
        // Register values are fetched only for dates that parsed; the loop stops early once a
        // request fails.
        if (rowArray.Count > 0)
        {
          for (int index = 0; index < listRegisterName1.Count; ++index)
          {
            if (!bConnectionLost)
              ReadInfoRegister(listRegisterId[index], listRegisterName1[index], rowArray, fromInfoLog, recordsToRead);
          }
        }
        else
        {
          if (!dataFoundInPreviousRead)
          {
            FrmMessageBox frmMessageBox
              = new FrmMessageBox(Lang.Default.ThereIsNoDataInTheLogger);
            frmMessageBox.ShowDialog();
          }
        }
      }
    }

    /// <summary>
    /// Reads one register for numberOfInfos entries from fromInfo and writes value i into
    /// rowArray[i], so values must come back in the same order as the dates. Also stores the
    /// register's unit id in RegisterUnit[0].
    /// </summary>
    private void ReadInfoRegister(ushort RegisterId, string RegisterName1, List<InfoLogDataSet.RegistersRow> rowArray, ushort fromInfo, ushort numberOfInfos)
    {
      byte UnitId = 0;
      string ErrorMessage = "";
      List<double> arrValues = new List<double>();

      bool bSuccess = clsMain.GetHistInfoData(RegisterId, fromInfo, (byte)numberOfInfos, arrValues, out UnitId, out ErrorMessage);

      if (bSuccess)
      {
        if (arrValues.Count > 0)
        {

          lock (tempLock)
            m_ILDS.RegisterUnit[0][RegisterName1] = UnitId;

          for (byte i = 0; i < arrValues.Count; i++)
          {
            lock (tempLock)
              rowArray[i][RegisterName1] = arrValues[i];
          }
        }
      }
      else
      {
        bConnectionLost = true;
      }
    }

    #endregion

    #region SelectAll and SelectNone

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

    #endregion

    #region Save and load

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
      clsCommon.SaveData(m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Lang.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
    }

    private void btnLoad_Click(object sender, RoutedEventArgs e)
    {
      if (
      clsCommon.LoadData(ucData, m_ILDS, clsMain.DataDir, btnSave, m_ILDS.Registers.Rows.Count, clsMain.MeterNameShort + " " + Lang.Default.InfoLog, clsMain.MeterNameShort + "InfoLog")
        )
      {
        // A load replaces m_ILDS contents, so headers, Info text and grid bindings are rebuilt for
        // it.
        Progress = 0;
        UpdateUnits();
        UpdateLanguage();
        UpdateUCData();
      }
    }

    /// <summary>
    /// Converts Info codes to text in the loaded rows; a row whose Info fails to convert is left as
    /// it is.
    /// </summary>
    private void UpdateLanguage()
    {
      foreach (InfoLogDataSet.RegistersRow row in m_ILDS.Registers)
      {
        try
        {
          row.Info = clsUtils.PressureMeterInfoCodeToString(row.Info);
        }
        catch { }
      }
    }
    #endregion
  }
}
