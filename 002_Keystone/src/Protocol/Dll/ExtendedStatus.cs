using System;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Represents the current status for revision 1.
    /// </summary>
    [Flags]
    enum ExtendedStatusV1
    {
        /// <summary>
        /// Nack is 0, so it has no bit of its own. Testing it as a flag is always true, so test the
        /// Ack or Timeout bit instead.
        /// </summary>
        Nack = 0,
        Ack = 1,
        Timeout = 2
    }

    /// <summary>
    /// Represents the current status for revision 3
    /// </summary>
    [Flags]
    enum ExtendedStatusRev3
    {
        /// <summary>
        /// In revision 3, Access is bit 2 and sits beside the Ack bit. Nack is again 0, meaning no
        /// bit is set.
        /// </summary>
        Nack = 0,
        Ack = 1,
        Access = 4
    }
}
