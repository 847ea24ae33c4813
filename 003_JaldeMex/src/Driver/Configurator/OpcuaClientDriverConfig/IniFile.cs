using System;
using System.IO;
using JaldeMex.Common.TorlerenRegistry;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// Reads Torleren's default INI file.
    /// </summary>
    public class IniFile
    {
        public IniFile()
        {
            Path = string.Empty;
            if (TorlerenRegistry.ScadaKey != null)
            {
                try
                {
                    Path = TorlerenRegistry.GetIniPath(null);
                }
                catch (TorlerenInstallationException)
                {
                }
            }
        }

        /// <summary>
        /// Gets the INI file's path; empty when Torleren's registry keys don't name one.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Reads a value, matching section and key names without regard to case as the Windows
        /// profile API does; empty when the file, section or key is missing.
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
            {
                return string.Empty;
            }

            var inSection = false;
            foreach (var rawLine in File.ReadAllLines(Path))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    var end = line.IndexOf(']');
                    inSection = end > 0 && string.Equals(line.Substring(1, end - 1).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                var separator = line.IndexOf('=');
                if (inSection && separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(separator + 1).Trim();
                }
            }

            return string.Empty;
        }
    }
}
