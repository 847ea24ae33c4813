namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a test connection request wire format.
    /// </summary>
    public class TestConnectionRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestConnectionRequestBody"/> class.
        /// </summary>
        public TestConnectionRequestBody()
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
