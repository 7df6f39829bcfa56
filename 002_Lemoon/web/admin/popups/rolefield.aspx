<%@ Page Language="C#" MasterPageFile="~/admin/master/window.master" Inherits="Sysazo.Lemoon.Admin.Popups.RoleField" %>
<%@ Import Namespace="Sysazo.Lemoon.Properties" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.picker.js") %>"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="topmenu" runat="server">
    <div class="search">
        <input type="text" id="q" value="<%: Query %>" onkeydown="if (event.keyCode == 13) return LemoonPicker.Search('rolefield.aspx?<%: ToQueryString(Params) %>', this.value);" />
        <a href="#" onclick="return LemoonPicker.Search('rolefield.aspx?<%: ToQueryString(Params) %>', $('#q').val());"><%: Resources.SearchRoles %></a>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <ul class="items">
        <% foreach (var item in Result) { %>
        <li<%= GetCss(item) %>><a href="#" onclick="<%: GetSelectScript(item) %> return false;"><%: item.Name %></a> <span class="description"><%: item.Description %></span></li>
        <% } %>
    </ul>
    <% if (Result.Count == 0) { %><p class="noresults"><%: Resources.NoRolesFound %></p><% } %>
    <admin:PageNumbers ID="pagenumbers" runat="server" /><admin:PageSizer ID="pagesizer" runat="server" />
</asp:Content>
