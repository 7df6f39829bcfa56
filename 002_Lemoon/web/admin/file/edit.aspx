<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File.FileEdit" %>
<%@ Import Namespace="Sysazo.Core.Model" %>
<%@ Register TagPrefix="uc" TagName="Properties" Src="~/admin/controls/properties.ascx" %>
<%@ Register TagPrefix="uc" TagName="Visibility" Src="~/admin/controls/visibility.ascx" %>
<%@ Register TagPrefix="uc" TagName="MetaData" Src="~/admin/controls/metadata.ascx" %>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <admin:FileMenu ID="fileMenu" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <fieldset id="edit" class="tab">
        <p class="preview">
            <a href="<%= GetUrl(Content) %>" target="_blank"><img src="<%= Sysazo.Lemoon.Helpers.ContentHelper.ThumbUrl((Document)Content, 100) %>" alt="" /></a>
            <a href="<%= ResolveUrl("~/admin/file/revisions.aspx?id=" + Content.ID) %>"><%= Sysazo.Lemoon.Properties.Resources.Revisions %></a>
        </p>
        <lemoon:TextField ID="title" runat="server" Label="<%$ LemoonResources:Title %>" Required="true" />
        <lemoon:TextField ID="description" runat="server" Label="Description" />
        <admin:TagField ID="tags" runat="server" Label="Tags" />
        <div class="field">
            <label id="selectFile" runat="server" for="file"></label>
            <input type="file" id="file" runat="server" />
        </div>
    </fieldset>
    <admin:Fieldset ID="propertiestab" runat="server" Enabled="false">
        <uc:Properties ID="properties" runat="server" />
    </admin:Fieldset>
    <admin:Fieldset ID="visibilitytab" runat="server" Enabled="false">
        <uc:Visibility ID="visibility" runat="server" />
    </admin:Fieldset>
    <admin:Fieldset ID="metadatatab" runat="server" Enabled="false">
        <uc:MetaData ID="metadata" runat="server" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" />
    </div>
</asp:Content>
