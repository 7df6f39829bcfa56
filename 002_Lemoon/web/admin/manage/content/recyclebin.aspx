<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Content.RecycleBin" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="filter">
        <a id="searchAllTypes" runat="server">All</a>
        <a id="searchContent" runat="server">Pages</a>
        <a id="searchFiles" runat="server">Files</a>
        |
        <a id="searchAllSites" runat="server">All sites</a>
        <a id="searchCurrentSite" runat="server">This site</a>
        <asp:TextBox ID="phrase" runat="server" CssClass="search" />
    </div>
    <h2><asp:Localize ID="name" runat="server" /></h2>
    <div class="bulk">
        <admin:BulkButton ID="restore" runat="server" Text="Restore" CssClass="restore" OnClick="restore_Click" />
        <admin:BulkButton ID="delete" runat="server" Text="Delete" CssClass="delete" OnClick="delete_Click" />
    </div>
    <asp:Repeater ID="content" runat="server" OnItemDataBound="content_ItemDataBound">
        <HeaderTemplate>
            <table class="list">
                <tr><th></th><th>Name</th><th>Deleted</th><th>Deleted by</th><th></th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr>
                    <td><input type="checkbox" name="item" value="<%# Eval("ID") %>" /></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("Title")) %></td>
                    <td id="deleteddate" runat="server"></td>
                    <td id="deletedby" runat="server"></td>
                    <td>
                        <admin:BulkButton ID="restore" runat="server" Text="Restore" CssClass="restore" OnClick="restoreItem_Click" />
                        <admin:BulkButton ID="delete" runat="server" Text="Delete" CssClass="delete" OnClick="deleteItem_Click" />
                    </td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
    <div class="buttons">
        <admin:Button ID="empty" runat="server" Text="Empty recycle bin" OnClick="empty_Click" />
        <admin:Anchor ID="cancel" runat="server" Text="Cancel" HRef="~/admin/manage/default.aspx" />
    </div>
</asp:Content>
