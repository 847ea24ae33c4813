using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ElleLix.DataStore.Consumer.V3.Messages;
using ElleLix.DataStore.Consumer.V3.Transport;
using Newtonsoft.Json;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    ///   The base client for Secure Data V2+ clients.
    /// </summary>
    public abstract class ClientBase : IDisposable
    {
        /// <summary>
        ///   The map of response message types to response message body types.
        /// </summary>
        private static readonly IDictionary<ushort, Type> messageResponseConverters = PopulateResponseConverters();
        /// <summary>
        ///   The client stream.
        /// </summary>
        private readonly IClientStream clientStream;

        /// <summary>
        ///   The disposed flag.
        /// </summary>
        private bool disposed;

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ClientBase" /> class.
        /// </summary>
        /// <param name = "pipeName">The name of the named pipe.</param>
        /// <param name = "readTimeout">The read timeout to use on the named pipe.</param>
        /// <param name = "writeTimeout">The write timeout to use on the named pipe.</param>
        /// <param name = "connectTimeout">The connection timeout to use on the named pipe.</param>
        /// <param name = "maximumMessageLength">The maximum message length for the transport frame.</param>
        protected ClientBase(
            string pipeName, int readTimeout, int writeTimeout, int connectTimeout, int maximumMessageLength)
        {
            // Create the unelevated stream
            var unelevatedStream = new PipeClientStream(
                new System.IO.Pipes.NamedPipeClientStream(
                    ".",
                    pipeName,
                    System.IO.Pipes.PipeDirection.InOut,
                    System.IO.Pipes.PipeOptions.None,
                    System.Security.Principal.TokenImpersonationLevel.Impersonation));
            // The pipe is opened on the local machine only and permits the service to impersonate
            // this client, so the service can check the caller's identity against access rules.
            this.clientStream = new LocalNamedPipeClientStream(
                unelevatedStream, readTimeout, writeTimeout, connectTimeout, maximumMessageLength);
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ClientBase" /> class.
        /// </summary>
        /// <param name = "clientStream">The client stream.</param>
        protected ClientBase(IClientStream clientStream)
        {
            // A null stream is refused here so every later call can use the stream without a null
            // check.
            ThrowHelper.ThrowIfArgumentNull(clientStream, "clientStream");
            this.clientStream = clientStream;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///   Tests the connection to the default namespace to make sure all is well. This method always connects to the
        ///   default
        ///   namespace (null).
        /// </summary>
        /// <returns>
        ///   An instance of the <see cref="StorageResult" /> class containing the result of the call.
        /// </returns>
        public StorageResult TestConnection()
        {
            // Build the request message and send it off
            var request = new TestConnectionRequestBody();
            // Test connection expects only a result code back; any other response type becomes a
            // failure result rather than an exception.
            var response = this.SendReceive(
                RequestMessageType.TestConnection, request, ResponseMessageType.ResultOnly);
            return HandleResultOnlyResponse(response);
        }

        #endregion

        #region Implemented Interfaces

        #region IDisposable

        /// <summary>
        ///   Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose is idempotent: a second call returns early because of the disposed flag.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        ///   Converts a numerical response code and raw response message into the correct response message body type.
        /// </summary>
        /// <param name = "messageType">Numerical response message type.</param>
        /// <param name = "responseMessage">Raw JSON formatted response message body.</param>
        /// <returns>The response message body as a message body type.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Third-party library doesn't indicate which exceptions can be thrown")]
        internal static object ConvertMessage(ushort messageType, string responseMessage)
        {
            // Message types with no registered body type are never deserialized; they become a
            // failure result carrying the unknown type number.
            Type responseMessageBodyType;
            object responseBody;
            if (messageResponseConverters.TryGetValue(messageType, out responseMessageBodyType))
            {
                try
                {
                    // Any deserialization error is caught and turned into a failure result, so a
                    // malformed payload never throws to the caller.
                    responseBody = JsonConvert.DeserializeObject(responseMessage, responseMessageBodyType);
                }
                catch (Exception ex)
                {
                    var message = string.Format(
                        CultureInfo.InvariantCulture,
                        Properties.Resources.SecureDataClient_MessageParsingError,
                        messageType,
                        ex);
                    ServiceTrace.LogWarning(message);
                    // The exception text is included in the failure message so the cause reaches
                    // the caller as well as the trace log.
                    responseBody = BuildErrorResponse(ResultCode.Failure, message);
                }
            }
            else
            {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    Properties.Resources.SecureDataClient_MessageTypeUnknown,
                    messageType);
                ServiceTrace.LogWarning(message);
                return BuildErrorResponse(ResultCode.Failure, message);
            }

            return responseBody;
        }

        /// <summary>
        ///   Builds a simple response body of the type <see cref = "ResultOnlyResponseBody" />.
        /// </summary>
        /// <param name = "resultCode">The result code.</param>
        /// <param name = "errorMessage">The error message.</param>
        /// <returns>An instance of the <see cref = "ResultOnlyResponseBody" /> class.</returns>
        protected static ResultOnlyResponseBody BuildErrorResponse(ResultCode resultCode, string errorMessage)
        {
            var response = new ResultOnlyResponseBody
                               {
                                   Result = resultCode,
                                   ErrorMessage = errorMessage
                               };

            return response;
        }

        /// <summary>
        ///   Handles JSON formatted response of the type <see cref = "ResultOnlyResponseBody" />.
        /// </summary>
        /// <param name = "responseMessage">The response message.</param>
        /// <returns>An instance of the <see cref = "StorageResult" /> class.</returns>
        protected static StorageResult HandleResultOnlyResponse(object responseMessage)
        {
            // Any body that is not a result-only body, including null, yields a failure result
            // instead of throwing.
            var response = responseMessage as ResultOnlyResponseBody;
            if (response != null)
            {
                return new StorageResult(response.Result, response.ErrorMessage);
            }

            return new StorageResult(
                ResultCode.Failure, Properties.Resources.ResponseUnexpectedMessageTypeReceived);
        }

        /// <summary>
        ///   Converts the specified value to JSON.
        /// </summary>
        /// <param name = "value">The value.</param>
        /// <returns>JSON formatted response.</returns>
        protected static string ToJson(object value)
        {
            // A null value serializes to an empty string rather than the JSON literal null.
            var valueAsJson = string.Empty;
            if (value != null)
            {
                valueAsJson = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            }

            return valueAsJson;
        }

        /// <summary>
        ///   Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name = "disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release
        ///   only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated disposal is ignored; the flag is set even when only unmanaged cleanup ran.
            if (this.disposed)
            {
                return;
            }

            // The stream is a managed object, so it is released only on an explicit Dispose, never
            // from a finalizer path.
            if (disposing)
            {
                if (this.clientStream != null)
                {
                    this.clientStream.Dispose();
                }
            }

            this.disposed = true;
        }

        /// <summary>
        ///   Gets the map of message type to response class.
        /// </summary>
        /// <returns>
        ///   A dictionary object containing the message types and the corresponding message body type.
        /// </returns>
        private static IDictionary<ushort, Type> PopulateResponseConverters()
        {
            // The map is built once per process from every type in the assembly that carries a
            // message body attribute.
            var responseConverters = new Dictionary<ushort, Type>();
            var responseBodyTypes = typeof(SecureDataClient).Assembly.GetTypes();

            foreach (var responseBodyType in responseBodyTypes)
            {
                var messageBodyAttribute =
                    responseBodyType.GetCustomAttributes(typeof(MessageBodyAttribute), false).OfType
                        <MessageBodyAttribute>().FirstOrDefault();
                if (messageBodyAttribute != null)
                {
                    // Two types declaring the same message type make Add throw, which fails the
                    // static initializer and so every use of the client.
                    responseConverters.Add(messageBodyAttribute.MessageType, responseBodyType);
                }
            }

            return responseConverters;
        }

        /// <summary>
        /// Converts and validates that a response message is of the expected type. 
        /// This method operates in a forgiving way assuming that unexpected messages are warnings.
        /// </summary>
        /// <param name="requestMessageType">The type of the request message.</param>
        /// <param name="expectedResponseType">The expected response message type.</param>
        /// <param name="responseTransportFrame">The response expected in the format of the transport frame.</param>
        /// <returns>The response message either converted from JSON or as an error message with a response code of <see cref="ResultCode.Failure"/>.</returns>
        private static object ConvertAndValidateResponse(
            RequestMessageType requestMessageType,
            ResponseMessageType expectedResponseType,
            ITransportFrame responseTransportFrame)
        {
            // A missing frame or payload is reported as a failure result rather than an exception.
            if (responseTransportFrame == null || responseTransportFrame.Payload == null)
            {
                ServiceTrace.LogWarning(Properties.Resources.SecureDataClient_InvalidPayload);
                return BuildErrorResponse(ResultCode.Failure, Properties.Resources.SecureDataClient_InvalidPayload);
            }

            var jsonMessage = Encoding.UTF8.GetString(responseTransportFrame.Payload);

            // An exception response is always passed on for conversion even when a different type
            // was expected; the mismatch is only traced.
            if (responseTransportFrame.MessageType == (ushort)ResponseMessageType.Exception)
            {
                if (responseTransportFrame.MessageType != (ushort)expectedResponseType)
                {
                    ServiceTrace.LogTrace(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            Properties.Resources.SecureDataClient_UnexpectedResponseMessageType,
                            responseTransportFrame.MessageType,
                            requestMessageType));
                }
            }
            else if (responseTransportFrame.MessageType != (ushort)expectedResponseType)
            {
                // Error condition here
                var errorMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    Properties.Resources.SecureDataClient_UnexpectedResponseMessageType,
                    responseTransportFrame.MessageType,
                    requestMessageType);
                ServiceTrace.LogWarning(errorMessage);
                return BuildErrorResponse(ResultCode.Failure, errorMessage);
            }

            // The frame's own message type, not the expected type, chooses the body type used for
            // deserialization.
            return ConvertMessage(responseTransportFrame.MessageType, jsonMessage);
        }

        /// <summary>
        ///   Sends the message and receives the response, also performing JSON conversions, message type
        ///   validations and exception handling.
        /// </summary>
        /// <param name = "requestMessageType">Type of the request message.</param>
        /// <param name = "requestMessage">The request message.</param>
        /// <param name = "expectedResponseType">Expected type of the response message.</param>
        /// <returns>
        ///   A response message either a specific return message or an error message wrapped up in a
        ///   <see cref = "ResultOnlyResponseBody" />.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Making the client as robust as possible.")]
        protected object SendReceive(
            RequestMessageType requestMessageType, object requestMessage, ResponseMessageType expectedResponseType)
        {
            // A null request is the only case that throws; every other failure is returned as a
            // failure result.
            ThrowHelper.ThrowIfArgumentNull(requestMessage, "requestMessage");
            // Stays true until the connection is established, so a timeout or I/O error while
            // connecting is reported as a connection timeout.
            var isConnecting = true;

            try
            {
                // Serialize the request
                var json = ToJson(requestMessage);
                var jsonBytes = Encoding.UTF8.GetBytes(json);

                // The connection is opened lazily on first use and reused by later calls on the
                // same stream.
                if (!this.clientStream.IsConnected)
                {
                    this.clientStream.Connect();
                }

                // From here on, a timeout belongs to the exchange itself rather than to
                // connecting.
                isConnecting = false;

                // Send and recieve the request
                var responseTransportFrame =
                    this.clientStream.SendReceive(new TransportFrame((ushort)requestMessageType, jsonBytes));

                return ConvertAndValidateResponse(
                    requestMessageType, expectedResponseType, responseTransportFrame);
            }
            catch (TimeoutException)
            {
                ServiceTrace.LogWarning(
                    isConnecting ? Properties.Resources.SecureDataClient_TimeoutConnection : Properties.Resources.SecureDataClient_Timeout);
                return
                    BuildErrorResponse(
                        ResultCode.Failure,
                        isConnecting ? Properties.Resources.SecureDataClient_TimeoutConnection : Properties.Resources.SecureDataClient_Timeout);
            }
            catch (System.IO.IOException ex)
            {
                // An I/O error during connect is treated as a connection timeout, because a
                // timeout can arrive wrapped in an I/O exception.
                if (isConnecting)
                {
                    ServiceTrace.LogWarning(Properties.Resources.SecureDataClient_TimeoutConnection);
                    return
                        BuildErrorResponse(
                            ResultCode.Failure,
                            Properties.Resources.SecureDataClient_TimeoutConnection);
                }

                // Unable to resolve the specific case of the timeout.
                // Some implementations of the transport layer wrap the timeout in a IOException so if the exception type is IO then testing for a timeout.
                var message = string.Format(
                    CultureInfo.InvariantCulture, Properties.Resources.SecureDataClient_SendRecieveException, ex.Message);
                ServiceTrace.LogWarning(message);
                ServiceTrace.LogTrace(Properties.Resources.SecureDataClient_SendRecieveException, ex);
                return BuildErrorResponse(ResultCode.Failure, message);
            }
            catch (Exception ex)
            {
                var message = string.Format(
                    CultureInfo.InvariantCulture, Properties.Resources.SecureDataClient_SendRecieveException, ex.Message);
                ServiceTrace.LogWarning(message);
                ServiceTrace.LogTrace(Properties.Resources.SecureDataClient_SendRecieveException, ex);
                return BuildErrorResponse(ResultCode.Failure, message);
            }
        }

        #endregion
    }
}
