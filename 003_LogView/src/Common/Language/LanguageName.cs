namespace LogView.Common.Language
{
    /// <summary>
    /// Some views name the texts as Language.Default.X or Language.Language.Default.X. Inside a
    /// view the simple name Language means FrameworkElement.Language, so each such view declares a
    /// member Language of this type (its &lt;View&gt;.Language.cs), which leads to the texts.
    /// </summary>
    public sealed class LanguageName
    {
        public static readonly LanguageName Instance = new LanguageName();

        LanguageName()
        {
        }

        public LogView.Common.Language.Language Default
        {
            get { return LogView.Common.Language.Language.Default; }
        }

        public LanguageName Language
        {
            get { return this; }
        }
    }
}
