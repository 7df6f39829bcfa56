<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.Upgrade._License" Title="license | lemoon®" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="License">
        <lemoon:TextField ID="licenseField" runat="server" Label="License key" Required="true" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="updateButton" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="update_Click" Default="true" />
        <admin:Anchor ID="cancelButton" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/default.aspx" />
    </div>
</asp:Content>
