namespace Sysazo.Core.Model
{
    /// <summary>
    /// The moderation status of a comment (stored as tinyint).
    /// </summary>
    public enum CommentStatus : byte
    {
        Pending = 0,
        Approved = 1,
        Rejected = 2,
        Flagged = 3
    }
}
