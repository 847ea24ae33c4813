namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents security for a secret.
    /// </summary>
    public sealed class JsonSecretSecurity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonSecretSecurity"/> class.
        /// </summary>
        public JsonSecretSecurity()
        {
            // AccessRules is required and must be present in the JSON, even if empty.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the module access control rules.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public IEnumerable<JsonModuleAccessRule> AccessRules { get; set; }
    }
}
