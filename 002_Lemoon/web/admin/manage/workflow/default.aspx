<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Workflow.Default" %>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <a class="button" href="<%= ResolveUrl("~/admin/manage/workflow/edit.aspx") %>"><span><%= Sysazo.Lemoon.Properties.Resources.CreateWorkflow %></span></a>
    <admin:BulkButton ID="delete" runat="server" CssClass="delete" Text="<%$ LemoonResources:Delete %>" OnClick="delete_Click" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <table class="list">
        <tr><th></th><th>Name</th><th>Reviewers</th><th></th></tr>
        <asp:Repeater ID="workflows" runat="server" OnItemDataBound="workflows_ItemDataBound">
            <ItemTemplate>
                <tr>
                    <td><input type="checkbox" class="checkbox" name="wfitem" value="<%# Eval("ID") %>" /></td>
                    <td><%# Server.HtmlEncode((string)Eval("Name")) %></td>
                    <td><asp:Literal ID="groups" runat="server" /></td>
                    <td class="actions">
                        <a id="edit" runat="server" title="Edit"><span class="icon-12 edit"></span></a>
                        <admin:BulkButton ID="delete" runat="server" CssClass="delete" CommandArgument='<%# Eval("ID") %>' OnCommand="delete_Command" />
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        <tr id="dnoitems" runat="server" visible="false"><td colspan="4">There are no workflows.</td></tr>
    </table>
</asp:Content>
