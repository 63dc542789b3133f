namespace Keystone.Protocol
{
    /// <summary>
    /// Represents the different status codes for the communication
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Not ready yet. (no lowerlayer status)
        /// </summary>
        None = 0x00,
        
        /// <summary>
        /// Communication succeeded.
        /// </summary>
        Ack = 0x01,
        
        /// <summary>
        /// Communication failed.
        /// </summary>
        Nack = 0x02,
        
        /// <summary>
        /// Communication timeout.
        /// </summary>
        Timeout = 0x03,
    }
}
