namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Describes how the name of an access control entry is to be read.
    /// </summary>
    public enum AccessContextType
    {
        /// <summary>The name is the SID of a user.</summary>
        User,

        /// <summary>The name is the SID of a group.</summary>
        Group
    }
}
