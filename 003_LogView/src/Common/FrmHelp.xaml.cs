/*
 * Switches the panel next to a list of three localized entries: the first entry shows a contact
 * view, the second shows the shared output view, and the third opens the manual externally.
 * LocalizeMe runs after InitializeComponent and again whenever labels must follow a language
 * change. It rebuilds the entries and reselects the first one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;

namespace LogView.Common
{
    /// <summary>
    /// Interaction logic for FrmHelp.xaml
    /// </summary>
    public partial class FrmHelp : UserControl
    {
        private FrmContact ucFrmContact;
        private List<clsTab> tabDataSource = null;

        public FrmHelp()
        {
            InitializeComponent();
            LocalizeMe();
        }

        public void LocalizeMe()
        {
            Headline.Content = LogView.Common.Language.Language.Default.Help;

            // Dropping the cached list makes TabDataSource rebuild the entries with the current
            // language strings. Otherwise the old labels would remain.
            tabDataSource = null;
            lstHelp.ItemsSource = TabDataSource;
            // Setting index 0 raises SelectionChanged, so the contact view appears at once.
            lstHelp.SelectedIndex = 0;
        }


        private List<clsTab> TabDataSource
        {
            get {
                if (tabDataSource == null)
                {
                    // The order of the Add calls must match switch cases 0 to 2 in
                    // lstHelp_SelectionChanged.
                    tabDataSource = new List<clsTab>();
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.Contact ));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.Output ));
                    tabDataSource.Add(new clsTab(LogView.Common.Language.Language.Default.UserManual ));
                }
                return tabDataSource;
            }
        }

        private void lstHelp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (lstHelp.SelectedIndex)
            {
                case 0:
                    btnContact_Click();
                    break;
                case 1:
                    btnOutput_Click();
                    break;
                case 2:
                    btnUserManual_Click();
                    break;
                // Index -1, set after the manual opens, lands here and empties the grid.
                default:
                    UserControlGrid.Children.Clear();
                    break;
            }
        }

        private void btnContact_Click()
        {
            // The contact view is created once and reused on later selections.
            if (ucFrmContact == null)
            {
                ucFrmContact = new FrmContact();
            }
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(ucFrmContact);
        }

        private void btnOutput_Click()
        {
            UserControlGrid.Children.Clear();
            UserControlGrid.Children.Add(FrmOutput.Instance());
        }

        private void btnUserManual_Click()
        {
            try
            {
                Process.Start("http://static.mideno.example/hardlink/metertool/tb/index.htm");
            }
            catch
            {
            }
            // Clearing the selection lets the manual entry be picked again. It re-enters the
            // handler through the default case.
            lstHelp.SelectedIndex = -1;
        }
    }
}
