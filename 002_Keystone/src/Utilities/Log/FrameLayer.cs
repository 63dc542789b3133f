  /*
   * Flag values naming protocol layers for tagging logged frames; each value is a power of two.
   */
  using System;

namespace Keystone.Utilities.Log {
  [Flags]
  public enum FrameLayer {
    None = 1,
    APL = 2,
    DLL = 4,
    EXTDLL = 8,
    PHL = 16,
  }
}
