using System.Globalization;
using ElleLix.Diagnostics;

namespace ElleLix.Security.SecureData.Log
{
	/// <summary>
	/// The data store service's trace, written through ElleLix.Diagnostics.Logger.
	/// </summary>
	public static class ServiceTrace
	{
		public static void LogInfo(string message)
		{
			Logger.LogInfo(message);
		}

		public static void LogCritical(string format, params object[] args)
		{
			Logger.LogError(string.Format(CultureInfo.InvariantCulture, format, args));
		}
	}
}
