using System.Collections.Generic;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// A role search (null filters: all).
    /// </summary>
    public class RoleQuery : Query
    {
        public RoleQuery()
        {
            Users = new List<int>();
        }

        public string Text { get; set; }

        /// <summary>
        /// Also the system roles (Anonymous, Authenticated, Everyone, ...).
        /// </summary>
        public bool IncludeSystemRoles { get; set; }

        /// <summary>
        /// true: only the Windows roles, false: none of them.
        /// </summary>
        public bool? SearchWindowsRoles { get; set; }

        /// <summary>
        /// The roles of these users.
        /// </summary>
        public IList<int> Users { get; private set; }
    }
}
