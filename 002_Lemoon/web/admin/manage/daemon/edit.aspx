<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Daemon.Edit" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script>
        // Shows the save buttons on the properties and settings tabs, hides them on the queue tab.
        function setButtonState(visible) {
            $('#daemonbuttons').toggle(visible);
        }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="properties" runat="server">
        <lemoon:LabelField ID="name" runat="server" Label="Name" />
        <lemoon:LabelField ID="description" runat="server" Label="Description" />
        <lemoon:BooleanField ID="enabled" runat="server" Label="Enabled" />
        <asp:PlaceHolder ID="labelControls" runat="server" />
    </admin:Fieldset>
    <admin:Fieldset ID="settings" runat="server" Visible="false" Enabled="false">
        <asp:PlaceHolder ID="editControls" runat="server" />
    </admin:Fieldset>
    <admin:Fieldset ID="queue" runat="server" Visible="false">
        <div class="filter">
            <a id="all" runat="server" class="selected">All</a>
            <a id="pending" runat="server">Pending</a>
            <a id="working" runat="server">Working</a>
            <a id="finished" runat="server">Finished</a>
        </div>
        <% if (Jobs != null) { %>
        <table class="list">
            <tr><th></th><th>ID</th><th>Created</th><th>Started</th><th>Finished</th><th>Status</th><th>Errors</th><th>Message</th><th></th></tr>
            <% foreach (var item in Jobs) { %>
            <tr>
                <td><input type="checkbox" class="checkbox" name="jobitem" value="<%= item.ID %>" /></td>
                <td><%= item.ID %></td>
                <td><%= item.Created %></td>
                <td><%= item.Started %></td>
                <td><%= item.Finished %></td>
                <td><%= item.Status %></td>
                <td><%= item.Errors %></td>
                <td><%= Server.HtmlEncode(item.Message) %></td>
                <td class="actions">
                    <a href="<%= GetResetLink(item) %>" title="Reset" class="icon-12 reset"></a>
                    <a href="<%= GetRemoveLink(item) %>" title="<%= Sysazo.Lemoon.Properties.Resources.Delete %>" class="icon-12 delete"></a>
                </td>
            </tr>
            <% } %>
        </table>
        <a href="<%= GetRemoveSelectedLink() %>">Remove selected</a>
        <% } %>
        <admin:PageNumbers ID="pagenumbers" runat="server" />
        <admin:PageSizer ID="pagesizer" runat="server" />
    </admin:Fieldset>
    <div id="daemonbuttons" class="buttons">
        <admin:Button runat="server" Text="<%$ LemoonResources:Save %>" OnClick="Save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/daemon/default.aspx" />
    </div>
</asp:Content>
