namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Tags a class as being a response message body.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments", Justification = "Constructor arguments match the most common usage pattern - i.e. keep it clean.")]
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MessageBodyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBodyAttribute"/> class.
        /// </summary>
        /// <param name="responseMessageType">Message type of decorated body.</param>
        public MessageBodyAttribute(ResponseMessageType responseMessageType)
        {
            // The response and request enums share one ushort space; IsRequest tells apart equal
            // codes from the two enums.
            this.MessageType = (ushort)responseMessageType;
            this.IsRequest = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBodyAttribute"/> class.
        /// </summary>
        /// <param name="requestMessageType">Message type of decorated body.</param>
        public MessageBodyAttribute(RequestMessageType requestMessageType)
        {
            this.MessageType = (ushort)requestMessageType;
            this.IsRequest = true;
        }

        /// <summary>
        /// Gets the message type.
        /// </summary>
        public ushort MessageType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the message is a request.
        /// </summary>
        public bool IsRequest { get; private set; }
    }
}
