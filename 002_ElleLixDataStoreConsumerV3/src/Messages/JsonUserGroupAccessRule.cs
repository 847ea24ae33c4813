namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Defines a user group access rule.
    /// </summary>
    public sealed class JsonUserGroupAccessRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonUserGroupAccessRule"/> class.
        /// </summary>
        public JsonUserGroupAccessRule()
        {
            // Serialized with short names ("ctx", "id", "acc"); all of them are required.
            this.Version = 3;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }
        
        /// <summary>
        /// Gets or sets the identity context type.
        /// </summary>
        [JsonProperty(PropertyName = "ctx", Required = Required.Always)]
        public AccessContextType ContextType { get; set; }

        /// <summary>
        /// Gets or sets the identity to allow to have access.
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public string Identity { get; set; }

        /// <summary>
        /// Gets or sets the access control mask.
        /// </summary>
        [JsonProperty(PropertyName = "acc", Required = Required.Always)]
        public AccessMask Access { get; set; }
    }
}
