/*
 * Adapts a NamedPipeClientStream to IPipeClientStream by forwarding each member unchanged to the
 * wrapped stream, which lets LocalNamedPipeClientStream work against the interface.
 */
namespace ElleLix.DataStore.Consumer.V3.Transport
{
    using System;
    using System.IO.Pipes;

    /// <summary>
    /// Pipe client stream.
    /// </summary>
    internal class PipeClientStream : IPipeClientStream
    {
        private readonly NamedPipeClientStream clientStream;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PipeClientStream"/> class.
        /// </summary>
        /// <param name="clientStream">Client stream.</param>
        internal PipeClientStream(NamedPipeClientStream clientStream)
        {
            // A null stream is refused here, so every member can forward without checking.
            if (clientStream == null)
            {
                throw new ArgumentNullException("clientStream");
            }

            this.clientStream = clientStream;
        }

        /// <inheritdoc />
        public bool IsConnected
        {
            get
            {
                return this.clientStream.IsConnected;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing the wrapper disposes the wrapped pipe stream as well.
            this.clientStream.Dispose();
        }
        
        /// <inheritdoc />
        public int Read(byte[] buffer, int offset, int count)
        {
            // As with any Stream read, the result may be fewer bytes than count, which is why
            // callers loop.
            return this.clientStream.Read(buffer, offset, count);
        }

        /// <inheritdoc />
        public void Write(byte[] buffer, int offset, int count)
        {
            this.clientStream.Write(buffer, offset, count);
        }

        /// <inheritdoc />
        public void WaitForPipeDrain()
        {
            this.clientStream.WaitForPipeDrain();
        }

        /// <inheritdoc />
        public void Close()
        {
            this.clientStream.Close();
        }

        /// <inheritdoc />
        public void Connect(int timeout)
        {
            // The timeout is in milliseconds; NamedPipeClientStream.Connect throws
            // TimeoutException if no server accepts in time.
            this.clientStream.Connect(timeout);
        }
    }
}
