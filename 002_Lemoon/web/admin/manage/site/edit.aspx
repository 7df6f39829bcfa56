<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Site.Edit" Title="site | lemoon®" %>
<%@ Register TagPrefix="uc" TagName="MetaData" Src="~/admin/controls/metadata.ascx" %>
<%@ Register TagPrefix="uc" TagName="CustomSettings" Src="~/admin/controls/customsettings.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="edit" runat="server">
        <lemoon:TextField ID="sitename" runat="server" Label="System name" Required="true" />
        <lemoon:TextField ID="name" runat="server" Label="Title" Required="true" />
        <asp:PlaceHolder ID="languageprop" runat="server">
            <lemoon:SelectField ID="languages" runat="server" Label="Language" Required="true" />
        </asp:PlaceHolder>
        <admin:ContentField ID="rootpage" runat="server" Label="Start page" />
        <admin:FolderField ID="defaultUploadFolder" runat="server" Label="Default upload folder" />
        <lemoon:SelectField ID="defaulttemplate" runat="server" Label="Default template" />
        <lemoon:BooleanField ID="enabled" runat="server" Label="Enabled" />
        <div id="fallbackMode" runat="server" visible="false" class="field">
            <label>Fall back to the default language for</label>
            <asp:CheckBox ID="fallbackcontent" runat="server" Text="Content" />
            <asp:CheckBox ID="fallbackcontainer" runat="server" Text="Containers" />
            <asp:CheckBox ID="fallbackbinary" runat="server" Text="Files" />
        </div>
        <div id="sort" runat="server" visible="false" class="field">
            <label>Language order</label>
            <ul class="sort">
                <asp:Repeater ID="sitesort" runat="server">
                    <ItemTemplate><li><input type="hidden" name="site" value="<%# Eval("LanguageID") %>" /><%# HttpUtility.HtmlEncode((string)Eval("Title")) %> (<%# Eval("LanguageCode") %>)</li></ItemTemplate>
                </asp:Repeater>
            </ul>
        </div>
    </admin:Fieldset>
    <admin:Fieldset ID="seo" runat="server" Title="SEO">
        <lemoon:TextareaField ID="metakeywords" runat="server" Label="Meta keywords" />
        <lemoon:TextareaField ID="metadescription" runat="server" Label="Meta description" />
        <lemoon:TextField ID="analyticsid" runat="server" Label="Analytics ID" />
    </admin:Fieldset>
    <admin:Fieldset ID="bindings" runat="server" Title="Host names">
        <div id="f" runat="server" class="field">
            <label>Host names</label>
            <asp:Literal ID="e" runat="server" />
            <ul id="bindinglist" class="aliases">
                <asp:Repeater ID="bindingsRep" runat="server">
                    <ItemTemplate><li><input type="text" class="text" name="alias" value="<%# HttpUtility.HtmlAttributeEncode((string)Eval("HostName")) %>" /> <a href="javascript:void(0);" onclick="return LemoonAlias.Remove(this);">Remove</a></li></ItemTemplate>
                </asp:Repeater>
                <li><input type="text" class="text" name="alias" value="" /></li>
            </ul>
            <a href="javascript:void(0);" onclick="return LemoonAlias.Add('bindinglist');">Add host name</a>
        </div>
    </admin:Fieldset>
    <admin:Fieldset ID="customTab" runat="server" Title="Custom settings">
        <uc:CustomSettings ID="customSettings" runat="server" />
    </admin:Fieldset>
    <admin:Fieldset ID="metadatatab" runat="server" Title="Metadata">
        <uc:MetaData ID="metadata" runat="server" />
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="Save_Click" Default="true" />
        <admin:LinkButton ID="delete" runat="server" Text="<%$ LemoonResources:Delete %>" OnClick="delete_Click" CausesValidation="false" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/site/default.aspx" />
    </admin:Buttons>
</asp:Content>
