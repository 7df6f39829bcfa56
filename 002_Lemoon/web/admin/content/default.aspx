<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Default" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Sysazo.Lemoon.Modules.CoreModule" %>
<%@ Register TagPrefix="uc" TagName="Children" Src="~/admin/controls/children.ascx" %>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <admin:TreeView ID="tree" runat="server" />
    <admin:ContextMenu runat="server" Type="content" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="menus">
        <div class="menu create"><a href="javascript:void(0);">Create</a>
            <ul>
            <% foreach (var type in PluginService.Get<AllowedChildrenPlugin>().GetAllowedChildren(Content).Where(x => x.Section == Sysazo.Core.Model.ContentSection.Content && !x.IsAbstract)) { %>
                <li><a href="<%= ResolveUrl("~/admin/content/edit.aspx?action=add&ctid=" + Server.UrlEncode(type.ID) + "&id=" + Content.ID) %>"><span class="icon-12 <%= type.Icon %>"></span><%= HttpUtility.HtmlEncode(type.DisplayName) %></a></li>
            <% } %>
            </ul>
        </div>
        <admin:Menu runat="server" Text="Tools">
            <admin:MenuItem runat="server" Text="Properties" HRef="~/admin/content/properties.aspx?id={id}" />
            <admin:MenuItem runat="server" Text="Visibility" HRef="~/admin/content/visibility.aspx?id={id}" />
            <admin:MenuItem runat="server" Text="Sort children" HRef="~/admin/content/sort.aspx?id={id}" />
            <admin:MenuItem runat="server" Text="Allowed children" HRef="~/admin/content/allowedchildren.aspx?id={id}" />
            <admin:MenuItem runat="server" Text="Translate" HRef="~/admin/content/translate.aspx?id={id}" />
            <admin:MenuItem runat="server" Text="Convert content type" HRef="~/admin/content/convert.aspx?id={id}" />
            <admin:MenuItem runat="server" Text="Revisions" HRef="~/admin/content/revisions.aspx?id={id}" />
            <admin:MenuItem runat="server" Text="Permissions" HRef="~/admin/content/permissions.aspx?id={id}" />
        </admin:Menu>
    </div>
    <div id="status" runat="server" visible="false"></div>
    <h1><%= HttpUtility.HtmlEncode(Content.Title) %></h1>
    <div class="byline"><asp:Literal ID="byline" runat="server" /></div>
    <div class="permalink"><asp:Literal ID="permalink" runat="server" /></div>
    <div id="tags" runat="server" class="tags">Tags: <%= HttpUtility.HtmlEncode(String.Join(", ", Content.Tags)) %></div>
    <admin:Buttons ID="buttons" runat="server">
        <admin:HtmlButton ID="edit" runat="server" Text="Edit" />
        <admin:Button ID="accept" runat="server" Text="Accept" OnClick="accept_Click" Visible="false" />
        <admin:LinkButton ID="confirm_reject" runat="server" Text="Reject" Visible="false" />
        <admin:LinkButton ID="undo" runat="server" Text="Undo checkout" OnClick="undo_Click" Visible="false" />
    </admin:Buttons>
    <asp:PlaceHolder ID="f" runat="server" />
    <uc:Children runat="server" />
    <admin:Popup ID="popup" runat="server" Title="Reject">
        <lemoon:TextareaField ID="reason" runat="server" Label="Reason" />
        <input type="hidden" name="reasonvalue" id="reasonvalue" />
        <admin:Button ID="reject" runat="server" Text="Reject" OnClick="reject_Click" OnClientClick="$('#reasonvalue').val($(this).closest('.popup').find('textarea').val());" />
    </admin:Popup>
</asp:Content>
