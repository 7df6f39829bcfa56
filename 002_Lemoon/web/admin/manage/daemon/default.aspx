<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Daemon.Default" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <table class="list">
        <tr><th>Name</th><th>Interval</th><th>Last run</th><th>Status</th><th></th></tr>
        <% int i = 0; foreach (var daemon in Daemons) { %>
        <tr class="<%= (i++ % 2 == 0 ? "" : "alt") + (daemon.IsLoaded ? (daemon.IsEnabled ? "" : " disabled") : " error") %>">
            <td><a href="<%= ResolveUrl("~/admin/manage/daemon/edit.aspx?eid=" + Server.UrlEncode(daemon.ID)) %>"><%= Server.HtmlEncode(daemon.DisplayName) %></a></td>
            <td><%= daemon.Interval %></td>
            <td><%= daemon.LastRun %></td>
            <td><%= daemon.Status %></td>
            <td class="actions"><%= GetActionLinks(daemon) %></td>
        </tr>
        <% } %>
    </table>
</asp:Content>
