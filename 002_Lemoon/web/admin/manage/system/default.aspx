<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._System.Default" Title="system | lemoon®" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div id="about" runat="server" visible="false">
        <table class="list">
            <tr><th>Sysazo Core</th><td><asp:Literal ID="coreVersion" runat="server" /></td></tr>
            <tr><th>Lemoon</th><td><asp:Literal ID="lemoonVersion" runat="server" /></td></tr>
            <tr><th>Licence key</th><td><asp:Literal ID="licenseKey" runat="server" /></td></tr>
            <tr><th>Issued to</th><td><asp:Literal ID="licenseIssuedTo" runat="server" /></td></tr>
            <tr><th>Expires</th><td><asp:Literal ID="licenseExpires" runat="server" /></td></tr>
            <tr><th>Support</th><td><asp:Literal ID="support" runat="server" /></td></tr>
        </table>
        <admin:Buttons ID="buttons" runat="server">
            <admin:Button ID="update" runat="server" Text="Update licence" OnClick="update_Click" CausesValidation="false" />
            <admin:LinkButton ID="clearCache" runat="server" Text="Clear cache" OnClick="clearCache_Click" CausesValidation="false" />
        </admin:Buttons>
    </div>
    <% if (Tab == "usage") { %>
    <table class="list">
        <tr><th>Database</th><td><asp:Literal ID="repoSize" runat="server" /></td></tr>
        <tr><th>Files</th><td><asp:Literal ID="blobSize" runat="server" /></td></tr>
        <tr><th>Cached items</th><td><asp:Literal ID="cacheCount" runat="server" /></td></tr>
    </table>
    <% } %>
    <% if (Tab == "logs") { %>
    <div class="bulk"><admin:BulkButton ID="delete" runat="server" CssClass="delete" Text="<%$ LemoonResources:Delete %>" OnClick="delete_Click" CausesValidation="false" /></div>
    <table class="list">
        <tr><th></th><th>File</th><th>Size</th><th>Modified</th><th></th></tr>
        <% foreach (var file in LogFiles) { %>
        <tr>
            <td><input type="checkbox" name="item" value="<%= HttpUtility.HtmlAttributeEncode(file.Name) %>" /></td>
            <td><a href="?v=<%= HttpUtility.UrlEncode(file.Name) %>"><%= HttpUtility.HtmlEncode(file.Name) %></a></td>
            <td><%= Sysazo.Core.Helpers.FileHelper.FileSizeAsString(file.Length) %></td>
            <td><%= file.LastWriteTime %></td>
            <td>
                <a href="?d=<%= HttpUtility.UrlEncode(file.Name) %>">Download</a>
                <a href="<%= HttpUtility.HtmlAttributeEncode(ClientScript.GetPostBackClientHyperlink(this, file.Name)) %>" onclick="return window.confirm('Delete <%= HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(file.Name)) %>?');">Delete</a>
            </td>
        </tr>
        <% } %>
    </table>
    <% } %>
    <% if (Tab == "mail") { %>
    <admin:Fieldset runat="server" Title="Test mail settings" Description="Sends a test message from noreply@mailer.example.">
        <lemoon:EmailField ID="email" runat="server" Label="E-mail" Required="true" />
        <div class="buttons">
            <admin:Button ID="sendMail" runat="server" Text="Send" OnClick="sendMail_Click" Default="true" />
        </div>
    </admin:Fieldset>
    <% } %>
</asp:Content>
