<%@ Page Language="C#" MasterPageFile="~/admin/master/window.master" Inherits="Sysazo.Lemoon.Admin.Popups.ContentField" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<%@ Import Namespace="Sysazo.Lemoon.Properties" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.picker.js") %>"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="topmenu" runat="server">
    <admin:Menu ID="sitemenu" runat="server" CssClass="site" />
    <div class="search">
        <input type="text" id="q" value="<%: Query %>" onkeydown="if (event.keyCode == 13) return LemoonPicker.Search('contentfield.aspx?<%: ToQueryString(Params) %>', this.value);" />
        <a href="#" onclick="return LemoonPicker.Search('contentfield.aspx?<%: ToQueryString(Params) %>', $('#q').val());"><%: Resources.Search %></a>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <% if (Tab == "tree") { %>
    <div class="picker-tree"><admin:TreeView ID="tree" runat="server" /></div>
    <% } %>
    <div class="picker-list">
        <% if (Tab == "tree" && SelectedContent != null) { %>
        <p><a class="button" href="#" onclick="<%: GetSelectScript(SelectedContent) %> return false;"><%: LinkToLabel %></a> <%: ContentHelper.MenuTitle(SelectedContent) %></p>
        <% } else if (Tab == "tree" && IsSitePicker) { %>
        <p><a class="button" href="#" onclick="<%: GetSelectScript(GetSiteForSelectScript()) %> return false;"><%: LinkToLabel %></a> <%: GetSiteForSelectScript().Title %></p>
        <% } %>
        <% if (!IsFolderPicker || Tab == "result") { %>
        <ul class="items">
            <% foreach (var item in Result) { %>
            <li<%= GetCss(item) %>><a href="#" onclick="<%: GetSelectScript(item) %> return false;"><%: ContentHelper.MenuTitle(item) %></a></li>
            <% } %>
        </ul>
        <% if (Result.Count == 0) { %><p class="noresults"><%: Resources.NoResults %></p><% } %>
        <% } %>
        <% if (Tab == "result") { %>
        <admin:PageNumbers ID="pagenumbers2" runat="server" /><admin:PageSizer ID="pagesizer2" runat="server" />
        <% } else { %>
        <admin:PageNumbers ID="pagenumbers" runat="server" /><admin:PageSizer ID="pagesizer" runat="server" />
        <% } %>
    </div>
</asp:Content>
