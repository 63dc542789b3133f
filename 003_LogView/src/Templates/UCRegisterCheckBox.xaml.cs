using System.Windows.Controls;

namespace LogView.Templates
{
    /// <summary>
    /// One register of a logger's register panel: a check box with its caption, plus the register's
    /// column name, meter register id, kind and column number in the log table.
    /// </summary>
    public partial class UCRegisterCheckBox : UserControl
    {
        /// <summary>
        /// Value: a number; Date: a YYMMDD date register (e.g. the date of an extreme).
        /// </summary>
        public enum ERegisterType { Value, Date }

        public UCRegisterCheckBox()
        {
            InitializeComponent();
        }

        public string Caption
        {
            get { return chkRegister.Content as string; }
            set { chkRegister.Content = value; }
        }

        public bool Checked
        {
            get { return chkRegister.IsChecked == true; }
            set { chkRegister.IsChecked = value; }
        }

        /// <summary>
        /// Column name in the Register, RegisterUnit and RegisterInUse tables.
        /// </summary>
        public string RegisterName1 { get; set; }

        /// <summary>
        /// Register id on the meter.
        /// </summary>
        public int RegisterId { get; set; }

        public ERegisterType RegisterType { get; set; }

        /// <summary>
        /// Index of the register's column in the log table and its header list (0 = Id, 1 = Date).
        /// </summary>
        public int ColumnNumber { get; set; }
    }
}
