<%@ Page Language="C#" MasterPageFile="~/Lemoon/MasterPages/Default.master" Inherits="Sysazo.Lemoon.Web.UI.PageBase`1[[Sysazo.Lemoon.Modules.BlogModule.BlogEntry, Sysazo.Lemoon]]" %>
<%@ Register TagPrefix="site" TagName="Comments" Src="~/Lemoon/Controls/Comments.ascx" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><%: Content.Title %></h1>
    <p class="byline"><%: Content.CreatedBy.DisplayName %>, <%: Content.Created.ToText() %></p>
    <asp:Literal runat="server" Text="<%$ Content:Body %>" />
    <% if (Content.Tags.Count > 0) { %>
    <ul class="tags">
        <% foreach (var tag in Content.Tags) { %>
        <li><a href="<%: Content.Parent.Url() + "?tag=" + HttpUtility.UrlEncode(tag) %>"><%: tag %></a></li>
        <% } %>
    </ul>
    <% } %>
    <site:Comments runat="server" />
</asp:Content>
