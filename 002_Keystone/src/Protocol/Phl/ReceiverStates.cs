  /*
   * Receiver state names and the byte values of the frame-level special characters.
   */
  namespace Keystone.Protocol.Phl {
  public enum ReceiverStates {
    CatchFrame,
    Parse,
    ControlChar
  }

  public enum SpecialCharacter {
    SOFREQ = 0x80,
    SOFRES = 0x40,
    EOF = 0x0D,
    ACK = 0x06,
    CTR = 0x1B,
    Alarm = 0x00
  }
}
