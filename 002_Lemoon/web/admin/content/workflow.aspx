<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Workflow" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <lemoon:SelectField ID="workflow" runat="server" Label="Workflow" />
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" />
    </div>
</asp:Content>
