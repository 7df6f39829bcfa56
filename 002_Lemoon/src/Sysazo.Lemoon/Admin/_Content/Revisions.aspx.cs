/*
 * Lists the saved versions of a content item and shows any single version. When the version query
 * value is numeric, OnInit hides the list, loads a view control for the content type, passes it
 * the chosen version and stops. Otherwise it shows a row for the current version and binds older
 * versions newest first. Revisions_ItemDataBound fills each row and either arms the revert and
 * delete buttons or hides them, depending on edit permission. The Revert and Delete commands parse
 * the version number from the button and call ContentService for the site's language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Security;
using Content = Sysazo.Core.Model.Content;
using Panel = Sysazo.Lemoon.Web.UI.Admin.WebControls.Panel;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin._Content
{
	public partial class Revisions : PageBase
	{
		/// <summary>
		/// Computed in OnInit before DataBind, because Revisions_ItemDataBound reads it for every
		/// row.
		/// </summary>
		private bool _editAccess;

		protected Panel p;
		protected HtmlAnchor revision;
		protected HtmlTableCell created;
		protected HtmlTableCell title;
		protected HtmlTableCell author;
		protected Repeater revisions;
		protected HtmlTableRow noitems;
		protected Anchor cancel;
		protected Panel revisionPanel;
		protected PlaceHolder f;
		protected Anchor back;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// A missing or non-numeric version leaves null, which selects list mode.
			int? version = null;
			int v;
			if (int.TryParse(Request.QueryString["version"], out v))
				version = v;

			CheckAccess(Content, AccessMask.Read);

			_editAccess = PermissionService.HasPermission(EntityType.Content, Content.ID, AccessMask.Edit);

			Heading = Resources.View;
			TabStrip.Items.Add(new MenuItem { Text = Resources.Revisions });
			if (Request.QueryString["action"] == "folder")
			{
				CheckPolicy(Model.Policy.Files);
				SubMenu.Controls.AddAt(0, new FileMenu());
				BreadCrumbHelper.AddFileBreadCrumbItems(BreadCrumb);
				MainMenu.Selected = "file";
				cancel.HRef = Core.Helpers.StringHelper.NamedFormat("~/admin/file/?id={id}", new { Content.ID });
			}
			else
			{
				CheckPolicy(Model.Policy.Content);
				MainMenu.Selected = "site";
				BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
				SubMenu.Controls.AddAt(0, new ContentMenu());
			}

            // Returns to list mode by dropping the version while keeping the action.
            back.HRef = "~/admin/content/revisions.aspx?id=" + Content.ID + "&action=" + Request.QueryString["action"];

			if (version != null)
			{
				p.Visible = false;
				revisionPanel.Visible = true;
				// For example, version=0 shows the current item itself, and version=3 loads stored
				// version 3 of the same ID and language.
				Content c = version < 1 ? Content : ContentService.GetVersion(Content.ID, Content.LanguageID, (int)version);

				string error = null;
				// The view control is chosen from the current item's content type, while the error
				// text reports the type of the shown version.
				ViewContentBase contentTypeControl = LoadContentTypeControl(Content.ContentTypeID, out error);
				if (contentTypeControl == null)
				{
					f.Controls.Add(new LiteralControl(String.Format("<p class=\"error\">Could not load view control for {0}: {1}</p>", c.ContentTypeID, error)));
					return;
				}

				contentTypeControl.OnLoad(c);
				f.Controls.Add(contentTypeControl);
				return;
			}

			// The current row links with version=0, which the branch above maps back to the
			// current item.
			revision.InnerHtml = Core.Helpers.StringHelper.NamedFormat("{revision}", new { revision = Resources.CurrentVersion });

			created.InnerHtml = Content.Modified.ToString("g");
			title.InnerText = Content.Title;
			author.InnerText = Content.ModifiedBy.Name;
			revision.HRef = Core.Helpers.StringHelper.NamedFormat("~/admin/content/revisions.aspx?id={id}&version=0", new {Content.ID}) + "&action=" + Request.QueryString["action"];

			IList<Content> versions = Content.Versions;
			// With no versions the repeater has no data source, so DataBind below renders no rows
			// and the no-items row shows instead.
			if (versions.Count == 0)
				noitems.Visible = true;
			else
				revisions.DataSource = versions.OrderByDescending(x => x.Version).ToList();

			revisions.DataBind();
		}

		protected void Revisions_ItemDataBound(Object sender, RepeaterItemEventArgs e)
		{
			// Header, footer and separator items carry no data item and are skipped.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				Content content = (Content)e.Item.DataItem;
				((HtmlAnchor)e.Item.FindControl("revision")).InnerHtml = Core.Helpers.StringHelper.NamedFormat("#{revision}", new { revision = content.Version.ToString() });
				((HtmlAnchor)e.Item.FindControl("revision")).HRef = Core.Helpers.StringHelper.NamedFormat("~/admin/content/revisions.aspx?id={id}&version={version}", new { Content.ID, content.Version }) + "&action=" + Request.QueryString["action"];
				((HtmlTableCell)e.Item.FindControl("created")).InnerHtml = content.Modified.ToLocal().ToString("g");
				((HtmlTableCell)e.Item.FindControl("title")).InnerText = content.Title;
				((HtmlTableCell)e.Item.FindControl("author")).InnerText = content.ModifiedBy.Name;

				// Without edit permission the buttons are hidden, so their commands cannot be
				// raised from these rows.
				if (_editAccess)
				{
					((BulkButton) e.Item.FindControl("revert")).CommandArgument = content.Version.ToString();
					((BulkButton) e.Item.FindControl("delete")).CommandArgument = content.Version.ToString();
				}
				else
				{
					((BulkButton) e.Item.FindControl("revert")).Visible = false;
					((BulkButton) e.Item.FindControl("delete")).Visible = false;
				}
			}
		}

		protected void Revert_Command(object sender, CommandEventArgs e)
		{
			int version = 0;

			// The argument comes from ItemDataBound. A non-numeric value does nothing and does not
			// redirect.
			if (int.TryParse((string)e.CommandArgument, out version))
			{
				// The revert uses the site's language ID, not the item's own.
				ContentService.Revert(Content.ID, Site.LanguageID, version);

				Response.Redirect(cancel.HRef);
			}
		}

		protected void Delete_Command(object sender, CommandEventArgs e)
		{
			int version = 0;

			if (int.TryParse((string)e.CommandArgument, out version))
			{
				ContentService.Remove(Content.ID, Site.LanguageID, version);
				// Reloads list mode so the removed version is gone from the list.
				Response.Redirect("~/admin/content/revisions.aspx?id=" + Content.ID  + "&action=" + Request.QueryString["action"]);
			}
		}

		/// <summary>
		/// Loads "&lt;contentTypeID&gt;.ascx" from the view folder, falling back to default.ascx
		/// when that file is absent. Any exception, including a failed cast, returns null and puts
		/// its message in error.
		/// </summary>
		private ViewContentBase LoadContentTypeControl(string contentTypeID, out string error)
		{
			ViewContentBase contentTypeControl = null;
			error = null;

			try
			{
				string fileName = contentTypeID + ".ascx";
				if (System.IO.File.Exists(Server.MapPath("~/admin/content/view/" + fileName)))
					contentTypeControl = (ViewContentBase)LoadControl("~/admin/content/view/" + fileName);
				else
					contentTypeControl = (ViewContentBase)LoadControl("~/admin/content/view/default.ascx");
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			return contentTypeControl;
		}
	}
}
