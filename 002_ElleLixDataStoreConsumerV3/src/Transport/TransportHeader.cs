namespace ElleLix.DataStore.Consumer.V3.Transport
{
    using System;
    using System.Text;
    using Newtonsoft.Json;

    /// <summary>
    /// A streamed data header.
    /// </summary>
    public class TransportHeader
    {
        /// <summary>
        /// Transport header size.
        /// </summary>
        public const int SizeInBytes = 60;

        /// <summary>
        /// Transport version two.
        /// </summary>
        public const byte VersionTwo = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransportHeader"/> class.
        /// </summary>
        /// <param name="payloadLength">Payload size.</param>
        /// <param name="transportVersion">Version of the transport.</param>
        /// <param name="isRequest">Indicates if the transport is for a request.</param>
        /// <param name="messageType">Type of message contain body.</param>
        public TransportHeader(int payloadLength, byte transportVersion, bool isRequest, ushort messageType)
        {
            this.Length = payloadLength;
            this.Version = transportVersion;
            this.IsRequest = isRequest;
            this.MessageType = messageType;
        }

        /// <summary>
        /// Gets or sets the payload length.
        /// </summary>
        [JsonProperty(PropertyName = "len", Required = Required.Always)]
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the transport header version.
        /// </summary>
        [JsonProperty(PropertyName = "v", Required = Required.Always)]
        public byte Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a request.
        /// </summary>
        [JsonProperty(PropertyName = "req", Required = Required.Always)]
        public bool IsRequest { get; set; }
        
        /// <summary>
        /// Gets or sets the message type code.
        /// </summary>
        [JsonProperty(PropertyName = "mt", Required = Required.Always)]
        public ushort MessageType { get; set; }

        /// <summary>
        /// Deserializes the header from a (ASCII) underlying string representation.
        /// </summary>
        /// <param name="rawData">Raw data, expected length must equal the transport header size.</param>
        /// <returns>A TransportHeader instance, or null if parsing failed.</returns>
        public static TransportHeader FromBytes(byte[] rawData)
        {
            ThrowHelper.ThrowIfArgumentNull(rawData, "rawData");
            ThrowHelper.ThrowIfArgumentOutOfRange(rawData.Length != TransportHeader.SizeInBytes, "rawData");

            try
            {
                // Trailing zero padding from ToBytes decodes as NUL characters after the JSON
                // text; parsing depends on Json.NET tolerating them.
                string raw = Encoding.UTF8.GetString(rawData);
                return JsonConvert.DeserializeObject<TransportHeader>(raw);
            }
            catch (Exception e)
            {
                ServiceTrace.LogError("Failed to parse transport header");
                ServiceTrace.LogTrace("Failed to parse transport header: {0}", e.Message);

                // Rethrows, so a malformed header surfaces as an exception even though the method
                // documents a null result.
                throw;
            }
        }

        /// <summary>
        /// Serializes the header into a (ASCII) underlying string representation.
        /// </summary>
        /// <returns>A byte array representing the header. Always equal to the transport header size.</returns>
        /// <remarks>Thrown exception: InvalidOperationException - if the header is incorrectly set out</remarks>
        public byte[] ToBytes()
        {
            string json;
            byte[] bytes;

            try
            {
                // Uses the short JSON names ("len", "v", "req", "mt") so the header fits in 60
                // bytes; for example {"len":1234,"v":2,"req":true,"mt":5} is 36 bytes.
                json = JsonConvert.SerializeObject(this);
                bytes = Encoding.UTF8.GetBytes(json);
            }
            catch (Exception)
            {
                ServiceTrace.LogError("Failed to convert transport header");
                throw;
            }

            // Check we ended up within the limits.
            if (bytes.Length > SizeInBytes)
            {
                ServiceTrace.LogError("Transport header is too large");
                throw new InvalidOperationException("Transport header is too large");
            }
            
            // The actual content may be less than the size-in-bytes; pad it out with null to make the full set.
            var paddedBytes = new byte[SizeInBytes];
            // The remaining bytes stay zero, which is the padding the reader must accept.
            Array.Copy(bytes, paddedBytes, bytes.Length);

            return paddedBytes;
        }
    }
}
