namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a set secret request wire format.
    /// </summary>
    public class SetSecretRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetSecretRequestBody"/> class.
        /// </summary>
        public SetSecretRequestBody()
        {
            // Security is optional; Value must be present but may be null.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the identity of the secret to set.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the new value of the secret.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the access control information for this secret.
        /// </summary>
        public JsonSecretSecurity Security { get; set; }
    }
}
