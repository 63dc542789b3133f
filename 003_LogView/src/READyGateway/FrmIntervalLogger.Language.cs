namespace LogView.READyGateway
{
    // Language.Default in this view means the program's texts, not FrameworkElement.Language
    // (see LogView.Common.Language.LanguageName).
    partial class FrmIntervalLogger
    {
        private static new readonly LogView.Common.Language.LanguageName Language = LogView.Common.Language.LanguageName.Instance;
    }
}
