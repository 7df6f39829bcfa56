<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Comments.Edit" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="edit" runat="server">
        <lemoon:TextField ID="name" runat="server" Label="Name" />
        <lemoon:EmailField ID="email" runat="server" Label="E-mail" />
        <lemoon:UrlField ID="url" runat="server" Label="Website" />
        <lemoon:TextField ID="text" runat="server" Label="Comment" TextMode="MultiLine" Required="true" />
        <lemoon:RadioButtonsField ID="status" runat="server" Label="Status" />
    </admin:Fieldset>
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="Save" OnClick="save_Click" Default="true" />
        <admin:LinkButton ID="delete" runat="server" Text="Delete" OnClick="delete_Click" Visible="false" />
        <admin:Anchor ID="cancel" runat="server" Text="Cancel" />
    </div>
</asp:Content>
