/*
 * Provides a top menu of two buttons, Meter and Settings, that act as exclusive tabs. Clicking the
 * button that is not highlighted highlights it, clears the other, reloads both icons and raises
 * the matching event; clicking the highlighted one does nothing. Each icon is chosen from its
 * button's Highlight state, and ClearButtons lets the host un-highlight both when it shows another
 * view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LogView
{
    /// <summary>
    /// Interaction logic for UCTopControl.xaml
    /// </summary>
    public partial class UCTopControl : UserControl
    {
        #region Init
        public UCTopControl()
        {
            InitializeComponent();
            // Labels come from the current language strings.
            LocalizeMe();
            // Both buttons start with their default icons.
            ChangeButtonImages();
        }

        //------------------------------------------------
        public void LocalizeMe()
        {
            btnMeter.Content = Common.Language.Language.Default.Meter;
            btnSettings.Content = Common.Language.Language.Default.Settings;
        }
        #endregion

        #region Handlers
        //------------------------------------------------
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Ignored when already highlighted, so repeated clicks raise no event.
            if (!btnSettings.Highlight)
            {
                btnSettings.Highlight = true;
                btnMeter.Highlight = false;
                ChangeButtonImages();
                // Null when no handler is attached.
                if (btnSetttings_ClickEvent != null)
                    btnSetttings_ClickEvent();
            }
        }

        //------------------------------------------------
        private void btnMeter_Click(object sender, RoutedEventArgs e)
        {
            if (!btnMeter.Highlight)
            {
                btnMeter.Highlight = true;
                btnSettings.Highlight = false;
                ChangeButtonImages();
                if (btnMeter_ClickEvent != null)
                    btnMeter_ClickEvent();
            }
        }

        //------------------------------------------------
        private void ChangeButtonImages()
        {
            // Base paths; ChangeSource appends the state suffix.
            ChangeSource(btnMeter, "Images/IcnDashboard");
            ChangeSource(btnSettings, "Images/IcnSystem");
        }

        //------------------------------------------------
        private void ChangeSource(Templates.MenuButton menuButton, string uriPath)
        {
            BitmapImage buttonImg = new BitmapImage();
            buttonImg.BeginInit();
            // Example: a highlighted btnMeter loads "Images/IcnDashboardActive.png"; otherwise it
            // loads "Images/IcnDashboardDefault.png".
            if (menuButton.Highlight)
                buttonImg.UriSource = new Uri(uriPath + "Active.png", UriKind.RelativeOrAbsolute);
            else
                buttonImg.UriSource = new Uri(uriPath + "Default.png", UriKind.RelativeOrAbsolute);
            // UriSource must be set between BeginInit and EndInit for the image to load it.
            buttonImg.EndInit();
            menuButton.Source = buttonImg;
        }

        //------------------------------------------------
        public void ClearButtons()
        {
            // Both are off, so the next click on either button raises its event.
            btnMeter.Highlight = false;
            btnSettings.Highlight = false;
            ChangeButtonImages();
        }

        //------------------------------------------------
        public delegate void dClickEvent();
        /// <summary>
        /// Raised after the highlight and the icons have changed.
        /// </summary>
        public event dClickEvent btnSetttings_ClickEvent;
        public event dClickEvent btnMeter_ClickEvent;
        #endregion
    }
}
