namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an access control request wire format.
    /// </summary>
    public class AccessControlRequestBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlRequestBody"/> class.
        /// </summary>
        public AccessControlRequestBody()
        {
            // Rule and UserGroupRule are both optional; which one is filled depends on the source
            // mode named in their docs.
            this.Version = 3;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the identity of a secret.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the module access control rule, to be used for V2 SVIP sources.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public JsonModuleAccessRule Rule { get; set; }

        /// <summary>
        /// Gets or sets the user group access control rule, to be used for mixed mode sources.
        /// </summary>
        [JsonProperty(PropertyName = "ug", Required = Required.Default)]
        public JsonUserGroupAccessRule UserGroupRule { get; set; }
    }
}
