namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a get secret request wire format.
    /// </summary>
    public class GetSecretRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetSecretRequestBody"/> class.
        /// </summary>
        public GetSecretRequestBody()
        {
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the identity of the secret to fetch.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }
    }
}
