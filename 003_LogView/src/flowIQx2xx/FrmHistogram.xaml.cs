/*
 * Reads a meter's histogram and shows it in the ucData control. Each bin spans a pair of flow
 * limits and holds a volume value. Read starts a background thread that fills a new
 * HistogramDataSet and sets blnFinishedReading. A half-second DispatcherTimer on the UI thread
 * polls that flag, then applies units, rebinds ucData and restores the buttons. Save and Load pass
 * the dataset to shared helpers. Reset clears the meter's histogram and then reads it again, and
 * Load refreshes units and display when it succeeds.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using LogView.Common;
using LogView.Templates;
using Language = LogView.Common.Language;
#endregion

namespace LogView.flowIQx2xx
{
    /// <summary>
    /// Interaction logic for FrmHistogram.xaml
    /// </summary>
    public partial class FrmHistogram : UserControl
    {
        #region FrmHistogram.xaml.cs fields
        /// <summary>
        /// Replaced by InitializeData and, on a successful read, by the background thread. The UI
        /// reads it only after the timer sees the finished flag.
        /// </summary>
        HistogramDataSet m_HistDS = new HistogramDataSet();   // DataSet for HistogramRead
        // List of headers that will show units in brackets
        List<string> headerListWithUnits = new List<string>();
        // List of strings for headers that will be updated with units
        List<string> headerList = new List<string>();
        // In timer tick event for the dispatchers
        DispatcherTimer updateTimer = null;
        // For reading on background thread
        Thread backgroundThread = null;
        // Make sure all data has been read
        bool blnFinishedReading = false;
        // Unit for flow
        string flowUnit = "";
        // Unit for volume
        string volumeUnit = "";
        #endregion

        #region FrmHistogram.xaml.cs Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public FrmHistogram()
        {
            InitializeComponent();
            // The reading indicator stays hidden until btnRead_Click starts a background read, and
            // updateTimer_Tick hides it again.
            imgReading.Visibility = Visibility.Hidden;
            LocalizeMe();
        }
        #endregion

        #region FrmHistogram.xaml.cs Localization

        /// <summary>
        /// Set localized strings at runtime
        /// </summary>
        public void LocalizeMe()
        {
            // Buttons
            btnRead.Content = LogView.Common.Language.Language.Default.Read;
            btnSave.Content = LogView.Common.Language.Language.Default.Save_;
            btnLoad.Content = LogView.Common.Language.Language.Default.Load;
            btnReset.Content = LogView.Common.Language.Language.Default.Reset_;

            //comlumn headers
            headerList.Add("Id");
            // headerList keeps the plain localized titles, in the order Id, Minimum, Maximum,
            // Volume. UpdateUnits relies on indices 1 to 3 of this order.
            headerList.Add(LogView.Common.Language.Language.Default.Minimum);
            headerList.Add(LogView.Common.Language.Language.Default.Maximum);
            headerList.Add(LogView.Common.Language.Language.Default.Volume);

            //Header with Unit
            foreach (string h in headerList) {
                // A separate copy, so UpdateUnits can overwrite entries with unit suffixes while
                // headerList keeps the plain text to append to.
                headerListWithUnits.Add(h);
            }
        }
        #endregion

        #region FrmHistogram.xaml.cs Events

        /// <summary>
        /// Handles button click from read button
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Loop variables
            blnFinishedReading = false;

            // Prompt user if meter data exists
            if (btnSave.IsEnabled) {
                // An enabled Save button is taken to mean data is on screen. It is disabled first
                // so the prompt is not shown again while a read is under way.
                btnSave.IsEnabled = false;
                FrmMessageBox MessageBox = new FrmMessageBox(
                    LogView.Common.Language.Language.Default.DoYouWishToSaveTheData + "\r\n" +
                    LogView.Common.Language.Language.Default.BeforeYouLoadANewSetOfData,
                    LogView.Common.Language.Language.Default.SaveData, MessageBoxButton.YesNo);
                if (MessageBox.ShowDialog() == true) {
                    // Saves the current dataset before InitializeData replaces it further down.
                    btnSave_Click(null, null);
                }
            }

            if (updateTimer == null) {
                // Check every half second
                updateTimer = new DispatcherTimer();
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                // 5 * 10,000,000 / 10 = 5,000,000 ticks, that is 0.5 seconds. The timer is created
                // once and reused on later reads.
                updateTimer.Interval = new TimeSpan(5 * TimeSpan.TicksPerSecond / 10);
            }
            updateTimer.Start();
            Cursor = Cursors.Wait;

            // Initialize screen and meter vars
            InitializeData();

            // Update data
            UpdateUCData();

            // A new thread starts only if none has run yet or the last one has stopped. Otherwise
            // the running read keeps going, and the restarted timer waits for its finished flag.
            if (backgroundThread == null || backgroundThread.ThreadState == ThreadState.Stopped) {
                imgReading.Visibility = Visibility.Visible;
                backgroundThread = new Thread(this.ReadData);
                // STA apartment, since ReadData may create and show an FrmMessageBox window from
                // this thread.
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Fires when the dispatchers interval has passed. Take care of finishing up after reading the
        /// data, including hiding pleaseWait image and restoring previous button and cursor states.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread, so it is the safe point to touch controls after ReadData,
            // which only sets the flag. The flag is cleared and the timer stopped so the finish
            // steps run once per read.
            if (blnFinishedReading) {
                // Update units
                UpdateUnits();
                UpdateUCData();
                blnFinishedReading = false;

                // Stop timer
                updateTimer.Stop();
                btnRead.IsEnabled = true;
                imgReading.Visibility = Visibility.Hidden;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Initialize data
        /// </summary>
        private void InitializeData()
        {
            // Initialize variables
            m_HistDS = new HistogramDataSet();
            // Adds one empty header row so the HistogramData lookups in UpdateUCData have a row to
            // read before the meter data arrives.
            HistogramDataSet.HistogramDataRow theDataRow = m_HistDS.HistogramData.NewHistogramDataRow();
            m_HistDS.HistogramData.AddHistogramDataRow(theDataRow);

            // Disable read button until all data has been read
            btnRead.IsEnabled = false;
        }

        /// <summary>
        /// Update UCData with latest data
        /// </summary>
        private void UpdateUCData()
        {
            // The Register table supplies one grid and chart row per histogram bin.
            ucData.ItemsSource = m_HistDS.Register.AsDataView();
            ucData.SerialNo = m_HistDS.HistogramData.GetSerialNo();
            ucData.StartTime = m_HistDS.HistogramData.GetStartTime();
            ucData.LastUpdateTime = m_HistDS.HistogramData.GetLastUpdateTime();
            ucData.XAxisLabel = LogView.Common.Language.Language.Default.Flow + " " + flowUnit;
            ucData.YAxisLabel = LogView.Common.Language.Language.Default.Volume + " " + volumeUnit;
            ucData.HeaderList = headerListWithUnits;
            // "d" is the .NET short date format specifier, used here for both date and date-time
            // display.
            ucData.DateStringFormat = "d";
            ucData.DateTimeStringFormat = "d";
            ucData.UpdateVisibilityAndHeaders();
        }

        /// <summary>
        /// Read units
        /// </summary>
        private void UpdateUnits()
        {
            // Units come from the first HistogramData row. With no rows, the previous units and
            // headers are kept.
            if (m_HistDS.HistogramData != null && m_HistDS.HistogramData.Count > 0) {
                flowUnit = clsUtils.UnitsForRegisters2(m_HistDS.HistogramData[0].LimitUnit);
                volumeUnit = clsUtils.UnitsForRegisters2(m_HistDS.HistogramData[0].ValueUnit);
                // Minimum and Maximum are flow limits, so both take the flow unit. Volume takes
                // the value unit, and Id gets none.
                headerListWithUnits[1] = headerList[1] + " " + flowUnit;
                headerListWithUnits[2] = headerList[2] + " " + flowUnit;
                headerListWithUnits[3] = headerList[3] + " " + volumeUnit;
            }
        }

        /// <summary>
        /// Read data from meter
        /// </summary>
        private void ReadData()
        {
            //local vars
            byte typeCode = 0;
            byte regNoStrt = 0;
            DateTime dteStartTime = new DateTime();
            DateTime dteEndTime = new DateTime();
            List<decimal> lValues = new List<decimal>();
            List<decimal> lLimits = new List<decimal>();
            byte bytLimitUnit = 0;
            byte bytLimitDecimals = 0;
            byte bytValueUnit = 0;
            byte bytValueDecimals = 0;
            string strErrorString, strDebugString;
            uint serialNo = 0;
            // Each meter call runs only if the previous one succeeded. strErrorString is then
            // shown in the error box.
            bool returnVar = clsMain.GetHistogramLimits(out typeCode, out regNoStrt, out lLimits, out bytLimitDecimals, out bytLimitUnit, out strErrorString, out strDebugString);
            if (returnVar) {
                returnVar = clsMain.GetHistogramValues(out typeCode, out regNoStrt, out dteStartTime, out dteEndTime, out lValues, out bytValueDecimals, out bytValueUnit, out strErrorString, out strDebugString);
            }
            if (returnVar) {
                returnVar = clsMain.ReadSerialNo(out serialNo);
            }
            if (returnVar) {
                // N limits bound N−1 bins. For example, 4 limits with 3 values give bins [l0,l1],
                // [l1,l2] and [l2,l3]. Any other count is treated as an error.
                if (lLimits.Count != lValues.Count + 1) {
                    returnVar = false;
                    strErrorString = "HistogramLimits and HistogramValues does not match";
                }
            }
            if (returnVar) {
                // Read into dataset
                m_HistDS = new HistogramDataSet();
                HistogramDataSet.HistogramDataRow theDataRow = m_HistDS.HistogramData.NewHistogramDataRow();
                theDataRow.SerialNo = serialNo.ToString();
                theDataRow.StartTime = dteStartTime;
                theDataRow.LastUpdateTime = dteEndTime;
                // The raw unit bytes are stored, and UpdateUnits converts them to text with
                // clsUtils.UnitsForRegisters2.
                theDataRow.LimitUnit = bytLimitUnit;
                theDataRow.ValueUnit = bytValueUnit;
                m_HistDS.HistogramData.AddHistogramDataRow(theDataRow);

                // Add data to dataset
                for (int i = 0; i < lValues.Count; i++) {
                    HistogramDataSet.RegisterRow theRow = m_HistDS.Register.NewRegisterRow();
                    theRow.HistogramLimitMin = lLimits[i];
                    // Bin i takes its lower bound from limit i and its upper bound from limit i+1.
                    theRow.HistogramLimitMax = lLimits[i + 1];
                    theRow.HistogramValue = lValues[i]; 
                    m_HistDS.Register.AddRegisterRow(theRow);
                }
            }
            if (!returnVar) {
                FrmMessageBox MessageBox = new FrmMessageBox(
                    LogView.Common.Language.Language.Default.Error + ":\r\n" + strErrorString);
                MessageBox.ShowDialog();
            }
            // Set on success and on failure alike, so the timer still re-enables the buttons and
            // hides the indicator.
            blnFinishedReading = true;
        }

        /// <summary>
        /// Save dataset as xml-file
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Passes the dataset, the data directory, the Save button, the bin count and two name
            // strings built from the meter's short name.
            clsCommon.SaveData(m_HistDS, clsMain.DataDir, this.btnSave, m_HistDS.Register.Rows.Count,
                (clsMain.MeterNameShort + " Histogram"), (clsMain.MeterNameShort + "Histogram"));
        }

        /// <summary>
        /// Open dataset from xml-file
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Units and display are refreshed only when LoadData returns true, so they are
            // recomputed from the HistogramData that is now present.
            if (clsCommon.LoadData(ucData, m_HistDS, clsMain.DataDir, this.btnSave, m_HistDS.Register.Rows.Count,
                (clsMain.MeterNameShort + " Histogram"), (clsMain.MeterNameShort + "Histogram"))) {
                    UpdateUnits();
                    UpdateUCData();
            }
        }

        /// <summary>
        /// Reset data in meter
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            string theError, theDebugString;
            // Clears the histogram stored in the meter itself, not only the dataset shown on
            // screen.
            bool theResult = clsMain.ClrHistogram(out theError, out theDebugString);
            if (!theResult)
            {
                FrmMessageBox MessageBox = new FrmMessageBox(LogView.Common.Language.Language.Default.Error + ":\r\n" + theError);
                MessageBox.ShowDialog();
            }
            else
            {
                // Disabling Save first makes btnRead_Click skip its save prompt. The following
                // read then shows the cleared histogram.
                btnSave.IsEnabled = false;
                btnRead_Click(null, null);
            }
        }
        #endregion
    }
}
