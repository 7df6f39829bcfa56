/*
 * Sends the current Document's stored blob, or a generated thumbnail of it, with HTTP caching
 * headers. ProcessRequest checks the client's conditional headers, reads size and crop values from
 * route data and the download flag from the query string, and sets ETag, Last-Modified and
 * Cache-Control. It answers 304 when the client copy is current. Otherwise it gets the file from
 * ImageService or BlobService and transmits it.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Reflection;

using log4net;

using Sysazo.Core;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;

namespace Sysazo.Lemoon.Web
{
	public class FileHandler : IHttpHandler, IRequiresSessionState
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		ContentService _contentService;
		ImageService _imageService;
		BlobService _blobService;

		public FileHandler()
		{
			_contentService = ServiceLocator.Get<ContentService>();
			_imageService = ServiceLocator.Get<ImageService>();
			_blobService = ServiceLocator.Get<BlobService>();
		}

		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			var content = SysazoContext.Current.Content as Document;
			if (content == null)
			{
				context.Response.StatusCode = 404;
				return;
			}

			bool newerThanClient = true;
			DateTime modifiedSince;
			// The "R" (RFC 1123) format has whole-second precision, so a one-second tolerance
			// applies. Modified at 10:00:00.7 against a header of 10:00:00 differs by 0.7 s and
			// counts as not newer. Without the header the file counts as newer.
			if (context.Request.Headers["If-Modified-Since"] != null && DateTime.TryParseExact(context.Request.Headers["If-Modified-Since"], "R", CultureInfo.InvariantCulture, DateTimeStyles.None, out modifiedSince))
			{
				var diff = content.Modified - modifiedSince;
				newerThanClient = diff > TimeSpan.FromSeconds(1);
			}

			bool hasNewETag = false;
			if (context.Request.Headers["If-None-Match"] != null)
			{
				// Any If-None-Match value that differs from the ETag counts as new. Without the
				// header this stays false.
				hasNewETag = content.ETag != context.Request.Headers["If-None-Match"];
			}

			var size = GetInt("size");
			var x = GetInt("x");
			var y = GetInt("y");
			var width = GetInt("width");
			var height = GetInt("height");

			var hasThumbnail = size.HasValue || (width.HasValue && height.HasValue);
			var download = GetBool("download");

			context.Response.ClearHeaders();

			context.Response.AppendHeader("ETag", content.ETag);
			context.Response.AppendHeader("Last-Modified", content.Modified.ToString("R", CultureInfo.InvariantCulture.DateTimeFormat));

			var extension = FileHelper.GetExtension(content.BlobName);
			var mimeType = _contentService.GetMimeTypeMapping(extension);
			
			// If it's a thumb, always add a max-age
			if (hasThumbnail)
			{
				context.Response.AppendHeader("Cache-Control", "max-age=86400"); // 24 hours
			}
			// else check if it should be cached
			else if (mimeType != null && mimeType.CacheControl != null)
			{
				context.Response.AppendHeader("Cache-Control", mimeType.CacheControl);
			}

			// Answers 304 only when both checks agree the client copy is current. A matching ETag
			// with no If-Modified-Since still gets the full file. The headers appended above are
			// also sent with the 304.
			if (!hasNewETag && !newerThanClient)
			{
				context.Response.StatusCode = 304;
				return;
			}

			FileInfo file = null;

			// Get file
			if (hasThumbnail)
			{
				// size takes precedence, then a full x, y, width and height crop, then width and
				// height alone.
				if (size.HasValue)
				{
					file = _imageService.GetThumb(content, size.Value);
				}
				else if (x.HasValue && y.HasValue && width.HasValue && height.HasValue)
				{
					file = _imageService.GetThumb(content, x.Value, y.Value, width.Value, height.Value);
				}
				else if (width.HasValue && height.HasValue)
				{
					file = _imageService.GetThumb(content, width.Value, height.Value);
				}
			}
			else
			{
				file = _blobService.GetData(content.BlobID);
			}

			if (file == null)
			{
				if (hasThumbnail)
				{
					_log.ErrorFormat("Could not get thumbnail for file {0}:{1}", content.ID, content.Slug);
				}
				else
				{
					_log.ErrorFormat("Could not locate blob {0} for file {1}:{2}", content.BlobID, content.ID, content.Slug);
				}

				context.Response.StatusCode = 404;
				return;
			}

			// Response data
			context.Response.ContentType = hasThumbnail ? _contentService.GetMimeType(file.Extension) : (mimeType != null && mimeType.Type != null ? mimeType.Type : "application/octet-stream");
			if (file.Length > 0)
				context.Response.AppendHeader("Content-Length", file.Length.ToString());

			if (download ?? false)
			{
				// Internet Explorer gets a URL-path-encoded file name in Content-Disposition.
				// Other browsers get the raw name.
				if (context.Request.Browser.Browser != null && context.Request.Browser.Browser.Equals("ie", StringComparison.OrdinalIgnoreCase))
				{
					context.Response.AppendHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", context.Server.UrlPathEncode(content.Name)));
				}
				else
				{
					context.Response.AppendHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", content.Name));
				}
			}

			try
			{
				// Buffering is turned off so TransmitFile writes the file straight to the client
				// instead of into the response buffer.
				context.Response.BufferOutput = false;
				context.Response.TransmitFile(file.FullName);
			}
			catch (HttpException e)
			{
				// Happens if the user aborts the download in Internet Explorer
				_log.Warn(e.Message);
			}
		} // ProcessRequest

		private int? GetInt(string key)
		{
			var val = 0;
			// Route values are cast to string. An absent or non-integer value yields null, not 0.
			if (SysazoContext.Current.RouteData.Values[key] != null && int.TryParse((string)SysazoContext.Current.RouteData.Values[key], out val))
				return val;
			else
				return null;
		}

		private bool? GetBool(string key)
		{
			bool? bool_result = null;
			string qs_value = HttpContext.Current.Request.QueryString[key];

			if (!string.IsNullOrEmpty(qs_value))
			{
				// Accepts true/yes/on/1 and false/no/off/0 in any case. Anything else gives null,
				// which the download check treats as false.
				if (Regex.IsMatch(qs_value, @"^(true|yes|on|1)$", RegexOptions.IgnoreCase))
					bool_result = true;
				else if (Regex.IsMatch(qs_value, @"^(false|no|off|0)$", RegexOptions.IgnoreCase))
					bool_result = false;
			}

			return bool_result;
		}
	}
}
