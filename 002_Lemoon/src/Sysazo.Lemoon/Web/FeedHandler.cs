/*
 * Serves the current content item as an RSS 2.0 or Atom feed when that item is a Feed.
 * ProcessRequest picks a query by FeedType: recent comments, stored versions, updated or created
 * children, or a custom search. AddComment or AddContent turns each result into a SyndicationItem
 * with links, an Id, an author and dates. The items go into a SyndicationFeed with alternate and
 * self links, which is written to the response with the chosen formatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.ServiceModel.Syndication;
using System.Xml;

using Sysazo.Core;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Modules;
using CoreModule = Sysazo.Lemoon.Modules.CoreModule;

namespace Sysazo.Lemoon.Web
{
	public class FeedHandler : IHttpHandler, IRequiresSessionState
	{
		ContentService _contentService;
		CommentService _commentService;

		public FeedHandler()
		{
			_contentService = ServiceLocator.Get<ContentService>();
			_commentService = ServiceLocator.Get<CommentService>();
		}

		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			var settings = SysazoContext.Current.Content as CoreModule.Feed;
			// Any other kind of content ends with a 404 and an empty body.
			if (settings == null)
			{
				context.Response.StatusCode = 404;
				return;
			}

			List<SyndicationItem> items = new List<SyndicationItem>();

			if (settings.FeedType == CoreModule.FeedType.Comments)
			{
				// Comments feed: the 25 newest comments on the syndication root itself.
				var commentQuery = new CommentQuery();
				commentQuery.ContentID = settings.SyndicationRoot.ID;
				commentQuery.PageSize = 25;
				commentQuery.OrderBy.Add(new SortItem("Created", "DESC"));

				var comments = _commentService.Search(commentQuery);
				comments.ForEach(x => AddComment(items, x, settings.ShowFull));
			}
			else if (settings.FeedType == CoreModule.FeedType.Versions)
			{
				// Versions are taken in reverse of their stored order and capped at 25. With 30
				// stored versions, the 30th back to the 6th are emitted.
				var versions = settings.SyndicationRoot.Value.Versions.AsEnumerable().Reverse().Take(25).ToList();
				versions.ForEach(x => AddContent(items, x, settings.ShowFull));
			}
			else if (settings.FeedType == CoreModule.FeedType.Updates)
			{
				// Updates and Creates list only direct children (depth exactly 1). They differ in
				// the sort key and in whether item update times use Modified.
				var contentQuery = new ContentQuery();
				contentQuery.ParentID = settings.SyndicationRoot.ID;
				contentQuery.LanguageMode = LanguageMode.Fallback;
				contentQuery.SearchNonSearchable = null;
				contentQuery.PageSize = 25;
				contentQuery.MinDepth = 1;
				contentQuery.MaxDepth = 1;
				contentQuery.OrderBy.Add(new SortItem("Modified", "DESC"));

				var contents = _contentService.Search(contentQuery);
				contents.ForEach(x => AddContent(items, x, settings.ShowFull, true));
			}
			else if (settings.FeedType == CoreModule.FeedType.Creates)
			{
				var contentQuery = new ContentQuery();
				contentQuery.ParentID = settings.SyndicationRoot.ID;
				contentQuery.LanguageMode = LanguageMode.Fallback;
				contentQuery.SearchNonSearchable = null;
				contentQuery.PageSize = 25;
				contentQuery.MinDepth = 1;
				contentQuery.MaxDepth = 1;
				contentQuery.OrderBy.Add(new SortItem("Created", "DESC"));

				var contents = _contentService.Search(contentQuery);
				contents.ForEach(x => AddContent(items, x, settings.ShowFull));
			}
			else
			{
				var contentQuery = new ContentQuery();
				// Custom feed: a root ID of 0 leaves ParentID unset, so the search is not limited
				// to one parent. Depth range, phrase and optional tag string come from the feed
				// settings.
				if (settings.SyndicationRoot.ID != 0)
				{
					contentQuery.ParentID = settings.SyndicationRoot.ID;
				}
				contentQuery.LanguageMode = LanguageMode.Fallback;
				contentQuery.MinDepth = settings.MinDepth;
				contentQuery.MaxDepth = settings.MaxDepth;
				contentQuery.Text = settings.SearchPhrase;
				contentQuery.PageSize = 25;
				contentQuery.OrderBy.Add(new SortItem("Modified", "DESC"));

				if (!string.IsNullOrEmpty(settings.SearchTags))
					contentQuery.Tags = ServiceLocator.Get<TagService>().FromTagString(settings.SearchTags);

				var contents = _contentService.Search(contentQuery);
				foreach (var content in contents)
					AddContent(items, content, settings.ShowFull);
			}

			var feed = new SyndicationFeed(settings.Title, settings.Description, null, HttpContext.Current.Request.Url.ToString(), DateTimeOffset.Now);
			if (ContentHelper.HasValue(settings.Image))
				feed.ImageUrl = new Uri(ContentHelper.Url(settings.Image, true, true).Replace("/file/", "/thumb/100/"));
			feed.Generator = "Lemoon";
			feed.LastUpdatedTime = DateTime.Now;

			// Every type except Custom gets an alternate link to the root page.
			if (settings.FeedType != CoreModule.FeedType.Custom)
			{
				feed.Links.Add(new SyndicationLink
				{
					Uri = new Uri(ContentHelper.Url(settings.SyndicationRoot.Value, true, true)),
					RelationshipType = "alternate",
					MediaType = "text/html"
				});
			}

			// A Formatter of "atom" gives "application/atom+xml". Any other value, such as "rss",
			// gives "application/rss+xml" and is written by the RSS 2.0 formatter below.
			feed.Links.Add(new SyndicationLink
			{
				Uri = HttpContext.Current.Request.Url,
				RelationshipType = "self",
				MediaType = string.Format("application/{0}+xml", settings.Formatter)
			});

			feed.Items = items;

			context.Response.ContentEncoding = Encoding.UTF8;
			context.Response.ContentType = "text/xml";
			context.Response.Charset = "UTF-8";

			var writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings
			{
				Indent = true,
				IndentChars = "    ",
				Encoding = Encoding.UTF8
			});

			if (settings.Formatter == "atom")
			{
				var formatter = new Atom10FeedFormatter(feed);
				formatter.WriteTo(writer);
			}
			else
			{
				var formatter = new Rss20FeedFormatter(feed);
				formatter.WriteTo(writer);
			}

			// Closing the writer flushes the buffered XML into the response stream.
			writer.Close();
		}

		private void AddComment(List<SyndicationItem> items, Comment comment, bool showFull)
		{
			// AutoFeedItem can return null, in which case the comment is left out.
			var item = comment.AutoFeedItem(showFull);
			if (item != null)
			{
				item.PublishDate = comment.Created;
				item.LastUpdatedTime = comment.Modified;
				item.Links.Add(new SyndicationLink
				{
					Uri = new Uri(ContentHelper.Url(comment.Content, true, true)),
					RelationshipType = "alternate",
					MediaType = "text/html"
				});
				// A comment uses its content's absolute URL as both link and Id. The author falls
				// back to the creator's display name when the comment has no Name.
				item.Id = ContentHelper.Url(comment.Content, true, true);
				item.Authors.Add(new SyndicationPerson { Name = comment.Name ?? comment.CreatedBy.DisplayName });
				items.Add(item);
			}
		}

		private void AddContent(List<SyndicationItem> items, Content content, bool showFull, bool setModified = false)
		{
			// FixUrls runs before the null check and passes null through unchanged.
			var item = FixUrls(content.AutoFeedItem(showFull), ContentHelper.Url(content.Site));
			if (item != null)
			{
				item.PublishDate = content.Created;
				// Update time defaults to creation time. Only the Updates feed passes setModified,
				// so only its items show Modified.
				item.LastUpdatedTime = content.Created;
				if (setModified)
					item.LastUpdatedTime = content.Modified;
				item.Links.Add(new SyndicationLink
				{
					Uri = new Uri(ContentHelper.Url(content, true, true)),
					RelationshipType = "alternate",
					MediaType = "text/html"
				});
				item.Id = ContentHelper.Url(content, true, true);
				item.Authors.Add(new SyndicationPerson { Name = content.CreatedBy.DisplayName });
				if (content.Tags.Count > 0)
				{
					foreach (string key in content.Tags)
					{
						item.Categories.Add(new SyndicationCategory(key));
					}
				}

				items.Add(item);
			}
		}

		/// <summary>
		/// Only HTML text content is rewritten, turning its relative URLs into absolute ones
		/// against the site URL. Other content is returned as is.
		/// </summary>
		private SyndicationItem FixUrls(SyndicationItem item, string root)
		{
			if (item != null && item.Content is TextSyndicationContent && item.Content.Type == "html")
			{
				string content = (item.Content as TextSyndicationContent).Text;
				item.Content = new TextSyndicationContent(content.ToAbsoluteUrls(root), TextSyndicationContentKind.Html);
			}

			return item;
		}
	}
}
