namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Describes a source file.
    /// </summary>
    public class JsonFileDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonFileDefinition"/> class.
        /// </summary>
        public JsonFileDefinition()
        {
            // TokenType defaults to Specific, so a JSON body that omits TokenType keeps Specific
            // rather than the enum's zero value.
            this.Version = 2;
            this.TokenType = TokenType.Specific;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the file token.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the type of file token.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public TokenType TokenType { get; set; }
    }
}
