using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Defines the access control configuration for a particular namespace or named secret.
    /// </summary>
    public sealed class SecretSecurity
    {
        /// <summary>
        ///   The access rules.
        /// </summary>
        private readonly List<ModuleAccessRule> accessRules = new List<ModuleAccessRule>();

        /// <summary>
        ///   Initializes a new instance of the <see cref = "SecretSecurity" /> class.
        /// </summary>
        public SecretSecurity()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "SecretSecurity" /> class.
        /// </summary>
        /// <param name="authorizedModules">The authorized modules.</param>
        internal SecretSecurity(IEnumerable<ModuleAccessRule> authorizedModules)
        {
            ThrowHelper.ThrowIfArgumentNull(authorizedModules, "authorizedModules");
            // Null rules in the input are dropped, so the list never holds null entries.
            this.accessRules.AddRange(authorizedModules.Where(m => m != null));
        }

        /// <summary>
        /// Gets the complete list of current access control rules.
        /// </summary>
        /// <value>
        /// The access rules.
        /// </value>
        public ReadOnlyCollection<ModuleAccessRule> AccessRules
        {
            get
            {
                // A read-only copy is returned, so callers can change rules only through the add
                // and remove methods.
                return this.accessRules.ToReadOnlyCollection();
            }
        }

        /// <summary>
        /// Adds an access control rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        public void AddAccessRule(ModuleAccessRule rule)
        {
            ThrowHelper.ThrowIfArgumentNull(rule, "rule");

            // Don't permit duplicate entries
            var existingRule = this.accessRules.FirstOrDefault(r => r.Key == rule.Key);
            // Rules are compared by key, so a second rule with the same files, tokens and token
            // types is ignored.
            if (existingRule == null)
            {
                this.accessRules.Add(rule);
            }
        }

        /// <summary>
        /// Adds an access control rule for the currently executing application to read
        /// the encrypted secret.
        /// </summary>
        public void AddCurrentApplicationAccessRule()
        {
            // The full path of the main module is used, so the rule matches this executable
            // wherever it was started from.
            var currentProcessFile = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
            this.AddApplicationAccessRule(currentProcessFile.FullName);
        }

        /// <summary>
        /// Adds an access control rule for the currently executing application with the specified plugin to read
        /// the encrypted secret.
        /// </summary>
        /// <param name="pluginFileName">Name of the plugin file.</param>
        public void AddCurrentPluginAccessRule(string pluginFileName)
        {
            ThrowHelper.ThrowIfArgumentNull(pluginFileName, "pluginFileName");

            var pluginFile = new FileInfo(pluginFileName);
            ThrowHelper.ThrowArgumentException(pluginFile == null, "pluginFileName", "Plugin file not found");
            // The plugin must exist on disk because its token is read from the file.
            ThrowHelper.ThrowIfFileNotfound(pluginFile.FullName);

            var currentProcessFile = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
            // The rule pairs the running executable as host with the plugin as target module.
            this.AddAccessRule(new ModuleAccessRule(currentProcessFile.FullName, pluginFile.FullName));
        }

        /// <summary>
        /// Adds an access control rule for the identified application to read
        /// the encrypted secret.
        /// </summary>
        /// <param name="applicationFileName">The executable file name.</param>
        public void AddApplicationAccessRule(string applicationFileName)
        {
            ThrowHelper.ThrowIfArgumentNull(applicationFileName, "applicationFileName");

            var applicationFile = new FileInfo(applicationFileName);
            ThrowHelper.ThrowArgumentException(applicationFile == null, "applicationFileName", "Application file not found");
            // The file must exist because the rule reads its token from disk.
            ThrowHelper.ThrowIfFileNotfound(applicationFile.FullName);

            this.AddAccessRule(new ModuleAccessRule(applicationFile.FullName));
        }

        /// <summary>
        /// Adds an access control rule for the identified application and plugin to read
        /// the encrypted secret.
        /// </summary>
        /// <param name="commonApplicationFileName">The common host executable file name.</param>
        /// <param name="pluginFileName">The plugin module file name.</param>
        public void AddPluginAccessRule(string commonApplicationFileName, string pluginFileName)
        {
            ThrowHelper.ThrowIfArgumentNull(commonApplicationFileName, "commonApplicationFileName");
            ThrowHelper.ThrowIfArgumentNull(pluginFileName, "pluginFileName");

            var applicationFile = new FileInfo(commonApplicationFileName);
            ThrowHelper.ThrowArgumentException(applicationFile == null, "commonApplicationFileName", "Common application file not found");
            // Both files must exist because the rule reads a token from each.
            ThrowHelper.ThrowIfFileNotfound(applicationFile.FullName);

            var pluginFile = new FileInfo(pluginFileName);
            ThrowHelper.ThrowArgumentException(pluginFile == null, "pluginFileName", "Plugin file not found");
            ThrowHelper.ThrowIfFileNotfound(pluginFile.FullName);

            this.AddAccessRule(new ModuleAccessRule(applicationFile.FullName, pluginFile.FullName));
        }

        /// <summary>
        /// Removes an access control rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        public void RemoveAccessRule(ModuleAccessRule rule)
        {
            ThrowHelper.ThrowIfArgumentNull(rule, "rule");

            // Removal matches by key, so a new rule built from the same files removes the stored
            // one when the tokens are unchanged.
            var removeRule = this.accessRules.FirstOrDefault(r => r.Key == rule.Key);
            if (removeRule != null)
            {
                this.accessRules.Remove(removeRule);
            }
        }

        /// <summary>
        /// Removes an access control rule for an identified application and named plugin.
        /// </summary>
        /// <param name="commonApplicationFileName">The primary application file name.</param>
        /// <param name="pluginFileName">The named plugin file name.</param>
        public void RemovePluginAccessRule(string commonApplicationFileName, string pluginFileName)
        {
            ThrowHelper.ThrowIfArgumentNull(commonApplicationFileName, "commonApplicationFileName");
            ThrowHelper.ThrowIfArgumentNull(pluginFileName, "pluginFileName");

            var applicationFile = new FileInfo(commonApplicationFileName);
            ThrowHelper.ThrowArgumentException(applicationFile == null, "commonApplicationFileName", "Common application file not found");
            ThrowHelper.ThrowIfFileNotfound(applicationFile.FullName);

            var pluginFile = new FileInfo(pluginFileName);
            ThrowHelper.ThrowArgumentException(pluginFile == null, "pluginFileName", "Plugin file not found");
            ThrowHelper.ThrowIfFileNotfound(pluginFile.FullName);

            // The rule is rebuilt from the files on disk; a changed file gives a different token
            // and key, and nothing is removed.
            this.RemoveAccessRule(new ModuleAccessRule(applicationFile.FullName, pluginFile.FullName));
        }

        /// <summary>
        /// Removes an access control rule for an identified application.
        /// </summary>
        /// <param name="applicationFileName">The application file name.</param>
        public void RemoveApplicationAccessRule(string applicationFileName)
        {
            ThrowHelper.ThrowIfArgumentNull(applicationFileName, "applicationFileName");

            var applicationFile = new FileInfo(applicationFileName);
            ThrowHelper.ThrowArgumentException(applicationFile == null, "applicationFileName", "Application file not found");
            ThrowHelper.ThrowIfFileNotfound(applicationFile.FullName);

            // As with plugin removal, this matches only if the file's token is the same as when
            // the rule was added.
            this.RemoveAccessRule(new ModuleAccessRule(applicationFile.FullName));
        }
    }
}
