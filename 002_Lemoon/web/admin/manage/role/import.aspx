<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Role.Import" Title="import roles | lemoon®" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server">
        <asp:TextBox ID="phrase" runat="server" CssClass="search" />
        <div class="bulk"><admin:BulkButton ID="import" runat="server" CssClass="add" Text="Import" OnClick="Import_Click" /></div>
        <table class="list">
            <tr><th></th><th>Name</th><th>Description</th></tr>
            <tr id="noresult" runat="server" visible="false"><td colspan="3"><asp:Literal ID="noresulttext" runat="server" /></td></tr>
            <asp:Repeater ID="users" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><input type="checkbox" name="roleitem" value="<%# Eval("Guid") %>" /></td>
                        <td><%# HttpUtility.HtmlEncode((string)Eval("Name")) %></td>
                        <td><%# HttpUtility.HtmlEncode((string)Eval("Description")) %></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
        <admin:PageNumbers ID="pagenumbers" runat="server" />
        <admin:PageSizer ID="pagesizer" runat="server" />
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/role/default.aspx" />
    </admin:Buttons>
</asp:Content>
