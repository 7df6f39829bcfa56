using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// Maps a file extension to its MIME type, cache control and the content type used for uploads.
    /// </summary>
    [Serializable]
    public class MimeType
    {
        public string Extension { get; set; }

        public string Type { get; set; }

        public string CacheControl { get; set; }

        public string ContentTypeID { get; set; }
    }
}
