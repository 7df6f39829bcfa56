<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.Message.Unauthorized" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><asp:Literal runat="server" Text="<%$ LemoonResources:Unauthorized %>" /></h1>
    <p><asp:Literal runat="server" Text="<%$ LemoonResources:AccessException %>" /></p>
    <p><a href="<%= ResolveUrl("~/admin/") %>">Lemoon</a></p>
</asp:Content>
