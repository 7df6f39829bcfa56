<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin._Content.Permissions" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script>
        // Called by the role and user pickers: adds a row for the role or user unless the list has one.
        function AddPermissionRow(id, type, name) {
            var key = type + ':' + id;
            if ($('#acl input[name=ace][value="' + key + '"]').length > 0) {
                return;
            }
            var row = $('<tr></tr>').append($('<td></td>').text(name).prepend($('<input type="hidden" name="ace" />').val(key)));
            $('#acl th[data-mask]').each(function () {
                var select = $('<select></select>').attr('name', key + ':' + $(this).attr('data-mask'));
                select.append($('<option value="0"></option>').text(LemoonResources.None));
                select.append($('<option value="1"></option>').text(LemoonResources.Allow));
                select.append($('<option value="2"></option>').text(LemoonResources.Deny));
                row.append($('<td></td>').append(select));
            });
            row.append($('<td><a href="#" class="remove"></a></td>').find('a').text(LemoonResources.Remove).end());
            $('#acl').append(row);
        }

        $(document).on('click', '#acl a.remove', function () {
            $(this).closest('tr').remove();
            return false;
        });
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <table id="acl" class="list">
        <tr>
            <th></th>
            <% foreach (var right in Rights) { %><th data-mask="<%= (int)right %>"><%= right %></th><% } %>
            <th></th>
        </tr>
        <% foreach (var ace in Entries) { %>
        <tr>
            <td><input type="hidden" name="ace" value="<%= Key(ace) %>" /><%= HttpUtility.HtmlEncode(Name(ace)) %></td>
            <% foreach (var right in Rights) { %>
            <td>
                <select name="<%= Key(ace) + ":" + (int)right %>">
                    <option value="0">None</option>
                    <option value="1"<%= State(ace, right) == 1 ? " selected" : "" %>>Allow</option>
                    <option value="2"<%= State(ace, right) == 2 ? " selected" : "" %>>Deny</option>
                </select>
            </td>
            <% } %>
            <td><a href="#" class="remove">Delete</a></td>
        </tr>
        <% } %>
    </table>
    <p>
        <a id="addRole" runat="server"></a>
        <a id="addUser" runat="server"></a>
    </p>
    <admin:RadioField ID="method" runat="server" Label="Apply to" />
    <div class="buttons">
        <admin:Button ID="save" runat="server" Text="Save" OnClick="save_Click" Default="true" />
        <admin:Anchor ID="cancel" runat="server" Text="Cancel" />
    </div>
</asp:Content>
