<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._File.FileUploadLocal" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script>
        // Disables the buttons while the import runs (enable = false), or enables them again.
        function ExecuteUpload(enable) {
            $('.buttons a').toggleClass('disabled', !enable);
        }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Description="Files in App_Data/Upload on the server">
        <lemoon:SelectManyField ID="localfiles" runat="server" Label="<%$ LemoonResources:Files %>" Required="true" />
        <lemoon:TextField ID="description" runat="server" Label="Description" />
        <lemoon:BooleanField ID="uncompress" runat="server" Label="Unpack zip files into folders" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Upload %>" OnClick="save_Click" OnClientClick="ExecuteUpload(false);" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" />
    </div>
</asp:Content>
