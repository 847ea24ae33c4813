using System.Collections.Generic;
using ElleLix.DataStore.Consumer.V3.Messages;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// The response to the GetAccessControlRequest.
    /// </summary>
    public sealed class GetAccessControlResponse : StorageResult
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "GetAccessControlResponse" /> class.
        /// </summary>
        /// <param name = "resultCode">The result.</param>
        /// <param name = "errorMessage">The error message.</param>
        /// <param name = "secretSecurity">The access control configuration for the named secret if found. The parameter is ignored if the result code isn't success.</param>
        /// <param name="accessRules">The access rules for the named secret.</param>
        internal GetAccessControlResponse(
            ResultCode resultCode,
            string errorMessage,
            SecretSecurity secretSecurity,
            IEnumerable<AccessControlEntry> accessRules)
            : base(resultCode, errorMessage)
        {
            // Secret security is stored as given even when the result is not success; callers
            // should check the result code first.
            this.SecretSecurity = secretSecurity;
            // Access rules are kept as passed in, so null is possible.
            this.AccessRules = accessRules;
        }

        /// <summary>
        /// Gets or sets the secret security payload that represents the secret's security configuration.
        /// </summary>
        /// <value>
        /// The secret security.
        /// </value>
        public SecretSecurity SecretSecurity { get; set; }

        /// <summary>
        /// Gets or sets the access rules and mask associated with the secret.
        /// </summary>
        /// <value>
        /// The access rules.
        /// </value>
        public IEnumerable<AccessControlEntry> AccessRules { get; set; }
    }
}
