<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Properties" %>
<%@ Register TagPrefix="uc" TagName="Properties" Src="~/admin/controls/properties.ascx" %>
<%@ Register TagPrefix="uc" TagName="Visibility" Src="~/admin/controls/visibility.ascx" %>
<%@ Register TagPrefix="uc" TagName="MetaData" Src="~/admin/controls/metadata.ascx" %>
<%@ Register TagPrefix="uc" TagName="Alias" Src="~/admin/controls/alias.ascx" %>
<%@ Register TagPrefix="uc" TagName="SEO" Src="~/admin/controls/seo.ascx" %>
<%@ Register TagPrefix="uc" TagName="Feed" Src="~/admin/controls/feed.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="general" runat="server">
        <uc:Properties ID="properties" runat="server" />
        <admin:RadioField ID="applyto" runat="server" Label="Apply to" Visible="false" />
    </admin:Fieldset>
    <admin:Fieldset ID="visibilitytab" runat="server" Enabled="false"><uc:Visibility ID="visibility" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="metadatatab" runat="server" Enabled="false"><uc:MetaData ID="metadata" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="aliastab" runat="server" Enabled="false"><uc:Alias ID="alias" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="seotab" runat="server" Enabled="false"><uc:SEO ID="seo" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="feedtab" runat="server" Enabled="false"><uc:Feed ID="feed" runat="server" /></admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="Save" OnClick="Save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="Cancel" HRef="~/admin/content/default.aspx?id={id}" />
    </admin:Buttons>
</asp:Content>
