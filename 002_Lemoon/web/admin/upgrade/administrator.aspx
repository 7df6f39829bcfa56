<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.Upgrade.Administrator" Title="administrator | lemoon®" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="windows" runat="server" Title="Administrator">
        <div class="buttons">
            <admin:Button ID="yesButton" runat="server" Text="<%$ LemoonResources:Yes %>" OnClick="YesClick" Default="true" />
            <admin:Anchor ID="noButton" runat="server" Text="<%$ LemoonResources:No %>" HRef="~/admin/message/unauthorized.aspx" />
        </div>
    </admin:Fieldset>
    <admin:Fieldset ID="forms" runat="server" Title="Administrator" Description="No administrator account exists. Create one.">
        <lemoon:TextField ID="username" runat="server" Label="Username" Required="true" />
        <lemoon:PasswordField ID="password" runat="server" Label="Password" Required="true" />
        <div class="buttons">
            <admin:Button ID="saveButton" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="SaveClick" Default="true" />
            <admin:Anchor ID="cancelButton" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/login.aspx" />
        </div>
    </admin:Fieldset>
</asp:Content>
