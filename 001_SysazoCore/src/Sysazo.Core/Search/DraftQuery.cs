namespace Sysazo.Core.Search
{
    /// <summary>
    /// A search of the drafts (null filters: all).
    /// </summary>
    public class DraftQuery : Query
    {
        public int? LanguageID { get; set; }

        /// <summary>
        /// The user whose drafts are searched.
        /// </summary>
        public int? UserID { get; set; }
    }
}
