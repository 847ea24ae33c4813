/*
 * Declares the entry points of the driver's native client library, which is loaded on the first
 * call. CreateUaConnection returns a connection handle, which the configuration, certificate
 * browsing, connection test and DestroyUaConnection calls take as their first argument. InitOpc
 * and ExitOpc take no handle.
 */
using System;
using System.Runtime.InteropServices;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// The OPC UA client driver's native client library. It is Windows-only, so these calls fail
    /// with DllNotFoundException where it is not installed.
    /// </summary>
    internal static class NativeMethods
    {
        private const string OpcuaClientLibrary = "OPCUAClient.dll";

        [DllImport(OpcuaClientLibrary)]
        internal static extern void InitOpc();

        [DllImport(OpcuaClientLibrary)]
        internal static extern IntPtr CreateUaConnection();

        /// <summary>
        /// No CharSet is set, so these strings are marshalled with the default DllImport CharSet,
        /// ANSI.
        /// </summary>
        [DllImport(OpcuaClientLibrary)]
        internal static extern void SetConfiguration(IntPtr uaConnection, string serverUrl, string settingsName, string configurationFolder);

        /// <summary>
        /// First and Next each return one server certificate as a pointer and a byte count. The
        /// bool result is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(OpcuaClientLibrary)]
        internal static extern bool BrowseServerCertificateFirst(IntPtr uaConnection, out int certificateSize, out IntPtr certificate);

        [DllImport(OpcuaClientLibrary)]
        internal static extern bool BrowseServerCertificateNext(IntPtr uaConnection, out int certificateSize, out IntPtr certificate);

        [DllImport(OpcuaClientLibrary)]
        internal static extern int TestServerConnection(IntPtr uaConnection, out uint result);

        [DllImport(OpcuaClientLibrary)]
        internal static extern void DestroyUaConnection(IntPtr uaConnection);

        [DllImport(OpcuaClientLibrary)]
        internal static extern void ExitOpc();
    }
}
