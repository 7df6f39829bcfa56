using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// The stored binary data of a document.
    /// </summary>
    [Serializable]
    public class Blob
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Fill copies this into Document.Size when it reads content rows.
        /// </summary>
        public long Size { get; set; }
    }
}
