namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// The outcome of a secure storage call.
    /// </summary>
    public enum ResultCode
    {
        /// <summary>The call succeeded.</summary>
        Success,

        /// <summary>The service refused or could not carry out the call.</summary>
        Failure,

        /// <summary>The call could not be made.</summary>
        Error
    }
}
