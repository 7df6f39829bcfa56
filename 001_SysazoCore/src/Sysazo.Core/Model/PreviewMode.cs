namespace Sysazo.Core.Model
{
    /// <summary>
    /// How the public site is previewed from the admin.
    /// </summary>
    public enum PreviewMode
    {
        None = 0,
        /// <summary>One content item, shown even when unpublished.</summary>
        Preview = 1,
        /// <summary>The current user's draft of one content item.</summary>
        PreviewDraft = 2,
        /// <summary>The whole site at a date, optionally as anonymous or with unpublished content.</summary>
        PreviewSite = 3
    }
}
