namespace Keystone.Protocol.Frame
{
    /// <summary>
    /// Represents the different type of frame.
    /// </summary>
    public enum FrameType
    {        
        /// <summary>
        /// Represents an asynchronous frame.
        /// </summary>
        Async = 0x00,
        
        /// <summary>
        /// Represents a synchronous frame.
        /// </summary>
        Sync = 0x01,
    }
}
