<%@ Page Language="C#" MasterPageFile="~/admin/master/simple.master" Inherits="Sysazo.Lemoon.Admin.Install.Default" Title="install | lemoon®" %>
<%@ Import Namespace="Sysazo.Core.Model" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1>Install Lemoon</h1>
    <ul class="checks">
        <% foreach (var check in Checks) { %>
        <li class="<%= check.Status == CheckStatus.Passed ? "passed" : "failed" %>">
            <%= Server.HtmlEncode(check.Text) %>
            <% if (!string.IsNullOrEmpty(check.FailureMessage)) { %><p class="description"><%= Server.HtmlEncode(check.FailureMessage) %></p><% } %>
        </li>
        <% } %>
    </ul>
    <div class="buttons">
        <admin:Button ID="checkButton" runat="server" Text="Check again" OnClick="check_Click" />
    </div>
    <lemoon:TextField ID="sitename" runat="server" Label="Site name" Required="true" />
    <lemoon:SelectField ID="language" runat="server" Label="Language" />
    <lemoon:TextField ID="username" runat="server" Label="Administrator username" Required="true" />
    <lemoon:PasswordField ID="password" runat="server" Label="Password" Required="true" />
    <lemoon:PasswordField ID="repeatpassword" runat="server" Label="Repeat password" Required="true" />
    <div class="buttons">
        <admin:Button ID="setupButton" runat="server" Text="Install" OnClick="setup_Click" Default="true" />
    </div>
</asp:Content>
