using System;

namespace Sysazo.Core.Security
{
    /// <summary>
    /// Rights on an entity, combined as flags (stored as a tinyint in AccessControlEntry.AllowMask/DenyMask).
    /// </summary>
    [Flags]
    public enum AccessMask
    {
        None = 0,
        Read = 1,
        Create = 2,
        Edit = 4,
        Delete = 8,
        /// <summary>Administer the entity: its permissions, visibility, translations; the sites.</summary>
        Administer = 16,
        /// <summary>Use a function of the system (the entity is a policy).</summary>
        Execute = 32
    }
}
