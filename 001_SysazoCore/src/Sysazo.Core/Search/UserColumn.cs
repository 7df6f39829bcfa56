using System.Collections.Generic;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// The columns users can be sorted by.
    /// </summary>
    public static class UserColumn
    {
        public static readonly IEnumerable<string> Columns = new[] { "ID", "Username", "Email", "Name", "Comment", "IsAdmin", "IsDeleted", "Guid", "ApplicationName", "ProviderName", "ProviderUserKey", "Created", "IsApproved", "IsLockedOut", "LastLogin", "LastSync" };
    }
}
