using System.Windows;
using System.Windows.Markup;

namespace LogView
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        // Always run in Language
        static App()
        {
            // Runs before any element exists, so every element defaults to the saved language for
            // formatting.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement), new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(LogView.Properties.Settings.Default.Language)));
        }
    }
}
