<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.Children" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<div id="children" class="children">
    <h2>Children</h2>
    <table class="list">
        <thead><tr><th>Title</th><th>Type</th><th>Modified</th><th></th></tr></thead>
        <tbody>
        <% foreach (var item in Items) { %>
        <tr<%= GetCss(item) %><%= GetTitle(item) %>>
            <td><span class="icon-12 <%= item.ContentType.Icon %>"></span> <a href="<%= ResolveUrl("~/admin/content/default.aspx?id=" + item.ID) %>"><%= HttpUtility.HtmlEncode(item.MenuTitle()) %></a></td>
            <td><%= HttpUtility.HtmlEncode(item.ContentType.DisplayName) %></td>
            <td><%= item.Modified.ToLocalTime().ToString("g") %></td>
            <td>
                <% if (HasEdit(item)) { %><a href="<%= ResolveUrl("~/admin/content/edit.aspx?id=" + item.ID) %>">Edit</a><% } %>
                <% if (HasDelete(item)) { %><a href="javascript:void(0);" onclick="if (window.confirm('Delete this item?')) { deleteContent(<%= item.ID %>, window.location.href); }">Delete</a><% } %>
                <a href="<%= GetUrl(item) %>" target="_blank">View</a>
            </td>
        </tr>
        <% } %>
        </tbody>
    </table>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
</div>
