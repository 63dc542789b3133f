using System;
using System.Collections.Generic;
using Keystone.Protocol.Apl;

namespace Keystone.Protocol.Frame
{
    /// <summary>
    /// One exchange with the meter: the request as built by the data link, its stuffed wire form,
    /// and the reply that comes back into the same object.
    /// </summary>
    public class KmpFrame
    {
        public KmpFrame()
        {
            Request = new List<byte>();
            Responce = new List<byte>();
            StuffedRequest = new List<byte>();
            AplResponce = new AplFrame();
        }

        /// <summary>
        /// Sync or async, carried from the send to the reply.
        /// </summary>
        public FrameType FrameType { get; set; }

        /// <summary>
        /// The unstuffed data link frame without start and stop byte, CRC last.
        /// </summary>
        public List<byte> Request { get; private set; }

        /// <summary>
        /// The unstuffed reply without start and stop byte, CRC last (a bare ACK is the single byte 06).
        /// </summary>
        public List<byte> Responce { get; private set; }

        /// <summary>
        /// The request as sent on the wire: 80, stuffed request, 0D.
        /// </summary>
        public List<byte> StuffedRequest { get; private set; }

        /// <summary>
        /// The application part of the reply.
        /// </summary>
        public AplFrame AplResponce { get; set; }

        public FrameError FrameError { get; set; }

        public Status Status { get; set; }

        /// <summary>
        /// When the reply (or the error) came in.
        /// </summary>
        public DateTime Incoming { get; set; }

        /// <summary>
        /// When the request went out.
        /// </summary>
        public DateTime Outgoing { get; set; }
    }
}
