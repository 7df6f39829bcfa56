/*
 * Fills in pixel width and height on newly stored image blobs by reading them through a bitmap
 * built by ImageService. OnBlobInserted passes each Image document to GetDimensions. GetDimensions
 * returns null for null or non-image input, or when the bitmap cannot be built. Width and Height
 * are written only when a size comes back, so a null result leaves any existing values untouched.
 */
using System;
using System.Drawing;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Lemoon.Properties;
using log4net;
using System.Reflection;

namespace Sysazo.Lemoon.Modules.CoreModule
{
    [Serializable]
    [Author("Sysazo Software")]
    [Render(ResourceType = typeof(Resources), Description = "ImageSizePlugin_Description")]
    [DefaultValues("IsEnabled", true)]
    public class ImageSizePlugin : Plugin
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Any exception while the bitmap is built is logged and swallowed, so the caller gets null
        /// instead of an exception.
        /// </summary>
        private Size? GetDimensions(Image image)
        {
            Size? size = null;

            if (image != null && image.IsImage())
            {
                try
                {
                    var bitmap = ImageService.CreateBitmap(image);

                    size = bitmap.Size;
                }
                catch (Exception ex)
                {
                    _log.Error("Could not read image dimensions", ex);
                }
            }

            return size;
        }

        public void OnBlobInserted(Document inserted)
        {
            var image = inserted as Image;
            if (image != null)
            {
                var size = GetDimensions(image);
                if (size != null)
                {
                    image.Width = size.Value.Width;
                    image.Height = size.Value.Height;
                }
            }
        }
    }
}
