namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a delete secret request wire format.
    /// </summary>
    public class DeleteSecretRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteSecretRequestBody"/> class.
        /// </summary>
        public DeleteSecretRequestBody()
        {
            // Sent as "v"; the server reads the version per body.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the identity of the secret to be deleted.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }
    }
}
