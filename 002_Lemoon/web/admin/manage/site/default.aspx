<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Site.Default" Title="sites | lemoon®" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script>
        // Makes the site the default one (answering every host name without a binding), then shows the list again.
        function SetDefaultSite(siteId) {
            $.post(Lemoon.RootUrl() + 'admin/api/content/SetDefaultSite', { siteID: siteId }, function (result) {
                if (result && result.Status === 'ok') {
                    window.location.reload();
                } else {
                    Lemoon.ShowMessage(result && result.Message ? result.Message : 'Error', 'alert', 0);
                }
            }, 'json');
        }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <table class="list">
        <tr><th>System name</th><th>Title</th><th>Language</th><th>Host names</th><th></th></tr>
        <asp:Repeater ID="repsites" runat="server" OnItemDataBound="sites_ItemDataBound">
            <ItemTemplate>
                <tr id="row" runat="server">
                    <td><asp:Literal ID="systemname" runat="server" /></td>
                    <td><asp:Literal ID="title" runat="server" /></td>
                    <td><asp:Literal ID="languagecode" runat="server" /></td>
                    <td><asp:Literal ID="bindings" runat="server" /></td>
                    <td><asp:Literal ID="setasdefault" runat="server" /> <asp:Literal ID="addlanguage" runat="server" /> <asp:Literal ID="edit" runat="server" /></td>
                </tr>
                <asp:Repeater ID="languages" runat="server" OnItemDataBound="languages_ItemDataBound">
                    <ItemTemplate>
                        <tr id="row" runat="server">
                            <td></td>
                            <td><asp:Literal ID="title" runat="server" /></td>
                            <td><%# Eval("LanguageCode") %></td>
                            <td><asp:Literal ID="bindings" runat="server" /></td>
                            <td><asp:Literal ID="edit" runat="server" /></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
