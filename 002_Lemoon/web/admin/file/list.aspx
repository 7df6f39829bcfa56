<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File.List" %>
<%@ Import Namespace="Sysazo.Core.Model" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.files.js") %>"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <div class="search">
        <asp:TextBox ID="phrase" runat="server" />
        <asp:DropDownList ID="ctList" runat="server" />
        <a id="g" runat="server"><%= Sysazo.Lemoon.Properties.Resources.All %></a>
        <a id="p" runat="server">Published</a>
        <a id="u" runat="server">Unpublished</a>
    </div>
    <admin:ContextMenu ID="contextmenu" runat="server" Type="file" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="bulk">
        <admin:BulkLink ID="move" runat="server" Text="<%$ LemoonResources:Move %>" CssClass="move" />
        <input type="hidden" id="moveurl" value="<%= _moveUrl %>" />
        <admin:BulkButton ID="delete" runat="server" Text="<%$ LemoonResources:Trash %>" CssClass="delete" OnClientClick="return LemoonFiles.trashSelected(this);" data-confirm="<%$ LemoonResources:ConfirmTrashFile %>" />
    </div>
    <div id="detailedView" runat="server" class="files details">
        <table>
            <thead>
                <tr><th><input type="checkbox" class="selectall" /></th><th><%= Sysazo.Lemoon.Properties.Resources.Title %></th><th>Dimensions</th><th>Size</th><th><%= Sysazo.Lemoon.Properties.Resources.CreatedDate %></th><th></th></tr>
            </thead>
            <tbody>
                <% foreach (Document item in Result) { %>
                <tr<%= GetCss(item) %><%= GetTitle(item) %> data-id="<%= item.ID %>">
                    <td><input type="checkbox" name="fileitem" value="<%= item.ID %>"<%= HasDelete(item) ? "" : " disabled=\"disabled\"" %> /></td>
                    <td><% if (HasEdit(item)) { %><a href="<%= ResolveUrl("~/admin/file/edit.aspx?id=" + item.ID) %>"><%= Server.HtmlEncode(item.Title) %></a><% } else { %><%= Server.HtmlEncode(item.Title) %><% } %></td>
                    <td><%= Sysazo.Lemoon.Helpers.ContentHelper.Dimensions(item) %></td>
                    <td><%= Sysazo.Core.Helpers.FileHelper.FileSizeAsString(item.Size) %></td>
                    <td><%= item.Created.ToLocalTime().ToString("g") %></td>
                    <td><a href="<%= GetUrl(item) %>" target="_blank"><%= Sysazo.Lemoon.Properties.Resources.View %></a></td>
                </tr>
                <% } %>
            </tbody>
        </table>
    </div>
    <div id="thumbnailView" runat="server" class="files thumbs">
        <% foreach (Document item in Result) { %>
        <div class="file thumb" data-id="<%= item.ID %>">
            <a href="<%= HasEdit(item) ? ResolveUrl("~/admin/file/edit.aspx?id=" + item.ID) : GetUrl(item) %>"><img src="<%= Sysazo.Lemoon.Helpers.ContentHelper.ThumbUrl(item, 100) %>" alt="" /></a>
            <label><input type="checkbox" name="fileitem" value="<%= item.ID %>"<%= HasDelete(item) ? "" : " disabled=\"disabled\"" %> /> <%= Server.HtmlEncode(item.Title) %></label>
        </div>
        <% } %>
        <div class="clear"></div>
    </div>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
</asp:Content>
