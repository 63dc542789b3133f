/*
 * Defines the typed data set for the MC302 configuration log: a Register table with the decimal
 * energy columns E1 and E3 and the text ConfigNo. Its row type has no typed accessors, so code
 * reaches every column by name.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC302
{
    /// <summary>
    /// Configuration log of FrmConfigurationLogger. ConfigNo is text: the dashed number joined from registers 153 and 168.
    /// </summary>
    public class ConfigurationLogDataSet : LogDataSet
    {
        public ConfigurationLogDataSet() { Register = Init(new RegisterDataTable()); }

        public RegisterDataTable Register { get; }

        public class RegisterDataTable : LogTable<RegisterRow>
        {
            public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                ("E1", typeof(decimal)), ("E3", typeof(decimal)), ("ConfigNo", typeof(string))) { }

            public RegisterRow NewRegisterRow() => NewTypedRow();
            public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
        }

        public class RegisterRow : LogRow
        {
            internal RegisterRow(DataRowBuilder b) : base(b) { }
        }
    }
}
