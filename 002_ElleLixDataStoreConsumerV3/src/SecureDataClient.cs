using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ElleLix.DataStore.Consumer.V3.Messages;
using ElleLix.DataStore.Consumer.V3.Properties;
using ElleLix.DataStore.Consumer.V3.Transport;
using System.Collections;


namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary> A secure data client. </summary>
    internal sealed class SecureDataClient : ClientBase, ISecureDataClient
    {
        /// <summary>
        /// Every client created with the default constructor connects to this fixed local pipe
        /// name. The service must listen on the same name.
        /// </summary>
        private const string PipeName = "ElleLixDataStore";
        /// <summary>
        /// Maximum message length: 1024 * 1024 = 1,048,576 bytes (1 MiB).
        /// </summary>
        private const int MaximumMessageLength = 1024 * 1024;

        /// <summary>
        /// Timeout values are in milliseconds. Configured values outside each Minimum/Maximum pair
        /// are clamped in the static constructor, while the setters throw instead.
        /// </summary>
        private const int MinimumReadTimeout = 1000;
        private const int MaximumReadTimeout = 60000;

        private const int MinimumWriteTimeout = 100;
        private const int MaximumWriteTimeout = 60000;

        private const int MinimumConnectTimeout = 500;
        private const int MaximumConnectTimeout = 20000;

        private static int readTimeout;
        private static int writeTimeout;
        private static int connectionTimeout;

        /// <summary>Initializes static members of the <see cref="SecureDataClient"/> class.</summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Logic seems fair to me.")]
        static SecureDataClient()
        {
            // Handle reading read timeout setting.
            var userSetReadTimeout = Settings.Default.ReadTimeout;
            // A configured read timeout below 1000 is raised to 1000 and one above 60000 is
            // lowered to 60000. For example, 0 becomes 1000 and 90000 becomes 60000.
            if (userSetReadTimeout < MinimumReadTimeout)
            {
                userSetReadTimeout = MinimumReadTimeout;
            }

            if (userSetReadTimeout > MaximumReadTimeout)
            {
                userSetReadTimeout = MaximumReadTimeout;
            }

            readTimeout = userSetReadTimeout;

            // Handle reading write timeout setting.
            var userSetWriteTimeout = Settings.Default.WriteTimeout;
            // The write timeout is clamped to the range 100 to 60000 in the same way.
            if (userSetWriteTimeout < MinimumWriteTimeout)
            {
                userSetWriteTimeout = MinimumWriteTimeout;
            }

            if (userSetWriteTimeout > MaximumWriteTimeout)
            {
                userSetWriteTimeout = MaximumWriteTimeout;
            }

            writeTimeout = userSetWriteTimeout;

            // Handle reading connect timeout setting.
            var userSetConnectTimeout = Settings.Default.ConnectTimeout;
            // The connect timeout is clamped to the range 500 to 20000 in the same way.
            if (userSetConnectTimeout < MinimumConnectTimeout)
            {
                userSetConnectTimeout = MinimumConnectTimeout;
            }

            if (userSetConnectTimeout > MaximumConnectTimeout)
            {
                userSetConnectTimeout = MaximumConnectTimeout;
            }

            connectionTimeout = userSetConnectTimeout;
        }

        /// <summary> Initializes a new instance of the <see cref="SecureDataClient"/> class.</summary>
        public SecureDataClient()
            : base(PipeName, readTimeout, writeTimeout, connectionTimeout, MaximumMessageLength)
        { }

        /// <summary> Initializes a new instance of the <see cref="SecureDataClient"/> class.</summary>
        /// <param name="stream"> The stream.</param>
        internal SecureDataClient(IClientStream stream)
            : base(stream)
        { }
        /// <summary> Gets or sets the write timeout. </summary>
        /// <exception cref="ArgumentOutOfRangeException"> write timeout is out of range.</exception>
        public static int WriteTimeout
        {
            get
            {
                return writeTimeout;
            }

            set
            {
                // Unlike the configured settings, values set in code are not clamped and are
                // rejected instead. The fields are static and shared by every client.
                if (value < MinimumWriteTimeout || value > MaximumWriteTimeout)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                writeTimeout = value;
            }
        }

        /// <summary> Gets or sets the read timeout. </summary>
        /// <exception cref="ArgumentOutOfRangeException"> read timeout is out of range.</exception>
        public static int ReadTimeout
        {
            get
            {
                return readTimeout;
            }

            set
            {
                if (value < MinimumReadTimeout || value > MaximumReadTimeout)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                readTimeout = value;
            }
        }

        /// <summary> Gets or sets the connect timeout. </summary>
        /// <exception cref="ArgumentOutOfRangeException"> connect timeout is out of range.</exception>
        public static int ConnectTimeout
        {
            get
            {
                return connectionTimeout;
            }

            set
            {
                if (value < MinimumConnectTimeout || value > MaximumConnectTimeout)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                connectionTimeout = value;
            }
        }

        /// <summary> Gets the names. </summary>
        /// <returns> The names.</returns>
        public GetNamesResult GetNames()
        {
            var requestBody = new GetNamesRequestBody();

            // The reply is either the expected body type or a result-only body that carries the
            // service's failure code. Any other type is reported as Failure.
            var response = this.SendReceive(RequestMessageType.GetNames, requestBody, ResponseMessageType.GetNames);

            var getNamesResponseBody = response as GetNamesResponseBody;
            if (getNamesResponseBody != null)
            {
                return new GetNamesResult(ResultCode.Success, string.Empty, getNamesResponseBody.Names);
            }

            var resultOnlyResponseBody = response as ResultOnlyResponseBody;
            if (resultOnlyResponseBody != null)
            {
                // On a result-only reply the name list is null, so callers must check Result
                // before reading it.
                return new GetNamesResult(resultOnlyResponseBody.Result, resultOnlyResponseBody.ErrorMessage, null);
            }

            return new GetNamesResult(ResultCode.Failure, Resources.ResponseUnexpectedMessageTypeReceived, null);
        }
        /// <summary> Gets a secret. </summary>
        /// <param name="secretName">   Name of the secret.</param>
        /// <returns> The secret.</returns>
        public GetSecretResult GetSecret(string secretName)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");
            var requestBody = new GetSecretRequestBody { Name = secretName };

            var response = this.SendReceive(RequestMessageType.GetSecret, requestBody, ResponseMessageType.SingleValue);

            var singleValueResponse = response as SingleValueResponseBody;
            if (singleValueResponse != null)
            {
                return new GetSecretResult(ResultCode.Success, string.Empty, singleValueResponse.Value);
            }

            var resultOnlyResponseBody = response as ResultOnlyResponseBody;
            if (resultOnlyResponseBody != null)
            {
                // The secret value is null whenever the service returns no value body.
                return new GetSecretResult(resultOnlyResponseBody.Result, resultOnlyResponseBody.ErrorMessage, null);
            }

            return new GetSecretResult(ResultCode.Failure, Resources.ResponseUnexpectedMessageTypeReceived, null);
        }

        /// <summary> Sets a secret. </summary>
        /// <param name="secretName">    Name of the secret.</param>
        /// <param name="secretValue">   The secret value.</param>
        /// <returns> The result.</returns>
        public StorageResult SetSecret(string secretName, string secretValue)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");

            // AccessRules is null here, so no rules are sent. According to the SecureStorage
            // remarks, the service then applies its default security and access control.
            var requestBody = new SetSecretUserGroupRequestBody { Name = secretName, Value = secretValue, AccessRules = null };

            var response = this.SendReceive(RequestMessageType.SetSecretUserGroup, requestBody, ResponseMessageType.ResultOnly);

            return HandleResultOnlyResponse(response);
        }

        /// <summary> Deletes a secret. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <returns> The result.</returns>
        public StorageResult DeleteSecret(string secretName)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");

            var requestBody = new DeleteSecretRequestBody { Name = secretName };

            var response = this.SendReceive(RequestMessageType.DeleteSecret, requestBody, ResponseMessageType.ResultOnly);

            return HandleResultOnlyResponse(response);
        }

        /// <summary> Sets a secret. </summary>
        /// <param name="secretName">    Name of the secret.</param>
        /// <param name="secretValue">   The secret value.</param>
        /// <param name="rules">         The rules.</param>
        /// <returns> The result.</returns>
        public StorageResult SetSecret(string secretName, string secretValue, IEnumerable<AccessControlEntry> rules)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");
            // The rules sequence must not be null, but it may be empty. An empty sequence is sent
            // as it is, which is different from sending null.
            ThrowHelper.ThrowIfArgumentNull(rules, "rules");

            var setSecretUserGroupRequestBody = new SetSecretUserGroupRequestBody
            {
                Name = secretName,
                Value = secretValue,
                AccessRules = rules.ToProtocol(),
            };

            var response = this.SendReceive(
                RequestMessageType.SetSecretUserGroup,
                setSecretUserGroupRequestBody,
                ResponseMessageType.ResultOnly);

            return HandleResultOnlyResponse(response);
        }

        /// <summary> Sets a secret. </summary>
        /// <param name="secretName">   Name of the secret.</param>
        /// <param name="secretValue">  The secret value.</param>
        /// <param name="rule">         The rule.</param>
        /// <returns> The result.</returns>
        public StorageResult SetSecret(string secretName, string secretValue, AccessControlEntry rule)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");
            ThrowHelper.ThrowIfArgumentNull(rule, "rule");

            var setSecretUserGroupRequestBody = new SetSecretUserGroupRequestBody
            {
                Name = secretName,
                Value = secretValue,
                AccessRules = new List<JsonUserGroupAccessRule> { rule.ToProtocol() },
            };

            var response = this.SendReceive(
                RequestMessageType.SetSecretUserGroup,
                setSecretUserGroupRequestBody,
                ResponseMessageType.ResultOnly);

            return HandleResultOnlyResponse(response);
        }

        /// <summary> Gets access control. </summary>
        /// <param name="secretName">   Name of the secret.</param>
        /// <returns> The secret.</returns>
        public GetAccessControlResponse GetAccessControl(string secretName)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");

            var getAccessControlRequestBody = new AccessControlRequestBody { Name = secretName };

            var response = this.SendReceive(RequestMessageType.GetAccessControl, getAccessControlRequestBody, ResponseMessageType.GetAccessControl);

            var accessControlResponse = response as AccessControlResponseBody;
            if (accessControlResponse != null)
            {
                // The reply's Security and AccessRules are converted without a null check, so a
                // success body must include both.
                return new GetAccessControlResponse(
                    ResultCode.Success,
                    string.Empty,
                    accessControlResponse.Security.ToApi(),
                    accessControlResponse.AccessRules.ToApi());
            }

            var resultOnlyResponseBody = response as ResultOnlyResponseBody;
            if (resultOnlyResponseBody != null)
            {
                return new GetAccessControlResponse(resultOnlyResponseBody.Result, resultOnlyResponseBody.ErrorMessage, null, null);
            }

            return new GetAccessControlResponse(ResultCode.Failure, Resources.ResponseUnexpectedMessageTypeReceived, null, null);
        }

        /// <summary> Add access rule. </summary>
        /// <param name="secretName">   Name of the secret.</param>
        /// <param name="rule">         The rule.</param>
        /// <returns> The result.</returns>
        public StorageResult AddAccessRule(string secretName, AccessControlEntry rule)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");
            ThrowHelper.ThrowIfArgumentNull(rule, "rule");

            var addAccessRuleRequestBody = new AccessControlRequestBody
            {
                Name = secretName,
                UserGroupRule = rule.ToProtocol(),
            };

            var response = this.SendReceive(
                RequestMessageType.AddAccessRuleUserGroup,
                addAccessRuleRequestBody,
                ResponseMessageType.ResultOnly);

            return HandleResultOnlyResponse(response);
        }

        /// <summary> Removes the template access folder access rule described by secretName. </summary>
        /// <param name="secretName">   Name of the secret.</param>
        /// <param name="rule">         The rule.</param>
        /// <returns> The result.</returns>
        public StorageResult RemoveAccessRule(string secretName, AccessControlEntry rule)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(secretName, "secretName");
            ThrowHelper.ThrowIfArgumentNull(rule, "rule");
            var removeTemplateAccessRequestBody = new AccessControlRequestBody
            {
                Name = secretName,
                UserGroupRule = rule.ToProtocol(),
            };

            var response = this.SendReceive(
                RequestMessageType.RemoveAccessRuleUserGroup,
                removeTemplateAccessRequestBody,
                ResponseMessageType.ResultOnly);

            return HandleResultOnlyResponse(response);
        }
    }
}
