<%@ Page Language="C#" MasterPageFile="~/admin/master/window.master" Inherits="Sysazo.Lemoon.Admin.TinyMCE.Plugins.LemoonLink.Default" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<%@ Import Namespace="Sysazo.Lemoon.Properties" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.picker.js") %>"></script>
    <script>
        // hands the link to the editor's link plugin
        function insertLink() {
            var value = function (id) { return $('#' + id).val() || null; };
            parent.tinymce.activeEditor.windowManager.getParams().insert({ href: value('href'), title: value('title'), 'class': value('class'), target: value('target') });
            return false;
        }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="topmenu" runat="server">
    <admin:Menu ID="sitemenu" runat="server" CssClass="site" />
    <div class="search">
        <input type="text" id="q" value="<%: Query %>" onkeydown="if (event.keyCode == 13) return LemoonPicker.Search('default.aspx?<%: ToQueryString(Params) %>', this.value);" />
        <a href="#" onclick="return LemoonPicker.Search('default.aspx?<%: ToQueryString(Params) %>', $('#q').val());"><%: Resources.Search %></a>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <% if (Tab == "props") { %>
    <div class="field"><label for="href">Address</label><input type="text" id="href" value="<%: Href %>" /></div>
    <div class="field"><label for="title"><%: Resources.Title %></label><input type="text" id="title" value="<%: LinkTitle %>" /></div>
    <div class="field"><label for="class">Class</label><input type="text" id="class" value="<%: Class %>" /></div>
    <div class="field"><label for="target">Target</label>
        <select id="target">
            <option value="">Same window</option>
            <option value="_blank"<%= Target == "_blank" ? " selected=\"selected\"" : "" %>>New window</option>
        </select>
    </div>
    <div class="buttons">
        <a class="button" href="#" onclick="return insertLink();"><span><%: Action == "insert" ? Resources.InsertLink : Resources.EditLink %></span></a>
        <a class="link" href="#" onclick="parent.tinymce.activeEditor.windowManager.close(); return false;"><%: Resources.Cancel %></a>
    </div>
    <% } else { %>
    <% if (Tab != "result") { %>
    <div class="picker-tree"><admin:TreeView ID="tree" runat="server" /></div>
    <% } %>
    <div class="picker-list">
        <% if (Tab == "site" && SelectedContent != null) { %>
        <p><a class="button" href="default.aspx?<%: ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "href"), "tab", "props", "href", GetLink(SelectedContent)) %>"><span><%: Resources.LinkToPage %></span></a> <%: ContentHelper.MenuTitle(SelectedContent) %></p>
        <% } %>
        <ul class="items <%: View %>">
            <% if (Tab == "files") { foreach (var item in Files) { %>
            <li><a href="default.aspx?<%: ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "href"), "tab", "props", "href", GetLink(item)) %>"><% if (View != "details") { %><img src="<%: GetThumb(item, 100) %>" alt="" /><% } %><span class="title"><%: ContentHelper.MenuTitle(item) %></span></a></li>
            <% } } else { foreach (var item in Result) { %>
            <li<%= GetCss(item) %>><a href="default.aspx?<%: ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "href"), "tab", "props", "href", GetLink(item)) %>"<%= GetTitle(item) %>><%: ContentHelper.MenuTitle(item) %></a></li>
            <% } } %>
        </ul>
        <% if (Result.Count == 0) { %><p class="noresults"><%: Resources.NoResults %></p><% } %>
    </div>
    <% if (Tab == "result") { %>
    <admin:PageNumbers ID="pagenumbers2" runat="server" /><admin:PageSizer ID="pagesizer2" runat="server" />
    <% } else { %>
    <admin:PageNumbers ID="pagenumbers" runat="server" /><admin:PageSizer ID="pagesizer" runat="server" />
    <% } %>
    <% } %>
</asp:Content>
