<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage.Default" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="manage">
        <div id="user" runat="server" class="group">
            <h2>Users and roles</h2>
            <ul>
                <li id="manageusers" runat="server"><a href="user/default.aspx">Manage users</a></li>
                <li id="importusers" runat="server"><a href="user/import.aspx">Import users</a></li>
                <li id="manageroles" runat="server"><a href="role/default.aspx">Manage roles</a></li>
                <li id="importroles" runat="server"><a href="role/import.aspx">Import roles</a></li>
                <li id="workflow" runat="server"><a href="workflow/default.aspx">Workflows</a></li>
            </ul>
        </div>
        <div id="site" runat="server" class="group">
            <h2>Sites</h2>
            <ul>
                <li id="managesite" runat="server"><a href="site/default.aspx">Manage sites</a></li>
                <li id="sitepermissions" runat="server"><a href="../content/permissions.aspx?action=site">Site permissions</a></li>
            </ul>
        </div>
        <div id="content" runat="server" class="group">
            <h2>Content</h2>
            <ul>
                <li id="recyclebin" runat="server"><a href="content/recyclebin.aspx">Recycle bin</a></li>
                <li id="contentpermissions" runat="server"><a href="../content/permissions.aspx?action=content">Content permissions</a></li>
            </ul>
        </div>
        <div id="extensions" runat="server" class="group">
            <h2>Extensions</h2>
            <ul>
                <li id="forms" runat="server"><a href="content/default.aspx?action=form">Forms</a></li>
                <li id="contenttypes" runat="server"><a href="content/default.aspx">Content types</a></li>
                <li id="daemons" runat="server"><a href="daemon/default.aspx">Daemons</a></li>
                <li id="plugins" runat="server"><a href="plugin/default.aspx">Plugins</a></li>
            </ul>
        </div>
        <div id="systemsettings" runat="server" class="group">
            <h2>System</h2>
            <ul>
                <li id="settings" runat="server"><a href="system/settings.aspx">Settings</a></li>
                <li id="sysinformation" runat="server"><a href="system/default.aspx">System information</a></li>
            </ul>
        </div>
    </div>
</asp:Content>
