<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Content.Default" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="field" runat="server">
        <table class="list">
            <tr>
                <th>Name</th>
                <th><asp:Localize ID="templateHead" runat="server" Text="Template" /></th>
                <th></th>
            </tr>
            <asp:Repeater ID="types" runat="server" OnItemDataBound="Types_ItemDataBound">
                <ItemTemplate>
                    <tr id="row" runat="server">
                        <td><a id="name" runat="server"></a> <a id="designer" runat="server"></a></td>
                        <td id="template" runat="server"></td>
                        <td class="actions">
                            <a id="edit" runat="server" title="Edit"><span class="icon-12 edit"></span></a>
                            <a id="design" runat="server" title="Design"><span class="icon-12 design"></span></a>
                            <asp:LinkButton ID="extra" runat="server" OnCommand="Extra_OnCommand" />
                            <asp:LinkButton ID="delete" runat="server" OnCommand="Delete_OnCommand" />
                        </td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
    </admin:Fieldset>
</asp:Content>
