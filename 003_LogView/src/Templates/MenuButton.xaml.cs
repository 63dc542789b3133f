/*
 * Declares the menu button's two dependency properties, Highlight and Source, with CLR wrappers
 * over GetValue and SetValue; the constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LogView.Templates
{
    /// <summary>
    /// Top menu button: an icon (Source) and a text (Content); Highlight marks the current view.
    /// </summary>
    public partial class MenuButton : Button
    {
        /// <summary>
        /// Defaults to false, so a button is not highlighted until set.
        /// </summary>
        public static readonly DependencyProperty HighlightProperty =
            DependencyProperty.Register("Highlight", typeof(bool), typeof(MenuButton), new PropertyMetadata(false));

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(MenuButton), new PropertyMetadata(null));

        public MenuButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wrappers only forward, because bindings, styles and triggers set the dependency
        /// property directly, skipping any logic added here.
        /// </summary>
        public bool Highlight
        {
            get { return (bool)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
