<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Edit" %>
<%@ Register TagPrefix="uc" TagName="Properties" Src="~/admin/controls/properties.ascx" %>
<%@ Register TagPrefix="uc" TagName="Visibility" Src="~/admin/controls/visibility.ascx" %>
<%@ Register TagPrefix="uc" TagName="MetaData" Src="~/admin/controls/metadata.ascx" %>
<%@ Register TagPrefix="uc" TagName="Alias" Src="~/admin/controls/alias.ascx" %>
<%@ Register TagPrefix="uc" TagName="SEO" Src="~/admin/controls/seo.ascx" %>
<%@ Register TagPrefix="uc" TagName="Feed" Src="~/admin/controls/feed.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <input type="hidden" name="transientID" value="<%= Request.Form["transientID"] %>" />
    <admin:Fieldset ID="edit" runat="server">
        <lemoon:TextField ID="title" runat="server" Required="true" />
        <div id="moreinfo" style="display:none">
            <lemoon:TextField ID="menutitle" runat="server" Label="Menu title" />
            <lemoon:TextareaField ID="teaser" runat="server" Label="Teaser" />
        </div>
        <admin:TagField ID="tags" runat="server" Label="Tags" />
        <asp:PlaceHolder ID="plh" runat="server" />
    </admin:Fieldset>
    <admin:Fieldset ID="propertiestab" runat="server" Enabled="false"><uc:Properties ID="properties" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="visibilitytab" runat="server" Enabled="false"><uc:Visibility ID="visibility" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="metadataTab" runat="server" Enabled="false"><uc:MetaData ID="metadata" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="aliases" runat="server" Enabled="false"><uc:Alias ID="alias" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="seotab" runat="server" Enabled="false"><uc:SEO ID="seo" runat="server" /></admin:Fieldset>
    <admin:Fieldset ID="feedtab" runat="server" Enabled="false"><uc:Feed ID="feed" runat="server" /></admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="publish" runat="server" Text="Publish" OnClick="publish_Click" Default="true" />
        <admin:LinkButton ID="savedraft" runat="server" Text="Save draft" OnClick="savedraft_Click" Visible="false" />
        <admin:LinkButton ID="preview" runat="server" Text="Preview" OnClick="preview_Click" Visible="false" />
        <admin:LinkButton ID="discard" runat="server" Text="Discard draft" OnClick="discard_Click" Visible="false" CausesValidation="false" />
        <admin:LinkButton ID="cancel" runat="server" Text="Cancel" OnClick="cancel_Click" CausesValidation="false" />
    </admin:Buttons>
    <script>$('#more').click(function () { $('#moreinfo').toggle(); });</script>
</asp:Content>
