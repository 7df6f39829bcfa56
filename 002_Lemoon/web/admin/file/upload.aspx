<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File.FileUpload" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.upload.js") %>"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <admin:FileMenu ID="fileMenu" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server">
        <admin:FolderField ID="destination" runat="server" Label="<%$ LemoonResources:Folder %>" Required="true" Visible="false" />
        <div id="flashupload" runat="server" class="uploader">
            <h3 id="selectFile" runat="server"></h3>
            <admin:UploadField ID="uploadsimple" runat="server" />
            <p class="description">Largest file: <%= MaxFileSize %></p>
        </div>
        <lemoon:TextField ID="description" runat="server" Label="Description" />
        <lemoon:BooleanField ID="uncompress" runat="server" Label="Unpack zip files into folders" />
    </admin:Fieldset>
    <input type="hidden" id="uploadurl" value="<%= ScriptUrl %>" />
    <input type="hidden" id="authenticationtoken" value="<%= AuthenticationCookie %>" />
    <input type="hidden" id="nofileselected" value="<%= Sysazo.Lemoon.Properties.Resources.SelectFile %>" />
    <div class="buttons">
        <admin:HtmlButton ID="save" runat="server" Text="<%$ LemoonResources:Upload %>" OnClientClick="return LemoonUpload.start();" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" />
        <% if (!string.IsNullOrEmpty(Request.QueryString["id"] ?? Request.QueryString["lid"])) { %><a class="link" href="<%= ResolveUrl("~/admin/file/fileuploadlocal.aspx?" + Request.QueryString) %>"><%= Sysazo.Lemoon.Properties.Resources.UploadLocalFile %></a><% } %>
    </div>
</asp:Content>
