/*
 * Drives the data store client library once through each operation, in order: set a secret, read
 * it back, list the names, show its access rules, and delete it. Each step prints its result code
 * and error message, and a failed step does not stop the steps after it. Exit code 2 means the
 * arguments were wrong; otherwise the delete alone decides the code, 0 on success and 1 on
 * failure.
 */
using System;
using ElleLix.DataStore.Consumer.V3;

namespace SecureStorageExample
{
    /// <summary>
    /// Sets a secret in the running data store service, reads it back, lists the names, shows its
    /// access rules and deletes it. Usage: SecureStorageExample.exe NAME VALUE
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly two arguments are needed, the secret name and its value.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: SecureStorageExample.exe NAME VALUE");
                return 2;
            }

            var name = args[0];
            var set = SecureStorage.SetSecret(name, args[1]);
            Console.WriteLine("SetSecret: {0} {1}", set.Result, set.ErrorMessage);

            var secret = SecureStorage.GetSecret(name);
            Console.WriteLine("GetSecret: {0} value '{1}' {2}", secret.Result, secret.Value, secret.ErrorMessage);

            var names = SecureStorage.GetNames();
            Console.WriteLine("GetNames: {0} [{1}]", names.Result, string.Join(", ", names.AvailableNames));

            var access = SecureStorage.GetAccessControl(name);
            Console.WriteLine("GetAccessControl: {0} {1}", access.Result, access.ErrorMessage);
            // The rules are listed only when the call succeeded; on failure only the result and
            // message are printed.
            if (access.Result == ResultCode.Success)
            {
                foreach (var rule in access.AccessRules)
                {
                    Console.WriteLine("  {0} {1}: {2}", rule.ContextType, rule.Name, rule.Access);
                }
            }

            var deleted = SecureStorage.DeleteSecret(name);
            Console.WriteLine("DeleteSecret: {0} {1}", deleted.Result, deleted.ErrorMessage);
            return deleted.Result == ResultCode.Success ? 0 : 1;
        }
    }
}
