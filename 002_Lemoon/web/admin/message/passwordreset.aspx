<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.PasswordReset" Title="password reset | lemoon®" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Reset password" Description="A new password is sent to the email address of your account.">
        <lemoon:EmailField ID="email" runat="server" Label="Email" Required="true" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="reset" runat="server" Text="Reset password" OnClick="reset_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/login.aspx" />
    </div>
</asp:Content>
