<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File.Default" %>
<%@ Import Namespace="Sysazo.Core.Model" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.files.js") %>"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <admin:TreeView ID="tree" runat="server" />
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
            <thead id="head" runat="server">
                <tr><th><input type="checkbox" class="selectall" /></th><th><%= Sysazo.Lemoon.Properties.Resources.Title %></th><th>Dimensions</th><th>Size</th><th><%= Sysazo.Lemoon.Properties.Resources.CreatedDate %></th><th></th></tr>
            </thead>
            <tbody>
                <asp:Repeater ID="files" runat="server" OnItemDataBound="files_ItemDataBound">
                    <ItemTemplate>
                        <tr class="file" data-id="<%# Eval("ID") %>">
                            <td><input type="checkbox" name="fileitem" value="<%# Eval("ID") %>" /></td>
                            <td><a id="edit" runat="server"><%# Server.HtmlEncode((string)Eval("Title")) %></a></td>
                            <td id="dim" runat="server"></td>
                            <td id="size" runat="server"></td>
                            <td id="createddate" runat="server"></td>
                            <td><a href="<%# GetUrl((Sysazo.Core.Model.Content)Container.DataItem) %>" target="_blank"><%= Sysazo.Lemoon.Properties.Resources.View %></a> <a id="editicon" runat="server"><%= Sysazo.Lemoon.Properties.Resources.Edit %></a> <a id="delete" runat="server"><%= Sysazo.Lemoon.Properties.Resources.Trash %></a></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </tbody>
        </table>
    </div>
    <div id="thumbnailView" runat="server" class="files thumbs">
        <% foreach (Document item in Files) { %>
        <div class="file thumb" data-id="<%= item.ID %>">
            <a href="<%= ResolveUrl("~/admin/file/edit.aspx?id=" + item.ID) %>"><img src="<%= GetThumb(item, 100) %>" alt="" /></a>
            <label><input type="checkbox" name="fileitem" value="<%= item.ID %>" /> <%= Server.HtmlEncode(item.Title) %></label>
        </div>
        <% } %>
        <div class="clear"></div>
    </div>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
</asp:Content>
