/*
 * Lists the content items below the current content in the admin, or the top-level items when
 * there is no current content. OnLoad builds a ContentQuery from the current content, the site
 * language, the "q" query string value and the page number and page size controls. It runs the
 * query through ContentService and hands the paged result to the page-number control. It hides the
 * whole control when nothing matches. The helper methods are called per item from the markup to
 * build its URL, edit and delete rights, and status class and title attributes.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Content = Sysazo.Core.Model.Content;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class Children : Web.UI.UserControlBase
	{
		protected Web.UI.Admin.WebControls.PageNumbers pagenumbers;
		protected Web.UI.Admin.WebControls.PageSizer pagesizer;

		protected PagedList<Content> Items { get; set; }

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);

			// Items starts as an empty page with zero counts and is then replaced by the search
			// result below.
			Items = new PagedList<Content>(new System.Collections.Generic.List<Content>(), 0, 0, 0);

			var query = new ContentQuery();
			// With a current content item only its direct children are searched, since both depths
			// are 1. Without one, MaxDepth 0 restricts the search to top-level items ordered by
			// the site's setting.
			if (Content != null)
			{
				query.ParentID = Content.ID;
				query.OrderBy.Add(Content.OrderBy);
				query.MaxDepth = 1;
				query.MinDepth = 1;
			}
			else
			{
				query.OrderBy.Add(Site.OrderBy);
				query.MaxDepth = 0;
			}

			query.LanguageID = Site.LanguageID;
			query.Text = Request.QueryString["q"];
			query.PageIndex = pagenumbers.PageIndex;
			query.PageSize = pagesizer.PageSize;
			query.SearchNonSearchable = null;
			query.SearchUnPublished = null;
			query.LanguageMode = LanguageMode.Always;
			query.DisplayInMenu = DisplayInMenu.Always;
			query.InvertDisplayInMenu = true;
			query.ContentSection = ContentSection.Content;
			Items = ContentService.Search(query);

			pagenumbers.List = Items;
			// The pager and the control itself are shown only when the search matched at least one
			// item.
			pagesizer.Visible = Items.TotalItemCount > 0;
			this.Visible = Items.TotalItemCount > 0;
		}

		protected string GetStatusClass(Content item)
		{
			return string.Empty;
		}

		protected string GetUrl(Content item)
		{
			return ContentHelper.Url(item, true, true, true);
		}

		/// <summary>
		/// Editing needs Administer permission on the item. A locked item can still be edited only
		/// by the user who locked it or by an administrator.
		/// </summary>
		protected bool HasEdit(Content item)
		{
			if (PermissionService.HasPermission(EntityType.Content, item.ID, AccessMask.Administer))
			{
				if (item.IsLocked)
				{
					return (item.LockedByID == User.ID) || User.IsAdmin;
				}
				return true;
			}
			return false;
		}

		protected bool HasDelete(Content item)
		{
			return PermissionService.HasPermission(EntityType.Content, item.ID, AccessMask.Delete);
		}

		protected string GetCss(Content item)
		{
			// Index 0 of the status attributes is used as the CSS class. The result starts with a
			// space so the markup can append it inside a tag; for a class of "draft" this returns
			// ` class="draft"`.
			var cls = ContentHelper.GetStatusAttributes(item, Site.LanguageID)[0];
		
			if (string.IsNullOrEmpty(cls))
			{
				return string.Empty;
			}
			return " class=\"" + cls + "\"";
		}

		protected string GetTitle(Content item)
		{
			// Index 1 of the status attributes is used as the tooltip and is wrapped the same way
			// as GetCss, with a leading space.
			var cls = ContentHelper.GetStatusAttributes(item, Site.LanguageID)[1];

			if (string.IsNullOrEmpty(cls))
			{
				return string.Empty;
			}
			return " title=\"" + cls + "\"";
		}
	}
}
