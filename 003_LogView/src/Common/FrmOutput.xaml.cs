/*
 * Lists the files saved under the common application data folder, newest first, as paths relative
 * to that folder, and opens folders in the shell. One instance is kept, and each call to Instance
 * rebuilds the list, as the update button does. Double-clicking an entry opens the folder that
 * holds it, while the open-folder button opens the root folder. Errors from creating or opening a
 * folder are shown in a message box instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LogView.Common
{
    /// <summary>
    /// Help page "Output": the files the logger views saved (under %ProgramData%\Mideno\LogView,
    /// one folder per meter family), newest first; a double click opens a file's folder.
    /// </summary>
    public partial class FrmOutput : UserControl
    {
        /// <summary>
        /// The single shared view, created on the first call to Instance and reused after that.
        /// </summary>
        static FrmOutput instance = null;

        public static FrmOutput Instance()
        {
            if (instance == null)
                instance = new FrmOutput();
            // Refreshed on every call, so a reused view also shows files saved since it was last
            // shown.
            instance.UpdateFiles();
            return instance;
        }

        static readonly string OutputDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mideno", "LogView");

        FrmOutput()
        {
            InitializeComponent();
            Headline.Content = LogView.Common.Language.Language.Default.Output;
            txtFolder.Text = OutputDir;
            btnOpenFolder.Content = LogView.Common.Language.Language.Default.OpenFolder;
            btnUpdate.Content = LogView.Common.Language.Language.Default.Update_;
        }

        // The saved files, relative to OutputDir.
        void UpdateFiles()
        {
            // A missing folder gives an empty list. Cutting OutputDir.Length characters and
            // trimming the separator turns "...\LogView\MC603\a.xml" into "MC603\a.xml".
            lstFiles.ItemsSource = !Directory.Exists(OutputDir) ? new string[0] :
                new DirectoryInfo(OutputDir).GetFiles("*", SearchOption.AllDirectories)
                    .OrderByDescending(f => f.LastWriteTime)
                    .Select(f => f.FullName.Substring(OutputDir.Length).TrimStart(Path.DirectorySeparatorChar))
                    .ToList();
        }

        static void OpenFolder(string folder)
        {
            try
            {
                // Creates the folder if it is absent, so it can be opened even before anything has
                // been saved.
                Directory.CreateDirectory(folder);
                Process.Start(folder);
            }
            catch (Exception ex)
            {
                new FrmMessageBox(LogView.Common.Language.Language.Default.Error + ":\r\n" + ex.Message).ShowDialog();
            }
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            OpenFolder(OutputDir);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateFiles();
        }

        private void lstFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The relative entry is joined back to OutputDir, and its directory is opened rather
            // than the file.
            if (lstFiles.SelectedItem is string file)
                OpenFolder(Path.GetDirectoryName(Path.Combine(OutputDir, file)));
        }
    }
}
