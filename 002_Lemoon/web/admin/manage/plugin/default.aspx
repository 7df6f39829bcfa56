<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Plugin.Default" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <table class="list">
        <tr><th>Name</th><th>Description</th><th></th></tr>
        <asp:Repeater ID="plugins" runat="server" OnItemDataBound="Plugins_ItemDataBound">
            <ItemTemplate>
                <tr id="row" runat="server">
                    <td><a id="name" runat="server"><%# Server.HtmlEncode((string)Eval("DisplayName")) %></a></td>
                    <td><%# Server.HtmlEncode((string)Eval("Description")) %></td>
                    <td class="actions">
                        <a id="edit" runat="server" title="Edit"><span class="icon-12 edit"></span></a>
                        <asp:LinkButton ID="extra" runat="server" OnCommand="Extra_OnCommand" />
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <asp:PlaceHolder ID="pnoitems" runat="server" Visible="false"><p class="description">There are no plugins.</p></asp:PlaceHolder>
</asp:Content>
