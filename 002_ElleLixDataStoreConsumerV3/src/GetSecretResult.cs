namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Represents the result of a call to the GetSecret and GetSecretAfterDelay methods of the SecureDataClient.
    /// </summary>
    public sealed class GetSecretResult : StorageResult
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "GetSecretResult" /> class.
        /// </summary>
        /// <param name = "resultCode">The result.</param>
        /// <param name = "errorMessage">The error message.</param>
        /// <param name="value">The retrieved secret value.</param>
        internal GetSecretResult(ResultCode resultCode, string errorMessage, string value)
            : base(resultCode, errorMessage)
        {
            // The value is stored as given and may be null when the call failed.
            this.Value = value;
        }

        /// <summary>
        /// Gets the retrieved secret value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }
    }
}
