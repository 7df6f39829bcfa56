<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Title="sign in | lemoon®" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><asp:Literal runat="server" Text="<%$ LemoonResources:LoginPolicyRestriction %>" /></h1>
    <p>Your account is not activated or has been locked out.</p>
    <p><a href="<%= ResolveUrl("~/admin/logout.aspx") %>"><asp:Literal runat="server" Text="<%$ LemoonResources:SignOut %>" /></a></p>
</asp:Content>
