/*
 * Flags byte mask with Allow and Deny as separate bits, so both together read as 3.
 */
using System;

namespace Sysazo.Lemoon.Model
{
    [Flags]
    public enum AllowDenyMask : byte
    {
        None = 0,
        Allow = 1,
        Deny = 2,
    }
}
