using System.Collections.Generic;
using System.IO.Ports;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Interface for the checksum calculator.
    /// </summary>
    interface IChecksum
    {
        /// <summary>
        /// Calculates the checksum.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Checksum result.</returns>
        ushort CalculateChecksum(List<byte> data);
    }
}
