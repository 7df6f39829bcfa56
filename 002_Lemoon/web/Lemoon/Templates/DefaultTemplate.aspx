<%@ Page Language="C#" MasterPageFile="~/Lemoon/MasterPages/Default.master" Inherits="Sysazo.Lemoon.Web.UI.PageBase`1[[Sysazo.Core.Model.Content, Sysazo.Core]]" %>
<%@ Register TagPrefix="site" TagName="Comments" Src="~/Lemoon/Controls/Comments.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><%: Content.Title %></h1>
    <p><%: Content.Teaser %></p>
    <site:Comments runat="server" />
</asp:Content>
