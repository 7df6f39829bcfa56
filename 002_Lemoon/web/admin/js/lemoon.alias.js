// Alias editors (Alias control, site edit): a list of text boxes posted as the repeated field "alias".
var LemoonAlias = {
    Add: function (listId) {
        var li = $('<li></li>');
        $('<input type="text" class="text" name="alias" />').appendTo(li);
        $(' <a href="javascript:void(0);" onclick="return LemoonAlias.Remove(this);">' + LemoonResources.Remove + '</a>').appendTo(li);
        $('#' + listId).append(li);
        li.find('input').focus();
        return false;
    },

    Remove: function (element) {
        $(element).closest('li').remove();
        return false;
    }
};
