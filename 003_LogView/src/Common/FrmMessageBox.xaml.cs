using System.Windows;

namespace LogView.Common
{
    /// <summary>
    /// The program's message box. ShowDialog returns true for OK or Yes, false for No or closing.
    /// </summary>
    public partial class FrmMessageBox : Window
    {
        public FrmMessageBox(string msg)
            : this(msg, "LogView PRIVITIA", MessageBoxButton.OK)
        {
        }

        public FrmMessageBox(string msg, string caption)
            : this(msg, caption, MessageBoxButton.OK)
        {
        }

        /// <summary>
        /// buttons: OK shows one button; YesNo (and the other choices) show Yes and No.
        /// </summary>
        public FrmMessageBox(string msg, string caption, MessageBoxButton buttons)
        {
            InitializeComponent();
            txtMessage.Text = msg;
            Title = caption;
            if (buttons == MessageBoxButton.OK)
            {
                btnYes.Content = LogView.Common.Language.Language.Default.OK;
                btnNo.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnYes.Content = LogView.Common.Language.Language.Default.Yes;
                btnNo.Content = LogView.Common.Language.Language.Default.No;
            }

            // The main window owns the box when it is created on the main window's thread;
            // reader threads show theirs centred on the screen.
            Application application = Application.Current;
            Window main = application != null && application.CheckAccess() ? application.MainWindow : null;
            if (main != null && main.IsVisible)
                Owner = main;
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
