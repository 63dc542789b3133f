namespace LogView.Common
{
    /// <summary>
    /// Combo box entry: Value is the selected value, Description the text shown.
    /// </summary>
    public class clsCmbItems
    {
        public clsCmbItems(string value, string description)
        {
            Value = value;
            Description = description;
        }

        public string Value { get; private set; }
        public string Description { get; private set; }
    }
}
