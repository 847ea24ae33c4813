namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a get process detail request wire format.
    /// </summary>
    public sealed class GetProcessDetailRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetProcessDetailRequestBody"/> class.
        /// </summary>
        public GetProcessDetailRequestBody()
        {
            // The process id is serialized as "id" and is required in both directions.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the ID of the process we need information about.
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public int ProcessId { get; set; }
    }
}
