namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>  The storage result. </summary>
    public class StorageResult
    {
        /// <summary>Initializes a new instance of the <see cref="StorageResult"/> class.</summary>
        internal StorageResult(ResultCode resultCode, string errorMessage)
        {
            // The error message is kept as given. Success results built by the client pass
            // string.Empty, not null.
            Result = resultCode;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        ///     The the operation result.
        /// </summary>
        public ResultCode Result { get; set; }

        /// <summary>
        ///     The error message (if any) that was received.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
