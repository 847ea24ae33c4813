using System;
using System.Diagnostics.CodeAnalysis;
using ElleLix.DataStore.Consumer.V3.Messages;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    ///     Utility class which provides access to ElleLix Secure Storage.
    /// </summary>
    public static class SecureStorage
    {
        /// <summary>
        ///     Tests the connection.
        /// </summary>
        /// <returns>the result.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Deliberately catching all exceptions.")]
        public static StorageResult TestConnection()
        {
            try
            {
                // The client is disposed even when TestConnection throws, and every exception is
                // turned into an Error result. Only the exception message is traced.
                using (var secureDataClient = new SecureDataClient())
                {
                    return secureDataClient.TestConnection();
                }
            }
            catch (Exception exception)
            {
                ServiceTrace.LogTrace("Caught exception while testing connection to SDS. {0}", exception.Message);
                // The returned message is generic, and the exception detail goes only to the trace
                // log.
                return new StorageResult(ResultCode.Error, "Error testing connection.");
            }
        }

        /// <summary>
        ///     Gets the secret names.
        /// </summary>
        /// <returns>The secret names.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Method involves a cross-process, communications request, so a method is more suitable")]
        public static GetNamesResult GetNames()
        {
            // Each call opens its own client and connection and disposes it afterwards, so these
            // static methods share no connection state.
            using (var secureDataClient = new SecureDataClient())
            {
                return secureDataClient.GetNames();
            }
        }

        /// <summary>
        ///     Gets the value of a secret.
        /// </summary>
        /// <param name="secretName">
        ///     Name of the secret.
        /// </param>
        /// <returns>
        ///     The secret.
        /// </returns>
        public static GetSecretResult GetSecret(string secretName)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                return secureDataClient.GetSecret(secretName);
            }
        }

        /// <summary>
        ///     Add or update secret value.
        /// </summary>
        /// <remarks>
        ///     When updating a secret, any existing security and access control will be replaced with the
        ///     defaults.
        /// </remarks>
        /// <param name="secretName">
        ///     Name of the secret to add or update.
        /// </param>
        /// <param name="secretValue">
        ///     The secret value.
        /// </param>
        /// <returns>
        ///     The result.
        /// </returns>
        public static StorageResult SetSecret(string secretName, string secretValue)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                // This calls the overload without rules, which sends null rules. When updating an
                // existing secret, its access control is therefore reset to the defaults.
                return secureDataClient.SetSecret(secretName, secretValue);
            }
        }

        /// <summary> Deletes the secret described by secretName. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <returns> The result.</returns>
        public static StorageResult DeleteSecret(string secretName)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                return secureDataClient.DeleteSecret(secretName);
            }
        }

        /// <summary> Set a secret as the current user. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <param name="secretValue">The secret value.</param>
        /// <returns> .</returns>
        public static StorageResult SetSecretAsCurrentUser(string secretName, string secretValue)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                // This grants full control to the current user only, instead of using the service
                // defaults.
                var accessControl = new AccessControlEntry(WellKnownUser.Current, AccessMask.FullControl);
                return secureDataClient.SetSecret(secretName, secretValue, accessControl);
            }
        }

        /// <summary> Set a secret as part of the administrators Group. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <param name="secretValue">The secret value.</param>
        /// <returns> .</returns>
        public static StorageResult SetSecretAsAdministratorsGroup(string secretName, string secretValue)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                // This grants full control to the group named by WellKnownGroup.Elevated.
                var accessControl = new AccessControlEntry(WellKnownGroup.Elevated, AccessMask.FullControl);
                return secureDataClient.SetSecret(secretName, secretValue, accessControl);
            }
        }

        /// <summary> Set a secret as a def group Group. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <param name="secretValue">The secret value.</param>
        /// <param name="groupName"> The name of the nt group/name of group on system to grant full access to the secret.</param>
        /// <returns> .</returns>
        public static StorageResult SetSecretAsGroup(string secretName, string secretValue, string groupName)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                // CreateForGroup runs before SetSecret, so any check it makes on groupName happens
                // before the secret name is checked.
                var accessControl = AccessControlEntry.CreateForGroup(groupName, AccessMask.FullControl);
                return secureDataClient.SetSecret(secretName, secretValue, accessControl);
            }
        }

        /// <summary> Gets access control. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <returns> The secret.</returns>
        public static GetAccessControlResponse GetAccessControl(string secretName)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                return secureDataClient.GetAccessControl(secretName);
            }
        }

        /// <summary> Add access rule. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <param name="rule">       The rule.</param>
        /// <returns> The result.</returns>
        public static StorageResult AddAccessRule(string secretName, AccessControlEntry rule)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                return secureDataClient.AddAccessRule(secretName, rule);
            }
        }

        /// <summary> Removes the template access folder access rule described by secretName. </summary>
        /// <param name="secretName"> Name of the secret.</param>
        /// <param name="rule">       The rule.</param>
        /// <returns> The result.</returns>
        public static StorageResult RemoveAccessRule(string secretName, AccessControlEntry rule)
        {
            using (var secureDataClient = new SecureDataClient())
            {
                return secureDataClient.RemoveAccessRule(secretName, rule);
            }
        }
    }
}
