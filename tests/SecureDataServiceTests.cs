/*
 * Runs the secure storage client against a data store service hosted inside the test, plus raw
 * frames sent over the same named pipe. Each test starts a service inside a using block, so
 * disposal ends it before the next test. Secret names are random because stored secrets outlive
 * the service object. The helpers Rules and Send check the shape of every response they read.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using ElleLix.DataStore.Consumer.V3;
using ElleLix.DataStore.Consumer.V3.Messages;
using ElleLix.DataStore.Consumer.V3.Transport;
using ElleLix.Security.SecureData;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client library against a data store service started in the test. One class, so no two
    /// services share the pipe name at once.
    /// </summary>
    public class SecureDataServiceTests
    {
        [Fact]
        public void SecretIsSetReadListedAndDeleted()
        {
            var name = NewName();
            using (var service = new SecureDataService())
            {
                service.StartService();

                // Confirms the pipe is reachable before any data calls.
                Assert.Equal(ResultCode.Success, SecureStorage.TestConnection().Result);
                Assert.Equal(ResultCode.Success, SecureStorage.SetSecret(name, "value one").Result);
                var secret = SecureStorage.GetSecret(name);
                Assert.Equal(ResultCode.Success, secret.Result);
                Assert.Equal("value one", secret.Value);
                Assert.Contains(name, SecureStorage.GetNames().AvailableNames);

                Assert.Equal(ResultCode.Success, SecureStorage.DeleteSecret(name).Result);
                Assert.DoesNotContain(name, SecureStorage.GetNames().AvailableNames);
                // After deletion a read fails with a null value, and a second delete also fails
                // rather than reporting success.
                var deleted = SecureStorage.GetSecret(name);
                Assert.Equal(ResultCode.Failure, deleted.Result);
                Assert.Null(deleted.Value);
                Assert.Equal(ResultCode.Failure, SecureStorage.DeleteSecret(name).Result);
            }
        }

        [Fact]
        public void AccessRulesAreAddedReplacedAndRemoved()
        {
            var name = NewName();
            using (var service = new SecureDataService())
            {
                service.StartService();
                // The expected list holds one rule: the built-in Administrators SID with
                // FullControl.
                Assert.Equal(ResultCode.Success, SecureStorage.SetSecretAsAdministratorsGroup(name, "value").Result);
                Assert.Equal(new[] { "Group S-1-5-32-544 FullControl" }, Rules(name));

                Assert.Equal(ResultCode.Success, SecureStorage.AddAccessRule(name, new AccessControlEntry(WellKnownGroup.Everyone, AccessMask.Read)).Result);
                // Adding a second rule for Everyone replaces the first. The expected list has one
                // S-1-1-0 entry showing the combined flags "Read, Write", not two entries.
                Assert.Equal(ResultCode.Success, SecureStorage.AddAccessRule(name, new AccessControlEntry(WellKnownGroup.Everyone, AccessMask.Read | AccessMask.Write)).Result);
                Assert.Equal(new[] { "Group S-1-5-32-544 FullControl", "Group S-1-1-0 Read, Write" }, Rules(name));

                // Removing with only Read drops the whole Everyone entry, not just its Read bit.
                Assert.Equal(ResultCode.Success, SecureStorage.RemoveAccessRule(name, new AccessControlEntry(WellKnownGroup.Everyone, AccessMask.Read)).Result);
                Assert.Equal(new[] { "Group S-1-5-32-544 FullControl" }, Rules(name));

                Assert.Equal(ResultCode.Failure, SecureStorage.GetAccessControl(NewName()).Result);
                // Cleanup only; the result is not checked.
                SecureStorage.DeleteSecret(name);
            }
        }

        [Fact]
        public void SecretsSurviveARestartAndAStoppedServiceStartsAgain()
        {
            var name = NewName();
            using (var service = new SecureDataService())
            {
                service.StartService();
                Assert.Equal(ResultCode.Success, SecureStorage.SetSecret(name, "kept").Result);
                service.StopService();
                // A stopped service makes client calls fail, yet the same object can be started
                // again.
                Assert.Equal(ResultCode.Failure, SecureStorage.GetSecret(name).Result);
                service.StartService();
                Assert.Equal("kept", SecureStorage.GetSecret(name).Value);
            }

            // A new service object still returns the secret, so storage persists beyond one
            // instance.
            using (var service = new SecureDataService())
            {
                service.StartService();
                Assert.Equal("kept", SecureStorage.GetSecret(name).Value);
                SecureStorage.DeleteSecret(name);
            }
        }

        [Fact]
        public void TestConnectionWithNoServiceIsAFailure()
        {
            // Depends on no service running. Every other test disposes its service before it
            // returns.
            var result = SecureStorage.TestConnection();

            Assert.Equal(ResultCode.Failure, result.Result);
            Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        }

        [Fact]
        public void BadRequestsGetAFailureAndTheConnectionStaysUsable()
        {
            // The pipe name must match the one the service listens on.
            using (var service = new SecureDataService())
            using (var stream = new LocalNamedPipeClientStream(
                new PipeClientStream(new NamedPipeClientStream(".", "ElleLixDataStore", PipeDirection.InOut)), 5000, 5000, 2000, 1 << 20))
            {
                service.StartService();
                stream.Connect();

                // A null frame is rejected locally with an exception, and the connection remains
                // open.
                Assert.Throws<ArgumentNullException>(() => stream.SendReceive(null));
                // An unknown type, a body that is not JSON, and a GetSecret body with only the v
                // field each fail. The TestConnection call that follows on the same connection
                // still succeeds.
                Assert.Equal(ResultCode.Failure, Send(stream, 999, "{\"v\":2}").Result);
                Assert.Equal(ResultCode.Failure, Send(stream, (ushort)RequestMessageType.GetSecret, "not json").Result);
                Assert.Equal(ResultCode.Failure, Send(stream, (ushort)RequestMessageType.GetSecret, "{\"v\":2}").Result);
                Assert.Equal(ResultCode.Success, Send(stream, (ushort)RequestMessageType.TestConnection, "{\"v\":2}").Result);
            }
        }

        /// <summary>
        /// Sends one frame and returns the parsed reply. Every reply, even for a bad request, must
        /// be ResultOnly.
        /// </summary>
        private static ResultOnlyResponseBody Send(LocalNamedPipeClientStream stream, ushort messageType, string body)
        {
            var reply = stream.SendReceive(new TransportFrame(messageType, Encoding.UTF8.GetBytes(body)));
            Assert.Equal((ushort)ResponseMessageType.ResultOnly, reply.MessageType);
            var result = JsonConvert.DeserializeObject<ResultOnlyResponseBody>(Encoding.UTF8.GetString(reply.Payload));
            // Success must come with an empty ErrorMessage and failure with a non-empty one. The
            // Length access also requires that ErrorMessage is never null.
            Assert.NotEqual(result.Result == ResultCode.Success, result.ErrorMessage.Length > 0);
            return result;
        }

        /// <summary>
        /// Formats each rule as "ContextType Name Access" for order-sensitive comparison. It also
        /// asserts that SecretSecurity.AccessRules is empty, so rules appear only in the top-level
        /// list.
        /// </summary>
        private static string[] Rules(string name)
        {
            var response = SecureStorage.GetAccessControl(name);
            Assert.Equal(ResultCode.Success, response.Result);
            Assert.Empty(response.SecretSecurity.AccessRules);
            return response.AccessRules.Select(r => r.ContextType + " " + r.Name + " " + r.Access).ToArray();
        }

        private static string NewName()
        {
            // "test." plus 32 hex digits avoids clashes with secrets left over from earlier runs.
            return "test." + Guid.NewGuid().ToString("N");
        }
    }
}
