/*
 * Lists and moderates the comments on the current content in the admin. Page_Init reads three
 * query string filters: "q" for the text, "s" for the status and "t" for the language. It marks
 * the chosen filter links as selected and builds every filter link so that it changes one filter
 * and keeps the other two. It then searches top-level comments with CommentService. Byline and By
 * render each comment's author line from the markup. Status changes and removals arrive as
 * postbacks through RaisePostBackEvent, which always ends by redirecting back to the content's
 * admin page.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI;
using P = Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class Comments : UserControlBase, IPostBackEventHandler
	{
		protected System.Web.UI.HtmlControls.HtmlAnchor all;
		protected System.Web.UI.HtmlControls.HtmlAnchor pending;
		protected System.Web.UI.HtmlControls.HtmlAnchor approved;
		protected System.Web.UI.HtmlControls.HtmlAnchor rejected;
		protected System.Web.UI.HtmlControls.HtmlAnchor flagged;
		protected System.Web.UI.HtmlControls.HtmlAnchor currentLanguage;
		protected System.Web.UI.HtmlControls.HtmlAnchor allLanguages;
		protected TextBox phrase;
		protected System.Web.UI.HtmlControls.HtmlAnchor addComment;

		#region ---[ Properties ] ----------------------------------------------------------------
		public string Title { get; set; }
		public PagedList<Comment> Items { get; set; }
		#endregion

		/// <summary>
		/// Runs at Init so the filter links, search box and Items are ready before the markup binds
		/// to them.
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			if (!Site.IsMultiLanguage)
			{
				allLanguages.Visible = false;
				currentLanguage.Visible = false;
			}

			var phrase = Request.QueryString["q"];
			var status = Request.QueryString["s"];
			var language = Request.QueryString["t"];

			if (!string.IsNullOrEmpty(phrase))
			{
				this.phrase.Text = phrase;
			}

			CommentStatus? styleStatus = null;
			// Only "p", "a", "r" and "f" select a status. Any other value, including a missing
			// one, leaves styleStatus null so comments of all statuses are listed and the "all"
			// link is marked.
			switch (status)
			{
				case "p": pending.Attributes.Add("class", "selected"); styleStatus = CommentStatus.Pending; break;
				case "a": approved.Attributes.Add("class", "selected"); styleStatus = CommentStatus.Approved; break;
				case "r": rejected.Attributes.Add("class", "selected"); styleStatus = CommentStatus.Rejected; break;
				case "f": flagged.Attributes.Add("class", "selected"); styleStatus = CommentStatus.Flagged; break;
				default: all.Attributes.Add("class", "selected"); break;
			}

			var searchAllLanguages = false;
			// Only "a" searches every language; any other value keeps the search to the site's
			// current language.
			switch (language)
			{
				case "a": allLanguages.Attributes.Add("class", "selected"); searchAllLanguages = true; break;
				default: currentLanguage.Attributes.Add("class", "selected"); break;
			}

			var url = HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath + "?id=" + Content.ID;
			// Each status link keeps the current phrase and language and sets its own status,
			// while the two language links keep the status and set their own language. For
			// example, on a page with s=p and t=a, the approved link carries s=a and t=a.
			all.HRef = url + StringHelper.NamedFormat("&q={phrase}&s={status}&t={language}", new { phrase = Server.UrlEncode(phrase), status = "", language });
			pending.HRef = url + StringHelper.NamedFormat("&q={phrase}&s={status}&t={language}", new { phrase = Server.UrlEncode(phrase), status = "p", language });
			approved.HRef = url + StringHelper.NamedFormat("&q={phrase}&s={status}&t={language}", new { phrase = Server.UrlEncode(phrase), status = "a", language });
			rejected.HRef = url + StringHelper.NamedFormat("&q={phrase}&s={status}&t={language}", new { phrase = Server.UrlEncode(phrase), status = "r", language });
			flagged.HRef = url + StringHelper.NamedFormat("&q={phrase}&s={status}&t={language}", new { phrase = Server.UrlEncode(phrase), status = "f", language });
			currentLanguage.HRef = url + StringHelper.NamedFormat("&q={phrase}&s={status}&t={language}", new { phrase = Server.UrlEncode(phrase), status, language = "" });
			allLanguages.HRef = url + StringHelper.NamedFormat("&q={phrase}&s={status}&t={language}", new { phrase = Server.UrlEncode(phrase), status, language = "a" });

			// Pressing Enter in the phrase box navigates to the same page with the typed text,
			// keeping the current status and language. Returning false stops the key from
			// submitting the form.
			this.phrase.Attributes["onkeydown"] = string.Format("if (event.keyCode == 13) {{ window.location.href = '{0}&q=' + encodeURIComponent($('#{1}').val()) + '&s={2}&t={3}'; return false; }}", ResolveUrl(url), this.phrase.ClientID, Server.UrlEncode(status), Server.UrlEncode(language));

			// MaxDepth 0 limits the search to top-level comments. LanguageID is null when all
			// translations are searched, so no language filter applies.
			var search = new CommentQuery
			{
				ContentID = Content.ID,
				CommentStatus = styleStatus,
				SearchAllTranslations = searchAllLanguages,
				LanguageID = searchAllLanguages ? null : (int?)Site.LanguageID,
				Text = phrase,
				MaxDepth = 0
			};

			Items = CommentService.Search(search);

			// The list is hidden only when commenting is disabled and there are no comments for
			// the current filters.
			if ((Content.Commenting == Commenting.Disabled) && (Items.Count == 0))
			{
				this.Visible = false;
			}

			addComment.HRef = this.ResolveUrl("~/admin/comment/edit.aspx?id=") + Content.ID + "&lid=" + Content.LanguageID;
			// Adding a comment is offered only when the content's language matches the site
			// language; otherwise the link is disabled and its tooltip explains why.
			if (Content.LanguageID != Site.LanguageID)
			{
				addComment.Disabled = true;
				addComment.Title = P.Resources.CannotAddComment;
			}
		}


		/// <summary>
		/// Builds the author line: a 12-pixel Gravatar linked to a mailto address when an email
		/// exists, otherwise a 10-pixel Gravatar for an empty email. It then appends the creation
		/// time in local time using the short "g" date and time format, and the author from By.
		/// </summary>
		protected string Byline(Comment comment)
		{
			string by = string.Empty;
			if (comment.Email != null)
			{
				by = string.Format(@"<a href=""mailto:{0}"" title=""{0}"">{1}</a>", HttpUtility.HtmlAttributeEncode(comment.Email), GravatarHelper.Gravatar(comment.Email, 12));
			}
			else
			{
				by = GravatarHelper.Gravatar(string.Empty, 10);
			}

			by += " " + comment.Created.ToLocalTime().ToString("g");
			by += " by " + By(comment);

			return by;
		}


		protected string By(Comment comment)
		{
			// The name given with the comment takes priority over the display name of the user who
			// created it.
			var by = comment.Name != null ? comment.Name : comment.CreatedBy.DisplayName;
			if (comment.Url != null)
			{
				var url = (comment.Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || comment.Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) ? comment.Url : "http://" + comment.Url;
				return string.Format(@"<a href=""{0}"" rel=""external nofollow"">{1}</a>", HttpUtility.HtmlAttributeEncode(url), HtmlHelper.HtmlSafe(by));
			}
			return HtmlHelper.HtmlSafe(by);
		}


		#region ---[ IPostBackEventHandler ]-----------------------------------------------------
		/// <summary>
		/// Receives a post that removes a comment, then returns to the admin page of the content
		/// </summary>
		/// <param name="eventArgument">The id of the comment to remove</param>
		public void RaisePostBackEvent(string eventArgument)
		{
			// Approve, reject or flag: "{status}-{id}"
			if (eventArgument.Contains("-"))
				ChangeStatus(eventArgument.Substring(eventArgument.IndexOf('-') + 1), (CommentStatus)Enum.Parse(typeof(CommentStatus), eventArgument.Remove(eventArgument.IndexOf('-'))));

			// Remove
			var commentId = 0;
			// Only an argument that is a plain integer removes a comment.
			if (int.TryParse(eventArgument, out commentId))
			{
				CommentService.Remove(commentId);
			}

			Response.Redirect(ContentHelper.AdminUrl(Content));
		}

		/// <summary>
		/// Change status on comment for current content
		/// </summary>
		private void ChangeStatus(string commentID, CommentStatus status)
		{
			var id = 0;
			// An id that does not parse, or a comment that no longer exists, is skipped silently,
			// but the redirect still happens.
			if (int.TryParse(commentID, out id))
			{
				var comment = CommentService.Get(id);
				if (comment != null)
				{
					comment.Status = status;
					CommentService.Update(comment);
				}
			}

			Response.Redirect(ContentHelper.AdminUrl(Content));
		}
		#endregion
	}
}
