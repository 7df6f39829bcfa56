<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Revisions" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Panel ID="p" runat="server">
        <table class="list">
            <tr><th>Revision</th><th>Date</th><th>Title</th><th>Author</th><th></th></tr>
            <tr>
                <td><a id="revision" runat="server"></a></td>
                <td id="created" runat="server"></td>
                <td id="title" runat="server"></td>
                <td id="author" runat="server"></td>
                <td></td>
            </tr>
            <asp:Repeater ID="revisions" runat="server" OnItemDataBound="Revisions_ItemDataBound">
                <ItemTemplate>
            <tr>
                <td><a id="revision" runat="server"></a></td>
                <td id="created" runat="server"></td>
                <td id="title" runat="server"></td>
                <td id="author" runat="server"></td>
                <td>
                    <admin:BulkButton ID="revert" runat="server" Text="Revert" CssClass="revert" OnCommand="Revert_Command" />
                    <admin:BulkButton ID="delete" runat="server" Text="Delete" CssClass="delete" OnCommand="Delete_Command" OnClientClick="return window.confirm('Delete this revision?');" />
                </td>
            </tr>
                </ItemTemplate>
            </asp:Repeater>
            <tr id="noitems" runat="server" visible="false"><td colspan="5">No earlier revisions</td></tr>
        </table>
        <div class="buttons">
            <admin:Anchor ID="cancel" runat="server" Text="Back" HRef="~/admin/content/default.aspx?id={id}" />
        </div>
    </admin:Panel>
    <admin:Panel ID="revisionPanel" runat="server" Visible="false">
        <asp:PlaceHolder ID="f" runat="server" />
        <div class="buttons">
            <admin:Anchor ID="back" runat="server" Text="Back to revisions" />
        </div>
    </admin:Panel>
</asp:Content>
