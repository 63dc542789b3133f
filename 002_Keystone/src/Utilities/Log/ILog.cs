  /*
   * Logging contracts for formatted info, warning and error messages, exceptions, and byte frames
   * tagged with a FrameLayer; ILogFrame adds separate formatted messages for the PHL, DLL and APL
   * layers.
   */
  using System;
using System.Collections.Generic;

namespace Keystone.Utilities.Log {
  public interface ILog {
    void Info(string format, params object[] args);
    void Warn(string format, params object[] args);
    void Error(Exception exception);
    void Error(string format, params object[] args);
    /// <summary>
    /// Because FrameLayer is a Flags enum, frameLayer can carry several layers at once.
    /// </summary>
    void Frame(List<byte> frame, string msg, FrameLayer frameLayer);
  }

  public interface ILogFrame : ILog {
    void PhlFrame(string format, params object[] args);
    void DllFrame(string format, params object[] args);
    void AplFrame(string format, params object[] args);
  }
}
