using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Sysazo.Core.Model;

namespace Sysazo.Core.Helpers
{
    public static class FileHelper
    {
        private static readonly string[] _imageExtensions = { ".bmp", ".gif", ".jpeg", ".jpg", ".png" };
        private static readonly string[] _videoExtensions = { ".avi", ".flv", ".m4v", ".mov", ".mp4", ".mpeg", ".mpg", ".ogv", ".webm", ".wmv" };

        /// <summary>
        /// The extension of the file name in lower case with its dot (".jpg"), or an empty string.
        /// </summary>
        public static string GetExtension(string fileName)
        {
            // Path.GetExtension gives null for a null name and an empty string for a name without
            // a dot. Both end up as an empty string.
            return (Path.GetExtension(fileName) ?? string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// The name of the file type icon (admin/theme/default/img/filetypes/{name}.png) for the file name.
        /// </summary>
        public static string GetIconName(string fileName)
        {
            var extension = GetExtension(fileName);
            if (_imageExtensions.Contains(extension)) return "image";
            if (_videoExtensions.Contains(extension)) return "video";
            switch (extension)
            {
                case ".mp3": case ".ogg": case ".wav": case ".wma": return "audio";
                case ".7z": case ".gz": case ".rar": case ".tar": case ".zip": return "zip";
                case ".pdf": return "pdf";
                case ".doc": case ".docx": case ".odt": case ".rtf": return "doc";
                case ".csv": case ".ods": case ".xls": case ".xlsx": return "xls";
                case ".odp": case ".ppt": case ".pptx": return "ppt";
                case ".txt": return "txt";
                // A name with no extension or an unlisted one gets the generic icon.
                default: return "file";
            }
        }

        public static bool IsImage(this Document document)
        {
            // A null BlobName gives an empty extension, so the result is false.
            return _imageExtensions.Contains(GetExtension(document.BlobName));
        }

        public static bool IsVideo(this Document document)
        {
            return _videoExtensions.Contains(GetExtension(document.BlobName));
        }

        public static string FileSizeAsString(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value drops below 1024 or the unit reaches TB. Example:
            // 1536 gives "1.5 KB" and 1048576 gives "1 MB". Anything of 1024 TB or more stays in
            // TB.
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            // One decimal at most, and the separator follows the current culture.
            return string.Format("{0:0.#} {1}", value, units[unit]);
        }

        /// <summary>
        /// A new, unique folder path under the system's temporary folder, created when create is true.
        /// </summary>
        public static string GetTempDir(bool create)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            if (create) Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Extracts the zip archive into the folder.
        /// </summary>
        public static void UncompressFile(string archive, string folder)
        {
            // Creates the folder if needed, and throws when an entry would overwrite an existing
            // file.
            ZipFile.ExtractToDirectory(archive, folder);
        }
    }
}
