using System;
using System.Collections.Generic;
using System.IO.Ports;
using Keystone.Protocol.Frame;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Interface for the data link layer.
    /// </summary>
    public interface IDataLink
    {
        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="frameType">Type of the frame.</param>
        void Send(List<byte> buffer, FrameType frameType);

        /// <summary>
        /// Sends a pre-amble.
        /// </summary>
        void PreAmble();

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        int Timeout { get; set; }
        
        /// <summary>
        /// Sets the destination address.
        /// </summary>
        /// <param name="destination">The destination.</param>
        void SetBasicAddress(byte destination);

        /// <summary>
        /// Sets the extended destination and source address.
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <param name="source">The source.</param>
        /// <param name="rev">The extended revision.</param>
        void SetExtendedAddress(ushort destination, ushort source, ExtendedRevision rev);

        /// <summary>
        /// Occurs when Dll layer has success.
        /// </summary>
        event Action<KmpFrame> OnSucces;

        /// <summary>
        /// Occurs when Dll layer has error.
        /// </summary>
        event Action<KmpFrame> OnError;
    }
}
