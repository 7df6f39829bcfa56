/*
 * Edits one access control list and saves it back. OnPreInit refuses content checked out by
 * someone else. OnInit reads the action from the query string, checks the matching policy and
 * rights, and sets the entity type and, for a page or file, its ID. Only then does it load
 * Entries. The markup renders Entries through Key, Name and State. save_Click reads the same keys
 * back from the form, rebuilds each entry from the posted choices, and replaces the stored list
 * before returning to the cancel address.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin._Content
{
	/// <summary>
	/// Edits an access control list: of a page (?id=) or a file (?id=&amp;action=file), or the global list of
	/// all content (?action=content) or of all sites (?action=site). The role and user pickers add entries
	/// through AddPermissionRow; each entry allows or denies each right.
	/// </summary>
	public class Permissions : PageBase
	{
		/// <summary>
		/// The rights an entry allows or denies, one column each.
		/// </summary>
		protected static readonly AccessMask[] Rights = { AccessMask.Read, AccessMask.Create, AccessMask.Edit, AccessMask.Delete, AccessMask.Administer };

		private EntityType _entityType;
		/// <summary>
		/// Null for the global content and site lists; save_Click then uses the
		/// SetAccessControlList overload that takes neither an ID nor a recursion method.
		/// </summary>
		private int? _entityID;

		protected RadioField method;
		protected HtmlAnchor addRole;
		protected HtmlAnchor addUser;
		protected Web.UI.Admin.WebControls.Button save;
		protected Anchor cancel;

		/// <summary>
		/// The entries of the list being edited.
		/// </summary>
		protected List<AccessControlEntry> Entries { get; private set; }

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			// With false, checked-out content is refused unless the current user holds the lock or
			// is an administrator.
			PageHelper.CheckPageAccess(this, Content, false);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			Heading = Resources.Permissions;
			TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Resources.Permissions });

			switch (Request.QueryString["action"])
			{
				case "content":
				case "site":
					CheckPolicy(Request.QueryString["action"] == "site" ? Policy.ManageGlobalPermissionsSite : Policy.ManageGlobalPermissionsContent, true);
					_entityType = Request.QueryString["action"] == "site" ? EntityType.Site : EntityType.Content;
					MainMenu.Selected = "manage";
					BreadCrumb.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/default.aspx" });
					BreadCrumb.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Resources.Permissions });
					cancel.HRef = "~/admin/manage/default.aspx";
					// Hidden because save_Click ignores the recursion choice when there is no
					// entity ID.
					method.Visible = false;
					break;
				case "file":
					CheckPolicy(Policy.Files);
					CheckAccess(Content, AccessMask.Administer);
					_entityType = EntityType.Content;
					_entityID = Content.ID;
					MainMenu.Selected = "file";
					BreadCrumbHelper.AddFileBreadCrumbItems(BreadCrumb);
					cancel.HRef = "~/admin/file/?id=" + Content.ID;
					break;
				default:
					CheckPolicy(Policy.Content);
					CheckAccess(Content, AccessMask.Administer);
					_entityType = EntityType.Content;
					_entityID = Content.ID;
					MainMenu.Selected = "site";
					BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
					cancel.HRef = "~/admin/content/?id=" + Content.ID;
					break;
			}

			// Filled only on the first request, so a postback does not add the three choices
			// again.
			if (!Page.IsPostBack)
			{
				// The value, not the position, is cast to RecursionMethod in save_Click: the
				// second choice shown sends 3 and the third sends 2.
				method.Items.Add(new ListItem(Resources.ItemOnly, "1"));
				method.Items.Add(new ListItem(Resources.ItemAndDescendants, "3"));
				method.Items.Add(new ListItem(Resources.DescendantsOnly, "2"));
				method.SelectedIndex = 0;
			}

			addRole.InnerText = Resources.AddRole;
			addRole.HRef = "javascript:window.open('" + ResolveUrl("~/admin/popups/rolefield.aspx?ispermission=1&issystem=1") + "', 'picker', 'width=640,height=480,scrollbars=1'); void(0);";
			addUser.InnerText = Resources.AddUser;
			addUser.HRef = "javascript:window.open('" + ResolveUrl("~/admin/popups/userfield.aspx?ispermission=1") + "', 'picker', 'width=640,height=480,scrollbars=1'); void(0);";

			// Must follow the switch, since _entityType and _entityID pick the list; it runs on
			// postbacks too.
			Entries = PermissionService.GetAccessControlList(_entityType, _entityID);
		}

		/// <summary>
		/// The key of an entry in the form: "role:{id}" or "user:{id}".
		/// </summary>
		protected string Key(AccessControlEntry ace)
		{
			// save_Click parses everything after the first colon, so "role:12" comes back as role
			// 12.
			return ace.UserID != null ? "user:" + ace.UserID : "role:" + ace.RoleID;
		}

		/// <summary>
		/// The name of the user or role of an entry.
		/// </summary>
		protected string Name(AccessControlEntry ace)
		{
			if (ace.UserID != null)
			{
				var user = UserService.Get(ace.UserID.Value);
				return user != null ? user.DisplayName : ace.UserID.ToString();
			}

			var role = UserService.GetRole(ace.RoleID.Value);
			return role != null ? role.Name : ace.RoleID.ToString();
		}

		/// <summary>
		/// Whether an entry leaves a right alone (0), allows it (1) or denies it (2).
		/// </summary>
		protected int State(AccessControlEntry ace, AccessMask right)
		{
			// Deny is checked first, so a right set in both masks shows as denied (2).
			if ((ace.DenyMask & right) == right)
			{
				return 2;
			}

			return (ace.AllowMask & right) == right ? 1 : 0;
		}

		public void save_Click(object sender, EventArgs e)
		{
			var acl = new List<AccessControlEntry>();

			// With no posted "ace" field GetValues gives null; the empty array then saves an empty
			// list.
			foreach (var key in Request.Form.GetValues("ace") ?? new string[0])
			{
				var ace = new AccessControlEntry { EntityType = _entityType, EntityID = _entityID };
				int id = int.Parse(key.Substring(key.IndexOf(':') + 1));

				if (key.StartsWith("user:"))
				{
					ace.UserID = id;
				}
				else
				{
					ace.RoleID = id;
				}

				foreach (var right in Rights)
				{
					// Each right posts under the entry key plus its numeric mask value; "1"
					// allows, "2" denies, and any other or missing value leaves the right unset.
					switch (Request.Form[key + ":" + (int)right])
					{
						case "1":
							ace.AllowMask |= right;
							break;
						case "2":
							ace.DenyMask |= right;
							break;
					}
				}

				// Entries that neither allow nor deny any right are dropped.
				if (ace.AllowMask != AccessMask.None || ace.DenyMask != AccessMask.None)
				{
					acl.Add(ace);
				}
			}

			if (_entityID == null)
			{
				PermissionService.SetAccessControlList(_entityType, acl);
			}
			else
			{
				PermissionService.SetAccessControlList(_entityType, _entityID.Value, acl, (RecursionMethod)int.Parse(method.SelectedValue));
			}

			// The cancel address, set per action in OnInit, is also where a save returns.
			Response.Redirect(cancel.HRef);
		}
	}
}
