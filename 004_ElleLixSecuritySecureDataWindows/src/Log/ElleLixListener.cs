using ElleLix.Diagnostics;

namespace ElleLix.Security.SecureData.Log
{
	/// <summary>
	/// Sets the identity under which the service's log lines are written.
	/// </summary>
	public static class ElleLixListener
	{
		public static void SetLoggerIdentity(string identityName)
		{
			Logger.LogSetIdentityName(identityName);
		}
	}
}
