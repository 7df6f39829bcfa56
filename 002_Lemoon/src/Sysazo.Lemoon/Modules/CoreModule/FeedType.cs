/*
 * Byte enumeration of feed kinds: creates, updates, versions, comments or custom.
 */
namespace Sysazo.Lemoon.Modules.CoreModule
{
    public enum FeedType : byte
    {
        Creates,
        Updates,
        Versions,
        Comments,
        Custom,
    }
}
