<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Site.List" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="filter"><asp:TextBox ID="f" runat="server" CssClass="text search" /></div>
    <table class="list">
        <thead><tr><th>Site</th><th></th></tr></thead>
        <tbody>
        <asp:Repeater ID="sites" runat="server" OnItemDataBound="Sites_ItemDataBound">
            <ItemTemplate>
            <tr><td><span class="icon-12 site"></span> <a id="link" runat="server"></a></td><td><a id="edit" runat="server"><span class="icon-12 edit"></span></a></td></tr>
            </ItemTemplate>
        </asp:Repeater>
        <tr id="nohits" runat="server" visible="false"><td colspan="2">No sites found</td></tr>
        </tbody>
    </table>
</asp:Content>
