  /*
   * Broad value categories a register holds; Unknown is the default zero value.
   */
  namespace Keystone.Utilities.Registers {
  public enum RegisterType {
    Unknown,
    Decimal,
    DateTime,
    String,
  }
}
