namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Users that an access control entry can name without looking up their SID.
    /// </summary>
    public enum WellKnownUser
    {
        /// <summary>The user running this process.</summary>
        Current,

        /// <summary>The local system account.</summary>
        System,

        /// <summary>The local service account.</summary>
        LocalService,

        /// <summary>The network service account.</summary>
        NetworkService
    }
}
