<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Translate" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Translations">
        <table class="list">
            <thead><tr><th>Language</th><th>Title</th><th></th></tr></thead>
            <tbody>
            <asp:Repeater ID="languages" runat="server" OnItemDataBound="Languages_ItemDataBound">
                <ItemTemplate>
                <tr><td id="lang" runat="server"></td><td><a id="title" runat="server"></a></td><td><a id="operation" runat="server"></a></td></tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
    </admin:Fieldset>
</asp:Content>
