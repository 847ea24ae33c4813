namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a simple result-only response wire format.
    /// </summary>
    [MessageBody(ResponseMessageType.ResultOnly)]
    public class ResultOnlyResponseBody
    {
        /// <summary>
        /// Gets or sets the result code.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public ResultCode Result { get; set; }

        /// <summary>
        /// Gets or sets an error message.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string ErrorMessage { get; set; }
    }
}
