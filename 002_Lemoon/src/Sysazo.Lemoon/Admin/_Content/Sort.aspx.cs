/*
 * Sets how the children of a content item, a file folder, or a language's site root are ordered,
 * either by a column and direction or manually by weight. A nonzero lid query value selects site
 * level: access is checked on Site and the order is stored in Site.OrderBy. Otherwise both apply
 * to the current Content. On first load OnInit lists the sortable children for the action, fills
 * the column and direction lists and preselects the stored order. save_Click writes weights in
 * posted order when Weight is chosen, stores the sort item and redirects to the cancel link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ListItem=Sysazo.Lemoon.Web.UI.WebControls.ListItem<string>;
using Button = Sysazo.Lemoon.Web.UI.Admin.WebControls.Button;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using Core = Sysazo.Core;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Admin._Content
{
	public partial class Sort : Web.UI.Admin.PageBase
	{
		private string _action;
		/// <summary>
		/// Stays 0 when lid is missing or non-numeric, because TryParse sets its out value to 0 on
		/// failure.
		/// </summary>
		private int _languageID;

		protected Fieldset fieldset;
		protected Web.UI.WebControls.SelectField sortcolumn;
		protected Web.UI.WebControls.SelectField sortdirection;
		protected HtmlGenericControl manualsort;
		protected Repeater pages;

		protected Button save;
		protected Anchor cancel;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			_action = Request.QueryString["action"];
			
			int.TryParse(Request.QueryString["lid"], out _languageID);

			if (_languageID != 0)
			{
				CheckAccess(Site, Core.Security.AccessMask.Edit);
			}
			else
			{
				CheckAccess(Content, Core.Security.AccessMask.Edit);
			}

			// The file and folder branch below overrides this with "file".
			MainMenu.Selected = "site";

			BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);

			TabStrip.Items.Add(new MenuItem { Text = Resources.Sort });
			// File and folder actions share menus, help and cancel link. Only their headings and
			// child filters differ below.
			if (_action == "file" || _action == "folder")
			{
               ((Lemoon.Admin.Master.Main)Master).HelpIDSuffix = "file";

				CheckPolicy(Model.Policy.Files);
				SubMenu.Controls.AddAt(0, new FileMenu());
				MainMenu.Selected = "file";

				if (_languageID != 0)
				{
					cancel.HRef = Core.Helpers.StringHelper.NamedFormat("~/admin/file/?lid={id}", new { ID = _languageID });
				}
				else
				{
					cancel.HRef = Core.Helpers.StringHelper.NamedFormat("~/admin/file/?id={id}", new {Content.ID});
				} 
			}
			else
			{
				CheckPolicy(Model.Policy.Content);
				SubMenu.Controls.AddAt(0, new ContentMenu());
				if (_languageID != 0)
				{
					cancel.HRef = Core.Helpers.StringHelper.NamedFormat("~/admin/site/?lid={languageid}", new { LanguageID = _languageID });
				}
				else
				{
					cancel.HRef = Core.Helpers.StringHelper.NamedFormat("~/admin/content/?id={id}", new { Content.ID });
				}


			}

			// The lists are built only on the first request and are not rebuilt on postback.
			if (!Page.IsPostBack)
			{
				IList<Core.Model.Content> pagesList;
				if (_action == "file")
				{
					Heading = Resources.File;
					// Items without a weight sort by ID + 32767, so with positive IDs they come
					// after all short weights. For example, weight 5 gives 5, and an unweighted ID
					// 12 gives 32779.
					pagesList = Content.Children.Cast<Core.Model.Content>()
                        .Where(x => x.ContentType.Type != null && typeof(Core.Model.Document).IsAssignableFrom(x.ContentType.Type)
                                    && !x.ContentType.IsAbstract).OrderBy(i => i.Weight == null ? i.ID + short.MaxValue : i.Weight.Value).ToList();
				}
				else if(_action=="folder")
				{
					Heading = Resources.Folder;
					pagesList = Content.Children.Cast<Core.Model.Content>().Where(x => x.ContentType.Type != null && typeof(Core.Model.Folder).IsAssignableFrom(x.ContentType.Type)
                        && !x.ContentType.IsAbstract).OrderBy(i => i.Weight == null ? i.ID + short.MaxValue : i.Weight.Value).ToList();
				}
				else
				{
					Heading = Resources.Tools;

					IList<Core.Model.Content> children;
					if (_languageID != 0)
					{
						// At site level the children come from GetSitemap rather than from
						// Content.Children.
						children = ContentService.GetSitemap(Site.ID, Site.LanguageID, 0);
					}
					else
					{
						children = Content.Children;
					}
					
					// The default action keeps page-like items only: folders, form content,
					// documents and abstract types are excluded.
					pagesList = children.Cast<Core.Model.Content>().Where(x => x.ContentType.Type != null 
						&& !typeof(Core.Model.Folder).IsAssignableFrom(x.ContentType.Type)
						&& !typeof(Modules.FormModule.FormContent).IsAssignableFrom(x.ContentType.Type)
						&& !typeof(Core.Model.Document).IsAssignableFrom(x.ContentType.Type)
						&& !x.ContentType.IsAbstract)
						.OrderBy(i => i.Weight == null ? i.ID + short.MaxValue : i.Weight.Value).ToList();
				}
				// With no sortable children the manual sort area is hidden entirely.
				if (pagesList.Count() > 0)
				{
					pages.DataSource = pagesList;
					pages.DataBind();
				}
				else
				{
					manualsort.Visible = false;
				}
				// Sortkolumn
				SortedList<string, string> columns = new SortedList<string, string>();

				foreach (string c in Core.Search.ContentColumn.Columns)
					columns.Add(Resources.ResourceManager.GetString("OrderBy_" + c), c);

				List<ListItem> listItem = columns.OrderBy(c => c.Key).ToList().ConvertAll(x => new ListItem(x.Key, x.Value));

				if (_languageID == 0)
				{
					// Content level gets a first entry with an empty value that names the current
					// effective column. Choosing it makes save_Click store a null order.
					listItem.Insert(0, new ListItem(String.Format(Resources.Default1, Resources.ResourceManager.GetString("OrderBy_" + Content.OrderBy.Column)), ""));
				}

				sortcolumn.Items = listItem;


				// Sorteringsriktning
				listItem = new List<ListItem>();

				listItem.Add(new ListItem(Resources.Ascending, Core.Search.SortDirection.ASC.ToString()));
				listItem.Add(new ListItem(Resources.Descending, Core.Search.SortDirection.DESC.ToString()));

				sortdirection.Items = listItem;

				// Hides the manual list when the stored column is not Weight. At content level it
				// is hidden when no own order is set.
				if (_languageID != 0 && Site.OrderBy.Column != "Weight")
				{
					manualsort.Attributes.Add("style", "display:none");
				}
				else if (Content != null)
				{
					if (Content.OrderByInternal == null || Content.OrderByInternal.Column != "Weight")
					{
						manualsort.Attributes.Add("style", "display:none");
					}
				}
				// Any failure while preselecting is swallowed and leaves the lists at their
				// defaults.
				try
				{
					if(_languageID != 0)
					{
						sortcolumn.Value = Site.OrderBy.Column;
						sortdirection.Value = Site.OrderBy.Direction.ToString();
					}
					else if (Content.OrderByInternal != null)
					{
						sortcolumn.Value = Content.OrderByInternal.Column;
						sortdirection.Value = Content.OrderByInternal.Direction.ToString();
					}
					else
					{
						// The empty value selects the "default" entry added above.
						sortcolumn.Value = string.Empty;
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public void save_Click(object sender, EventArgs e)
		{
			Core.Model.Content content;
			Core.Search.SortItem orderBy = null;
			// Manual weights are written only when Weight is chosen and the repeater has rows.
			if (sortcolumn.Value == "Weight"
				&& pages.Items.Count > 0)
			{
				IList<Core.Model.Content> children = _languageID != 0 ? ContentService.GetSitemap(Site.ID, Site.LanguageID, 0) : Content.Children;
				// If any child is locked, the whole save stops with a message before any weight
				// changes.
				if (children.Any(x => x.IsLocked))
				{
					SetMessage(Resources.ManualSortFailed, "alert", 3000);
					return;
				}

				int contentID;
				short weight = 0;
				// Posted "content" values arrive in page order, and weight counts from 1 even past
				// unparsable or unknown IDs. For example, "7","x","9" gives 7 a weight of 1 and 9
				// a weight of 3.
				foreach (string cid in Request.Form.GetValues("content"))
				{
					weight++;
					if (int.TryParse(cid, out contentID))
					{
						content = children.FirstOrDefault(x => x.ID == contentID);
						if (content != null)
						{
							// Only children whose weight actually changes are updated.
							if (!content.Weight.HasValue || content.Weight != weight)
							{
								content.Weight = weight;
								ContentService.Update(content, false);
							}
						}
					}
				}
				// Manual order is always stored ascending, whatever direction was selected.
				orderBy = new Core.Search.SortItem("Weight", "ASC");
			}
			else if (!String.IsNullOrEmpty(sortcolumn.Value))
			{
				orderBy = new Core.Search.SortItem(sortcolumn.Value, sortdirection.Value);
			}
			// A null orderBy, from the default entry, clears the stored order.
			if (_languageID != 0)
			{
				Site.OrderBy = orderBy;
				SiteService.Update(Site);
			}
			else
			{
				Content.OrderByInternal = orderBy;
				ContentService.Update(Content, false);
			}

			// Redirects to the cancel link built in OnInit for this action and level.
			Response.Redirect(cancel.HRef);
		}
	}
}
