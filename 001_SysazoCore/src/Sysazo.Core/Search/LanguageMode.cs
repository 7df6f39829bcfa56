namespace Sysazo.Core.Search
{
    /// <summary>
    /// Which translations a content search returns for the site of its language.
    /// </summary>
    public enum LanguageMode
    {
        /// <summary>One translation per content: the query's language, else the site's first language that has one.</summary>
        Fallback,
        /// <summary>Only translations in the query's language.</summary>
        Always,
        /// <summary>Every translation in the site's languages.</summary>
        AllTranslations,
        /// <summary>Content without a translation in the query's language, in its fallback language.</summary>
        NotTranslated
    }
}
