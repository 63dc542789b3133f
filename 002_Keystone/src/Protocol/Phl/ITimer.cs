  /*
   * Timeout timer contract whose expiry is signalled by the Elapsed event.
   */
  using System;

namespace Keystone.Protocol.Phl {
  internal interface ITimer {
    void SetTimeout(int timeout);
    void Start();
    void Stop();
    void Restart();

    event Action Elapsed;
  }
}
