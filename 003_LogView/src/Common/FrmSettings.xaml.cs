using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LogView.Common
{
    /// <summary>
    /// The settings page: the optical head's COM port (FrmComPort) and the program's language.
    /// </summary>
    public partial class FrmSettings : UserControl
    {
        bool filling = false;

        public FrmSettings()
        {
            InitializeComponent();
            LocalizeMe();
            FillLanguages();
            Loaded += (s, e) => txtComPort.Text = Properties.Settings.Default.AutodetectCOMPort;
        }

        public void LocalizeMe()
        {
            Headline.Content = LogView.Common.Language.Language.Default.Settings;
            lblComPort.Content = LogView.Common.Language.Language.Default.COMportForAutodetection;
            btnComPortSettings.Content = LogView.Common.Language.Language.Default.ComPortSettings;
            lblLanguage.Content = LogView.Common.Language.Language.Default.ProgramLanguage;
        }

        //------------------------------------------------
        // English, plus one culture per text file Language\<Xx>.txt in the start-up folder.
        void FillLanguages()
        {
            List<CultureInfo> cultures = new List<CultureInfo> { new CultureInfo("en-GB") };
            string folder = Path.Combine(System.Windows.Forms.Application.StartupPath, "Language");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.txt"))
                {
                    try
                    {
                        CultureInfo culture = CultureInfo.CreateSpecificCulture(Path.GetFileNameWithoutExtension(file).ToLower());
                        if (culture.Name.Length == 5 && !cultures.Any(c => c.Name == culture.Name))
                            cultures.Add(culture);
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
            }

            filling = true;
            cmbLanguage.ItemsSource = cultures;
            cmbLanguage.SelectedItem = cultures.FirstOrDefault(c => c.Name == Properties.Settings.Default.Language)
                ?? cultures.FirstOrDefault(c => c.TwoLetterISOLanguageName == Properties.Settings.Default.Language.Substring(0, 2));
            filling = false;
        }

        //------------------------------------------------
        private void btnComPortSettings_Click(object sender, RoutedEventArgs e)
        {
            FrmComPort frmComPort = new FrmComPort();
            frmComPort.Owner = Window.GetWindow(this);
            frmComPort.ShowDialog();
            txtComPort.Text = Properties.Settings.Default.AutodetectCOMPort;
        }

        // A new language is stored, its texts loaded, and the program restarted, since every
        // view takes its texts when it is built.
        private void cmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CultureInfo culture = cmbLanguage.SelectedItem as CultureInfo;
            if (filling || culture == null || culture.Name == Properties.Settings.Default.Language)
                return;

            Properties.Settings.Default.Language = culture.Name;
            Properties.Settings.Default.Save();
            // "de-DE" -> "De", as MainWindow does
            clsChangeLanguage.UpdateLanguage(culture.Name.Substring(0, 1).ToUpper() + culture.Name.Substring(1, 1).ToLower());

            new FrmMessageBox(LogView.Common.Language.Language.Default.RestartToChangeLanguage).ShowDialog();
            MainWindow.Restart();
        }
    }
}
