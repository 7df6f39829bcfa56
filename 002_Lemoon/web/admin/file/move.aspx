<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File.Move" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server">
        <admin:FolderField ID="tree" runat="server" Label="<%$ LemoonResources:Folder %>" Required="true" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Move %>" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" />
    </div>
</asp:Content>
