<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Search.Default" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div class="filter">
        <a id="a" runat="server">All</a>
        <a id="p" runat="server">Pages</a>
        <a id="f" runat="server">Files</a>
        |
        <a id="l" runat="server">This site</a>
        <a id="g" runat="server">All sites</a>
        <asp:TextBox ID="s" runat="server" CssClass="search" />
    </div>
    <asp:Repeater ID="pages" runat="server" OnItemDataBound="Page_ItemDataBound">
        <HeaderTemplate>
            <table class="list">
                <tr><th colspan="4"><asp:Localize ID="more" runat="server" /></th></tr>
                <tr id="nohits" runat="server" visible="false"><td colspan="4">No hits</td></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr id="row" runat="server"></tr>
        </ItemTemplate>
        <FooterTemplate>
                <tr id="m" runat="server" visible="false"><td colspan="4"><a id="l" runat="server">More pages</a></td></tr>
            </table>
        </FooterTemplate>
    </asp:Repeater>
    <asp:Repeater ID="files" runat="server" OnItemDataBound="File_ItemDataBound">
        <HeaderTemplate>
            <table class="list">
                <tr><th colspan="4"><asp:Localize ID="more" runat="server" /></th></tr>
                <tr id="nohits" runat="server" visible="false"><td colspan="4">No hits</td></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr id="row" runat="server"></tr>
        </ItemTemplate>
        <FooterTemplate>
                <tr id="m" runat="server" visible="false"><td colspan="4"><a id="l" runat="server">More files</a></td></tr>
            </table>
        </FooterTemplate>
    </asp:Repeater>
    <admin:PageNumbers ID="pagenumbers" runat="server" />
    <admin:PageSizer ID="pagesizer" runat="server" />
</asp:Content>
