using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LogView.Common
{
  /// <summary>
  /// Log of one standard logger. Its register columns are the logger's register ids as the meter
  /// reports them, so they are given at run time (Id, Date, then the registers in id order).
  /// </summary>
  public class StandardLogDataSet : LogDataSet
  {
    public StandardLogDataSet(IEnumerable<(string Name, Type Type)> columns) { Register = Init(new RegisterDataTable(columns.ToArray())); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      public RegisterDataTable((string Name, Type Type)[] columns) : base("Register", b => new RegisterRow(b), columns) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
    }
  }
}
