<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.Message.Error" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><asp:Literal runat="server" Text="<%$ LemoonResources:ServerError %>" /></h1>
    <p>The request could not be completed. The error has been logged.</p>
    <p><a href="<%= ResolveUrl("~/admin/") %>">Lemoon</a></p>
</asp:Content>
