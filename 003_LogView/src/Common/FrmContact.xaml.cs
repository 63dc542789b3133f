/*
 * Contact panel whose labels are localized at construction. Clicking the mail, homepage or
 * registration label opens its target through Process.Start, which hands the mailto or web address
 * to the shell's default handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LogView.Common
{
    /// <summary>
    /// Interaction logic for FrmContact.xaml
    /// </summary>
    public partial class FrmContact : UserControl
    {
        public FrmContact()
        {
            InitializeComponent();
            LocalizeMe();
        }

        #region Locale

        public  void LocalizeMe()
        {
            Headline.Content = LogView.Common.Language.Language.Default.Contact;
            // The label text combines the localized caption with a fixed address.
            lblMailTo.Content = LogView.Common.Language.Language.Default.Mail + ": LogView@vendor.example";
            lblHomepage.Content = LogView.Common.Language.Language.Default.Web + ": www.vendor.example";
            lblRegistration.Content = LogView.Common.Language.Language.Default.LogViewPRIVITIARegistration;
        }
        #endregion
        private void lblMailTo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A failure to start the mail or web handler is ignored, so the click simply does
            // nothing.
            try
            {
              System.Diagnostics.Process.Start("MailTo: LogView@vendor.example");
            }
            catch
            { }
        }
        private void lblHomepage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
               System.Diagnostics.Process.Start("http://www.vendor.example");
            }
            catch
            { }
        }

        private void lblRegistration_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the registration page in the default browser through the shell.
            System.Diagnostics.Process.Start("http://downloads.vendor.example/metertool/downloads/gb/index.php");
        }
    }
}
