namespace Keystone.Protocol.Apl
{    
    /// <summary>
    /// Represents the different type of timeouts
    /// </summary>
    public enum TimeoutStyle
    {
        /// <summary>
        /// Hard is 0, so it is the value a default TimeoutStyle holds.
        /// </summary>
        Hard = 0,
        Soft = 1,
    }
}
