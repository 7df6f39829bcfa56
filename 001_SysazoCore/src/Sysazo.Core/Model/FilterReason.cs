namespace Sysazo.Core.Model
{
    /// <summary>
    /// Why a content item or a site is not shown to the current user.
    /// </summary>
    public enum FilterReason
    {
        None = 0,
        NotFound,
        NotTranslated,
        NotPublished,
        Unauthorized,
        SiteDisabled
    }
}
