namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a get names request wire format.
    /// </summary>
    public class GetNamesRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetNamesRequestBody"/> class.
        /// </summary>
        public GetNamesRequestBody()
        {
            // The request carries only the version field.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }
    }
}
