<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Convert" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Convert content type">
        <lemoon:SelectField ID="destination" runat="server" Label="Convert to" Required="true" />
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="Convert" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="Cancel" />
    </admin:Buttons>
</asp:Content>
