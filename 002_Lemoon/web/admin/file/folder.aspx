<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File._Folder" %>
<%@ Register TagPrefix="uc" TagName="Properties" Src="~/admin/controls/properties.ascx" %>
<%@ Register TagPrefix="uc" TagName="Visibility" Src="~/admin/controls/visibility.ascx" %>
<%@ Register TagPrefix="uc" TagName="MetaData" Src="~/admin/controls/metadata.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="edit" runat="server">
        <lemoon:TextField ID="title" runat="server" Label="<%$ LemoonResources:Title %>" Required="true" />
        <lemoon:TextField ID="description" runat="server" Label="Description" />
    </admin:Fieldset>
    <admin:Fieldset ID="general" runat="server" Enabled="false">
        <uc:Properties ID="properties" runat="server" />
        <admin:RadioField ID="applyto" runat="server" Visible="false" />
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
