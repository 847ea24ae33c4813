namespace ElleLix.DataStore.Consumer.V3.Transport
{
    /// <summary>
    /// A message is a header + payload.
    /// </summary>
    public class TransportFrame : ITransportFrame
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransportFrame"/> class.
        /// </summary>
        /// <param name="messageType">Request or response type.</param>
        /// <param name="payload">Buffer containing serialized response.</param>
        public TransportFrame(ushort messageType, byte[] payload)
        {
            // The payload must not be null because senders take its Length; an empty array is
            // accepted here.
            ThrowHelper.ThrowIfArgumentNull(payload, "payload");

            this.MessageType = messageType;
            this.Payload = payload;
        }
        
        /// <summary>
        /// Gets the message type.
        /// </summary>
        public ushort MessageType { get; private set;  }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        public byte[] Payload { get; private set; }
    }
}
