<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Sort" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="fieldset" runat="server" Title="Sort">
        <lemoon:SelectField ID="sortcolumn" runat="server" Label="Sort by" />
        <lemoon:SelectField ID="sortdirection" runat="server" Label="Direction" />
        <div id="manualsort" runat="server" class="field">
            <label>Order (drag to sort)</label>
            <ul id="sortable" class="sortable">
            <asp:Repeater ID="pages" runat="server">
                <ItemTemplate>
                <li><input type="hidden" name="content" value="<%# Eval("ID") %>" /><span class="icon-12 <%# Eval("ContentType.Icon") %>"></span> <%# HttpUtility.HtmlEncode(((Sysazo.Core.Model.Content)Container.DataItem).MenuTitle()) %></li>
                </ItemTemplate>
            </asp:Repeater>
            </ul>
        </div>
    </admin:Fieldset>
    <admin:Buttons runat="server">
        <admin:Button ID="save" runat="server" Text="Save" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="Cancel" />
    </admin:Buttons>
    <script>
        $('#sortable').sortable();
        $('#<%= sortcolumn.ClientID %>_f').change(function () { $('#<%= manualsort.ClientID %>').toggle($(this).val() == 'Weight'); });
    </script>
</asp:Content>
