<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.Alias" %>
<div id="f" runat="server" class="field">
    <label>Aliases</label>
    <asp:Literal ID="e" runat="server" />
    <ul id="<%= ClientID %>_list" class="aliases">
    <asp:Repeater ID="aliasRpt" runat="server">
        <ItemTemplate>
        <li><input type="text" class="text" name="alias" value="<%# HttpUtility.HtmlAttributeEncode(Convert.ToString(Container.DataItem)) %>" /> <a href="javascript:void(0);" onclick="return LemoonAlias.Remove(this);">Remove</a></li>
        </ItemTemplate>
    </asp:Repeater>
    </ul>
    <a href="javascript:void(0);" onclick="return LemoonAlias.Add('<%= ClientID %>_list');">Add alias</a>
</div>
