// Stand-in for the platform's ElleLix.Diagnostics logging library, which can't be had here.
// Each call writes one line, with the identity name and the level, to System.Diagnostics.Trace.
using System.Diagnostics;

namespace ElleLix.Diagnostics
{
    /// <summary>
    /// Writes log lines for the identity set by <see cref="LogSetIdentityName"/>.
    /// </summary>
    public static class Logger
    {
        private static string identityName = string.Empty;

        public static void LogSetIdentityName(string name)
        {
            identityName = name;
        }

        public static void LogError(string message)
        {
            Write("Error", message);
        }

        public static void LogWarning(string message)
        {
            Write("Warning", message);
        }

        public static void LogInfo(string message)
        {
            Write("Info", message);
        }

        public static void LogTrace(string message)
        {
            Write("Trace", message);
        }

        private static void Write(string level, string message)
        {
            Trace.WriteLine(identityName + " " + level + ": " + message);
        }
    }
}
