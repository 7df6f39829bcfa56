<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.controls.CustomSettings" %>
<table class="list metadata">
    <tr><th><asp:Localize ID="Localize1" runat="server" Text="Key" /></th><th>Type</th><th><asp:Localize ID="Localize5" runat="server" Text="Value" /></th></tr>
    <asp:Repeater ID="repeater" runat="server" OnItemDataBound="repeater_ItemDataBound">
        <ItemTemplate>
            <tr>
                <td><input type="text" name="mkeycustomsettings" value="<%# HttpUtility.HtmlAttributeEncode((string)Eval("Key")) %>" /></td>
                <td><select name="mtypcustomsettings"><asp:Literal ID="options" runat="server" /></select></td>
                <td><input type="text" name="mvalcustomsettings" value="<%# HttpUtility.HtmlAttributeEncode(Convert.ToString(((Sysazo.Core.Model.PersistedValue)Eval("Value")).Value)) %>" /></td>
            </tr>
        </ItemTemplate>
    </asp:Repeater>
    <tr>
        <td><input type="text" name="mkeycustomsettings" value="" /></td>
        <td><select name="mtypcustomsettings"><option value="string">String</option><option value="int">Integer</option><option value="double">Double</option><option value="bool">Boolean</option></select></td>
        <td><input type="text" name="mvalcustomsettings" value="" /></td>
    </tr>
</table>
