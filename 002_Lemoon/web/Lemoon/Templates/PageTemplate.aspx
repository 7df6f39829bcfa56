<%@ Page Language="C#" MasterPageFile="~/Lemoon/MasterPages/Default.master" Inherits="Sysazo.Lemoon.Web.UI.PageBase`1[[Sysazo.Lemoon.Modules.CoreModule.Page, Sysazo.Lemoon]]" %>
<%@ Register TagPrefix="site" TagName="Comments" Src="~/Lemoon/Controls/Comments.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><%: Content.Title %></h1>
    <asp:Literal runat="server" Text="<%$ Content:Body %>" />
    <site:Comments runat="server" />
</asp:Content>
