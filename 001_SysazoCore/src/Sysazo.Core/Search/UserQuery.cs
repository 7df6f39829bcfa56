using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// A user search. By default the users not deleted.
    /// </summary>
    public class UserQuery : Query
    {
        public UserQuery()
        {
            Roles = new List<int>();
            SearchDeleted = false;
        }

        /// <summary>
        /// Matched against the name, username and email.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Also the system users (ID below 0).
        /// </summary>
        public bool IncludeSystemUsers { get; set; }

        /// <summary>
        /// true: only the Windows users, false: none of them.
        /// </summary>
        public bool? SearchWindowsUsers { get; set; }

        /// <summary>
        /// The membership provider of the users (needs SearchWindowsUsers false).
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// The membership application of the users (needs SearchWindowsUsers false).
        /// </summary>
        public string ApplicationName { get; set; }

        public bool? SearchDeleted { get; set; }

        public bool? SearchApproved { get; set; }

        public bool? SearchAdministrators { get; set; }

        /// <summary>
        /// Users in any of these roles.
        /// </summary>
        public IList<int> Roles { get; private set; }

        /// <summary>
        /// A value the user's metadata must have.
        /// </summary>
        public PersistedValue MetaDataValue { get; set; }
    }
}
