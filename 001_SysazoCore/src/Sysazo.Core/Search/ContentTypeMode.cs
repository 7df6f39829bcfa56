namespace Sysazo.Core.Search
{
    /// <summary>
    /// How a content search matches its content types (see also ContentQuery.InvertContentTypes).
    /// </summary>
    public enum ContentTypeMode
    {
        /// <summary>The content types themselves.</summary>
        Include,
        /// <summary>The content types and the types derived from them.</summary>
        Inherit
    }
}
