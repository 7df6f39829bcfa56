<%@ Page Language="C#" MasterPageFile="~/admin/master/window.master" Inherits="Sysazo.Lemoon.Admin.Popups.FileField" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<%@ Import Namespace="Sysazo.Lemoon.Properties" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.picker.js") %>"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="topmenu" runat="server">
    <admin:Menu ID="sitemenu" runat="server" CssClass="site" />
    <div class="search">
        <input type="text" id="q" value="<%: Query %>" onkeydown="if (event.keyCode == 13) return LemoonPicker.Search('filefield.aspx?<%: ToQueryString(Params) %>', this.value);" />
        <a href="#" onclick="return LemoonPicker.Search('filefield.aspx?<%: ToQueryString(Params) %>', $('#q').val());"><%: Resources.Search %></a>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <% if (Tab == "upload") { %>
    <admin:FolderField ID="destination" runat="server" Label="<%$ LemoonResources:Folder %>" />
    <admin:UploadField ID="file" runat="server" Label="<%$ LemoonResources:File %>" />
    <lemoon:TextField ID="description" runat="server" Label="Description" />
    <div class="buttons">
        <admin:Button ID="upload" runat="server" Text="<%$ LemoonResources:Upload %>" OnClick="Upload_Click" />
    </div>
    <% } else { %>
    <% if (Tab == "tree") { %>
    <div class="picker-tree"><admin:TreeView ID="tree" runat="server" /></div>
    <% } %>
    <div class="picker-list">
        <ul class="items <%: View %>">
            <% foreach (var item in Files) { %>
            <li><a href="#" onclick="<%: GetSelectScript(item) %> return false;"><% if (View != "details") { %><img src="<%: item.ThumbUrl(100) %>" alt="" /><% } %><span class="title"><%: ContentHelper.MenuTitle(item) %></span></a></li>
            <% } %>
        </ul>
        <% if (Files.Count == 0) { %><p class="noresults"><%: Resources.NoResults %></p><% } %>
        <% if (Tab == "result") { %>
        <admin:PageNumbers ID="pagenumbers2" runat="server" /><admin:PageSizer ID="pagesizer2" runat="server" />
        <% } else { %>
        <admin:PageNumbers ID="pagenumbers" runat="server" /><admin:PageSizer ID="pagesizer" runat="server" />
        <% } %>
    </div>
    <% } %>
</asp:Content>
