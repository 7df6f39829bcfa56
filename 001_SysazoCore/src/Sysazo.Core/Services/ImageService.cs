using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;

using log4net;
using Sysazo.Core.Helpers;
using Sysazo.Core.Imaging;
using Sysazo.Core.Model;

namespace Sysazo.Core.Services {
	public class ImageService {
		/// <summary>
		/// This is a relative path; GetThumbPath prefixes it with the application directory.
		/// </summary>
		internal static readonly string ThumbsDir = BlobService.CacheDir + "Thumbs" + Path.DirectorySeparatorChar;
        private readonly BlobService _blobService;

        public ImageService(BlobService blobService) {
            _blobService = blobService;
		}

		/// <summary>
		/// Non-image documents get their filetype icon PNG from the admin theme instead. The caller
		/// owns and must dispose the returned Bitmap.
		/// </summary>
		public Bitmap CreateBitmap(Document file) {
			string path = null;
			if (FileHelper.IsImage(file)) {
				var fileData = _blobService.GetData(file.BlobID);
				return new Bitmap(fileData.FullName);
			}

			path = Path.Combine(SysazoContext.Current.ApplicationDirectory, string.Format("admin/theme/default/img/filetypes/{0}.png", FileHelper.GetIconName(file.Name)));
			return new Bitmap(path);
		}

		/// <summary>
		/// Creates a thumb of max size, no matter if the result is a portrait image or landscape image.
		/// </summary>
		private FileInfo CreateThumb(Document @file, int size) {
			var destination = new FileInfo(GetThumbPath(@file, size));

			// A non-positive size means "original": images are copied from the blob, and icons are
			// saved unscaled.
			if (size <= 0) {
				// No need to do anything, we'ld just be copying a cached file
				if (FileHelper.IsImage(@file))
					_blobService.GetData(@file.BlobID, destination.FullName);
				else
					using (var icon = CreateBitmap(@file))
						Save(icon, GetThumbFormat(@file), destination);
				return destination;
			}

			using (var image = CreateBitmap(file)) {
				Bitmap scaled = null;

				var max = Math.Max(image.Width, image.Height);

				// For example, an 800x600 image with size 200 gives a ratio of 0.25, which scales
				// it to 200x150. A ratio above 1 means the image is already smaller than the
				// requested size.
				var ratio = (double)size / max;

				if (ratio > 1) {
					// We can't really scale up, so simply return the file
					if (FileHelper.IsImage(@file))
						_blobService.GetData(@file.BlobID, destination.FullName);
					else
						scaled = new Bitmap(image);
				}
				else {
					scaled = Scale(image, ratio);
				}

				if (scaled != null) {
					try {
						Save(scaled, GetThumbFormat(@file), destination);
					}
					catch {
						_log.Error(string.Format("Error creating thumbnail for {0}:{1}", file.ID, file.Title));
						throw;
					}
					finally {
						scaled.Dispose();
					}
				}
			}
			return destination;
		}

		/// <summary>
		/// Creates a thumb of width and height, no matter what the orientation of the original image is. Image will be cropped and resized to fit.
		/// </summary>
		private FileInfo CreateThumb(Document @file, int width, int height) {
			var destination = new FileInfo(GetThumbPath(@file, width, height));

			if (width <= 0 && height <= 0) {
				// No need to do anything, we'ld just be copying a cached file
				_blobService.GetData(@file.BlobID, destination.FullName);
				return destination;
			}

			using (var image = CreateBitmap(file)) {
				Bitmap thumb = null;

				// A zero width means only the height is fixed. For example, 400x300 with height
				// 150 gives a ratio of 0.5, which scales it to 200x150. A target larger than the
				// image copies the original.
				if (width == 0) {
					if (height > image.Height)
						_blobService.GetData(@file.BlobID, destination.FullName);
					else
						thumb = Scale(image, (double)height / image.Height);
				}
				else if (height == 0) {
					if (width > image.Width)
						_blobService.GetData(@file.BlobID, destination.FullName);
					else
						thumb = Scale(image, (double)width / image.Width);
				}
				else if (width != image.Width || height != image.Height) {
					// Check if we're resizing larger
					if (width > image.Width && height > image.Height)
						_blobService.GetData(@file.BlobID, destination.FullName);
					else {
						double ratio;
						// When only one side is larger than the image, scaling follows the other
						// side, and Crop then clamps the oversized dimension to the scaled image.
						if (width > image.Width) {
							ratio = (double)height / image.Height;
						}
						else if (height > image.Height) {
							ratio = (double)width / image.Width;
						}
						else {
							// The larger ratio makes the scaled image cover both sides before
							// cropping. For example, 800x600 to 200x200 gives ratios 0.25 and
							// 0.333, so the image scales to 266x200 and is cropped at x offset 33.
							ratio = Math.Max((double)width / image.Width,(double)height / image.Height);
						}

						thumb = Scale(image, ratio);


						// The scaled image covers the requested width and height as far as possible.
						// From here we simply calculate the offset needed to center it and crop the rest away.
						var xOffset = (thumb.Width - width) / 2;
						var yOffset = (thumb.Height - height) / 2;

						thumb = Crop(thumb, xOffset, yOffset, width, height);
					}
				}
				else {
					_blobService.GetData(@file.BlobID, destination.FullName);
				}

				if (thumb != null) {
					try {
						Save(thumb, GetThumbFormat(@file), destination);
					}
					catch {
						_log.Error(string.Format("Error creating thumbnail for {0}:{1}", file.ID, file.Title));
						throw;
					}
					finally {
						thumb.Dispose();
					}
				}
			}
			return destination;
		}

		/// <summary>
		/// Creates a thumb of x, y, width and height, no matter what the orientation of the original image is. Image will be cropped.
		/// </summary>
		private FileInfo CreateThumb(Document file, int x, int y, int width, int height) {
			var destination = new FileInfo(GetThumbPath(file, x, y, width, height));

			if (width <= 0 && height <= 0) {
				// No need to do anything, we'ld just be copying a cached file
				_blobService.GetData(file.BlobID, destination.FullName);
				return destination;
			}

			using (var image = CreateBitmap(file)) {
				Bitmap thumb = null;
				// A rectangle covering the whole image is served as a plain copy of the blob.
				if (x == 0 && y == 0 && width == image.Width && height == image.Height) {
					_blobService.GetData(file.BlobID, destination.FullName);
				}
				else {
					thumb = Crop(image, x, y, width, height);
				}

				if (thumb != null) {
					try {
						Save(thumb, GetThumbFormat(file), destination);
					}
					catch {
						_log.Error(string.Format("Error creating thumbnail for {0}:{1}", file.ID, file.Title));
						throw;
					}
					finally {
						thumb.Dispose();
					}
				}
			}
			return destination;
		}

		/// <summary>
		/// Negative offsets become 0, and non-positive sizes mean the full image size. The
		/// rectangle is then clipped to the image: for example, a 100-wide image with x 80 and
		/// width 50 gives width 20. The returned bitmap is new and owned by the caller.
		/// </summary>
		public Bitmap Crop(Bitmap image, int x, int y, int width, int height) {
			x = x < 0 ? 0 : x;
			y = y < 0 ? 0 : y;
			width = width <= 0 ? image.Width : width;
			height = height <= 0 ? image.Height : height;

			width = x + width > image.Width ? image.Width - x : width;
			height = y + height > image.Height ? image.Height - y : height;

			return image.Clone(new Rectangle(x, y, width, height), image.PixelFormat);
		}

		/// <summary>
		/// Gets a thumbnail of size, no matter if the result is a portrait image or landscape image.
		/// </summary>
		public FileInfo GetThumb(Document file, int size) {
			// An existing file at the computed path is reused and never regenerated here. Image
			// thumbs are keyed by BlobID, so a new blob gets new paths.
			var thumb = new FileInfo(GetThumbPath(file, size));
			if (!thumb.Exists)
				thumb = CreateThumb(file, size);
			return thumb;
		}

		/// <summary>
		/// Creates a thumb of width and height, no matter what the orientation of the original image is. Image will be cropped and resized to fit.
		/// </summary>
		public FileInfo GetThumb(Document file, int width, int height) {
			var thumb = new FileInfo(GetThumbPath(file, width, height));
			if (!thumb.Exists)
				thumb = CreateThumb(file, width, height);
			return thumb;
		}

		/// <summary>
		/// Creates a thumb of x, y, width and height, no matter what the orientation of the original image is. Image will be cropped.
		/// </summary>
		public FileInfo GetThumb(Document file, int x, int y, int width, int height) {
			var thumb = new FileInfo(GetThumbPath(file, x, y, width, height));
			if (!thumb.Exists)
				thumb = CreateThumb(file, x, y, width, height);
			return thumb;
		}

		private string GetThumbExtension(Document file) {
			var format = GetThumbFormat(file);
			if (format == ImageFormat.Gif) return ".gif";
			if (format == ImageFormat.Jpeg) return ".jpg";
			return ".png";
		}

		private ImageFormat GetThumbFormat(Document file) {
			// Any extension not listed here becomes PNG. Keep this in step with GetThumbExtension.
			switch (FileHelper.GetExtension(file.BlobName)) {
				case ".gif":
					return ImageFormat.Gif;
				case ".jpg": case ".jpeg":
					return ImageFormat.Jpeg;
				default:
					return ImageFormat.Png;
			}
		}

		private string GetThumbPath(Document file) {
			string thumbFolder;
			if (FileHelper.IsImage(file)) {
				var blobID = file.BlobID.ToString("D");
				// The first two characters of the "D"-formatted BlobID become two nested folders,
				// spreading thumbs over subdirectories, e.g. Thumbs/3/f/3f2a…-{0}.jpg.
				thumbFolder = string.Concat(SysazoContext.Current.ApplicationDirectory, ThumbsDir, blobID[0], Path.DirectorySeparatorChar, blobID[1], Path.DirectorySeparatorChar, blobID);
			}
			else thumbFolder = string.Concat(SysazoContext.Current.ApplicationDirectory, ThumbsDir, "Icons", Path.DirectorySeparatorChar, FileHelper.GetIconName(file.Name));
			// The "{0}" placeholder is filled in by the overloads below, giving names such as
			// "-200", "-200x100" or "-10x20-200x100".
			return thumbFolder + "-{0}" + GetThumbExtension(file);
		}

		private string GetThumbPath(Document file, int size) {
			return string.Format(GetThumbPath(file), size);
		}

		private string GetThumbPath(Document file, int width, int height) {
			var size = string.Format("{0}x{1}", width, height);
			return string.Format(GetThumbPath(file), size);
		}

		private string GetThumbPath(Document file, int x, int y, int width, int height) {
			var size = string.Format("{0}x{1}-{2}x{3}", x, y, width, height);
			return string.Format(GetThumbPath(file), size);
		}

		/// <summary>
		/// Saves a bitmap to the format specified
		/// </summary>
		/// <param name="image">The image</param>
		/// <param name="format">The fileformat to save as</param>
		/// <param name="destination"></param>
		public void Save(Bitmap image, ImageFormat format, FileInfo destination) {
			// Sharded thumb folders may not exist yet, so the directory is created before the
			// first save.
			if (!Directory.Exists(destination.DirectoryName))
				Directory.CreateDirectory(destination.DirectoryName);

			// Setting the palette so our gif don't suck

			if (format == ImageFormat.Gif) {
				Quantizer quant = new OctreeQuantizer(255, 8);
				// Quantize returns a new paletted bitmap, which replaces the local reference
				// before saving.
				image = quant.Quantize(image);
				image.Save(destination.FullName, format);
			}

			if (format == ImageFormat.Jpeg) {
				// JPEG goes through an explicit encoder so quality can be set to 100.
				// SingleOrDefault throws if more than one JPEG encoder is registered.
				var codec = ImageCodecInfo.GetImageEncoders().SingleOrDefault(x => x.MimeType.Equals("image/jpeg", StringComparison.OrdinalIgnoreCase));
				var paras = new EncoderParameters();
				paras.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Convert.ToInt32(100));
				image.Save(destination.FullName, codec, paras);
				return;
			}

			image.Save(destination.FullName, format);
		}

		/// <summary>
		/// Rescales the image by the scaling factor specified
		/// </summary>
		/// <param name="image">The image that we're going to scale</param>
		/// <param name="ratio">A ratio that would be applied to x and y in the image</param>
		public Bitmap Scale(Bitmap image, double ratio) {
			// Each side is clamped to at least 1 pixel, since a zero-size Bitmap throws. For
			// example, 1000x10 at 0.05 becomes 50x1.
			var width = Math.Max((int)(image.Width * ratio), 1);
			var height = Math.Max((int)(image.Height * ratio), 1);
			var scaled = new Bitmap(width, height);
			using (var graphic = Graphics.FromImage(scaled)) {
				graphic.CompositingQuality = CompositingQuality.HighQuality;
				graphic.SmoothingMode = SmoothingMode.HighQuality;
				graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphic.DrawImage(image, 0, 0, (int)(image.Width * ratio), (int)(image.Height * ratio));
			}

			return scaled;
		}

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
