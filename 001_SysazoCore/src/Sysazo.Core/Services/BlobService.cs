using System;
using System.IO;
using System.Transactions;
using Sysazo.Core.Blobs;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The stored files: a Blob row (name, size) through IBlobRepository and its data through IBlobProvider.
    /// Data is read through a copy in the cache directory.
    /// </summary>
    public class BlobService
    {
        /// <summary>
        /// The cache directory, relative to the application directory; ImageService keeps its thumbnails under it.
        /// </summary>
        public static readonly string CacheDir = "App_Data" + Path.DirectorySeparatorChar + "Cache" + Path.DirectorySeparatorChar;

        private readonly IBlobRepository _blobRepository;
        private readonly IBlobProvider _blobProvider;

        public BlobService(IBlobRepository blobRepository, IBlobProvider blobProvider)
        {
            _blobRepository = blobRepository;
            _blobProvider = blobProvider;
        }

        /// <summary>
        /// The size of all stored files in bytes.
        /// </summary>
        public long TotalSize
        {
            get { return _blobRepository.GetSize(); }
        }

        public Blob Get(Guid id)
        {
            return _blobRepository.Get(id);
        }

        /// <summary>
        /// The cached copy of the blob's data, fetched from the provider when missing; null when the blob has no data.
        /// </summary>
        public FileInfo GetData(Guid id)
        {
            // The cache path depends only on the ID, so a file already there is returned without
            // asking the provider.
            var file = new FileInfo(GetCachePath(id));
            if (!file.Exists)
            {
                // No data at the provider: null, and nothing is written to the cache.
                if (!_blobProvider.Exists(id))
                {
                    return null;
                }

                // The per-blob subdirectory may not exist yet; CreateDirectory does nothing when
                // it does.
                Directory.CreateDirectory(file.DirectoryName);
                try
                {
                    using (var output = file.Create())
                    {
                        _blobProvider.Get(id, output);
                    }
                }
                catch
                {
                    // The using block has already closed the stream, so the partial file can be
                    // deleted; otherwise the next call would return it as a complete cached copy.
                    file.Delete();
                    throw;
                }
                // The FileInfo was read before the file existed; Refresh updates Exists and
                // Length.
                file.Refresh();
            }
            return file;
        }

        /// <summary>
        /// Copies the blob's data to the path.
        /// </summary>
        public FileInfo GetData(Guid id, string path)
        {
            var data = GetData(id);
            if (data == null)
            {
                return null;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Overwrites any file already at the path.
            return data.CopyTo(path, true);
        }

        /// <summary>
        /// Stores the stream as a new blob; sets the blob's ID and Size.
        /// </summary>
        public void Insert(Blob blob, Stream input)
        {
            // The row is inserted first so the blob has the ID the provider stores under, then
            // updated with the size the provider returns. If anything throws, Complete is skipped
            // and work enlisted in the transaction is rolled back.
            using (var scope = new TransactionScope())
            {
                _blobRepository.Insert(blob);
                blob.Size = _blobProvider.Insert(blob.ID, input);
                _blobRepository.Update(blob);
                scope.Complete();
            }
        }

        public void Remove(Guid id)
        {
            _blobProvider.Remove(id);
            _blobRepository.Remove(id);

            var cached = new FileInfo(GetCachePath(id));
            if (cached.Exists)
            {
                cached.Delete();
            }
        }

        /// <summary>
        /// A new Guid whose last six bytes follow the time of creation, so that new IDs sort in order (COMB).
        /// </summary>
        public static Guid NewComb()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            var now = DateTime.UtcNow;
            // Days since 1900-01-01 and the time of day in 1/300-second ticks. At 12:00:00 UTC the
            // ticks are 43,200,000 / 3.333333 = 12,960,001.
            var days = BitConverter.GetBytes((now - new DateTime(1900, 1, 1)).Days);
            var msecs = BitConverter.GetBytes((long)(now.TimeOfDay.TotalMilliseconds / 3.333333));

            // Reversed so the most significant byte comes first on little-endian machines; the
            // copies then take the low-order two day bytes and four tick bytes.
            Array.Reverse(days);
            Array.Reverse(msecs);
            Array.Copy(days, days.Length - 2, bytes, bytes.Length - 6, 2);
            Array.Copy(msecs, msecs.Length - 4, bytes, bytes.Length - 4, 4);
            return new Guid(bytes);
        }

        private static string GetCachePath(Guid id)
        {
            var name = id.ToString("D");
            // Cached files are spread over subdirectories by the first hex character of the ID,
            // e.g. ID "a1b2..." is stored under Blobs/a/.
            return string.Concat(SysazoContext.Current.ApplicationDirectory, CacheDir, "Blobs", Path.DirectorySeparatorChar, name[0], Path.DirectorySeparatorChar, name);
        }
    }
}
