<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.Login" Title="sign in | lemoon®" %>
<%@ Register TagPrefix="admin" TagName="Langs" Src="~/admin/controls/langs.ascx" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Sign in">
        <lemoon:TextField ID="username" runat="server" Label="Username" Required="true" />
        <lemoon:PasswordField ID="password" runat="server" Label="Password" Required="true" />
        <lemoon:BooleanField ID="rememberme" runat="server" Label="Remember me" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="login" runat="server" Text="Sign in" OnClick="login_Click" Default="true" />
        <admin:Anchor ID="lost" runat="server" Text="Forgot your password?" HRef="~/admin/message/passwordreset.aspx" />
    </div>
    <div class="langs"><admin:Langs ID="langs" runat="server" /></div>
</asp:Content>
