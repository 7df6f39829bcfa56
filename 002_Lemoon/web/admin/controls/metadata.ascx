<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.MetaData" %>
<table class="list metadata">
    <tr><th>Key</th><th>Type</th><th>Value</th></tr>
    <asp:Repeater ID="repeater" runat="server" OnItemDataBound="repeater_ItemDataBound">
        <ItemTemplate>
            <tr>
                <td><input type="text" name="mkeymetadata" value="<%# HttpUtility.HtmlAttributeEncode((string)Eval("Key")) %>" /></td>
                <td><select name="mtypmetadata"><asp:Literal ID="options" runat="server" /></select></td>
                <td><input type="text" name="mvalmetadata" value="<%# HttpUtility.HtmlAttributeEncode(Convert.ToString(Eval("Value"))) %>" /></td>
            </tr>
        </ItemTemplate>
    </asp:Repeater>
    <tr>
        <td><input type="text" name="mkeymetadata" value="" /></td>
        <td><select name="mtypmetadata"><option value="string">String</option><option value="int">Integer</option><option value="double">Double</option><option value="bool">Boolean</option></select></td>
        <td><input type="text" name="mvalmetadata" value="" /></td>
    </tr>
</table>
