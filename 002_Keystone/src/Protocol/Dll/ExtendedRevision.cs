namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Represents the different revision of extended addressing.
    /// </summary>
    public enum ExtendedRevision
    { 
        /// <summary>
        /// Chooses between the revision 1 and revision 3 forms of extended addressing passed to
        /// SetExtendedAddress.
        /// </summary>
        One,
        Three
    }
}
