<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.AllowedChildren" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Allowed children">
        <lemoon:RadioButtonsField ID="category" runat="server" Label="Content types allowed below this item" />
        <ul id="allowedChildren" runat="server" class="checkboxes"></ul>
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="Save" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="Cancel" />
    </admin:Buttons>
</asp:Content>
