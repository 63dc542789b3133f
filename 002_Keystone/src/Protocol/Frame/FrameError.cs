using System;

namespace Keystone.Protocol.Frame
{
    /// <summary>
    /// Represents the different error type for a frame.
    /// </summary>
    [Flags]
    public enum FrameError
    {
        /// <summary>
        /// Each error has its own bit, so one frame can report several errors at once, for example
        /// Checksum | SequenceNumber = 0x81. None (0) means no error bit is set.
        /// </summary>
        None = 0x00,
        Checksum = 0x01,
        SilentTimeout = 0x02,
        LoudTimeout = 0x04,
        SourceAddress = 0x08,
        DestinationAddress = 0x10,
        NotExtended = 0x20,
        NotKmpFrame = 0x40,
        SequenceNumber = 0x80,
    }
}
