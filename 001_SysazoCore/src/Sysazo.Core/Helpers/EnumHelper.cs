using System;

namespace Sysazo.Core.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Whether all bits of the flag are set in the value.
        /// </summary>
        public static bool Has(this Enum value, Enum flag)
        {
            return value.HasFlag(flag);
        }
    }
}
