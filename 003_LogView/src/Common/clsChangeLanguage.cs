using System.IO;

namespace LogView.Common
{
    /// <summary>
    /// Switches the program's texts to another language.
    /// </summary>
    public static class clsChangeLanguage
    {
        /// <summary>
        /// language: two-letter code, e.g. "De". The texts come from Language\&lt;code&gt;.txt in the
        /// start-up folder ("Name=Text" lines); without such a file the texts are English.
        /// </summary>
        public static void UpdateLanguage(string language)
        {
            string source = Path.Combine(System.Windows.Forms.Application.StartupPath, "Language", language + ".txt");
            string current = Language.Language.CurrentFile;
            Directory.CreateDirectory(Path.GetDirectoryName(current));
            if (File.Exists(source))
                File.Copy(source, current, true);
            else if (File.Exists(current))
                File.Delete(current);
            Language.Language.Default.LoadTexts(current);
        }
    }
}
