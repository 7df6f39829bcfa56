<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin._Content._View.FormHolderView" %>
<lemoon:LabelField ID="body" runat="server" Label="Text" />
<lemoon:LabelField ID="selectedForm" runat="server" Label="Form" />
<lemoon:LabelField ID="sender" runat="server" Label="Sender" />
<lemoon:LabelField ID="recipient" runat="server" Label="Recipient" />
<lemoon:LabelField ID="subject" runat="server" Label="Subject" />
<lemoon:LabelField ID="redirectTo" runat="server" Label="Redirect to" />
<lemoon:LabelField ID="validationGroup" runat="server" Label="Validation group" />
<div class="filter">
    <asp:TextBox ID="phrase" runat="server" CssClass="search" />
    <a id="currentLanguage" runat="server">Current language</a>
    <a id="allLanguages" runat="server">All languages</a>
</div>
<table class="list">
    <tr id="thead" runat="server"></tr>
    <asp:Repeater ID="items" runat="server" OnItemDataBound="items_ItemDataBound">
        <ItemTemplate><tr id="tableRow" runat="server"></tr></ItemTemplate>
    </asp:Repeater>
    <tr>
        <td id="tfoot" runat="server">
            <admin:BulkButton ID="export" runat="server" CssClass="export" OnClick="export_Click" />
            <admin:BulkButton ID="removeAll" runat="server" CssClass="delete" OnClick="removeAll_Click" />
        </td>
    </tr>
</table>
<admin:PageNumbers ID="pagenumbers" runat="server" />
<admin:PageSizer ID="pagesizer" runat="server" />
