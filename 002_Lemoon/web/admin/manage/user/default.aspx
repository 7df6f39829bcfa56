<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._User.Default" Title="users | lemoon®" %>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <ul class="filter">
        <li><a id="searchAll" runat="server" class="selected">All</a></li>
        <li><a id="searchEnabled" runat="server">Enabled</a></li>
        <li><a id="searchDisabled" runat="server">Disabled</a></li>
        <li><a id="searchDeleted" runat="server">Deleted</a></li>
    </ul>
    <asp:TextBox ID="phrase" runat="server" CssClass="search" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h2><asp:Localize ID="name" runat="server" /></h2>
    <div class="bulk"><admin:BulkButton ID="delete" runat="server" CssClass="delete" Text="<%$ LemoonResources:Delete %>" OnClick="delete_Click" /></div>
    <table class="list">
        <tr><th></th><th>Name</th><th>Username</th><th>E-mail</th><th></th></tr>
        <asp:Repeater ID="users" runat="server" OnItemDataBound="Users_ItemDataBound">
            <ItemTemplate>
                <tr>
                    <td><input type="checkbox" name="useritem" value="<%# Eval("ID") %>" /></td>
                    <td><a id="item" runat="server"></a></td>
                    <td><%# HttpUtility.HtmlEncode((string)Eval("Username")) %></td>
                    <td><%# HttpUtility.HtmlEncode((string)Eval("Email")) %></td>
                    <td>
                        <admin:BulkButton ID="changestate" runat="server" OnClick="changeState_Click" />
                        <admin:BulkButton ID="delete" runat="server" OnCommand="delete_Command" />
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
</asp:Content>
