/*
 * Creates or edits one user, chosen by the uid query value, including that user's policies and
 * metadata. Under forms authentication the editable fieldset is shown, and Save_Click writes the
 * fields, password, roles, metadata and policies. Under Windows authentication the details appear
 * as labels, only the admin flag, metadata and policies can be saved, the user can be
 * synchronized, and creating a user is refused with 403. _user is loaded in OnInit on every
 * request and is null when adding, so each handler branches on it. Policies are read and written
 * through controls named policy plus the Policy enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Services;
using Sysazo.Core.Helpers;
using Sysazo.Core.Configuration;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class Edit : PageBase
    {
        /// <summary>
        /// Built in OnInit from the base page's PermissionService; LoadPolicies uses it to read
        /// this user's policy values.
        /// </summary>
        private PolicyService _policyService;
        /// <summary>
        /// User named by uid, reloaded on every request; null means a new user, which includes a
        /// missing or non-numeric uid.
        /// </summary>
        User _user;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.ManageUsers, true);
            // Keeps browsers from filling stored values into the username and password fields.
            Form.Attributes.Add("autocomplete", "off");
            delete.OnClientClick = "return confirm('{confirm}');".NamedFormat(new { confirm = Properties.Resources.ConfirmDeleteUser });
            _policyService = new PolicyService(PermissionService);

            _user = GetCurrentUser();

            // Windows mode has no add form; the 403 ends the request before any control is set up.
            if (_user == null && SysazoConfiguration.Current.WindowsAuthentication)
            {
                throw new HttpException(403, "You cannot add new users when in windows authentication mode. Use the import form instead.");
            }

            MainMenu.Selected = "manage";
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Users, HRef = "~/admin/manage/user/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Edit });

            // Fields are filled only on the first request, so posted values reach the save
            // handlers unchanged.
            if(Page.IsPostBack == false)
            {
                if (_user == null)
                {
                    Heading = Properties.Resources.AddUser;
                    edit.Description = Properties.Resources.AddUserDescription;
                    // New users default to enabled.
                    enabled.Value = true;
                }
                else
                {
                    Heading = Properties.Resources.EditUser;
                    // When editing, an empty password keeps the current one, so the field is
                    // optional; Save_Click changes it only when it is non-empty.
                    password.Required = false;
                    edit.Description = Properties.Resources.EditUserDescription;
                    PopulateUser(_user);
                    // The username cannot be changed in the form, but Save_Click still writes the
                    // field back.
                    username.ReadOnly = true;
                    // Policies are loaded only for existing users because LoadPolicies reads
                    // _user.ID; a new user's policy fields keep their defaults.
                    LoadPolicies();
                }
            }

            // Exactly one of the two edit fieldsets is visible, chosen by the authentication mode.
            edit.Visible = SysazoConfiguration.Current.WindowsAuthentication == false;
            w_edit.Visible = !edit.Visible;

            // A deleted user can only be restored: the save, delete and synchronize buttons are
            // all hidden.
            if(_user != null && _user.IsDeleted)
            {
                delete.Visible = false;
                save.Visible = false;
                w_save.Visible = false;
                w_synchronize.Visible = false;
                restore.Visible = true;
            }
            else
            {
                save.Visible = edit.Visible;
                w_save.Visible = !edit.Visible;
                w_synchronize.Visible = !edit.Visible;
            }

            // The first tab opens whichever edit fieldset is visible.
            TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.Edit, OnClick = SysazoConfiguration.Current.WindowsAuthentication ? "LemoonFieldset.ShowTab('w_edit', this);" : "LemoonFieldset.ShowTab('edit', this);", IsSelected = true });
            TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.Policies, OnClick = "LemoonFieldset.ShowTab('policy', this);" });
            TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.MetaData, OnClick = "LemoonFieldset.ShowTab('metadatatab', this);" });
        }

        /// <summary>
        /// Copies a user into the fields of the active mode, and into the metadata control in both
        /// modes. The default start page is filled only when UserHelper returns an entry with a
        /// Value. Roles whose name starts with BUILT-IN\ are left out of the picker value.
        /// </summary>
        void PopulateUser(User user)
        {
            if (SysazoConfiguration.Current.WindowsAuthentication)
            {
                w_name.Value = user.Name;
                w_username.Value = user.Username;
                w_email.Value = user.Email;
                w_admin.Value = user.IsAdmin;
                w_description.Value = user.Comment;
            }
            else
            {
                name.Text = user.Name;
                username.Text = user.Username;
                email.Text = user.Email;
                description.Text = user.Comment;
                admin.Value = user.IsAdmin;
                enabled.Value = user.IsApproved;

                if (UserHelper.DefaultStartPage(user) != null && UserHelper.DefaultStartPage(user).Value != null)
                {
                    publicstartpage.Value = new ContentRef {LanguageID = UserHelper.DefaultStartPage(user).LanguageID, ID = UserHelper.DefaultStartPage(user).Value.ID};
                }
                roles.Value = user.Roles.Where(x => !x.Name.StartsWith(@"BUILT-IN\")).ToList().ConvertAll(x => new RoleRef
                {
                    ID = x.ID
                });
            }

            metadata.LoadMetaData(user.MetaData);

            if (user.IsDeleted)
                SetMessage(Properties.Resources.ThisUserIsDeleted, "alert");
        }

        /// <summary>
        /// Returns null when uid is missing or not an integer; otherwise returns what
        /// UserService.Get gives for that ID.
        /// </summary>
        private User GetCurrentUser()
        {
            int userID = 0;
            if (int.TryParse(Request.QueryString["uid"], out userID))
            {
                return UserService.Get(userID);
            }
            return null;
        }

        /// <summary>
        /// Windows-mode save: only the admin flag and metadata come from the form, because the
        /// other details are shown as labels. On an update error a message is shown and policies
        /// are not saved; with no _user nothing happens.
        /// </summary>
        protected void SaveWindowsUser_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid)
                return;

            if (_user != null)
            {
                _user.IsAdmin = w_admin.Value;
                _user.MetaData = metadata.SetMetaData(_user.MetaData);

                try
                {
                    UserService.Update(_user);
                }
                catch (Exception ex)
                {
                    SetMessage(string.Format(Properties.Resources.UserUpdateError, ex.Message), "alert");
                    return;
                }

                SavePolicies();

                Response.Redirect("~/admin/manage/user/default.aspx");
            }
        }

        /// <summary>
        /// Forms-mode save for both edit and add. Either path can stop with a message or validation
        /// error before anything else is written; roles and policies are written only after the
        /// user record, and then the list page is shown.
        /// </summary>
        protected void Save_Click(object sender, EventArgs e)
        {
            if(!Page.IsValid)
                return;

            if (_user != null)
            {
                // An empty password means keep the current one.
                if (!string.IsNullOrEmpty(password.Text))
                {
                    if (password.Text != repeatpassword.Text)
                    {
                        repeatpassword.ValidationError = Properties.Resources.RepeatPasswordDidNotMatch;
                        return;
                    }
                    // ChangePassword needs the old password, so ResetPassword runs first and its
                    // return value is passed as the old one.
                    if (!UserService.ChangePassword(_user.ID, UserService.ResetPassword(_user.ID), password.Text))
                    {
                        SetMessage(string.Format("Failed to set password for '{0}'", _user.Username), "alert");
                        return;
                    }
                }

                _user.Name = name.Text;
                _user.Username = username.Text;
                _user.IsApproved = enabled.Value;
                _user.IsAdmin = admin.Value;
                _user.Email = email.Text;
                _user.Comment = description.Text;

                // The default start page is written after the metadata control runs, so that key
                // always holds the picker's value.
                _user.MetaData = metadata.SetMetaData(_user.MetaData);

                _user.MetaData["_lemoon_defaultstartpage"] = publicstartpage.Value;

                try
                {
                    UserService.Update(_user);
                }
                catch(Exception ex)
                {
                    SetMessage(string.Format(Properties.Resources.UserUpdateError, ex.Message), "alert");
                    return;
                }
            }
            else
            {
                // The username must not already exist; this is checked before the two passwords
                // are compared.
                User old = UserService.GetByUsername(username.Text);
                if (old != null)
                {
                    SetMessage(string.Format(Properties.Resources.UserNameExistsError, username.Text), "alert");
                    return;
                }
                if (password.Text != repeatpassword.Text)
                {
                    repeatpassword.ValidationError = Properties.Resources.RepeatPasswordDidNotMatch;
                    return;
                }

               // Created is stored as UTC.
               var tmpUser = new User {
                   Created = DateTime.Now.ToUniversalTime(),
                   Name = name.Text,
                   Username = username.Text,
                   IsApproved = enabled.Value,
                   IsAdmin = admin.Value,
                   Email = email.Text,
                   Comment = description.Text
               };

                tmpUser.MetaData = metadata.SetMetaData(tmpUser.MetaData);
                tmpUser.MetaData["_lemoon_defaultstartpage"] = publicstartpage.Value;

                try
                {
                    UserService.Insert(tmpUser, password.Text);
                }
                catch (Exception ex)
                {
                    SetMessage(string.Format(Properties.Resources.UserInsertError, ex.Message), "alert");
                    return;
                }

                // From here _user is the new user, so the role and policy code below serves both
                // paths through its ID.
                _user = tmpUser;
            }

            // Membership is replaced, not merged: each role in the user's loaded list with ID 0 or
            // above is removed, then each selected role is added, and roles with negative IDs
            // stay. Example: loaded roles 2 and 5 with 5 and 7 selected ends as 5 and 7.
            foreach (Role role in _user.Roles)
            {
                if (role.ID >= 0)
                {
                    UserService.RemoveUserFromRole(_user.ID, role.ID);
                }
            }

            foreach (RoleRef item in roles.Value)
            {
                // Empty picker entries and entries without an ID are skipped.
                if (item != null && item.ID.HasValue)
                {
                    UserService.AddUserToRole(_user.ID, item.ID.Value);
                }
            }

            SavePolicies();
            Response.Redirect("~/admin/manage/user/default.aspx");
        }

        /// <summary>
        /// Deletes only when a user is loaded and it is not the current User, then shows the list
        /// page.
        /// </summary>
        protected void Delete_Click(object sender, EventArgs e)
        {
            if(_user != null && User.ID != _user.ID)
            {
                UserService.Delete(_user.ID);
                Response.Redirect("~/admin/manage/user/");
            }
            else
                SetMessage(string.Format(Properties.Resources.CannotDeleteOwnAccount), "alert");
        }

        /// <summary>
        /// Replaces _user with what SynchronizeUser returns for its username, redisplays it and
        /// shows the synchronized message.
        /// </summary>
        protected void Synchronize_Click(object sender, EventArgs e)
        {
            var manager = DaemonService.Get<Sysazo.Core.Daemons.ActiveDirectoryDaemon>();

            if(_user != null)
            {
                _user = UserService.SynchronizeUser(_user.Username, null);
            }

            SetMessage(Properties.Resources.UserIsSynchronized, "info", 5000);
            PopulateUser(_user);
        }
        /// <summary>
        /// Restores the user and reloads this edit page for the same uid, so OnInit sets the button
        /// visibility again from the reloaded user.
        /// </summary>
        protected void Restore_Click(object sender, EventArgs e)
        {
            if(_user != null)
            {
                UserService.Restore(_user.ID);
            }
            Response.Redirect("~/admin/manage/user/edit.aspx?uid=" + _user.ID);
        }

        /// <summary>
        /// For each Policy value, finds a control anywhere on the page named policy plus its
        /// integer value (value 3 looks for policy3) and sets it from HasPolicy for this user, with
        /// null as the first argument. Values without a matching control are skipped.
        /// </summary>
        private void LoadPolicies()
        {
            Control policyControl = null;
            foreach (Policy policy in Enum.GetValues(typeof(Policy)))
            {
                policyControl = PageHelper.FindControlRecursive(Page, "policy" + (int)policy);
                if (policyControl != null)
                {
                    ((AllowDenyField)policyControl).Value = _policyService.HasPolicy(null, _user.ID, policy);
                }
            }
        }

        private void SavePolicies()
        {
            Control policyControl = null;
            List<AccessControlEntry> entries;
            foreach (Policy policy in Enum.GetValues(typeof(Policy)))
            {
                policyControl = PageHelper.FindControlRecursive(Page, "policy" + (int)policy);
                if (policyControl != null)
                {
                    // The full ACL for this policy, stored as a Service entity whose ID is the
                    // policy's integer value; it is edited in memory and written back whole.
                    entries = PermissionService.GetAccessControlList(Core.Security.EntityType.Service, (int)policy);

                    // Removes only the first entry for this user. The break is also required,
                    // because removing from a List<T> during foreach makes the next step throw
                    // InvalidOperationException.
                    foreach (AccessControlEntry existentry in entries)
                    {
                        if (existentry.UserID == _user.ID && existentry.UserID.HasValue)
                        {
                            entries.Remove(existentry);
                            break;
                        }
                    }

                    var entry = new AccessControlEntry();
                    // The field value maps to Execute in the allow or deny mask; None still adds
                    // an entry for the user, with both masks empty.
                    switch (((AllowDenyField)policyControl).Value)
                    {
                        case AllowDenyMask.None:
                            entry.AllowMask = Core.Security.AccessMask.None;
                            entry.DenyMask = Core.Security.AccessMask.None;
                            break;
                        case AllowDenyMask.Allow:
                            entry.AllowMask = Core.Security.AccessMask.Execute;
                            entry.DenyMask = Core.Security.AccessMask.None;
                            break;
                        case AllowDenyMask.Deny:
                            entry.AllowMask = Core.Security.AccessMask.None;
                            entry.DenyMask = Core.Security.AccessMask.Execute;
                            break;
                    }
                    entry.UserID = _user.ID;
                    entry.EntityID = (int)policy;
                    entry.EntityType = Core.Security.EntityType.Service;
                    entries.Add(entry);

                    // Writes the whole list back with ItemAndDescendants as the recursion method,
                    // once for each policy that has a control.
                    PermissionService.SetAccessControlList(Core.Security.EntityType.Service, (int)policy, entries, Core.Model.RecursionMethod.ItemAndDescendants);

                }
            }
        }
    }
}
