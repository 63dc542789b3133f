  /*
   * Serial port settings contract using System.IO.Ports enums for parity and stop bits, plus open
   * and close.
   */
  using System.IO.Ports;

namespace Keystone.Protocol.Phl {
  public interface ISerialMedia {
    int Baud { get; set; }
    Parity Parity { get; set; }
    StopBits StopBits { get; set; }
    int DataBits { get; set; }
    string PortName { get; set; }

    bool IsOpen { get; }

    void Open();
    void Close();
  }
}
