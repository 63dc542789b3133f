namespace LogView.MC302
{
    // Language.Default in this view means the program's texts, not FrameworkElement.Language
    // (see LogView.Common.Language.LanguageName).
    partial class FrmSelectTask
    {
        private static new readonly LogView.Common.Language.LanguageName Language = LogView.Common.Language.LanguageName.Instance;
    }
}
