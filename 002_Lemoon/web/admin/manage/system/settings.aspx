<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._System.Settings" Title="settings | lemoon®" %>
<%@ Register TagPrefix="uc" TagName="CustomSettings" Src="~/admin/controls/customsettings.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="settingsTab" runat="server" Title="Settings">
        <lemoon:BooleanField ID="allowPasswordReset" runat="server" Label="Allow password reset" />
    </admin:Fieldset>
    <admin:Fieldset ID="customTab" runat="server" Title="Custom settings">
        <uc:CustomSettings ID="customSettings" runat="server" />
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="Save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/system/settings.aspx" />
    </admin:Buttons>
</asp:Content>
