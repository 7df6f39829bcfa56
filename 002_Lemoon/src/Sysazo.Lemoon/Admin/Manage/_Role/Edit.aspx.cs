/*
 * Admin page that creates or edits one role, chosen by the numeric "gid" query value, and sets the
 * role's allow or deny state for each policy. OnInit loads the role, fills the fields on the first
 * request and builds three tabs. Under Windows authentication the name, description and members
 * are shown read-only and only policies are saved, and creating a role is refused with 403.
 * Save_Click writes the role and its membership before calling SavePolicies, so a new role already
 * has its ID. Policy fields are matched to Policy enum members by the id "policy" followed by the
 * member's number.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.UI;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin.Manage._Role
{
    public class Edit : PageBase
    {
        /// <summary>
        /// Created in OnInit from PermissionService and used by LoadPolicies to read each policy
        /// for the role.
        /// </summary>
        private PolicyService _policyService = null;
        /// <summary>
        /// Null when "gid" is missing, not numeric or not found, in which case the page adds a new
        /// role.
        /// </summary>
        private Role _role = null;

        protected Fieldset edit;
        protected TextField name;
        protected TextField description;
        protected UsersField members;
        protected ContentField publicstartpage;
        protected Fieldset w_edit;
        protected LabelField w_name;
        protected LabelField w_description;
        protected LabelField w_members;
        protected Fieldset policy;
        /// <summary>
        /// Each field's number must equal the integer value of a Policy member for LoadPolicies and
        /// SavePolicies to find it, and members without a matching field are skipped.
        /// </summary>
        protected AllowDenyField policy0;
        protected AllowDenyField policy1;
        protected AllowDenyField policy2;
        protected AllowDenyField policy3;
        protected AllowDenyField policy4;
        protected AllowDenyField policy5;
        protected AllowDenyField policy6;
        protected AllowDenyField policy7;
        protected AllowDenyField policy8;
        protected AllowDenyField policy9;
        protected AllowDenyField policy10;
        protected AllowDenyField policy11;
        protected AllowDenyField policy12;
        protected AllowDenyField policy13;
        protected AllowDenyField policy14;
        protected AllowDenyField policy15;
        protected AllowDenyField policy16;
        protected Fieldset metadatatab;
        protected Controls.MetaData metadata;

        protected Button save;
        protected LinkButton delete;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            CheckPolicy(Lemoon.Model.Policy.ManageRoles, true);

            delete.OnClientClick = "return confirm('{confirm}');".NamedFormat(new { confirm = Resources.ConfirmDeleteRole });
            _policyService = new PolicyService(PermissionService);
            _role = GetCurrentRole();
            if (_role == null && SysazoConfiguration.Current.WindowsAuthentication)
                throw new HttpException((Int32)HttpStatusCode.Forbidden, "You cannot add new roles when in windows authentication mode. Use the import form instead.");

            MainMenu.Selected = "manage";

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Roles, HRef = "~/admin/manage/role/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Edit });

            if (!Page.IsPostBack)
            {
                if (_role == null)
                {
                    Heading = Resources.AddRole;
                    edit.Description = Resources.AddRoleDescription;
                    delete.Visible = false;
                }
                else
                {
                    Heading = Resources.EditRole;
                    edit.Description = Resources.EditRoleDescription;
                    // Fields are filled from the role only on the first request, so posted values
                    // survive a postback.
                    PopulateRole();
                    LoadPolicies();
                }
            }

            // The Edit tab targets w_edit or edit depending on the authentication mode, matching
            // the fieldset that PopulateRole shows.
            TabStrip.Items.Add(new MenuItem { Text = Resources.Edit, OnClick = SysazoConfiguration.Current.WindowsAuthentication ? "LemoonFieldset.ShowTab('w_edit', this);" : "LemoonFieldset.ShowTab('edit', this);", IsSelected = true });
            TabStrip.Items.Add(new MenuItem { Text = Resources.Policies, OnClick = "LemoonFieldset.ShowTab('policy', this);" });
            TabStrip.Items.Add(new MenuItem { Text = Resources.MetaData, OnClick = "LemoonFieldset.ShowTab('metadatatab', this);" });
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid)
                return;

            if (!SysazoConfiguration.Current.WindowsAuthentication)
            {
                Role role = null;
                if (_role != null)
                {
                    _role.Name = name.Text;
                    _role.Description = description.Text;
                    _role.Modified = DateTime.Now.ToUniversalTime();

                    _role.MetaData = metadata.SetMetaData(_role.MetaData);
                    // The start page is written into the metadata object that SetMetaData has just
                    // returned, under RoleHelper.DefaultStartPageKey.
                    _role.MetaData[RoleHelper.DefaultStartPageKey] = publicstartpage.Value;

                    UserService.UpdateRole(_role);
                }
                else
                {
                    // Name uniqueness is checked only when creating a role, and a duplicate sets a
                    // validation error and returns without saving anything.
                    if (UserService.GetRole(name.Text) != null)
                    {
                        name.ValidationError = String.Format(Resources.RoleIsNotUnique, name.Text);
                        return;
                    }

                    role = new Role();
                    role.Created = DateTime.Now.ToUniversalTime();
                    role.Modified = role.Created;
                    role.Name = name.Text;
                    role.Description = description.Text;

                    role.MetaData = metadata.SetMetaData(role.MetaData);
                    role.MetaData[RoleHelper.DefaultStartPageKey] = publicstartpage.Value;

                    UserService.InsertRole(role);
                    // From here _role points to the inserted role, so the membership steps and
                    // SavePolicies use its new ID.
                    _role = role;
                }

                // Membership is replaced. Each current user with an ID of zero or more is removed,
                // then each selected user that has an ID is added, and users with negative IDs
                // stay in the role.
                foreach (var user in _role.Users)
                    if (user.ID >= 0)
                        UserService.RemoveUserFromRole(user.ID, _role.ID);

                foreach (var userRef in members.Value)
                    if (userRef != null && userRef.ID.HasValue)
                        UserService.AddUserToRole(userRef.ID.Value, _role.ID);
            }

            // Runs in both authentication modes, and under Windows authentication it is the only
            // thing saved.
            SavePolicies();

            Response.Redirect("~/admin/manage/role/default.aspx");
        }

        protected void Delete_Click(object sender, EventArgs e)
        {
            int groupID = 0;
            // A non-numeric "gid" deletes nothing, but the handler still redirects to the list.
            if (Int32.TryParse(Request.QueryString["gid"], out groupID))
                UserService.RemoveRole(groupID);
            Response.Redirect("~/admin/manage/role/default.aspx");
        }

        private void PopulateRole()
        {
            if (SysazoConfiguration.Current.WindowsAuthentication)
            {
                edit.Visible = false;
                w_edit.Visible = true;
                w_name.Value = _role.Name;
                w_description.Value = _role.Description;
                if (_role.Users.Count > 0)
                    w_members.Value = _role.Users.Select(x => x.Name).ToList().Aggregate((x, y) => x + "<br />" + y);
            }
            else
            {
                name.Text = _role.Name;
                description.Text = _role.Description;
                members.Value = _role.Users.ToList().ConvertAll(x => new UserRef { ID = x.ID });
                // The start page is copied as a reference holding the content ID and language, and
                // only when both the default start page and its Value exist.
                if(RoleHelper.DefaultStartPage(_role) != null && RoleHelper.DefaultStartPage(_role).Value != null)
                    publicstartpage.Value = new ContentRef{ID = RoleHelper.DefaultStartPage(_role).Value.ID, LanguageID = RoleHelper.DefaultStartPage(_role).LanguageID};
            }

            metadata.LoadMetaData(_role.MetaData);
        }

        private Role GetCurrentRole()
        {
            int groupID = 0;
            if (Int32.TryParse(Request.QueryString["gid"], out groupID))
                return UserService.GetRole(groupID);
            return null;
        }

        private void LoadPolicies()
        {
            Control control = null;
            foreach (var policy in Enum.GetValues(typeof(Lemoon.Model.Policy)))
            {
                // The control id is built from the enum value, so a member with value 3 looks up
                // "policy3".
                control = this.Page.FindControlRecursive("policy" + (Int32)policy);
                if (control != null)
                    ((AllowDenyField)control).Value = _policyService.HasPolicy(_role.ID, null, (Lemoon.Model.Policy)policy);
            }
        }

        private void SavePolicies()
        {
            Control control = null;
            foreach (var policy in Enum.GetValues(typeof(Lemoon.Model.Policy)))
            {
                control = this.Page.FindControlRecursive("policy" + (Int32)policy);
                if (control != null)
                {
                    // Reads the existing access control list of the policy, stored as a Service
                    // entity whose entity ID is the policy number.
                    var accessControlList = this.PermissionService.GetAccessControlList(EntityType.Service, (Int32)policy);
                    foreach (AccessControlEntry current in accessControlList)
                    {
                        if (current.RoleID == _role.ID)
                        {
                            accessControlList.Remove(current);
                            break;
                        }
                    }
                    AccessControlEntry accessControlEntry = new AccessControlEntry();
                    // None clears both masks, Allow puts Execute in the allow mask, and Deny puts
                    // Execute in the deny mask. An entry is added even for None.
                    switch (((AllowDenyField)control).Value)
                    {
                        case Lemoon.Model.AllowDenyMask.None:
                            accessControlEntry.AllowMask = AccessMask.None;
                            accessControlEntry.DenyMask = AccessMask.None;
                            break;
                        case Lemoon.Model.AllowDenyMask.Allow:
                            accessControlEntry.AllowMask = AccessMask.Execute;
                            accessControlEntry.DenyMask = AccessMask.None;
                            break;
                        case Lemoon.Model.AllowDenyMask.Deny:
                            accessControlEntry.AllowMask = AccessMask.None;
                            accessControlEntry.DenyMask = AccessMask.Execute;
                            break;
                    }
                    accessControlEntry.RoleID = new int?(_role.ID);
                    accessControlEntry.EntityID = new int?((Int32)policy);
                    accessControlEntry.EntityType = EntityType.Service;
                    accessControlList.Add(accessControlEntry);
                    // The changed list is written back for this policy alone, with ItemOnly
                    // recursion.
                    PermissionService.SetAccessControlList(EntityType.Service, (Int32)policy, accessControlList, RecursionMethod.ItemOnly);
                }
            }
        }
    }
}
