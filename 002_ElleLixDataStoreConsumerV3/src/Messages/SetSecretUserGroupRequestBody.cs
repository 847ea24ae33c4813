namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a set secret request wire format.
    /// </summary>
    public class SetSecretUserGroupRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetSecretUserGroupRequestBody"/> class.
        /// </summary>
        public SetSecretUserGroupRequestBody()
        {
            // Value and AccessRules must appear in the JSON but may be null; Name must be present.
            this.Version = 3;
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
        /// Gets or sets the access control entries for this secret.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public IEnumerable<JsonUserGroupAccessRule> AccessRules { get; set; }
    }
}
