<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._User.Edit" Title="user | lemoon®" %>
<%@ Register TagPrefix="uc" TagName="MetaData" Src="~/admin/controls/metadata.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="edit" runat="server">
        <lemoon:TextField ID="name" runat="server" Label="Name" Required="true" />
        <lemoon:TextField ID="username" runat="server" Label="Username" Required="true" />
        <lemoon:EmailField ID="email" runat="server" Label="E-mail" Required="true" />
        <lemoon:PasswordField ID="password" runat="server" Label="Password" Required="true" />
        <lemoon:PasswordField ID="repeatpassword" runat="server" Label="Repeat password" />
        <lemoon:TextField ID="description" runat="server" Label="Description" />
        <lemoon:BooleanField ID="admin" runat="server" Label="Administrator" />
        <lemoon:BooleanField ID="enabled" runat="server" Label="Enabled" />
        <admin:RolesField ID="roles" runat="server" Label="Roles" />
        <admin:ContentField ID="publicstartpage" runat="server" Label="Start page" />
    </admin:Fieldset>
    <admin:Fieldset ID="w_edit" runat="server">
        <lemoon:LabelField ID="w_name" runat="server" Label="Name" />
        <lemoon:LabelField ID="w_username" runat="server" Label="Username" />
        <lemoon:LabelField ID="w_email" runat="server" Label="E-mail" />
        <lemoon:LabelField ID="w_description" runat="server" Label="Description" />
        <lemoon:BooleanField ID="w_admin" runat="server" Label="Administrator" />
    </admin:Fieldset>
    <admin:Fieldset ID="policy" runat="server" Title="Policies">
        <admin:AllowDenyField ID="policy0" runat="server" Label="Editorial sign-in" />
        <admin:AllowDenyField ID="policy1" runat="server" Label="Dashboard" />
        <admin:AllowDenyField ID="policy2" runat="server" Label="Content" />
        <admin:AllowDenyField ID="policy3" runat="server" Label="Files" />
        <admin:AllowDenyField ID="policy4" runat="server" Label="Manage" />
        <admin:AllowDenyField ID="policy5" runat="server" Label="Manage sites" />
        <admin:AllowDenyField ID="policy6" runat="server" Label="Manage users" />
        <admin:AllowDenyField ID="policy7" runat="server" Label="Manage roles" />
        <admin:AllowDenyField ID="policy8" runat="server" Label="Manage content types" />
        <admin:AllowDenyField ID="policy9" runat="server" Label="Manage global permissions on content" />
        <admin:AllowDenyField ID="policy10" runat="server" Label="Manage global permissions on sites" />
        <admin:AllowDenyField ID="policy11" runat="server" Label="Manage recycle bin" />
        <admin:AllowDenyField ID="policy12" runat="server" Label="Manage settings" />
        <admin:AllowDenyField ID="policy13" runat="server" Label="Manage daemons" />
        <admin:AllowDenyField ID="policy14" runat="server" Label="Manage plugins" />
        <admin:AllowDenyField ID="policy15" runat="server" Label="System information" />
        <admin:AllowDenyField ID="policy16" runat="server" Label="Manage dashboard" />
        <admin:AllowDenyField ID="policy17" runat="server" Label="Manage workflow" />
        <admin:AllowDenyField ID="policy18" runat="server" Label="Manage forms" />
    </admin:Fieldset>
    <admin:Fieldset ID="metadatatab" runat="server" Title="Metadata">
        <uc:MetaData ID="metadata" runat="server" />
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="Save_Click" Default="true" />
        <admin:Button ID="w_save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="SaveWindowsUser_Click" />
        <admin:Button ID="restore" runat="server" Text="Restore" OnClick="Restore_Click" Visible="false" />
        <admin:LinkButton ID="w_synchronize" runat="server" Text="Synchronize" OnClick="Synchronize_Click" CausesValidation="false" />
        <admin:LinkButton ID="delete" runat="server" Text="<%$ LemoonResources:Delete %>" OnClick="Delete_Click" CausesValidation="false" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/user/default.aspx" />
    </admin:Buttons>
</asp:Content>
