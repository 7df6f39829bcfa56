<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Plugin.Edit" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="properties" runat="server">
        <lemoon:LabelField ID="name" runat="server" Label="Name" />
        <lemoon:LabelField ID="description" runat="server" Label="Description" />
        <lemoon:BooleanField ID="enabled" runat="server" Label="Enabled" />
        <asp:PlaceHolder ID="labelControls" runat="server" />
    </admin:Fieldset>
    <admin:Fieldset ID="settings" runat="server" Enabled="false">
        <asp:PlaceHolder ID="editControls" runat="server" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="Save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/plugin/default.aspx" />
    </div>
</asp:Content>
