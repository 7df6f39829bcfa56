/*
 * Internal byte enumeration of content states, from null and editable through locked, fallback and
 * transient.
 */
namespace Sysazo.Lemoon.Model
{
    enum ContentStatus : byte
    {
        None = 0,
        IsNull = 1,
        Editable = 2,
        LockedByMe = 3,
        Locked = 4,
        Fallback = 5,
        Transient = 6,
    }
}
