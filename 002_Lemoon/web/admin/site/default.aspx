<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Site.Default" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Sysazo.Core.Model" %>
<%@ Register TagPrefix="uc" TagName="Children" Src="~/admin/controls/children.ascx" %>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <admin:TreeView ID="tree" runat="server" />
    <admin:ContextMenu runat="server" Type="content" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="menus">
        <div class="menu create"><a href="javascript:void(0);">Create</a>
            <ul>
            <% foreach (var type in ContentTypeService.Get(ContentSection.Content).Where(x => x.IsEnabled && x.IsLoaded && !x.IsAbstract && !typeof(Sysazo.Lemoon.Modules.FormModule.FormContent).IsAssignableFrom(x.Type))) { %>
                <li><a href="<%= ResolveUrl("~/admin/content/edit.aspx?action=add&ctid=" + Server.UrlEncode(type.ID) + "&lid=" + Site.LanguageID) %>"><span class="icon-12 <%= type.Icon %>"></span><%= HttpUtility.HtmlEncode(type.DisplayName) %></a></li>
            <% } %>
            </ul>
        </div>
        <div class="menu tools"><a href="javascript:void(0);">Tools</a>
            <ul><li><a href="<%= ResolveUrl("~/admin/content/sort.aspx?lid=" + Site.LanguageID) %>">Sort</a></li></ul>
        </div>
    </div>
    <h1><%= HttpUtility.HtmlEncode(Site.Title) %></h1>
    <div class="field"><label>Address</label><div class="text"><asp:Literal ID="permalink" runat="server" /></div></div>
    <div class="field"><label>Language</label><div class="text"><asp:Literal ID="lang" runat="server" /></div></div>
    <div class="field"><label>Host names</label><div class="text"><asp:PlaceHolder ID="bindings" runat="server" /></div></div>
    <div class="field"><label>Status</label><div class="text"><asp:Literal ID="enabled" runat="server" /></div></div>
    <admin:Buttons ID="buttons" runat="server">
        <admin:HtmlButton ID="edit" runat="server" Text="Edit site" />
    </admin:Buttons>
    <uc:Children runat="server" />
</asp:Content>
