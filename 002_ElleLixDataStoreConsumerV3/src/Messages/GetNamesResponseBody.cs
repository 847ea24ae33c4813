namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a get names response wire format.
    /// </summary>
    [MessageBody(ResponseMessageType.GetNames)]
    public class GetNamesResponseBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetNamesResponseBody"/> class.
        /// </summary>
        public GetNamesResponseBody()
        {
            // Names has no Required setting, so a reply without it deserializes with Names null.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the names known to the remote server.
        /// </summary>
        public IEnumerable<string> Names { get; set; }
    }
}
