<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File.Revisions" %>
<%@ Import Namespace="Sysazo.Core.Model" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <table class="revisions">
        <thead>
            <tr><th>Version</th><th><%= Sysazo.Lemoon.Properties.Resources.Title %></th><th>Size</th><th>Modified</th><th></th></tr>
        </thead>
        <tbody>
            <% for (int i = 0; i < Versions.Count; i++) { var item = Versions[i]; var url = ResolveUrl("~/admin/file/" + item.ID + "/" + item.LanguageID + (i == 0 ? "" : "/" + item.Version)); %>
            <tr<%= i == 0 ? " class=\"current\"" : "" %>>
                <td><%= i == 0 ? Sysazo.Lemoon.Properties.Resources.CurrentVersion : item.Version.ToString() %></td>
                <td><a href="<%= url %>" target="_blank"><%= Server.HtmlEncode(item.Title) %></a></td>
                <td><%= Sysazo.Core.Helpers.FileHelper.FileSizeAsString(item.Size) %></td>
                <td><%= item.Modified.ToLocalTime().ToString("g") %> (<%= Server.HtmlEncode(item.ModifiedBy != null ? item.ModifiedBy.DisplayName : "") %>)</td>
                <td>
                    <a href="<%= url %>?download=true">Download</a>
                    <% if (i > 0 && HasEdit(item)) { %><a href="<%= GetRevertLink(item) %>"><%= Sysazo.Lemoon.Properties.Resources.Restore %></a><% } %>
                    <% if (i > 0 && HasDelete(item)) { %><a href="<%= GetRemoveLink(item) %>" onclick="return window.confirm('Delete this version?');"><%= Sysazo.Lemoon.Properties.Resources.Delete %></a><% } %>
                </td>
            </tr>
            <% } %>
        </tbody>
    </table>
    <div class="buttons">
        <admin:HtmlButton ID="back" runat="server" Text="Back" />
    </div>
</asp:Content>
