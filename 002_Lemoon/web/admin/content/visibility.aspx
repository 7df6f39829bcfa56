<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Visibility" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Visibility">
        <admin:RadioField ID="action" runat="server" Label="Show or hide" />
        <admin:RadioField ID="method" runat="server" Label="Apply to" />
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="Save" OnClick="Save_Click" Default="true" />
        <admin:Anchor runat="server" Text="Cancel" HRef="~/admin/content/default.aspx?id={id}" />
    </admin:Buttons>
</asp:Content>
