/*
 * Sends one request frame over a pipe client stream and reads back one response frame, enforcing
 * timeouts and size limits. SendReceive runs Send on its own thread and waits up to writeTimeout
 * for it. If the wait runs out, it closes the pipe and throws TimeoutException. Otherwise Receive
 * reads a fixed-size header and then exactly the payload length that header announces. Both reads
 * go through ReadDataFromPipe, which replaces the shared rawMessageBuffer on each call, so the
 * header is decoded before the payload read starts. Connect must succeed before SendReceive is
 * used.
 */
namespace ElleLix.DataStore.Consumer.V3.Transport
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using ElleLix.DataStore.Consumer.V3.Properties;

    /// <summary>
    /// A named pipe message stream.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Accurately describes what the class does.")]
    public sealed class LocalNamedPipeClientStream : IClientStream, IDisposable
    {
        private readonly IPipeClientStream clientStream;
        private readonly ManualResetEventSlim readWaitEvent;
        private readonly int readTimeout;
        private readonly int writeTimeout;
        private readonly int connectTimeout;
        /// <summary>
        /// Upper bound on the payload length a response header may announce; a larger length is
        /// rejected before any payload buffer is allocated.
        /// </summary>
        private readonly int maxMessageLength;
        /// <summary>
        /// Reallocated by every ReadDataFromPipe call to exactly the requested length; ReadHeader
        /// and Receive each consume it right after their own read.
        /// </summary>
        private byte[] rawMessageBuffer;
        private bool disposed;

        /// <summary>
        /// Name pipe stream initialization.
        /// </summary>
        /// <param name="clientStream">Pipe client stream.</param>
        /// <param name="readTimeout">Event read timeout (milliseconds).</param>
        /// <param name="writeTimeout">Event write timeout (milliseconds).</param>
        /// <param name="connectTimeout">Event connection timeout (milliseconds).</param>
        /// <param name="maxMessageLength">Largest acceptable message.</param>
        public LocalNamedPipeClientStream(IPipeClientStream clientStream, int readTimeout, int writeTimeout, int connectTimeout, int maxMessageLength)
        {
            ThrowHelper.ThrowIfArgumentNull(clientStream, "clientStream");
            // Each limit must be at least 100; for example a readTimeout of 99 ms is rejected and
            // 100 ms is accepted.
            ThrowHelper.ThrowIfArgumentOutOfRange(maxMessageLength < 100, "maxMessageLength");
            ThrowHelper.ThrowIfArgumentOutOfRange(readTimeout < 100, "readTimeout");
            ThrowHelper.ThrowIfArgumentOutOfRange(writeTimeout < 100, "writeTimeout");
            ThrowHelper.ThrowIfArgumentOutOfRange(connectTimeout < 100, "connectTimeout");

            this.readTimeout = readTimeout;
            this.writeTimeout = writeTimeout;
            this.connectTimeout = connectTimeout;
            this.maxMessageLength = maxMessageLength;

            this.readWaitEvent = new ManualResetEventSlim();
            this.clientStream = clientStream;
        }

        /// <summary>
        /// Gets a value indicating whether the stream is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.clientStream.IsConnected;
            }
        }

        /// <summary>
        /// Connects to the target server.
        /// </summary>
        public void Connect()
        {
            // The connect timeout is passed through in milliseconds, as given to the constructor.
            this.clientStream.Connect(this.connectTimeout);
        }

        /// <summary>
        /// Sends a request and waits for a reply, reading and throwing on all exceptions.
        /// </summary>
        /// <param name="requestFrame">Request frame.</param>
        /// <returns>Response frame.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Cannot afford to break here.")]
        public ITransportFrame SendReceive(ITransportFrame requestFrame)
        {
            // Checked here, on the caller's thread: thrown on the send thread they would end the
            // process.
            ThrowHelper.ThrowIfArgumentNull(requestFrame, "requestFrame");
            // Send reads Payload.Length, so a null payload is rejected here on the caller's thread
            // as well.
            ThrowHelper.ThrowIfArgumentNull(requestFrame.Payload, "requestFrame");

            // The write runs on a separate thread so that a blocked Write or WaitForPipeDrain can
            // be bounded by the Join below.
            Thread sendThread = new Thread(() => this.Send(requestFrame));
            sendThread.Start();
            if (!sendThread.Join(this.writeTimeout))
            {
                try
                {
                    // Closing the pipe ends the exchange; any exception the stuck send thread then
                    // hits is caught inside Send.
                    this.clientStream.Close();
                }
                catch (Exception e)
                {
                    ServiceTrace.LogTrace("Pipe client send thread was canceled with exception: " + e.Message);
                }

                throw new TimeoutException("Timed out sending to pipe");
            }

            // Send swallows its own errors, so a failed send is not reported here; it surfaces, if
            // at all, as an IOException from Receive.
            return this.Receive();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Sends a message.
        /// </summary>
        /// <param name="requestFrame">Frame to send.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Deliberate choice not to bubble up any exceptions.")]
        private void Send(ITransportFrame requestFrame)
        {
            try
            {
                // Built as version two with the request flag set; ReadHeader expects replies with
                // version two and the request flag cleared.
                var header = new TransportHeader(requestFrame.Payload.Length, TransportHeader.VersionTwo, true, requestFrame.MessageType);
                byte[] headerBytes = header.ToBytes();
                this.clientStream.Write(headerBytes, 0, TransportHeader.SizeInBytes);
                this.clientStream.Write(requestFrame.Payload, 0, requestFrame.Payload.Length);
                // Waiting for drain keeps the send thread running until the written bytes are
                // consumed, so the writeTimeout in SendReceive covers that wait too.
                this.clientStream.WaitForPipeDrain();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (System.IO.IOException ioe)
            {
                ServiceTrace.LogWarning("Send aborted with IO exception {0}", ioe.Message);
            }
            catch (Exception e)
            {
                ServiceTrace.LogWarning("Send aborted with exception {0}", e.Message);
            }
        }
        
        /// <summary>
        /// A short payload read, for example after readTimeout expires, throws IOException instead
        /// of returning a partial frame.
        /// </summary>
        private ITransportFrame Receive()
        {
            TransportHeader header = this.ReadHeader();

            if (this.ReadDataFromPipe(header.Length) != header.Length)
            {
                throw new System.IO.IOException(Resources.PipeStream_ReadMessageError);
            }

            byte[] payload = new byte[header.Length];
            // The returned frame gets its own array, separate from the field buffer.
            Array.Copy(this.rawMessageBuffer, payload, header.Length);

            return new TransportFrame(header.MessageType, payload);
        }
        
        /// <summary>
        /// Reads the transport header.
        /// </summary>
        /// <returns>Decoded header.</returns>
        private TransportHeader ReadHeader()
        {
            // Requests exactly SizeInBytes (60) bytes, the only length TransportHeader.FromBytes
            // accepts.
            int bytesRead = this.ReadDataFromPipe(TransportHeader.SizeInBytes);

            // We didn't get any data; this can happen in a timeout condition, so make it not just a check for a null instance.
            if (bytesRead == 0)
            {
                ServiceTrace.LogTrace(Resources.PipeStream_ReadTransportHeader_NoData);
                throw new System.IO.IOException(Resources.PipeStream_ReadTransportHeader_NoData);
            }
            else if (bytesRead != TransportHeader.SizeInBytes)
            {
                // For example, 40 of 60 bytes arriving before readTimeout gives this error with
                // both counts.
                string errorMessage = string.Format(
                   System.Globalization.CultureInfo.InvariantCulture,
                   Resources.PipeStream_ReadTransportHeader_BadCount,
                   TransportHeader.SizeInBytes,
                   bytesRead);
                ServiceTrace.LogTrace(errorMessage);
                throw new System.IO.IOException(errorMessage);
            }

            // We got data; decode and check it.
            TransportHeader header = TransportHeader.FromBytes(this.rawMessageBuffer);
            // FromBytes rethrows parse errors, so this branch handles a deserializer result of
            // null rather than a parse failure.
            if (header == null)
            {
                ServiceTrace.LogTrace(Resources.PipeStream_ReadTransportHeader_Invalid);
                throw new System.IO.IOException(Resources.PipeStream_ReadTransportHeader_Invalid);
            }

            if (header.Version != TransportHeader.VersionTwo)
            {
                string errorMessage = string.Format(
                   System.Globalization.CultureInfo.InvariantCulture,
                   Resources.PipeStream_ReadTransportHeader_BadVersion,
                   header.Version);
                ServiceTrace.LogTrace(errorMessage);
                throw new System.IO.IOException(errorMessage);
            }

            // A reply must be a response; the request flag set here means the peer sent a request.
            if (header.IsRequest)
            {
                ServiceTrace.LogTrace(Resources.PipeStream_ReadTransportHeader_RequestReceived);
                throw new System.IO.IOException(Resources.PipeStream_ReadTransportHeader_RequestReceived);
            }

            // Lengths below 1 or above maxMessageLength are refused here, so the payload buffer
            // allocated in ReadDataFromPipe stays within maxMessageLength.
            if (header.Length < 1)
            {
                ServiceTrace.LogTrace(Resources.PipeStream_ReadTransportHeader_SizeInvalid);
                throw new System.IO.IOException(Resources.PipeStream_ReadTransportHeader_SizeInvalid);
            }

            if (header.Length > this.maxMessageLength)
            {
                ServiceTrace.LogTrace(Resources.PipeStream_ReadTransportHeader_TooBig);
                throw new System.IO.IOException(Resources.PipeStream_ReadTransportHeader_TooBig);
            }

            return header;
        }

        /// <summary>
        /// Reads a given number of bytes from the pipe.
        /// </summary>
        /// <param name="length">Number of bytes to read.</param>
        /// <returns>Number of bytes that were read.</returns>
        private int ReadDataFromPipe(int length)
        {
            this.rawMessageBuffer = new byte[length];

            Stopwatch stopwatch = Stopwatch.StartNew();
            int totalBytesRead = 0;
            do
            {
                // Read may return fewer bytes than asked, so the offset advances by the running
                // total; for example 60 requested may arrive as 25 and then 35.
                totalBytesRead += this.clientStream.Read(this.rawMessageBuffer, totalBytesRead, length - totalBytesRead);

                if (totalBytesRead < length)
                {
                    // The timeout is checked only between reads, so a Read call that blocks is not
                    // cut short by this loop.
                    Thread.Sleep(50);
                }
            }
            while (totalBytesRead < length && stopwatch.ElapsedMilliseconds < this.readTimeout);

            // May be less than length when readTimeout elapsed; both callers compare it against
            // the expected count.
            return totalBytesRead;
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // dispose managed resources
                if (this.clientStream != null)
                {
                    // The pipe client stream passed to the constructor is disposed here along with
                    // this instance.
                    this.clientStream.Dispose();
                }

                if (this.readWaitEvent != null)
                {
                    this.readWaitEvent.Dispose();
                }
            }

            this.disposed = true;
        }
    }
}
