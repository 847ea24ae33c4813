/*
 * Serves a local named pipe that keeps named secrets, each with a list of user and group access
 * rules, in one file encrypted with DPAPI for the local machine. StartService loads the file,
 * opens the first pipe instance and starts a listener thread. Each accepted instance moves into
 * connections and gets its own serving thread, while a fresh instance waits for the next client.
 * Serve reads a transport header and a UTF-8 JSON body, and HandleRequest dispatches on the
 * message type. One lock, syncRoot, guards the shared state, and every change rewrites the whole
 * file before the reply goes out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ElleLix.DataStore.Consumer.V3;
using ElleLix.DataStore.Consumer.V3.Messages;
using ElleLix.DataStore.Consumer.V3.Transport;
using ElleLix.Security.SecureData.Log;
using Newtonsoft.Json;

namespace ElleLix.Security.SecureData
{
	/// <summary>
	/// The secure data store: answers the client library's requests on the local named pipe and
	/// keeps the secrets in one file protected for the local machine.
	/// </summary>
	public sealed class SecureDataService : IDisposable
	{
		/// <summary>
		/// The pipe name the client library connects to.
		/// </summary>
		private const string PipeName = "ElleLixDataStore";
		/// <summary>
		/// Upper bound for one request body, 1024 * 1024 = 1,048,576 bytes; Serve drops a
		/// connection whose header claims more before it allocates a buffer of that size.
		/// </summary>
		private const int MaximumMessageLength = 1024 * 1024;

		/// <summary>
		/// A secret set without access rules gets full control for the administrators group.
		/// </summary>
		private const string ElevatedGroupSid = "S-1-5-32-544";

		/// <summary>
		/// Guards secrets, connections, listeningServer, listenerThread and running; HandleRequest
		/// holds it for a whole request, so requests from different connections run one at a time.
		/// </summary>
		private readonly object syncRoot = new object();
		/// <summary>
		/// Instances that have a client and are being served; StopService disposes them to end
		/// their blocked reads, and Serve removes its own instance when it exits.
		/// </summary>
		private readonly List<NamedPipeServerStream> connections = new List<NamedPipeServerStream>();
		private readonly string storeFilePath;
		/// <summary>
		/// Keyed by secret name with the default ordinal, case-sensitive comparer, so "Plant" and
		/// "plant" are two secrets; StartService replaces it with what Load returns.
		/// </summary>
		private Dictionary<string, StoredSecret> secrets = new Dictionary<string, StoredSecret>();
		/// <summary>
		/// The instance now waiting for the next client; it is replaced after each accept and after
		/// each failed wait, and is null only while stopped.
		/// </summary>
		private NamedPipeServerStream listeningServer;
		private Thread listenerThread;
		/// <summary>
		/// True from StartService until StopService; the threads read it under syncRoot to know
		/// when to return.
		/// </summary>
		private bool running;

		public SecureDataService()
		{
			// Resolves under the all-users application data folder; the folder itself is created
			// only when Save first runs.
			this.storeFilePath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElleLix", "SecureData", "SecureData.dat");
		}

		/// <summary>
		/// Loads the stored secrets and starts listening; the pipe is open when this returns.
		/// </summary>
		public void StartService()
		{
			lock (this.syncRoot)
			{
				// A second call while running returns without reloading the file or opening
				// another listener.
				if (this.running)
				{
					return;
				}

				// Loading comes before the pipe exists, so no request can see the empty starting
				// dictionary; if Load throws, running stays false and no thread starts.
				this.secrets = this.Load();
				// The first instance is made on the calling thread, so a client can connect as
				// soon as StartService returns.
				this.listeningServer = CreateServer();
				this.running = true;
				// A background thread does not keep the process alive once the foreground threads
				// end.
				this.listenerThread = new Thread(this.Listen) { IsBackground = true, Name = "ElleLix Data Store listener" };
				this.listenerThread.Start();
			}
		}

		/// <summary>
		/// Stops listening, closes the open connections and frees the pipe name.
		/// </summary>
		public void StopService()
		{
			// The listener is copied out so that Join runs outside the lock; Listen takes syncRoot
			// on every pass, so joining while holding it would deadlock.
			Thread listener;
			lock (this.syncRoot)
			{
				if (!this.running)
				{
					return;
				}

				// Cleared first, so that Listen and its catch block see the stop and return
				// instead of making a new instance.
				this.running = false;
				// Disposing the waiting server ends its WaitForConnection, and disposing the
				// connections ends their reads.
				this.listeningServer.Dispose();
				this.listeningServer = null;
				foreach (var connection in this.connections)
				{
					connection.Dispose();
				}

				this.connections.Clear();
				listener = this.listenerThread;
				this.listenerThread = null;
			}

			// Only the listener is awaited; serving threads end by themselves once reads on their
			// disposed streams fail.
			listener.Join();
		}

		public void RunAsConsoleService()
		{
			this.StartService();
			Console.WriteLine("ElleLix Data Store service is running on pipe '{0}'. Press Enter to stop it.", PipeName);
			// Stops on Enter, and also when standard input ends, since ReadLine then returns null.
			Console.ReadLine();
			this.StopService();
			Console.WriteLine("ElleLix Data Store service stopped.");
		}

		public void Dispose()
		{
			// Safe to repeat in the sense that StopService returns at once when the service is not
			// running.
			this.StopService();
		}

		private static NamedPipeServerStream CreateServer()
		{
			// MaxAllowedServerInstances lets one waiting instance coexist with any number of
			// connected ones; byte mode fits because messages are framed by the header's length
			// field.
			return new NamedPipeServerStream(
				PipeName,
				PipeDirection.InOut,
				NamedPipeServerStream.MaxAllowedServerInstances,
				PipeTransmissionMode.Byte,
				PipeOptions.Asynchronous);
		}

		private void Listen()
		{
			while (true)
			{
				NamedPipeServerStream server;
				lock (this.syncRoot)
				{
					if (!this.running)
					{
						return;
					}

					// The wait below runs outside the lock so that StopService can take it and
					// dispose this instance to end the wait.
					server = this.listeningServer;
				}

				try
				{
					server.WaitForConnection();
				}
				catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
				{
					// After a stop the failure is the expected end of the wait; while still
					// running, the broken instance is logged, disposed and replaced, and listening
					// goes on.
					lock (this.syncRoot)
					{
						if (!this.running)
						{
							return;
						}

						ServiceTrace.LogInfo("Waiting for a data store connection failed: " + ex.Message);
						server.Dispose();
						this.listeningServer = CreateServer();
					}

					continue;
				}

				lock (this.syncRoot)
				{
					// A client that connected just as the service stopped is dropped here instead
					// of being served.
					if (!this.running)
					{
						server.Dispose();
						return;
					}

					// A new instance listens before this connection is served, so several
					// connections can be open at once.
					this.connections.Add(server);
					this.listeningServer = CreateServer();
				}

				// One thread per connection; the lambda captures this pass's local server, not the
				// field, which has already moved on.
				new Thread(() => this.Serve(server)) { IsBackground = true, Name = "ElleLix Data Store connection" }.Start();
			}
		}

		/// <summary>
		/// Answers the requests of one connection until the client closes it.
		/// </summary>
		private void Serve(NamedPipeServerStream connection)
		{
			try
			{
				// The header buffer is reused for every request; each pass reads one header, then
				// its body, then writes one reply, and an end of stream before a header is the
				// normal close.
				var headerBytes = new byte[TransportHeader.SizeInBytes];
				while (ReadFully(connection, headerBytes))
				{
					var header = TransportHeader.FromBytes(headerBytes);
					// The header must be version two, marked as a request, and claim 0 to
					// 1,048,576 bytes; a claimed length of 2,000,000 ends the connection with no
					// reply.
					if (header.Version != TransportHeader.VersionTwo || !header.IsRequest || header.Length < 0 || header.Length > MaximumMessageLength)
					{
						ServiceTrace.LogInfo("Closing a data store connection that sent an invalid transport header");
						break;
					}

					// A zero length gives an empty body, which Parse turns into a failure reply
					// because Json.NET yields null for empty text.
					var payload = new byte[header.Length];
					// A body cut short ends the connection without a reply.
					if (!ReadFully(connection, payload))
					{
						break;
					}

					ResponseMessageType replyType;
					// HandleRequest sets replyType to match the body it returns, so the client
					// knows which type to read.
					var reply = this.HandleRequest(header.MessageType, Encoding.UTF8.GetString(payload), out replyType);
					var replyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
					// The length is the UTF-8 byte count, not the character count, so values with
					// non-ASCII text are framed correctly; false marks the header as a response.
					var replyHeader = new TransportHeader(replyBytes.Length, TransportHeader.VersionTwo, false, (ushort)replyType).ToBytes();
					connection.Write(replyHeader, 0, replyHeader.Length);
					connection.Write(replyBytes, 0, replyBytes.Length);
					connection.Flush();
				}
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException || ex is JsonException)
			{
				ServiceTrace.LogInfo("A data store connection ended: " + ex.Message);
			}
			finally
			{
				// Removal happens under the lock and disposal outside it; after a stop the list is
				// already empty, and Remove then does nothing.
				lock (this.syncRoot)
				{
					this.connections.Remove(connection);
				}

				connection.Dispose();
			}
		}

		/// <summary>
		/// Fills the buffer from the stream; false when the stream ends first.
		/// </summary>
		private static bool ReadFully(Stream stream, byte[] buffer)
		{
			var total = 0;
			// Read may return fewer bytes than asked, so a header that arrives in two chunks needs
			// two passes.
			while (total < buffer.Length)
			{
				var read = stream.Read(buffer, total, buffer.Length - total);
				// Zero means the peer closed the stream; any partly filled buffer is discarded by
				// returning false.
				if (read == 0)
				{
					return false;
				}

				total += read;
			}

			return true;
		}

		private object HandleRequest(ushort messageType, string json, out ResponseMessageType replyType)
		{
			// The default covers every failure reply and the requests whose success reply is only
			// a result code.
			replyType = ResponseMessageType.ResultOnly;
			try
			{
				// The whole request runs under the lock, including the file write in Save, so the
				// dictionary and the file change together.
				lock (this.syncRoot)
				{
					// The cast is not checked, so any number without a matching case reaches the
					// default reply.
					switch ((RequestMessageType)messageType)
					{
						case RequestMessageType.TestConnection:
							// The body is parsed only so that a missing body is rejected.
							Parse<TestConnectionRequestBody>(json);
							return Result(ResultCode.Success, string.Empty);
						case RequestMessageType.GetNames:
							Parse<GetNamesRequestBody>(json);
							replyType = ResponseMessageType.GetNames;
							// ToList copies the names, so the reply does not share the live key
							// collection.
							return new GetNamesResponseBody { Names = this.secrets.Keys.ToList() };
						case RequestMessageType.GetSecret:
							return this.GetSecret(Parse<GetSecretRequestBody>(json).Name, ref replyType);
						case RequestMessageType.SetSecretUserGroup:
							return this.SetSecret(Parse<SetSecretUserGroupRequestBody>(json));
						case RequestMessageType.DeleteSecret:
							return this.DeleteSecret(Parse<DeleteSecretRequestBody>(json).Name);
						case RequestMessageType.GetAccessControl:
							return this.GetAccessControl(Parse<AccessControlRequestBody>(json).Name, ref replyType);
						case RequestMessageType.AddAccessRuleUserGroup:
							return this.ChangeAccessRule(Parse<AccessControlRequestBody>(json), true);
						case RequestMessageType.RemoveAccessRuleUserGroup:
							return this.ChangeAccessRule(Parse<AccessControlRequestBody>(json), false);
						default:
							return Result(ResultCode.Failure, "Unknown request message type " + messageType + ".");
					}
				}
			}
			catch (JsonException ex)
			{
				return Result(ResultCode.Failure, "The request body could not be parsed: " + ex.Message);
			}
		}

		private static T Parse<T>(string json) where T : class
		{
			// Empty text or a literal null yields null here, which becomes an exception so that
			// every handler gets a body.
			var body = JsonConvert.DeserializeObject<T>(json);
			if (body == null)
			{
				throw new JsonSerializationException("The request has no body.");
			}

			return body;
		}

		private static ResultOnlyResponseBody Result(ResultCode resultCode, string errorMessage)
		{
			return new ResultOnlyResponseBody { Result = resultCode, ErrorMessage = errorMessage };
		}

		private static ResultOnlyResponseBody NotFound(string name)
		{
			return Result(ResultCode.Failure, "The secret '" + name + "' does not exist.");
		}

		private object GetSecret(string name, ref ResponseMessageType replyType)
		{
			StoredSecret secret;
			if (!this.secrets.TryGetValue(name, out secret))
			{
				return NotFound(name);
			}

			// The reply type changes only on success; a missing name keeps the ResultOnly failure
			// reply.
			replyType = ResponseMessageType.SingleValue;
			return new SingleValueResponseBody { Value = secret.Value };
		}

		private object SetSecret(SetSecretUserGroupRequestBody request)
		{
			// With no rule list, the secret gets a single full-control group rule; a given list
			// keeps only its non-null entries, so [null, r] stores [r] and an empty list stores no
			// rules.
			var rules = request.AccessRules == null
				? new List<JsonUserGroupAccessRule> { new JsonUserGroupAccessRule { ContextType = AccessContextType.Group, Identity = ElevatedGroupSid, Access = AccessMask.FullControl } }
				: request.AccessRules.Where(r => r != null).ToList();
			// The indexer overwrites an existing secret, replacing both its value and its rules.
			this.secrets[request.Name] = new StoredSecret { Value = request.Value, AccessRules = rules };
			this.Save();
			return Result(ResultCode.Success, string.Empty);
		}

		private object DeleteSecret(string name)
		{
			if (!this.secrets.Remove(name))
			{
				return NotFound(name);
			}

			this.Save();
			return Result(ResultCode.Success, string.Empty);
		}

		private object GetAccessControl(string name, ref ResponseMessageType replyType)
		{
			StoredSecret secret;
			if (!this.secrets.TryGetValue(name, out secret))
			{
				return NotFound(name);
			}

			replyType = ResponseMessageType.GetAccessControl;
			// Module rules are always sent as an empty list, and the stored user and group rules
			// are copied into a new list for the reply.
			return new AccessControlResponseBody
			{
				Security = new JsonSecretSecurity { AccessRules = new List<JsonModuleAccessRule>() },
				AccessRules = secret.AccessRules.ToList()
			};
		}

		/// <summary>
		/// Removes the secret's rule for the request rule's context type and identity, then adds
		/// the request rule when <paramref name="add"/> is set.
		/// </summary>
		private object ChangeAccessRule(AccessControlRequestBody request, bool add)
		{
			StoredSecret secret;
			if (!this.secrets.TryGetValue(request.Name, out secret))
			{
				return NotFound(request.Name);
			}

			var rule = request.UserGroupRule;
			if (rule == null || string.IsNullOrEmpty(rule.Identity))
			{
				return Result(ResultCode.Failure, "The request has no user group access rule.");
			}

			// Rules match by context type and by identity ignoring case, so adding a group rule
			// for "OPERATORS" replaces one for "Operators" instead of adding a second; a removal
			// that matches nothing still succeeds and saves.
			secret.AccessRules.RemoveAll(
				r => r.ContextType == rule.ContextType && string.Equals(r.Identity, rule.Identity, StringComparison.OrdinalIgnoreCase));
			if (add)
			{
				secret.AccessRules.Add(rule);
			}

			this.Save();
			return Result(ResultCode.Success, string.Empty);
		}

		private Dictionary<string, StoredSecret> Load()
		{
			// With no file yet, the store starts empty; the file appears on the first change.
			if (!File.Exists(this.storeFilePath))
			{
				return new Dictionary<string, StoredSecret>();
			}

			// Machine-scope DPAPI means the file decrypts only on the machine that wrote it.
			var json = ProtectedData.Unprotect(File.ReadAllBytes(this.storeFilePath), null, DataProtectionScope.LocalMachine);
			// A file holding the JSON literal null also gives an empty store.
			return JsonConvert.DeserializeObject<Dictionary<string, StoredSecret>>(Encoding.UTF8.GetString(json))
				?? new Dictionary<string, StoredSecret>();
		}

		private void Save()
		{
			// The whole dictionary is serialized and the file overwritten on every change; there
			// is no partial update.
			var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this.secrets));
			Directory.CreateDirectory(Path.GetDirectoryName(this.storeFilePath));
			File.WriteAllBytes(this.storeFilePath, ProtectedData.Protect(json, null, DataProtectionScope.LocalMachine));
		}

		/// <summary>
		/// A stored secret with the user group rules that guard it.
		/// </summary>
		private sealed class StoredSecret
		{
			public string Value { get; set; }

			/// <summary>
			/// A mutable list, so that ChangeAccessRule can edit the stored rules in place.
			/// </summary>
			public List<JsonUserGroupAccessRule> AccessRules { get; set; }
		}
	}
}
