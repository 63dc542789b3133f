  /*
   * Frame-level link contract: send KmpFrame values and raise events for received or erroneous
   * frames.
   */
  using System;
using Keystone.Protocol.Frame;

namespace Keystone.Protocol.Phl {
  internal interface IPhysical {
   void Send(KmpFrame data);

   void PreAmble();

   int Timeout { get; set; }

   event Action<KmpFrame> NewFrame;
   event Action<KmpFrame> OnError;
  }
}
