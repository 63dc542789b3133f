namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// Represents the different states of a frame.
    /// </summary>
    enum FrameState : int
    {
        /// <summary>
        /// Represents the end of a frame.
        /// </summary>
        EOF = 0,
        
        /// <summary>
        /// Represents an invalid CTR error.
        /// </summary>
        InvalidCtrl = 1,
    }
}
