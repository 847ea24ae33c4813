namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Groups that an access control entry can name without looking up their SID.
    /// </summary>
    public enum WellKnownGroup
    {
        /// <summary>The administrators group.</summary>
        Elevated,

        /// <summary>The authenticated users group.</summary>
        AuthenticatedUsers,

        /// <summary>The everyone group.</summary>
        Everyone
    }
}
