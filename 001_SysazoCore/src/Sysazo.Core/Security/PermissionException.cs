using System;

namespace Sysazo.Core.Security
{
    /// <summary>
    /// Thrown when the current user lacks the rights an operation requires.
    /// </summary>
    public class PermissionException : Exception
    {
        public PermissionException(EntityType entityType, int? entityID, AccessMask accessMask)
            : base(string.Format("Access denied: {0} permission is required on {1} {2}.", accessMask, entityType, entityID))
        {
        }
    }
}
