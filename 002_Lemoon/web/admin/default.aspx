<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Default" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.dashboard.js") %>"></script>
    <asp:Literal ID="style" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="submenu" runat="server">
    <admin:Menu ID="menu" runat="server" CssClass="addwidget" />
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div id="dashboard">
        <ul id="column0" class="column"><asp:PlaceHolder ID="col0" runat="server" /></ul>
        <ul id="column1" class="column"><asp:PlaceHolder ID="col1" runat="server" /></ul>
        <ul id="column2" class="column"><asp:PlaceHolder ID="col2" runat="server" /></ul>
        <div class="clear"></div>
    </div>
</asp:Content>
