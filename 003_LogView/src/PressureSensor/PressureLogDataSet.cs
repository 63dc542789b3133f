/*
 * Defines the pressure event log: one Register table with six decimal statistics, an INFO text
 * column and the event's samples stored as one text column. The row class gives typed access to
 * every register column, so rows can be filled without column names.
 */
using System.Data;
using LogView.Common;

namespace LogView.PressureSensor
{
  /// <summary>
  /// Pressure log: one row per pressure event read with GetPressureEvents.
  /// </summary>
  public class PressureLogDataSet : LogDataSet
  {
    public PressureLogDataSet() { Register = Init(new RegisterDataTable()); }

    public RegisterDataTable Register { get; }

    public class RegisterDataTable : LogTable<RegisterRow>
    {
      /// <summary>
      /// Samples is a string column, so the samples are kept as a single text cell per event rather
      /// than as separate columns.
      /// </summary>
      public RegisterDataTable() : base("Register", b => new RegisterRow(b),
        ("Avg_Pmin", typeof(decimal)), ("Avg_Pmax", typeof(decimal)), ("Amp_Pmin", typeof(decimal)),
        ("Amp_Pmax", typeof(decimal)), ("Avg_VarSkew", typeof(decimal)), ("Avg_AmpVar", typeof(decimal)),
        ("INFO", typeof(string)), ("Samples", typeof(string))) { }

      public RegisterRow NewRegisterRow() => NewTypedRow();
      public void AddRegisterRow(RegisterRow row) => AddTypedRow(row);
    }

    public class RegisterRow : LogRow
    {
      internal RegisterRow(DataRowBuilder b) : base(b) { }
      /// <summary>
      /// These getters unbox the cell straight to decimal, so reading a cell that holds DBNull
      /// throws InvalidCastException; only INFO and Samples go through GetText.
      /// </summary>
      public decimal Avg_Pmin { get => (decimal)this["Avg_Pmin"]; set => this["Avg_Pmin"] = value; }
      public decimal Avg_Pmax { get => (decimal)this["Avg_Pmax"]; set => this["Avg_Pmax"] = value; }
      public decimal Amp_Pmin { get => (decimal)this["Amp_Pmin"]; set => this["Amp_Pmin"] = value; }
      public decimal Amp_Pmax { get => (decimal)this["Amp_Pmax"]; set => this["Amp_Pmax"] = value; }
      public decimal Avg_VarSkew { get => (decimal)this["Avg_VarSkew"]; set => this["Avg_VarSkew"] = value; }
      public decimal Avg_AmpVar { get => (decimal)this["Avg_AmpVar"]; set => this["Avg_AmpVar"] = value; }
      public string INFO { get => GetText("INFO"); set => this["INFO"] = value; }
      public string Samples { get => GetText("Samples"); set => this["Samples"] = value; }
    }
  }
}
