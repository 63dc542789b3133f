/*
 * Checks a typed set built on LogDataSet, where the nested DayLog declares only a Register table
 * and the test expects the RegisterUnit and RegisterInUse side tables and the SerialNo and
 * CustomerNo tables to come from the base. The set is filled, written to XML without a schema,
 * then read into a second instance that was given a stale serial and cleared. Only the saved
 * content may come back, and unwritten cells must read as typed defaults.
 */
using System;
using System.Data;
using System.IO;
using LogView.Common;
using Xunit;

namespace Tests.LogView
{
    // The shared typed-DataSet base of 003 (LogView.Common.LogDataSet, linked in as source, since
    // the WPF program itself cannot be referenced here), used the way clsCommon saves and loads a set.
    public class LogDataSetTests
    {
        class DayLog : LogDataSet
        {
            /// <summary>
            /// Register holds the table Init returns; the test reads the side tables' columns right
            /// after construction, so they must already match Register's columns by then.
            /// </summary>
            public DayLog() { Register = Init(new RegisterDataTable()); }
            public RegisterDataTable Register { get; }

            public class RegisterDataTable : LogTable<RegisterRow>
            {
                /// <summary>
                /// Columns are name/type pairs in this order, and the test checks positions 0 to 2
                /// of the side tables against it.
                /// </summary>
                public RegisterDataTable() : base("Register", b => new RegisterRow(b),
                    ("V1", typeof(decimal)), ("Flow1MaxDate", typeof(DateTime)), ("INFO", typeof(string))) { }
                public RegisterRow NewRegisterRow() => NewTypedRow();
                public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
            }

            public class RegisterRow : LogRow
            {
                internal RegisterRow(DataRowBuilder b) : base(b) { }
                /// <summary>
                /// INFO reads through GetText, and a fresh row is expected to give an empty string
                /// rather than DBNull.
                /// </summary>
                public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
            }
        }

        [Fact]
        public void SideTablesFollowTheMainTableAndASavedSetLoadsBackIntoAnotherInstance()
        {
            DayLog saved = new DayLog();
            Assert.Equal("", saved.SerialNo.GetSerialNo());
            Assert.Equal(new[] { "V1", "Flow1MaxDate", "INFO" },
                new[] { saved.RegisterUnit.Columns[0].ColumnName, saved.RegisterUnit.Columns[1].ColumnName, saved.RegisterInUse.Columns[2].ColumnName });

            // The serial is set twice, and after the round trip exactly one SerialNo row with the
            // second value is expected, so a second set replaces rather than adds.
            saved.SerialNo.SetSerialNo("67012345");
            saved.SerialNo.SetSerialNo("67012346");
            DayLog.RegisterUnitRow units = saved.RegisterUnit.NewRegisterUnitRow();
            saved.RegisterUnit.AddRegisterUnitRow(units);
            // Cells are written after their rows are added, and the byte type of this unit value
            // must survive the XML round trip.
            units["V1"] = (byte)0x28;
            DayLog.RegisterInUseRow inUse = saved.RegisterInUse.NewRegisterInUseRow();
            saved.RegisterInUse.AddRegisterInUseRow(inUse);
            inUse["V1"] = true;
            DayLog.RegisterRow row = saved.Register.NewRegisterRow();
            row.Date = new DateTime(2026, 12, 13);
            row["V1"] = 12345.67m;
            saved.Register.AddRegisterRow(row);
            Assert.Equal("", row.INFO);

            string file = Path.GetTempFileName();
            try
            {
                saved.WriteXml(file, XmlWriteMode.IgnoreSchema);
                DayLog loaded = new DayLog();
                // A stale serial followed by Clear shows that ReadXml starts from an emptied set,
                // so "old" must not remain next to the saved serial.
                loaded.SerialNo.SetSerialNo("old");
                loaded.Clear();
                loaded.ReadXml(file, XmlReadMode.IgnoreSchema);

                Assert.Equal(1, loaded.SerialNo.Count);
                Assert.Equal("67012346", loaded.SerialNo.GetSerialNo());
                Assert.Equal("", loaded.CustomerNo.GetCustomerNo());
                Assert.Equal((byte)0x28, loaded.RegisterUnit[0]["V1"]);
                Assert.Equal(true, loaded.RegisterInUse[0]["V1"]);
                // INFO was never set in RegisterInUse, yet it is expected to read false, so that
                // table's cells default to false.
                Assert.Equal(false, loaded.RegisterInUse[0]["INFO"]);
                Assert.Equal(1, loaded.Register.Count);
                Assert.Equal(12345.67m, loaded.Register[0]["V1"]);
                Assert.Equal(new DateTime(2026, 12, 13), loaded.Register[0].Date);
                // Flow1MaxDate was never written, so it must stay null instead of taking a default
                // date.
                Assert.True(loaded.Register[0].IsNull("Flow1MaxDate"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
