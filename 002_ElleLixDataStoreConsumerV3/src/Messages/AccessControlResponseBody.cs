namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an access control response wire format.
    /// </summary>
    [MessageBody(ResponseMessageType.GetAccessControl)]
    public class AccessControlResponseBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlResponseBody"/> class.
        /// </summary>
        public AccessControlResponseBody()
        {
            // This body uses wire version 3, while most other bodies here use 2; the number is per
            // message type.
            this.Version = 3;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the access security for a secret.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public JsonSecretSecurity Security { get; set; }

        /// <summary>
        /// Gets or sets the user group access control rules.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public IEnumerable<JsonUserGroupAccessRule> AccessRules { get; set; }
    }
}
