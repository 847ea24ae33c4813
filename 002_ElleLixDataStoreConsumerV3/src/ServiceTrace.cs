using ElleLix.Diagnostics;

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    ///     Service level (V1) trace functionality.
    /// </summary>
    internal static class ServiceTrace
    {
        static ServiceTrace()
        {
            // This static constructor sets the logger identity once, before any log call from this
            // class runs, so every entry carries the client name.
            Logger.LogSetIdentityName("ElleLix.DataStore.Client");
        }


        /// <summary>
        ///     Logs an error message to ElleLix.Diagnostics.Logger.
        /// </summary>
        /// <param name="message">
        ///     The message that will be logged as an ElleLixLogger error.
        /// </param>
        public static void LogException([Localizable(false)] string message)
        {
            // This goes to the same error channel as LogError. Only the message text is logged,
            // not the exception object.
            Logger.LogError(message);
        }

        /// <summary>
        ///     Logs an error message to ElleLix.Diagnostics.Logger.
        /// </summary>
        /// <param name="message">
        ///     The message that will be logged as an ElleLixLogger error.
        /// </param>
        public static void LogError([Localizable(false)] string message)
        {
            Logger.LogError(message);
        }

        /// <summary>
        ///     Log an error.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        public static void LogError(string format, params object[] args)
        {
            // Formatting uses the invariant culture so logs read the same on every machine locale.
            // If the format placeholders and args do not match, string.Format throws here.
            Logger.LogError(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        ///     Logs an warning message to ElleLix.Diagnostics.Logger.
        /// </summary>
        /// <param name="message">
        ///     The message that will be logged as an ElleLixLogger warning.
        /// </param>
        public static void LogWarning([Localizable(false)] string message)
        {
            Logger.LogWarning(message);
        }

        /// <summary>
        ///     Log a warning.
        /// </summary>
        /// <param name="format">
        ///     The message that will be logged as an ElleLixLogger warning.
        /// </param>
        /// <param name="args">
        ///     The arguments.
        /// </param>
        public static void LogWarning(string format, params object[] args)
        {
            // Uses the same invariant-culture formatting as LogError, with the same throw if the
            // placeholders and arguments do not match.
            Logger.LogWarning(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        ///     Log a trace message.
        /// </summary>
        /// <param name="message">
        ///     The message.
        /// </param>
        public static void LogTrace([Localizable(false)] string message)
        {
            Logger.LogTrace(message);
        }

        /// <summary>
        ///     Log a trace message.
        /// </summary>
        /// <param name="format">
        ///     The message.
        /// </param>
        /// <param name="args">
        ///     The arguments.
        /// </param>
        public static void LogTrace(string format, params object[] args)
        {
            // The string is formatted before the logger is called, so the formatting cost is paid
            // even when trace output is off.
            Logger.LogTrace(string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
