namespace ElleLix.DataStore.Consumer.V3.Messages
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides API/wire serialization extensions for messages.
    /// </summary>
    internal static class MessageConverters
    {
        #region Security

        /// <summary>
        /// Converts a wire format security into an API format.
        /// </summary>
        /// <param name="security">Security in wire format.</param>
        /// <returns>Security in API format.</returns>
        public static SecretSecurity ToApi(this JsonSecretSecurity security)
        {
            if (security == null)
            {
                return null;
            }

            // A null AccessRules list stays null in the API form.
            return new SecretSecurity(ToApi(security.AccessRules));
        }

        /// <summary>
        /// Converts an API format secret security into a wire format instance.
        /// </summary>
        /// <param name="security">Security in API form.</param>
        /// <returns>Security in wire format.</returns>
        public static JsonSecretSecurity ToProtocol(this SecretSecurity security)
        {
            if (security == null)
            {
                return null;
            }

            return new JsonSecretSecurity
            {
                AccessRules = ToProtocol(security.AccessRules)
            };
        }

        #endregion

        #region AccessControlRule

        /// <summary>
        /// Converts a dynamic format access control rule into an API format.
        /// </summary>
        /// <param name="rules">Rules in wire format.</param>
        /// <returns>Security in API format.</returns>
        public static IEnumerable<ModuleAccessRule> ToApi(this IEnumerable<JsonModuleAccessRule> rules)
        {
            if (rules == null)
            {
                return null;
            }

            // Null entries are dropped, and ToList materializes the result so later changes to the
            // source do not change it.
            return rules
                .Where(a => a != null)
                .Select(r => ToApi(r))
                .ToList();
        }

        /// <summary>
        /// Converts an API format rule into the dynamic format.
        /// </summary>
        /// <param name="modules">Rules in API format.</param>
        /// <returns>Security in dynamic format.</returns>
        public static IEnumerable<JsonModuleAccessRule> ToProtocol(this IEnumerable<ModuleAccessRule> modules)
        {
            if (modules == null)
            {
                return null;
            }

            return modules
                .Where(a => a != null)
                .Select(r => ToProtocol(r))
                .ToList();
        }

        /// <summary>
        /// Converts a wire format access control rule into an API format.
        /// </summary>
        /// <param name="rule">Rule in wire format.</param>
        /// <returns>Rule in API format.</returns>
        public static ModuleAccessRule ToApi(this JsonModuleAccessRule rule)
        {
            if (rule == null)
            {
                return null;
            }

            // TargetModule is required on the wire, so a missing one is treated as malformed
            // rather than being mapped to self access.
            if (rule.TargetModule == null)
            {
                throw new System.InvalidOperationException("Failed to convert rule to API format");
            }

            // Handle the wire format: access through a common host application.
            if (rule.CommonHostApplication != null)
            {
                return new ModuleAccessRule(
                   rule.CommonHostApplication.FileName,
                   rule.CommonHostApplication.Token,
                   rule.CommonHostApplication.TokenType,
                   rule.TargetModule.FileName,
                   rule.TargetModule.Token,
                   rule.TargetModule.TokenType);
            }

            // Handle the internal representation: self access.
            return new ModuleAccessRule(
                null,
                null,
                TokenType.Specific,
                rule.TargetModule.FileName,
                rule.TargetModule.Token,
                rule.TargetModule.TokenType);
        }

        /// <summary>
        /// Converts an API format rule into the wire format.
        /// </summary>
        /// <param name="rule">Rule in API format.</param>
        /// <returns>Security in wire format.</returns>
        public static JsonModuleAccessRule ToProtocol(this ModuleAccessRule rule)
        {
            if (rule == null)
            {
                return null;
            }

            // Rejected only when name, token and token type are all empty; any one of them is
            // enough to build a target.
            if (string.IsNullOrEmpty(rule.TargetModule) && string.IsNullOrEmpty(rule.TargetModuleToken) && rule.TargetModuleTokenType == TokenType.None)
            {
                throw new System.InvalidOperationException("Failed to convert rule to wire format");
            }

            // The target module is always present.
            var targetModule = new JsonFileDefinition
            {
                FileName = rule.TargetModule,
                Token = rule.TargetModuleToken,
                TokenType = rule.TargetModuleTokenType
            };

            // Self access has no hosting application.
            JsonFileDefinition commonHostApplication = null;
            // Only the host name is tested; the host token and token type are copied as they are.
            if (rule.CommonHostApplication != null)
            {
                commonHostApplication = new JsonFileDefinition
                {
                    FileName = rule.CommonHostApplication,
                    Token = rule.CommonHostApplicationToken,
                    TokenType = rule.CommonHostApplicationTokenType
                };
            }

            // Return the wire format rule.
            return new JsonModuleAccessRule
            {
                TargetModule = targetModule,
                CommonHostApplication = commonHostApplication
            };
        }

        #endregion

        #region UserGroupAccessControlRule

        /// <summary>
        /// Converts a mixed mode format access control rule into an API format.
        /// </summary>
        /// <param name="rules">Rules in wire format.</param>
        /// <returns>Rule in API format.</returns>
        public static IEnumerable<AccessControlEntry> ToApi(this IEnumerable<JsonUserGroupAccessRule> rules)
        {
            if (rules == null)
            {
                // Unlike the module-rule overload, a null list becomes an empty sequence, not
                // null.
                return Enumerable.Empty<AccessControlEntry>();
            }

            // Evaluated lazily: the conversion runs each time the result is enumerated, and it
            // tracks the source.
            return rules
                .Where(r => r != null)
                .Select(r => ToApi(r));
        }

        /// <summary>
        /// Converts a wire format access control rule into an API format.
        /// </summary>
        /// <param name="rule">Rule in wire format.</param>
        /// <returns>Rule in API format.</returns>
        public static AccessControlEntry ToApi(this JsonUserGroupAccessRule rule)
        {
            if (rule == null)
            {
                return null;
            }

            // Identity is mapped to the entry's Name; ToProtocol maps it back.
            return new AccessControlEntry(rule.ContextType, rule.Identity, rule.Access);
        }

        /// <summary>
        /// Converts an API format user group rule into the wire format.
        /// </summary>
        /// <param name="rules">Rules in API format.</param>
        /// <returns>Rule in wire format.</returns>
        public static IEnumerable<JsonUserGroupAccessRule> ToProtocol(this IEnumerable<AccessControlEntry> rules)
        {
            if (rules == null)
            {
                // A null list becomes an empty sequence, so the required AccessRules fields always
                // get a value.
                return Enumerable.Empty<JsonUserGroupAccessRule>();
            }

            // Lazy like the wire-to-API overload; a rule with an empty name throws only when
            // enumerated.
            return rules
                .Where(r => r != null)
                .Select(r => ToProtocol(r));
        }

        /// <summary>
        /// Converts an API format user group rule into the wire format.
        /// </summary>
        /// <param name="rule">Rule in API format.</param>
        /// <returns>Rule in wire format.</returns>
        public static JsonUserGroupAccessRule ToProtocol(this AccessControlEntry rule)
        {
            // Null is a valid value, it should be accepted and send as-is.
            if (rule == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(rule.Name))
            {
                throw new System.InvalidOperationException("Failed to convert rule to wire format");
            }

            return new JsonUserGroupAccessRule
            {
                ContextType = rule.ContextType,
                Identity = rule.Name,
                Access = rule.Access
            };
        }

        #endregion
    }
}
