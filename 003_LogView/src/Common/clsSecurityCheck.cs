namespace LogView.Common
{
    /// <summary>
    /// Watches the letters typed in the main window for the service word: typing MIDENOUSB makes
    /// the program offer the Mideno USB driver again at its next start.
    /// </summary>
    public static class clsSecurityCheck
    {
        const string ServiceWord = "MIDENOUSB";

        // the letters typed so far that match the start of the service word
        static string typed = "";

        public static void KeyPress(char key)
        {
            key = char.ToUpper(key);
            typed += key;
            while (typed.Length > 0 && !ServiceWord.StartsWith(typed))
                typed = typed.Substring(1);

            if (typed == ServiceWord)
            {
                typed = "";
                Properties.Settings.Default.FirstRun = true;
                Properties.Settings.Default.Save();
                new FrmMessageBox(LogView.Common.Language.Language.Default.UsbDriverOfferedAtNextStart).ShowDialog();
            }
        }
    }
}
