<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._User.ChangePassword" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Change password">
        <lemoon:PasswordField ID="oldpassword" runat="server" Label="Old password" Required="true" />
        <lemoon:PasswordField ID="password" runat="server" Label="New password" Required="true" PasswordStrengthIndicator="true" />
        <lemoon:PasswordField ID="verifypassword" runat="server" Label="Repeat new password" Required="true" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/default.aspx" />
    </div>
</asp:Content>
