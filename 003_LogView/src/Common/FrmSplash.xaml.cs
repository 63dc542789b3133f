using System.Windows;

namespace LogView.Common
{
    /// <summary>
    /// Start-up window shown while the meter families load; StartUpProgressValue runs 0..100.
    /// </summary>
    public partial class FrmSplash : Window
    {
        public FrmSplash()
        {
            InitializeComponent();
            txtStarting.Text = LogView.Common.Language.Language.Default.Starting;
        }

        public int StartUpProgressValue
        {
            get { return (int)progressBar.Value; }
            set { progressBar.Value = value; }
        }
    }
}
