<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.Message.InvalidLicense" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><asp:Literal runat="server" Text="<%$ LemoonResources:InvalidLicense %>" /></h1>
    <p>The license of this installation is not valid. Please contact your administrator.</p>
    <p><a href="<%= ResolveUrl("~/admin/") %>">Lemoon</a></p>
</asp:Content>
