using System.IO.Ports;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Interface for the sequence generator.
    /// </summary>
    interface ISequenceGenerator
    {
        /// <summary>
        /// The current sequence number.
        /// </summary>
        byte Sequence { get; }

        /// <summary>
        /// Resets the sequence number.
        /// </summary>
        void Reset();

        /// <summary>
        /// Increments the sequence number.
        /// </summary>
        void Increment();
    }
}
