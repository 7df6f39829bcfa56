<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Role.Edit" Title="role | lemoon®" %>
<%@ Register TagPrefix="uc" TagName="MetaData" Src="~/admin/controls/metadata.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="edit" runat="server">
        <lemoon:TextField ID="name" runat="server" Label="Name" Required="true" />
        <lemoon:TextField ID="description" runat="server" Label="Description" />
        <admin:UsersField ID="members" runat="server" Label="Members" />
        <admin:ContentField ID="publicstartpage" runat="server" Label="Start page" />
    </admin:Fieldset>
    <admin:Fieldset ID="w_edit" runat="server" Visible="false">
        <lemoon:LabelField ID="w_name" runat="server" Label="Name" />
        <lemoon:LabelField ID="w_description" runat="server" Label="Description" />
        <lemoon:LabelField ID="w_members" runat="server" Label="Members" />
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
        <admin:LinkButton ID="delete" runat="server" Text="<%$ LemoonResources:Delete %>" OnClick="Delete_Click" CausesValidation="false" />
        <admin:Anchor runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/role/default.aspx" />
    </admin:Buttons>
</asp:Content>
