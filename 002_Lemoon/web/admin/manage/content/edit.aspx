<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Content.Edit" %>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <admin:Fieldset ID="properties" runat="server">
        <lemoon:LabelField ID="name" runat="server" Label="Name" />
        <lemoon:LabelField ID="description" runat="server" Label="Description" />
        <lemoon:SelectField ID="template" runat="server" Label="Template" />
        <admin:RadioField ID="commenting" runat="server" Label="Commenting" />
        <lemoon:RadioButtonsField ID="category" runat="server" Label="Allowed children" />
        <div id="allowedChildrenContainer" runat="server" class="field">
            <div id="allowedChildren" runat="server"></div>
        </div>
        <lemoon:BooleanField ID="displayinmenu" runat="server" Label="Display in menu" />
        <lemoon:BooleanField ID="displayintree" runat="server" Label="Display in tree" />
        <lemoon:BooleanField ID="displayinsitemap" runat="server" Label="Display in sitemap" />
        <lemoon:BooleanField ID="indexed" runat="server" Label="Searchable" />
        <lemoon:BooleanField ID="tagging" runat="server" Label="Tagging" />
        <lemoon:BooleanField ID="enabled" runat="server" Label="Enabled" />
        <div class="buttons">
            <admin:Button ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClick="Save_Click" Default="true" />
            <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/content/default.aspx" />
        </div>
    </admin:Fieldset>
    <admin:Fieldset ID="definition" runat="server">
        <table class="list">
            <tr><th>Name</th><th>Label</th><th>Type</th><th>Template</th><th>Required</th></tr>
            <asp:Repeater ID="def" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><%# Eval("Name") %></td>
                        <td><%# Eval("DisplayName") %></td>
                        <td><%# Eval("PropertyType.Name") %></td>
                        <td><%# Eval("Template") %></td>
                        <td><%# (bool)Eval("IsRequired") ? "*" : "" %></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
    </admin:Fieldset>
    <admin:Fieldset ID="codeField" runat="server">
        <pre class="code"><asp:Literal ID="code" runat="server" /></pre>
    </admin:Fieldset>
</asp:Content>
