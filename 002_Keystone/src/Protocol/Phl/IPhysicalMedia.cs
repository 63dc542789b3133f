  /*
   * Byte-level media contract: callers write raw bytes, then after SerialDataReceived read
   * incoming bytes from SerialInputBuffer; IO failures arrive through SerialError.
   */
  using System;
using System.IO;
using System.IO.Ports;
using Keystone.Utilities;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Phl {
  public interface IPhysicalMedia {
    void Write(byte[] data, int offset, int lenght);
    ICircularBuffer<byte> SerialInputBuffer { get; }

    void Open();
    void Close();

    event Action<IOException> SerialError;
    event Action SerialDataReceived;
  }
}
