/*
 * Hosts the meter page as one shared instance. It opens on the connect view, and SelectNewWindow
 * swaps MeterGrid's content for the connect view, the offline picker, or a fresh task view that
 * NewMeterView builds for one meter variant. In offline mode the list offers every variant except
 * the two page states, and Load or a double-click opens the chosen one. Connect new meter returns
 * to the connect view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LogView.Common
{
    /// <summary>
    /// The "meter" page: first the connect view, then the view of the connected meter's family
    /// (or, in offline mode, of the meter the user picks).
    /// </summary>
    public partial class FrmMeter : UserControl
    {
        /// <summary>
        /// ConnectToMeter and OfflineMode, then one value per meter variant.
        /// </summary>
        public enum enumWindow
        {
            /// <summary>
            /// ConnectToMeter and OfflineMode are page states and are left out of the offline list;
            /// every other value appears there in declaration order, has a case in NewMeterView,
            /// and is the target of FrmMeterType's type-code table.
            /// </summary>
            ConnectToMeter,
            OfflineMode,
            // MULTICAL 21 / flowIQ 2100 family
            flowIQ2100,
            flowIQ2100Encoded,
            flowIQ2101,
            flowIQ2101WiredMBus,
            flowIQ2102,
            flowIQ2103,
            flowIQ3100,
            flowIQ3100WiredMBus,
            flowIQ3101,
            flowIQ3101Encoded,
            MC21,
            MC302,
            MC402,
            MC601,
            MC601plus,
            MC62,
            MC602,
            SVM,
            MC6L2,
            MC6M2,
            MC603,
            MC801,
            PressureSensor,
            READyGateway,
            flowIQ2250,
            flowIQ3250
        }

        /// <summary>
        /// Created on the first call and reused afterwards, so the page and its connect view keep
        /// their state between uses; as a UserControl it must be created on the UI thread.
        /// </summary>
        static FrmMeter instance = null;

        public static FrmMeter Instance()
        {
            if (instance == null)
                instance = new FrmMeter();
            return instance;
        }

        /// <summary>
        /// The connect view is created once and added back each time it is selected.
        /// </summary>
        FrmConnectToMeter ucFrmConnectToMeter = null;

        FrmMeter()
        {
            InitializeComponent();
            LocalizeMe();
            // Fills the offline picker from the enum, leaving out the two page states.
            lstMeter.ItemsSource = Enum.GetValues(typeof(enumWindow)).Cast<enumWindow>()
                .Where(w => w != enumWindow.ConnectToMeter && w != enumWindow.OfflineMode).ToList();
            SelectNewWindow(enumWindow.ConnectToMeter);
        }

        public void LocalizeMe()
        {
            lblOfflineMode.Content = LogView.Common.Language.Language.Default.OfflineMode;
            lblSelectMeter.Content = LogView.Common.Language.Language.Default.SelectMeter;
            btnOpen.Content = LogView.Common.Language.Language.Default.Load;
            btnConnectNewMeter.Content = LogView.Common.Language.Language.Default.ConnectNewMeter;
        }

        //------------------------------------------------
        /// <summary>
        /// Replaces the page's content with the view for window.
        /// </summary>
        public void SelectNewWindow(enumWindow window)
        {
            // Every switch first hides the offline panel and empties the grid; a meter view is
            // discarded and built anew on each selection, while the connect view is reused.
            OfflinePanel.Visibility = Visibility.Collapsed;
            MeterGrid.Children.Clear();
            switch (window)
            {
                case enumWindow.ConnectToMeter:
                    if (ucFrmConnectToMeter == null)
                        ucFrmConnectToMeter = new FrmConnectToMeter();
                    MeterGrid.Children.Add(ucFrmConnectToMeter);
                    break;
                case enumWindow.OfflineMode:
                    // Offline mode leaves the grid empty, marks the details view as offline and
                    // clears the selection, so Load does nothing until the user picks a meter.
                    FrmMeterType.Instance().SetOfflineMode();
                    lstMeter.SelectedIndex = -1;
                    OfflinePanel.Visibility = Visibility.Visible;
                    break;
                default:
                    MeterGrid.Children.Add(NewMeterView(window));
                    break;
            }
        }

        // The family's select task for a meter value.
        static UIElement NewMeterView(enumWindow window)
        {
            // Several values share one family view that takes a type argument. A new enum value
            // needs a case here, or selecting it throws ArgumentOutOfRangeException; the two page
            // states would throw too, but SelectNewWindow handles them before reaching this
            // method.
            switch (window)
            {
                case enumWindow.flowIQ2100: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ2100);
                case enumWindow.flowIQ2100Encoded: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ2100Encoded);
                case enumWindow.flowIQ2101: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ2101);
                case enumWindow.flowIQ2101WiredMBus: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ2101WiredMBus);
                case enumWindow.flowIQ2102: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ2102);
                case enumWindow.flowIQ2103: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ2103);
                case enumWindow.flowIQ3100: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ3100);
                case enumWindow.flowIQ3100WiredMBus: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ3100WiredMBus);
                case enumWindow.flowIQ3101: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ3101);
                case enumWindow.flowIQ3101Encoded: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.flowIQ3101Encoded);
                case enumWindow.MC21: return new MC21.FrmSelectTask(MC21.FrmSelectTask.MC21MeterType.MC21);
                case enumWindow.MC302: return new MC302.FrmSelectTask();
                case enumWindow.MC402: return new MC402.FrmSelectTask();
                case enumWindow.MC601: return new MC601.FrmSelectTask(MC601.FrmSelectTask.MC601MeterType.MC601);
                case enumWindow.MC601plus: return new MC601.FrmSelectTask(MC601.FrmSelectTask.MC601MeterType.MC601plus);
                case enumWindow.MC62: return new MC602.FrmSelectTask(MC602.FrmSelectTask.MC602MeterType.MC62);
                case enumWindow.MC602: return new MC602.FrmSelectTask(MC602.FrmSelectTask.MC602MeterType.MC602);
                case enumWindow.SVM: return new MC602.FrmSelectTask(MC602.FrmSelectTask.MC602MeterType.SVM);
                case enumWindow.MC6L2: return new MC602.FrmSelectTask(MC602.FrmSelectTask.MC602MeterType.MC6L2);
                case enumWindow.MC6M2: return new MC602.FrmSelectTask(MC602.FrmSelectTask.MC602MeterType.MC6M2);
                case enumWindow.MC603: return new MC603.FrmSelectTask();
                case enumWindow.MC801: return new MC801.FrmSelectTask();
                case enumWindow.PressureSensor: return new PressureSensor.FrmSelectTask();
                case enumWindow.READyGateway: return new READyGateway.FrmSelectTask();
                case enumWindow.flowIQ2250: return new flowIQx2xx.FrmSelectTask(flowIQx2xx.FrmSelectTask.flowIQx2xxMeterType.flowIQ2250);
                case enumWindow.flowIQ3250: return new flowIQx2xx.FrmSelectTask(flowIQx2xx.FrmSelectTask.flowIQx2xxMeterType.flowIQ3250);
                default: throw new ArgumentOutOfRangeException("window", window, null);
            }
        }

        //------------------------------------------------
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the pattern fails and nothing opens.
            if (lstMeter.SelectedItem is enumWindow window)
                SelectNewWindow(window);
        }

        private void lstMeter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click acts like Load, so it opens the selected meter or does nothing when
            // no item is selected.
            btnOpen_Click(sender, e);
        }

        private void btnConnectNewMeter_Click(object sender, RoutedEventArgs e)
        {
            SelectNewWindow(enumWindow.ConnectToMeter);
        }
    }
}
