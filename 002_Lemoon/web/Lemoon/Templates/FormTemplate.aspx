<%@ Page Language="C#" MasterPageFile="~/Lemoon/MasterPages/Default.master" Inherits="Sysazo.Lemoon.Modules.FormModule.FormTemplate" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><%: Content.Title %></h1>
    <asp:Literal runat="server" Text="<%$ Content:Body %>" />
    <asp:PlaceHolder ID="fields" runat="server" />
    <asp:Button ID="submit" runat="server" Text="Send" OnClick="submit_Click" />
</asp:Content>
