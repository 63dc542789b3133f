namespace LogView.Common
{
    /// <summary>
    /// One entry of a select task's list of tasks; the list shows ToString, the caption.
    /// </summary>
    public class clsTab
    {
        public clsTab(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; private set; }

        public override string ToString()
        {
            return Caption;
        }
    }
}
