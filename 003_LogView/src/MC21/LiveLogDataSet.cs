using System.Data;
using LogView.Common;

namespace LogView.MC21
{
    /// <summary>
    /// Interval log of FrmIntervalLogger, one row per reading. Columns after Id and Date in the form's header order (media before ambient).
    /// </summary>
    public class LiveLogDataSet : LogDataSet
    {
        public LiveLogDataSet() { Registers = Init(new RegistersDataTable()); }

        public RegistersDataTable Registers { get; }

        public class RegistersDataTable : LogTable<RegistersRow>
        {
            public RegistersDataTable() : base("Registers", b => new RegistersRow(b),
                ("V1", typeof(decimal)), ("V1R", typeof(decimal)), ("Flow1", typeof(decimal)),
                ("HourCounter", typeof(decimal)), ("INFO", typeof(string)), ("TempMediaInstant", typeof(decimal)),
                ("TempAmbientInstant", typeof(decimal))) { }

            public RegistersRow NewRegistersRow() => NewTypedRow();
            public void AddRegistersRow(RegistersRow row) => AddTypedRow(row);
        }

        public class RegistersRow : LogRow
        {
            internal RegistersRow(DataRowBuilder b) : base(b) { }

            public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
        }
    }
}
