namespace ElleLix.DataStore.Consumer.V3.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElleLix.DataStore.Consumer.V3.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internal failure at location {0}..
        /// </summary>
        internal static string InternalFailure {
            get {
                return ResourceManager.GetString("InternalFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The message body could not be read from the pipe..
        /// </summary>
        internal static string PipeStream_ReadMessageError {
            get {
                return ResourceManager.GetString("PipeStream_ReadMessageError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expected a transport header of {0} bytes but read {1} bytes..
        /// </summary>
        internal static string PipeStream_ReadTransportHeader_BadCount {
            get {
                return ResourceManager.GetString("PipeStream_ReadTransportHeader_BadCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The transport header has an unsupported version {0}..
        /// </summary>
        internal static string PipeStream_ReadTransportHeader_BadVersion {
            get {
                return ResourceManager.GetString("PipeStream_ReadTransportHeader_BadVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The transport header is invalid..
        /// </summary>
        internal static string PipeStream_ReadTransportHeader_Invalid {
            get {
                return ResourceManager.GetString("PipeStream_ReadTransportHeader_Invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No transport header data was received..
        /// </summary>
        internal static string PipeStream_ReadTransportHeader_NoData {
            get {
                return ResourceManager.GetString("PipeStream_ReadTransportHeader_NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A request was received where a response was expected..
        /// </summary>
        internal static string PipeStream_ReadTransportHeader_RequestReceived {
            get {
                return ResourceManager.GetString("PipeStream_ReadTransportHeader_RequestReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The transport header gives an invalid message size..
        /// </summary>
        internal static string PipeStream_ReadTransportHeader_SizeInvalid {
            get {
                return ResourceManager.GetString("PipeStream_ReadTransportHeader_SizeInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The transport header gives a message size that is too large..
        /// </summary>
        internal static string PipeStream_ReadTransportHeader_TooBig {
            get {
                return ResourceManager.GetString("PipeStream_ReadTransportHeader_TooBig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unexpected response message type was received..
        /// </summary>
        internal static string ResponseUnexpectedMessageTypeReceived {
            get {
                return ResourceManager.GetString("ResponseUnexpectedMessageTypeReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The response carried no payload..
        /// </summary>
        internal static string SecureDataClient_InvalidPayload {
            get {
                return ResourceManager.GetString("SecureDataClient_InvalidPayload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The response message of type {0} could not be parsed: {1}.
        /// </summary>
        internal static string SecureDataClient_MessageParsingError {
            get {
                return ResourceManager.GetString("SecureDataClient_MessageParsingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The response message type {0} is unknown..
        /// </summary>
        internal static string SecureDataClient_MessageTypeUnknown {
            get {
                return ResourceManager.GetString("SecureDataClient_MessageTypeUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sending the request or receiving the response failed: {0}.
        /// </summary>
        internal static string SecureDataClient_SendRecieveException {
            get {
                return ResourceManager.GetString("SecureDataClient_SendRecieveException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed out waiting for the secure data service to respond..
        /// </summary>
        internal static string SecureDataClient_Timeout {
            get {
                return ResourceManager.GetString("SecureDataClient_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed out connecting to the secure data service..
        /// </summary>
        internal static string SecureDataClient_TimeoutConnection {
            get {
                return ResourceManager.GetString("SecureDataClient_TimeoutConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unexpected response message type {0} received for request {1}..
        /// </summary>
        internal static string SecureDataClient_UnexpectedResponseMessageType {
            get {
                return ResourceManager.GetString("SecureDataClient_UnexpectedResponseMessageType", resourceCulture);
            }
        }
    }
}
