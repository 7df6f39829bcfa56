namespace Sysazo.Core.Model
{
    /// <summary>
    /// Whether comments are shown and accepted on a content item (stored as tinyint).
    /// </summary>
    public enum Commenting : byte
    {
        Disabled = 0,
        ReadOnly = 1,
        ReadWrite = 2
    }
}
