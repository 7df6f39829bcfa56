/*
 * Moves a file or folder, or a comma-separated "bulk" list of content ids, under the destination
 * picked in a FolderField. That destination is either a folder or a site root. OnInit needs Delete
 * on the current content and sets the labels and cancel link from "action" and "lid". save_Click
 * checks Create on the destination, rejects moving onto itself or its current parent, moves each
 * item through MoveContent, and then redirects.
 */
using System;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Lemoon.Model;
using Sysazo.Core.Security;

namespace Sysazo.Lemoon.Admin._File
{
	public class Move : Web.UI.Admin.PageBase
	{
		private string _action;
		private int _languageID;

		protected Fieldset fieldset;
		protected FolderField tree;

		protected Button save;
		protected Anchor cancel;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			CheckPolicy(Policy.Files);
			// Moving requires Delete on the source.
			CheckAccess(this.Content, AccessMask.Delete);

			this._action = this.Request.QueryString["action"];
			int.TryParse(this.Request.QueryString["lid"], out this._languageID);

			this.MainMenu.Selected = "file";
			
			BreadCrumbHelper.AddFileBreadCrumbItems(this.BreadCrumb);
			this.Heading = Sysazo.Lemoon.Properties.Resources.Folder;

			// With no language id the cancel link is set only for a file move of a Document,
			// pointing at its parent. Otherwise it points at the language root, using lid=0 when
			// content is null.
			if (this._languageID == 0 && this.Content != null)
			{
				if (this._action == "file" && this.Content is Document)
					this.cancel.HRef = "~/admin/file/?id=" + this.Content.ParentID;
			}
			else
				this.cancel.HRef = "~/admin/file/?lid=" + this._languageID;
						
			if (this._action == "folder")
			{
				this.fieldset.Description = Sysazo.Lemoon.Properties.Resources.MoveFolderDescription;
				this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Sysazo.Lemoon.Properties.Resources.MoveSelectedFolder });
			}
			else
			{
				this.fieldset.Description = Sysazo.Lemoon.Properties.Resources.MoveFileDescription;
				this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Sysazo.Lemoon.Properties.Resources.MoveFile });
			}
		}

		public void save_Click(object sender, EventArgs e)
		{
			if (this.Page.IsValid)
			{
				// Because && binds tighter than ||, each destination part is checked only when it
				// is set.
				if (this.tree.SiteValue != null && !this.PermissionService.HasPermission(Core.Security.EntityType.Site, this.tree.SiteValue.ID, AccessMask.Create) ||
					this.tree.Value != null && !this.PermissionService.HasPermission(Core.Security.EntityType.Content, this.tree.Value.ID, Core.Security.AccessMask.Create))
				{
					this.SetMessage(Properties.Resources.NoCreatePermissionOnDestination, "alert", 5000);
					return;
				}

				string bulkItem = this.Request.QueryString["bulk"];

				if (string.IsNullOrEmpty(bulkItem))
				{
					// A single item cannot move to itself, and a file cannot move into the folder
					// it is already in.
					if (this.tree.ContentID == this.Content.ID ||
						(this._action == "file" && this.tree.ContentID == this.Content.ParentID))
					{
						this.SetMessage(Sysazo.Lemoon.Properties.Resources.PageSourceIsSameAsDestination, "alert", 5000);
						return;
					}
					else
					{
						if (!MoveContent(this.Content.ID))
							return;
					}
				}
				else
				{
					// Ids that fail to parse or load are skipped, and each loaded item needs
					// Delete. A failed move stops the loop, but earlier moves in the list stay
					// done.
					foreach (string bulkItemString in bulkItem.Split(','))
					{
						int bulkItemInt = 0;
						if (int.TryParse(bulkItemString, out bulkItemInt))
						{
							Content page = this.ContentService.Get(bulkItemInt);
							if (page != null)
							{
								CheckAccess(page, AccessMask.Delete);
								if (!MoveContent(bulkItemInt))
									return;
							}
						}
					}
				}

				// Returns to the list view when that tab is remembered; otherwise the page
				// redirects to the file's parent, the current content or the language root.
				if (Helpers.PageHelper.GetFilesTab() == "list")
				{
					this.Response.Redirect("~/admin/file/list.aspx");
					return;
				}
				
				if (this._languageID == 0)
				{
					if (this._action == "file" && this.Content is Document)
						this.Response.Redirect(StringHelper.NamedFormat("~/admin/file/default.aspx?id={id}", new
						{
							id = this.Content.ParentID
						}));
					else
						this.Response.Redirect(StringHelper.NamedFormat("~/admin/file/default.aspx?id={id}", new
						{
							id = this.Content.ID
						}));
				}
				else
					this.Response.Redirect(StringHelper.NamedFormat("~/admin/file/default.aspx?lid={languageid}", new
					{
						languageid = this._languageID
					}));
					

			}
		}

		/// <summary>
		/// Returns false only when the target is inside the item's own subtree, setting a
		/// validation error on the tree. A missing item, or no destination chosen, returns true
		/// without moving anything.
		/// </summary>
		private bool MoveContent(int contentID)
		{			
			Content currentpage =ContentService.Get<Content>(contentID);
            if (currentpage!=null)
			{
                // A site chosen without a folder moves the item to that site's root.
                if (this.tree.Value == null && this.tree.SiteValue != null && this.tree.SiteValue.Value != null)
                {
                    this.ContentService.MoveToRoot(contentID, this.tree.SiteValue.Value.ID);
                }
                else if (this.tree.Value != null)
                {
                    // Descendants are gathered in the item's own language, and the target is
                    // compared against them to block moving into its own subtree.
                    IEnumerable<Content> subPages = this.ContentService.GetDescendants(contentID, currentpage.LanguageID, null);

					if (subPages.Any(d => d.ID == this.tree.ContentID))
					{
						this.tree.ValidationError = Sysazo.Lemoon.Properties.Resources.PageCannotMoveToDescendant;
						return false;
					}
					else
						this.ContentService.Move(contentID, this.tree.Value.Value.ID);
				}
			}
			return true;			
		}

	}
}
