/*
 * Defines the typed data set for the MC603 interval log. The constructor builds one table named
 * Register and registers it through the base Init. Rows are created and added only through the
 * table's typed helpers.
 */
using System.Data;
using LogView.Common;

namespace LogView.MC603
{
  /// <summary>
  /// Interval log: one row per reading of the current registers.
  /// </summary>
  public class LiveLogDataSet : LogDataSet
  {
    public LiveLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      /// <summary>
      /// The lambda is the factory the base table uses to build rows, so every row in this table is
      /// a RegisterRow. The 28 columns, E1 through Hour, are all decimal.
      /// </summary>
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("E1", typeof(decimal)), ("E2", typeof(decimal)), ("E3", typeof(decimal)), ("E4", typeof(decimal)), ("E5", typeof(decimal)), ("E6", typeof(decimal)), ("E7", typeof(decimal)), ("E8", typeof(decimal)), ("E9", typeof(decimal)), ("TA2", typeof(decimal)), ("TA3", typeof(decimal)), ("V1", typeof(decimal)), ("V2", typeof(decimal)), ("VA", typeof(decimal)), ("VB", typeof(decimal)), ("M1", typeof(decimal)), ("M2", typeof(decimal)), ("T1", typeof(decimal)), ("T2", typeof(decimal)), ("T3", typeof(decimal)), ("T4", typeof(decimal)), ("T1_T2", typeof(decimal)), ("P1", typeof(decimal)), ("P2", typeof(decimal)), ("FLOW1", typeof(decimal)), ("FLOW2", typeof(decimal)), ("EFFECT1", typeof(decimal)), ("Hour", typeof(decimal))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      /// <summary>
      /// Internal, so code outside the assembly cannot build rows directly and gets them through
      /// NewRegisterRow.
      /// </summary>
      internal RegisterRow(DataRowBuilder b) : base(b) { }
    }
  }
}
