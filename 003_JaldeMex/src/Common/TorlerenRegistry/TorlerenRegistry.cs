using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.Win32;
using System.Linq;

namespace JaldeMex.Common.TorlerenRegistry
{
    /// <summary>
    /// Represents an error that occurs when finding Torleren's installation information made by the TorlerenRegistry class.
    /// Examples: the Torleren SCADAs Installs registry key is not found, a Torleren's version registry keys are not found or the Torleren's version registry key is not found.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    public class TorlerenInstallationException : Exception
    {
        public TorlerenInstallationException(String message) : base(message) { }
    }

    /// <summary>
    /// Provides a simple interface for retrieving information from the registry for a specific installation of Torleren.
    /// </summary>
    public static class TorlerenRegistry
    {

        /// <summary>
        /// The key is opened once, read-only, when the class is first used; if it is absent
        /// ScadaKey stays null and every lookup that goes through OpenTorlerenSubkey fails with a
        /// NullReferenceException.
        /// </summary>
        static TorlerenRegistry()
        {
            // Find the base SCADA Installs registry key
            ScadaKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Torleren\SCADA Installs");
        }

        #region public members

        public static RegistryKey ScadaKey { get; private set; }

        public static string TorlerenVersionRegistryKey { get; set; }

        #region public methods

        public static string GetIniPath(string torlerenVersion)
        {
            // This records the requested version even when it is null, so after an automatic
            // lookup the property still holds null and not the version that was chosen.
            TorlerenVersionRegistryKey = torlerenVersion;

            // A named version that has no key throws TorlerenInstallationException here.
            var versionKey = OpenTorlerenSubkey(torlerenVersion);

            var iniPath = versionKey.GetValue("DefaultINIPath") as string;

            if (iniPath != null)
            {
                return iniPath;
            }

            // If the version key has no value of its own, each direct child is tried in registry
            // order and the first one holding the value wins; deeper levels are never searched.
            foreach (string subkeyName in versionKey.GetSubKeyNames())
            {
                RegistryKey subkey = versionKey.OpenSubKey(subkeyName);

                if (subkey == null)
                {
                    continue;
                }

                iniPath = subkey.GetValue("DefaultINIPath") as string;

                if (iniPath != null)
                {
                    return iniPath;
                }

            }

            throw new TorlerenInstallationException("Error finding registry key for default INI path");
        }

        /// <summary>
        /// This follows the same lookup as GetIniPath: first the version key itself, then its
        /// direct children, and an exception if nothing is found.
        /// </summary>
        public static string GetBinFolder(string torlerenVersion)
        {
            var versionKey = OpenTorlerenSubkey(torlerenVersion);

            var torlerenBinPath = versionKey.GetValue("BinFolder") as string;

            if (torlerenBinPath != null)
            {
                return torlerenBinPath;
            }

            foreach (string subkeyName in versionKey.GetSubKeyNames())
            {
                RegistryKey subkey = versionKey.OpenSubKey(subkeyName);
                if (subkey == null)
                {
                    continue;
                }

                torlerenBinPath = subkey.GetValue("BinFolder") as string;

                if (torlerenBinPath != null)
                {
                    return torlerenBinPath;
                }
            }

            throw new TorlerenInstallationException("Error finding registry key for Bin folder");
        }

        public static List<string> BuildSpecialProjectsList(string torlerenVersionRegistryKey)
        {
            List<string> ret = new List<string>();

            // This path is built directly from the argument and does not fall back to the highest
            // version, so a null argument opens the SCADA Installs key itself.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Torleren\SCADA Installs\" + torlerenVersionRegistryKey);
            var specialKeysValue = key != null ? key.GetValue("OEMIncludeProjects") : null;
            if (key != null)
            {
                key.Close();
            }

            if (specialKeysValue != null)
            {
                var torlerenSpecialKeys = specialKeysValue.ToString();

                // Entries are not trimmed or checked for being empty, so "A, B" gives " B" and a
                // trailing comma adds an empty name.
                List<string> specialProjectsList = torlerenSpecialKeys.Split(',').ToList();

                specialProjectsList.ForEach(p =>
                {
                    var tempProject = p;
                    // Everything from the first "[" onward is removed, so "Proj[x]" becomes
                    // "Proj".
                    var indexPosition = p.IndexOf("[", StringComparison.Ordinal);
                    if (indexPosition != -1)
                    {
                        tempProject = p.Substring(0, indexPosition);
                    }

                    ret.Add(tempProject);
                });
            }

            // These two names are always appended last, even when the registry value is absent, so
            // the list is never empty.
            ret.Add("System");
            ret.Add("Include");

            return ret;
        }



        #endregion public methods

        #endregion public members

        #region private members
        #region private methods
        private static RegistryKey OpenTorlerenSubkey(string torlerenVersion)
        {
            // If Torleren version is specified, attempt to open key
            if (torlerenVersion != null)
            {
                var versionKey = ScadaKey.OpenSubKey(torlerenVersion);
                if (versionKey == null)
                {
                    throw new TorlerenInstallationException("Error finding registry key for the Torleren version");
                }

                return versionKey;
            }

            // Torleren version was not specified, find the highest value

            var version = 0.0;
            // Only subkey names that parse as invariant-culture doubles are compared, so "7.20"
            // beats "7.2" only when its value is larger, and "7.10" ranks below "7.9".
            foreach (string subkeyName in ScadaKey.GetSubKeyNames())
            {
                try
                {
                    // Try to convert to a number
                    var value = Convert.ToDouble(subkeyName, CultureInfo.InvariantCulture);

                    // Check against higher value
                    if (value > version)
                    {
                        // Only values above zero can be chosen, because the starting value is zero
                        // and the comparison is strict.
                        version = value;
                        torlerenVersion = subkeyName;
                    }
                }
                    // If Convert fails, just ignore
                catch (FormatException) { }
                catch (OverflowException) { }
            }

            // This happens when no subkey name parses to a positive number.
            if (torlerenVersion == null)
            {
                throw new TorlerenInstallationException("Error finding registry key for the Torleren version");
            }

            return ScadaKey.OpenSubKey(torlerenVersion);
        }
        #endregion private methods
        #endregion private members
    }
}
