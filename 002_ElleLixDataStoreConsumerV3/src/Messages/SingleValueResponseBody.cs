namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a single value response wire format.
    /// </summary>
    [MessageBody(ResponseMessageType.SingleValue)]
    public class SingleValueResponseBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleValueResponseBody"/> class.
        /// </summary>
        public SingleValueResponseBody()
        {
            // Value may be absent or null; both mean a null-valued secret.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <remarks>Nullable to represent a null-valued secret.</remarks>
        public string Value { get; set; }
    }
}
