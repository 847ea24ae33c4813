/*
 * Declares the calls of a secure data client. They cover a connection test, listing secret names,
 * and reading, writing or deleting a secret by name. They also read, add or remove a secret's
 * access control entries. SetSecret can take no rule, one rule or several rules, and every client
 * is IDisposable.
 */
using System;
using System.Collections.Generic;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// The operations of a secure data client.
    /// </summary>
    internal interface ISecureDataClient : IDisposable
    {
        StorageResult TestConnection();

        GetNamesResult GetNames();

        GetSecretResult GetSecret(string secretName);

        StorageResult SetSecret(string secretName, string secretValue);

        StorageResult SetSecret(string secretName, string secretValue, IEnumerable<AccessControlEntry> rules);

        StorageResult SetSecret(string secretName, string secretValue, AccessControlEntry rule);

        StorageResult DeleteSecret(string secretName);

        GetAccessControlResponse GetAccessControl(string secretName);

        StorageResult AddAccessRule(string secretName, AccessControlEntry rule);

        StorageResult RemoveAccessRule(string secretName, AccessControlEntry rule);
    }
}
