using System.Windows.Controls;

namespace LogView.Templates
{
    /// <summary>
    /// Button with an arrow icon before its text (Content).
    /// </summary>
    public partial class ButtonIconText3 : Button
    {
        public ButtonIconText3()
        {
            InitializeComponent();
        }
    }
}
