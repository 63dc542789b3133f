using System;
using System.Collections.Generic;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// A state of the <see cref="DataLinkController"/>: builds outgoing frames, checks replies and
    /// moves the controller between the basic and the extended data links.
    /// </summary>
    internal abstract class SuperState
    {
        public abstract void Send(DataLinkController context, List<Byte> buffer, Frame.FrameType frameType);

        public abstract void ReceiveAsync(DataLinkController context, Frame.KmpFrame frame);

        /// <summary>
        /// Stores the basic address in the context; no I/O.
        /// </summary>
        public virtual void SetBasicAddress(DataLinkController context, Byte address)
        {
            context.BasicAddress = address;
        }

        /// <summary>
        /// Stores the extended addresses in the context; no I/O.
        /// </summary>
        public virtual void SetExtendedAddress(DataLinkController context, UInt16 destination, UInt16 source, ExtendedRevision rev)
        {
            context.SetExtendedAddresses(destination, source);
        }
    }
}
