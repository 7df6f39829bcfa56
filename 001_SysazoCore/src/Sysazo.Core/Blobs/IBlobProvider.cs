using System;
using System.Collections.Specialized;
using System.IO;

namespace Sysazo.Core.Blobs
{
    /// <summary>
    /// A store of blob data by blob ID.
    /// </summary>
    public interface IBlobProvider
    {
        void Initialize(NameValueCollection settings);

        bool Exists(Guid id);

        /// <summary>Writes the blob's data to the output stream.</summary>
        void Get(Guid id, Stream output);

        /// <summary>Stores the input stream as the blob's data; returns the number of bytes stored.</summary>
        long Insert(Guid id, Stream input);

        void Remove(Guid id);
    }
}
