<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Role.Default" Title="roles | lemoon®" %>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <asp:TextBox ID="phrase" runat="server" CssClass="search" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h2><asp:Localize ID="name" runat="server" /></h2>
    <div class="bulk"><admin:BulkButton ID="delete" runat="server" CssClass="delete" Text="<%$ LemoonResources:Delete %>" OnClick="delete_Click" /></div>
    <table class="list">
        <tr><th></th><th>Name</th><th>Description</th><th></th></tr>
        <asp:Repeater ID="roles" runat="server" OnItemDataBound="Roles_ItemDataBound">
            <ItemTemplate>
                <tr>
                    <td><input type="checkbox" name="roleitem" value="<%# Eval("ID") %>" /></td>
                    <td><a id="item" runat="server"></a></td>
                    <td><%# HttpUtility.HtmlEncode((string)Eval("Description")) %></td>
                    <td><admin:BulkButton ID="delete" runat="server" CssClass="delete" OnCommand="delete_Command" /></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
</asp:Content>
