/*
 * Reads a device's info log and shows it in a data grid. The user picks which registers to read,
 * and can save or load the result. A read click resets the data set, records the checked registers
 * and starts an STA background thread. ReadData then reads the serial number and walks info
 * indices 1 to 50 in blocks of at most 16: a date register read creates rows in Register_Temp,
 * then each checked register's values fill those rows, from the meter or, for names starting with
 * "gateway", from the gateway. The reader thread only publishes through flags and updatedCount; a
 * half-second DispatcherTimer on the UI thread polls them, copies finished rows into the bound
 * m_ILDS and re-enables the controls when reading ends.
 */
using LogView.Common;
using LogView.Common.Language;
using LogView.Templates;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace LogView.READyGateway
{
	/// <summary>
	/// FrmInfoLogger
	/// </summary>
	public partial class FrmInfoLogger : UserControl, IComponentConnector
	{
		/// <summary>
		/// Staging table written by the reader thread; UpdateData reads its rows under
		/// registerTempLock. InitializeData replaces it at the start of every read.
		/// </summary>
		public InfoLogDataSet.RegisterDataTable Register_Temp = new InfoLogDataSet.RegisterDataTable();
		/// <summary>
		/// Data set bound to the grid and used for save and load; its Register rows are only added
		/// on the UI thread by UpdateData or replaced by loading.
		/// </summary>
		public InfoLogDataSet m_ILDS = new InfoLogDataSet();
		private bool bConnectionLost = false;
		/// <summary>
		/// Starts as a copy of headerList and gets unit suffixes at the same indices; UpdateUnits
		/// always rebuilds an entry from headerList, so units never pile up across reads.
		/// </summary>
		private List<string> headerListWithUnits = new List<string>();
		private List<string> headerList = new List<string>();
        /// <summary>
        /// Parallel to listRegisterId: entry k of each describes the same checked checkbox, in
        /// wrapPanel order.
        /// </summary>
        private List<string> listRegisterName1;
        private List<ushort> listRegisterId;
        private DispatcherTimer updateTimer = null;	// to update DataGrid
		private Thread backgroundThread = null;		// to read interval or info readings
		private bool blnEnableSaveButton = false;	// to allow/disallow Save button
		private bool blnFinishedReading = false;	// to record if we have finished reading
		private bool UpdateDataGrid = false;		// to record if we need to update DataGrid
        /// <summary>
        /// Published by ReadData only after a whole block, register values included, has been read,
        /// so UpdateData never copies a half-filled row.
        /// </summary>
        private int updatedCount = 0;				// to record the number of records updated in m_ILDS
        private readonly object registerTempLock = new object();	// guards Register_Temp and RegisterUnit between reader and UI

        public FrmInfoLogger()
		{
			// Checkbox choices are restored before localization and before any read.
			this.InitializeComponent();
			this.imgReading.Visibility = Visibility.Hidden;
			UserControl_Loaded();
			LocalizeMe();
			this.ucData.ChangeViewButtonVisible = false;	// no need to see it for this guage
		}
        /// <summary>
        /// Builds headerList in grid column order: 0 Id, 1 Date, 2 V1, 3 V1 reverse, 4 Info, 5
        /// gateway Info; checkbox ColumnNumber values index into this. It appends, so it must run
        /// only once.
        /// </summary>
        public void LocalizeMe()
		{
			this.btnRead.Content = LogView.Common.Language.Language.Default.Read;
			this.btnSelectAll.Content = LogView.Common.Language.Language.Default.SelectAll;
			this.btnSelectNone.Content = LogView.Common.Language.Language.Default.SelectNone;
			this.btnSave.Content = LogView.Common.Language.Language.Default.Save_;
			this.btnLoad.Content = LogView.Common.Language.Language.Default.Load;
			this.headerList.Add("Id");
			this.headerList.Add(LogView.Common.Language.Language.Default.Date);
			this.rcbV1.Caption = LogView.Common.Language.Language.Default.V1;
			this.headerList.Add(LogView.Common.Language.Language.Default.V1);
			this.rcbV1R.Caption = LogView.Common.Language.Language.Default.V1Reverse;
			this.headerList.Add(LogView.Common.Language.Language.Default.V1Reverse);
			this.rcbInfo.Caption = LogView.Common.Language.Language.Default.Info;
			this.headerList.Add(LogView.Common.Language.Language.Default.Info);
			this.rcbGatewayInfo.Caption = LogView.Common.Language.Language.Default.Info + " (Gateway)";
			this.headerList.Add(LogView.Common.Language.Language.Default.Info + " (Gateway)");
			foreach (string h in this.headerList)
			{
				this.headerListWithUnits.Add(h);
			}
		}
        void UserControl_Loaded()
        {
            clsCommon.RestoreCmbSettings(Properties.Settings.Default.READyGatewayCmbInfo, wrapPanel);
        }

        /// <summary>
        /// Also called directly from btnRead_Click, so checkbox choices are persisted at every
        /// read, not only on unload.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.READyGatewayCmbInfo = clsCommon.GetCmbSettings(wrapPanel);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Forwards to the shared progress bar in clsMain; both the UI thread and the reader thread
        /// write it.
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
			this.blnFinishedReading = false;
			if (!this.IsAnyRCBChecked())
			{
				FrmMessageBox i = new FrmMessageBox(LogView.Common.Language.Language.Default.SelectOneOrMoreRegisters, LogView.Common.Language.Language.Default.SelectRegisters);
				i.ShowDialog();
			}
			else
			{
				if (this.btnSave.IsEnabled)
				{
					this.btnSave.IsEnabled = false;
					FrmMessageBox y = new FrmMessageBox(string.Concat(new string[]
					{
						LogView.Common.Language.Language.Default.DoYouWishToSaveTheData,
						"\r\n",
						LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData
					}), LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
					bool? flag = y.ShowDialog();
					// True only when the dialog returned true; false or null skip the save.
					if (flag.GetValueOrDefault() == true & flag.HasValue)
					{
						this.btnSave_Click(null, null);
					}
				}
				if (this.updateTimer == null)
				{
					this.updateTimer = new DispatcherTimer();
					this.updateTimer.Tick += new EventHandler(this.updateTimer_Tick);
					// 5,000,000 ticks of 100 ns give a poll every half second.
					this.updateTimer.Interval = new TimeSpan(5000000L);
				}
				this.updateTimer.Start();
				base.Cursor = Cursors.Wait;
				// Order matters: InitializeData creates the fresh data set and the RegisterInUse
				// table that SaveRegisters fills, and UpdateUCData binds the grid to these new
				// tables before the thread starts adding rows.
				this.InitializeData();
				this.SaveRegisters();
				this.UpdateUCData();
				// A new reader starts only when none exists or the previous one has stopped;
				// otherwise the tables are still reset but no new reading runs.
				if (this.backgroundThread == null || this.backgroundThread.ThreadState == System.Threading.ThreadState.Stopped)
				{
					this.imgReading.Visibility = Visibility.Visible;
					this.backgroundThread = new Thread(new ThreadStart(this.ReadData));
					// ReadData creates and shows FrmMessageBox dialogs on this thread, and WPF UI
					// objects need an STA thread.
					this.backgroundThread.SetApartmentState(ApartmentState.STA);
					this.backgroundThread.Start();
				}
				this.UserControl_Unloaded(null, null);
				base.Cursor = Cursors.Arrow;
			}
		}
		private void updateTimer_Tick(object sender, EventArgs e)
		{
            // Copying runs before the finish check so the last block reaches the grid before the
            // timer stops.
            if (this.UpdateDataGrid || this.blnFinishedReading)
            {
                this.UpdateDataGrid = false;
                this.UpdateData();
            }
            if (this.blnFinishedReading)
			{
				this.blnFinishedReading = false;
				this.updateTimer.Stop();
				this.btnSelectAll.IsEnabled = (this.btnSelectNone.IsEnabled = (this.btnRead.IsEnabled = true));
				this.imgReading.Visibility = Visibility.Hidden;
				this.Progress = 0;
			}
			// Set only after a read loop that ends without a lost connection, so Save stays
			// disabled after a failed read.
			if (this.blnEnableSaveButton)
			{
				this.blnEnableSaveButton = false;
				this.btnSave.IsEnabled = true;
			}
		}
		private void UpdateData()
		{
			int temp = this.m_ILDS.Register.Count;
            // Only rows from the displayed count up to updatedCount are copied. For example, with
            // 16 shown and updatedCount 32, indices 16 to 31 are added.
            if (this.updatedCount > temp) // if the partial reading has more than the one displayed, then update the display
            {                
                if (temp == 0)
                {
                    // On the first batch the units read by ReadInfoRegister are turned into header
                    // suffixes before any row is shown.
                    lock (this.registerTempLock)
                    {
                        this.UpdateUnits();
                    }
                }

                for (int i = temp; i < this.updatedCount; i++)
				{
                    object[] items = null;
                    lock (this.registerTempLock)
                    {
                        if (Register_Temp.Count > i) items = this.Register_Temp[i].ItemArray;
                    }
                    if (items != null)
                    {
                        InfoLogDataSet.RegisterRow r = this.m_ILDS.Register.NewRegisterRow();
                        // The staged row's values are copied through ItemArray into a new row of
                        // m_ILDS; the Info and GatewayInfo values then pass through the clsUtils
                        // converters, as UpdateLanguage does for loaded data.
                        r.ItemArray = items;
                        r.Info = clsUtils.MAG8000Info(r.Info);
                        r.GatewayInfo = clsUtils.READyGatewayInfo(r.GatewayInfo);
                        this.m_ILDS.Register.AddRegisterRow(r);
						// Rebinding after the first row applies the header units just computed.
						if (this.m_ILDS.Register.Count == 1)
						{
							UpdateUCData();
						}
                    }
				}
                ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
            }
		}
		private void InitializeData()
		{
			this.Register_Temp = new InfoLogDataSet.RegisterDataTable();
			this.m_ILDS = new InfoLogDataSet();
			// The single RegisterUnit row that ReadInfoRegister and UpdateUnits address as
			// RegisterUnit[0].
			InfoLogDataSet.RegisterUnitRow r = this.m_ILDS.RegisterUnit.NewRegisterUnitRow();
			this.m_ILDS.RegisterUnit.AddRegisterUnitRow(r);
			// Controls stay disabled until the timer sees blnFinishedReading.
			this.btnSelectAll.IsEnabled = (this.btnSelectNone.IsEnabled = (this.btnRead.IsEnabled = false));
			this.Progress = 0;
		}
		// save registers requested
		private void SaveRegisters()
		{
			// One RegisterInUse row holds a true or false per register column, which the grid uses
			// as its column selection.
			InfoLogDataSet.RegisterInUseRow rin = this.m_ILDS.RegisterInUse.NewRegisterInUseRow();
			this.m_ILDS.RegisterInUse.AddRegisterInUseRow(rin);
			this.listRegisterName1 = new List<string>();
            this.listRegisterId = new List<ushort>();
			foreach (object i in this.wrapPanel.Children)
			{
				if (i != null)
				{
					if (i is UCRegisterCheckBox)
					{
						if (((UCRegisterCheckBox)i).Checked)
						{
                            this.listRegisterName1.Add(((UCRegisterCheckBox)i).RegisterName1);
                            this.listRegisterId.Add((ushort)((UCRegisterCheckBox)i).RegisterId);
                            // RegisterName1 must name a column of RegisterInUse, since a DataRow
                            // indexer with an unknown column name throws.
                            rin[((UCRegisterCheckBox)i).RegisterName1] = true;
						}
						else
						{
							rin[((UCRegisterCheckBox)i).RegisterName1] = false;
						}
					}
				}
			}
		}
		private void UpdateUCData()
		{
			this.ucData.ItemsSource = this.m_ILDS.Register.AsDataView();
			this.ucData.ItemsSelection = this.m_ILDS.RegisterInUse.AsDataView();
            ucData.SerialNo = m_ILDS.SerialNo.GetSerialNo();
            ucData.HeaderList = this.headerListWithUnits;
			this.ucData.DateStringFormat = "d";
			this.ucData.DateTimeStringFormat = "d";
			this.ucData.UpdateVisibilityAndHeaders();
		}
		// add units to the grid view
		private void UpdateUnits()
		{
			foreach (object i in this.wrapPanel.Children)
			{
				if (i != null)
				{
					if (i is UCRegisterCheckBox)
					{
						try
						{
							int coln = ((UCRegisterCheckBox)i).ColumnNumber;
							string registerName1 = ((UCRegisterCheckBox)i).RegisterName1;
							// The unit code stored for the register picks the suffix. Exceptions
							// are swallowed, so a register without a stored unit (DBNull cannot be
							// cast to byte) or a column number outside headerList leaves that
							// header unchanged.
							this.headerListWithUnits[coln] = this.headerList[coln] + " " + clsUtils.UnitsForRegisters2((byte)this.m_ILDS.RegisterUnit[0][registerName1]);
						}
						catch
						{
						}
					}
				}
			}
		}
		// Read everything (ran in a separate background thread)
		private void ReadData()
		{
			// Info indices 1 to 50 are read; ProgressMax becomes 50.
			ushort fromInfo = 1;
			ushort endInfo = 50;
			this.bConnectionLost = false;
			this.Progress = 0;
			// Passes the field by ref, so the result lands directly in bConnectionLost.
			this.ReadSerialNo(ref this.bConnectionLost);
			if (this.bConnectionLost)
			{
				FrmMessageBox w = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
				w.ShowDialog();
				this.blnFinishedReading = true;
				return;
			}
			int count = endInfo - fromInfo + 1;
			int start = (int)fromInfo;
			this.ProgressMax = count;
			ushort lastFoundInfo = 0;
			bool bDone = false;
			bool dataFoundInPreviousRead = false;
			// Example with every block full: 1 to 16, 17 to 32, 33 to 48, then 49 to 50, where
			// lastFoundInfo equals endInfo and the loop ends.
			while (!bDone && !this.bConnectionLost)
			{
				this.ReadSetOfInfos(fromInfo, endInfo, ref lastFoundInfo, ref bDone, dataFoundInPreviousRead);
                this.updatedCount = Register_Temp.Count;
                this.UpdateDataGrid = true;
				// Reading also stops when a block yields at most one index past fromInfo, such as
				// a zero in the first slot.
				if (fromInfo == lastFoundInfo || endInfo == lastFoundInfo)
				{
					this.blnFinishedReading = true;
					bDone = true;
				}
				else
				{
					fromInfo = lastFoundInfo; ////it is -1 of what I want//
					fromInfo += (ushort)1; ////so correct it//
				}
				try
				{
					this.Progress = fromInfo - start;
				}
				catch
				{
					this.Progress = this.ProgressMax;
				}
				if (this.bConnectionLost)
				{
					FrmMessageBox w = new FrmMessageBox(LogView.Common.Language.Language.Default.LostTheConnectionToTheMeter, LogView.Common.Language.Language.Default.Error);
					w.ShowDialog();
					this.blnFinishedReading = true;
					return;
				}
				// From here on an empty block no longer triggers the no-data message.
				dataFoundInPreviousRead = true;
			}
			// Reached only when no connection loss occurred; both early returns skip enabling
			// Save.
			this.blnEnableSaveButton = true;
			this.blnFinishedReading = true;
		}
        void ReadSerialNo(ref bool bConnectionLost)
        {
            string temp;
            // This writes the field through ref, and a failed serial read ends the read with the
            // lost-connection message before any block is read.
            bConnectionLost = (!clsMain.ReadSerialNo(clsMain.enumDestinationAddress.Meter, out temp));
            m_ILDS.SerialNo.SetSerialNo(temp);
        }
		private void ReadSetOfInfos(ushort fromInfo, ushort endInfo, ref ushort lastFoundInfo, ref bool bDone, bool dataFoundInPreviousRead)
		{
			// Asks for at most 16 entries; for example, from 49 to 50 only 2 are requested.
			byte numberOfInfos = (byte)Math.Min(16, endInfo - fromInfo + 1);
			List<double> theData = new List<double>();
			//how many were actually read
			List<InfoLogDataSet.RegisterRow> rowArray = new List<InfoLogDataSet.RegisterRow>();
			string errorMessage = "";
			byte dataSetUnit = 0;
			// Register 1003 returns one date per info index, packed as yymmdd; a zero entry marks
			// the end of the log.
			bool flag = clsMain.GetHistInfoData(clsMain.enumDestinationAddress.Meter, 1003, fromInfo, numberOfInfos, theData, out dataSetUnit, out errorMessage);
			numberOfInfos = (byte)theData.Count;	//number of log item, max 16 (could be 0)
			lastFoundInfo = fromInfo;
			// With no data the added value is the ushort form of −1, so lastFoundInfo ends one
			// below fromInfo, and bDone stops ReadData's loop.
			lastFoundInfo += (ushort)(theData.Count - 1);	//+1-1=0 max 15
			if (theData.Count == 0) bDone = true;
			if (flag)
			{
				for (int i = 0; i < numberOfInfos; i++)
				{
					double tempdouble = theData[i];
					if (tempdouble != 0.0)
					{
						// Year is 2000 plus the top two digits, month the middle two, day the last
						// two; an impossible date makes the DateTime constructor throw.
						int year = 2000 + (Convert.ToInt32(tempdouble) / 10000);
						int month = ((Convert.ToInt32(tempdouble) % 10000) / 100);
						int day = Convert.ToInt32(tempdouble) % 100;
						DateTime Date = new DateTime(year, month, day);
						InfoLogDataSet.RegisterRow r;
						lock (this.registerTempLock)
						{
							r = this.Register_Temp.NewRegisterRow();
							r.Id = (int)fromInfo + i;
							r.Date = Date;
							// Rows go into the staging table now but stay unpublished until
							// ReadData updates updatedCount.
							this.Register_Temp.AddRegisterRow(r);
						}
						rowArray.Add(r);
					}
					else //filled with zeros
					{
						// A zero entry cuts the block: for example, fromInfo 17 with a zero at i =
						// 3 gives lastFoundInfo 20 and numberOfInfos 3, so only infos 17 to 19 are
						// read for registers.
						lastFoundInfo = fromInfo;
						lastFoundInfo += (ushort)i;
						numberOfInfos = (byte)i;
						bDone = true;
					}
				}
			}
			else
			{
				this.bConnectionLost = true;
			}
			if (!this.bConnectionLost)
			{
				if (rowArray.Count > 0)
				{
                    // A failure in one register read sets bConnectionLost, which skips every
                    // remaining register of the block.
                    for (int iR = 0; iR < this.listRegisterName1.Count; iR++)
                    {
                        if (!this.bConnectionLost) this.ReadInfoRegister(this.listRegisterId[iR], this.listRegisterName1[iR], rowArray, fromInfo, numberOfInfos);
                    }
				}
				else
				{
					//dont show NoData messagebox because comparison-data of the above function would be jumbled up
					if (!dataFoundInPreviousRead)
					{
						FrmMessageBox z = new FrmMessageBox(LogView.Common.Language.Language.Default.ThereIsNoDataInTheLogger);
						z.ShowDialog();
					}
				}
			}
		}
		private void ReadInfoRegister(ushort RegisterId, string RegisterName1, List<InfoLogDataSet.RegisterRow> rowArray, ushort fromInfo, ushort numberOfInfos)
		{
			byte dataSetUnit = 0;
			string errorMessage = "";
			List<double> theData = new List<double>();
            bool flag;
            // The comparison is case-insensitive; these registers are read from the gateway, all
            // others from the meter, over the same index range as the dates.
            if (RegisterName1.ToLower().StartsWith("gateway"))
            {
                flag = clsMain.GetHistInfoData(clsMain.enumDestinationAddress.Gateway, RegisterId, fromInfo, (byte)numberOfInfos, theData, out dataSetUnit, out errorMessage);
            }
            else
            {
                flag = clsMain.GetHistInfoData(clsMain.enumDestinationAddress.Meter, RegisterId, fromInfo, (byte)numberOfInfos, theData, out dataSetUnit, out errorMessage);
            }

			if (flag)
			{
				if (theData.Count > 0)
				{
					lock (this.registerTempLock)
					{
						// The last unit read for a register overwrites its entry in the one
						// RegisterUnit row; UpdateUnits turns it into a header suffix.
						this.m_ILDS.RegisterUnit[0][RegisterName1] = dataSetUnit;
					}
					for (byte i = 0; i < theData.Count; i++)
					{
						lock (this.registerTempLock)
						{
							// Values map to rows by position, so value i belongs to info fromInfo
							// + i, matching the dated rows created for that block.
							rowArray[(int)i][RegisterName1] = theData[(int)i];
						}
					}
				}
			}
			else
			{
				// ReadSetOfInfos and ReadData check this flag to stop reading and report the lost
				// connection.
				this.bConnectionLost = true;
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
            clsCommon.SaveData(this.m_ILDS, clsMain.DataDir, this.btnSave, this.m_ILDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog");
        }
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // On a successful load the headers are rebuilt from the loaded units, the Info columns
            // are converted again and the grid is rebound to the loaded tables.
            if (clsCommon.LoadData(this.ucData, this.m_ILDS, clsMain.DataDir, this.btnSave, this.m_ILDS.Register.Rows.Count, clsMain.MeterNameShort + " " + LogView.Common.Language.Language.Default.InfoLog, clsMain.MeterNameShort + "InfoLog"))
            {
                this.Progress = 0;
                this.UpdateUnits();
                this.UpdateLanguage();
                // update UI
                UpdateUCData();
            }
        }

		private void UpdateLanguage()
		{
			// Runs the same clsUtils conversions as UpdateData; a row that fails to convert keeps
			// its value.
			foreach (InfoLogDataSet.RegisterRow r in this.m_ILDS.Register)
			{
				try
				{
					r.Info = clsUtils.MAG8000Info(r.Info);
					r.GatewayInfo = clsUtils.READyGatewayInfo(r.GatewayInfo);
				}
				catch
				{
				}
			}
		}
	}
}
