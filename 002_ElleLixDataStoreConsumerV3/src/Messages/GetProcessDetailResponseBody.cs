namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a get process details response wire format.
    /// </summary>
    [MessageBody(ResponseMessageType.GetProcessDetail)]
    public sealed class GetProcessDetailResponseBody
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetProcessDetailResponseBody"/> class.
        /// </summary>
        public GetProcessDetailResponseBody()
        {
            // Detail is optional on the wire and may be null after deserialization.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the process detail lines.
        /// </summary>
        public IEnumerable<string> Detail { get; set; }
    }
}
