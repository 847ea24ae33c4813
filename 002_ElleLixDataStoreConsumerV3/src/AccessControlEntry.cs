using System;
using System.Security.Principal;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Represents an entry from an access control list.
    /// </summary>
    public sealed class AccessControlEntry
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "AccessControlEntry" /> class.
        /// </summary>
        /// <param name="group">The well known group.</param>
        /// <param name="access">The access rights.</param>
        public AccessControlEntry(WellKnownGroup group, AccessMask access)
        {
            this.ContextType = AccessContextType.Group;
            // Well-known groups are stored by fixed SID, so the entry does not depend on the local
            // name of the group.
            this.Name = ConvertWellKnownGroup(group);
            this.Access = access;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "AccessControlEntry" /> class.
        /// </summary>
        /// <param name="user">The well known user.</param>
        /// <param name="access">The access rights.</param>
        public AccessControlEntry(WellKnownUser user, AccessMask access)
        {
            this.ContextType = AccessContextType.User;
            // Well-known users are stored by SID; the current user is resolved when the entry is
            // built.
            this.Name = ConvertWellKnownUser(user);
            this.Access = access;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "AccessControlEntry" /> class.
        /// </summary>
        /// <param name="contextType">Type of the context.</param>
        /// <param name="name">The name.</param>
        /// <param name="access">The access rights.</param>
        internal AccessControlEntry(AccessContextType contextType, string name, AccessMask access)
        {
            // The name is taken as given, with no conversion to a SID.
            this.ContextType = contextType;
            this.Name = name;
            this.Access = access;
        }


        /// <summary>
        /// Gets the context type which describes how the name should be interpreted.
        /// </summary>
        /// <value>
        /// The type of the context that is being referenced by the name.
        /// </value>
        public AccessContextType ContextType { get; private set; }

        /// <summary>
        /// Gets the name of the user or group.
        /// </summary>
        /// <value>
        /// The name.<remarks>The name is encoded as a security identifier.</remarks> 
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the access rights that the <see cref="Name"/> SID has.
        /// </summary>
        /// <value>
        /// The access.
        /// </value>
        public AccessMask Access { get; private set; }

        /// <summary>
        /// Creates an available access control entry for a user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="access">The access.</param>
        /// <returns>
        /// An instance of <see cref="AccessControlEntry"/> class.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">userName</exception>
        /// <exception cref="System.ArgumentException">userName</exception>
        public static AccessControlEntry CreateForUser(string userName, AccessMask access)
        {
            // The account name is translated to a SID now, so an unknown name throws here, not
            // when the rule is applied.
            var sid = ConvertToSid(userName);
            return new AccessControlEntry(AccessContextType.User, sid, access);
        }

        /// <summary>
        /// Creates an available access control entry for a group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="access">The access.</param>
        /// <returns>
        /// An instance of <see cref="AccessControlEntry"/> class.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">groupName</exception>
        /// <exception cref="System.ArgumentException">groupName</exception>
        public static AccessControlEntry CreateForGroup(string groupName, AccessMask access)
        {
            var sid = ConvertToSid(groupName);
            return new AccessControlEntry(AccessContextType.Group, sid, access);
        }

        /// <summary>
        /// Converts the specified <see cref="WellKnownGroup"/> value to a SID.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>The SID that is represented by the <paramref name="group"/> value.</returns>
        /// <exception cref="System.ArgumentException">group</exception>
        private static string ConvertWellKnownGroup(WellKnownGroup group)
        {
            switch (group)
            {
                case WellKnownGroup.Elevated:
                    return "S-1-5-32-544";
                case WellKnownGroup.AuthenticatedUsers:
                    return "S-1-5-11";
                case WellKnownGroup.Everyone:
                    return "S-1-1-0";
            }

            // Enum values outside the handled cases are refused with an argument exception.
            throw new ArgumentException("group");
        }

        /// <summary>
        /// Converts the specified <see cref="WellKnownUser"/> value to a SID.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>
        /// The SID that is represented by the <paramref name="user"/> value.
        /// </returns>
        /// <exception cref="System.ArgumentException">user</exception>
        private static string ConvertWellKnownUser(WellKnownUser user)
        {
            switch (user)
            {
                case WellKnownUser.Current:
                    // Current resolves to the SID of the identity running this process at the time
                    // of the call.
                    var principal = WindowsIdentity.GetCurrent();
                    if (principal.User == null)
                    {
                        // Without a user SID no access entry can be built, so this throws rather
                        // than storing an empty name.
                        throw new InvalidOperationException("Failed to obtain current user");
                    }

                    return principal.User.ToString();
                case WellKnownUser.System:
                    return "S-1-5-18";
                case WellKnownUser.LocalService:
                    return "S-1-5-19";
                case WellKnownUser.NetworkService:
                    return "S-1-5-20";
            }

            // Enum values outside the handled cases are refused with an argument exception.
            throw new ArgumentException("user");
        }

        /// <summary>
        /// Converts windows user or group names to SIDs.
        /// </summary>
        /// <param name="userOrGroupName">Name of the user or group.</param>
        /// <returns>The SID for the user or group name.</returns>
        /// <exception cref="System.ArgumentNullException">groupName</exception>
        /// <exception cref="System.ArgumentException">groupName</exception>
        private static string ConvertToSid(string userOrGroupName)
        {
            if (userOrGroupName == null)
            {
                throw new ArgumentNullException("userOrGroupName");
            }

            // Empty or whitespace names are refused before the lookup is attempted.
            if (string.IsNullOrWhiteSpace(userOrGroupName))
            {
                throw new ArgumentException("userOrGroupName");
            }

            // Translate throws when the account cannot be mapped; the null check below covers a
            // null result.
            var sid = (SecurityIdentifier)new NTAccount(userOrGroupName).Translate(typeof(SecurityIdentifier));
            if (sid == null)
            {
                throw new ArgumentException("Failed to locate the specified identity", "userOrGroupName");
            }

            return sid.ToString();
        }
    }
}
