namespace Sysazo.Core.Security
{
    /// <summary>
    /// The kind of entity an access control entry is for (stored as a tinyint).
    /// An ACL with no entity ID holds the rights on every entity of that kind.
    /// </summary>
    public enum EntityType
    {
        /// <summary>A content item; the ID is Content.ID.</summary>
        Content = 0,
        /// <summary>A site; the ID is the site's language ID.</summary>
        Site = 1,
        /// <summary>A policy (admin function); the ID is the policy value.</summary>
        Service = 2
    }
}
