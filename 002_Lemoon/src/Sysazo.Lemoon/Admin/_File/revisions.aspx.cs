/*
 * Shows the versions of the current document and reverts or removes one through postbacks. OnInit
 * checks Read, caches Edit permission, and loads the versions newest first with the current
 * content placed in front. The row links post "rev-N" or "del-N", and RaisePostBackEvent acts on
 * version N only when edit access was granted.
 */
using System;
using System.Linq;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Security;

namespace Sysazo.Lemoon.Admin._File
{
	public class Revisions : Web.UI.Admin.PageBase, System.Web.UI.IPostBackEventHandler
	{
		/// <summary>
		/// Computed once in OnInit; gates both revert and delete postbacks.
		/// </summary>
		private bool _editAccess;

		protected HtmlButton back;
		protected System.Collections.Generic.List<Document> Versions { get; set; }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.CheckPolicy(Policy.Files);
			this.CheckAccess(this.Content, AccessMask.Read);
			this._editAccess = PermissionService.HasPermission(EntityType.Content, this.Content.ID, AccessMask.Edit);
			
			this.MainMenu.Selected = "file";
			BreadCrumbHelper.AddFileBreadCrumbItems(this.BreadCrumb);
			this.Heading = Sysazo.Lemoon.Properties.Resources.Revisions;
			this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Sysazo.Lemoon.Properties.Resources.List });
			
			Versions = ContentService.GetVersions(this.Content.ID, this.Content.LanguageID).Cast<Document>().OrderByDescending(x => x.Version).ToList();
			// The current content goes first; the as-cast gives null if it is not a Document.
			Versions.Insert(0, this.Content as Document);

			if (Content.Parent != null)
				back.HRef = "~/admin/file/default.aspx?id=" + Content.ParentID;
			else
				back.HRef = "~/admin/file/default.aspx?lid=" + Content.LanguageID;
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			int version = 0;
			// The number after "-" picks the version: "del-3" removes version 3, and any other
			// prefix such as "rev-3" reverts to it. A non-numeric tail or no edit access does
			// nothing.
			if (this._editAccess && int.TryParse(StringHelper.RightAfter(eventArgument, "-"), out version))
			{
				if (eventArgument.StartsWith("del-"))
				{
					this.ContentService.Remove(Content.ID, Content.LanguageID, version);

					// After a delete the page reloads to show the shortened list.
					this.Response.Redirect("~/admin/file/revisions.aspx?id=" + Content.ID);
					return;
				}
				else
				{
					this.ContentService.Revert(Content.ID, Content.LanguageID, version);

					if (Content.Parent != null)
						this.Response.Redirect("~/admin/file/default.aspx?id=" + Content.ParentID);
					else
						this.Response.Redirect("~/admin/file/default.aspx?lid=" + Content.LanguageID);
					return;
				}
			}
		}

		/// <summary>
		/// Same lock rule as the list page: a locked item needs its locker or an admin.
		/// </summary>
		protected bool HasEdit(Content item)
		{
			if (this.PermissionService.HasPermission(EntityType.Content, item.ID, Sysazo.Core.Security.AccessMask.Edit))
			{
				if (item.IsLocked)
				{
					int? userid = item.LockedByID;
					return (userid.HasValue && userid.Value == this.User.ID) || User.IsAdmin;
				}
				return true;
			}
			else
			{
				return false;
			}
		}
		
		protected bool HasDelete(Content item)
		{
			return PermissionService.HasPermission(EntityType.Content, item.ID, AccessMask.Delete);
		}

		/// <summary>
		/// The argument format here must match what RaisePostBackEvent parses.
		/// </summary>
		protected string GetRevertLink(Content item)
		{
			return this.Page.ClientScript.GetPostBackClientHyperlink(this, "rev-" + item.Version);
		}

		protected string GetRemoveLink(Content item)
		{
			return this.Page.ClientScript.GetPostBackClientHyperlink(this, "del-" + item.Version);
		}
	}
}
