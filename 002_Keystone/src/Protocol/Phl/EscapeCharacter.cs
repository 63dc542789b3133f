namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// Represents the different escape characters.
    /// </summary>
    public enum EscapeCharacter
    {
        /// <summary>
        /// Represents the start of a sync request frame.
        /// </summary>
        SOFREQ = 0x7f,
        
        /// <summary>
        /// Represents the start of an async response frame.
        /// </summary>
        SOFRES = 0xbf, 
        
        /// <summary>
        /// Represents the end of a frame.
        /// </summary>
        EOF = 0xf2,

        /// <summary>
        /// Represents the start of an ACK.
        /// </summary>
        ACK = 0xf9,

        /// <summary>
        /// Represents the start of a control frame.
        /// </summary>
        CTR = 0xe4
    }
}
