<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.List" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="filter">
        <a id="g" runat="server">All</a> | <a id="p" runat="server">Published</a> | <a id="u" runat="server">Unpublished</a>
        <span> | <a id="t" runat="server">Translated</a> | <a id="l" runat="server">Not translated</a></span>
        <asp:DropDownList ID="ctList" runat="server" />
        <asp:TextBox ID="phrase" runat="server" CssClass="text search" />
    </div>
    <table class="list">
        <thead><tr><th>Title</th><th>Type</th><th>Modified</th><th></th></tr></thead>
        <tbody>
        <% foreach (var item in Result) { %>
        <tr<%= GetCss(item) %><%= GetTitle(item) %>>
            <td><span class="icon-12 <%= item.ContentType.Icon %>"></span> <a href="<%= ResolveUrl("~/admin/content/default.aspx?id=" + item.ID) %>"><%= HttpUtility.HtmlEncode(item.MenuTitle()) %></a>
                <% if (_viewMode != "details" && !String.IsNullOrEmpty(item.Teaser)) { %><div class="teaser"><%= item.Teaser %></div><% } %></td>
            <td><%= HttpUtility.HtmlEncode(item.ContentType.DisplayName) %></td>
            <td><%= item.Modified.ToLocalTime().ToString("g") %></td>
            <td>
                <% if (HasEdit(item)) { %><a href="<%= ResolveUrl("~/admin/content/edit.aspx?id=" + item.ID) %>">Edit</a><% } %>
                <% if (HasDelete(item)) { %><a href="javascript:void(0);" onclick="if (window.confirm('Delete this item?')) { deleteContent(<%= item.ID %>, window.location.href); }">Delete</a><% } %>
                <a href="<%= GetUrl(item) %>" target="_blank">View</a>
            </td>
        </tr>
        <% } %>
        <% if (Result.TotalItemCount == 0) { %><tr><td colspan="4">No content found</td></tr><% } %>
        </tbody>
    </table>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
</asp:Content>
