/*
 * User control with two choices. Connect asks FrmMeterType for the meter type and has the shared
 * FrmMeter instance switch to the matching window. Offline mode switches FrmMeter straight to its
 * offline window. Its labels are set from the language resource at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Ports;
using LogView.Templates;
namespace LogView.Common
{
    /// <summary>
    /// Interaction logic for FrmConnectToMeter.xaml
    /// </summary>
    public partial class FrmConnectToMeter : UserControl
    {
        public FrmConnectToMeter()
        {
            InitializeComponent();

            LocalizeMe();
        }

        #region Locale
        public void LocalizeMe()
        {
            lblConnectToMeter.Content = LogView.Common.Language.Language.Default.ConnectToMeter;
            lblPlaceOpticalEyeOnMeter.Content = LogView.Common.Language.Language.Default.PlaceOpticalEyeOnMeter;
            lblActivateCommunication.Content = LogView.Common.Language.Language.Default.ForMultical302And402;
            lblClickConnect.Content = LogView.Common.Language.Language.Default.ClickConnect;
            btnOfflineMode.Content = LogView.Common.Language.Language.Default.OfflineMode;
            btnConnect.Content = LogView.Common.Language.Language.Default.Connect;
        }
        #endregion

        #region Events
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the meter type lookup and the window switch, and is set back
            // to the arrow once both return.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            FrmMeter.enumWindow enumWindow = FrmMeterType.Instance().GetMeterType();

            FrmMeter.Instance().SelectNewWindow(enumWindow);


            this.Cursor = System.Windows.Input.Cursors.Arrow;

        }
        #endregion

        private void btnOfflineMode_Click(object sender, RoutedEventArgs e)
        {
            // Skips the meter type lookup entirely.
            FrmMeter.Instance().SelectNewWindow(FrmMeter.enumWindow.OfflineMode);
        }
    }
}
