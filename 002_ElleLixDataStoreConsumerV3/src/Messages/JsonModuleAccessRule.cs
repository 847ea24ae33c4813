namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a client authentication rule.
    /// </summary>
    public sealed class JsonModuleAccessRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonModuleAccessRule"/> class.
        /// </summary>
        public JsonModuleAccessRule()
        {
            // CommonHostApplication is optional; leaving it null means self access.
            this.Version = 2;
        }

        /// <summary>
        /// Gets or sets the wire format version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the target module description.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public JsonFileDefinition TargetModule { get; set; }

        /// <summary>
        /// Gets or sets the optional common host process.
        /// </summary>
        public JsonFileDefinition CommonHostApplication { get; set; }
    }
}
