namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Specifies a type for a technique used for creating a token to represent an executable.
    /// </summary>
    public enum TokenType
    {
        /// <summary>
        /// No token type is given.
        /// </summary>
        None,

        /// <summary>
        /// A specific token is assigned and will be used to match an executable.
        /// </summary>
        Specific,
        
        /// <summary>
        /// An intermediate token is assigned and will be used to match an executable based on the hash stored on disk.
        /// </summary>
        /// <remarks>The intermediate token assigned by a <see cref="SecureDataClient"/> is only an intermediate token. The value is updated on the SDA when an access control list is saved.
        /// <para>Intermediate tokens are only resolved when an access control list is saved.</para></remarks>
        Intermediate
    }
}
