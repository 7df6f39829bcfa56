// Meta data editors (MetaData, CustomSettings controls): rows of key, type and value posted as the parallel fields
// mkey{name}, mtyp{name} and mval{name}. Add appends an empty row to the editor's table, Remove drops a row.
var LemoonMetaData = {
    Add: function (tableId, name) {
        var row = $('<tr></tr>');
        $('<td></td>').append($('<input type="text" class="text" />').attr('name', 'mkey' + name)).appendTo(row);
        var select = $('<select></select>').attr('name', 'mtyp' + name);
        $.each([['string', 'String'], ['int', 'Integer'], ['double', 'Double'], ['bool', 'Boolean']], function () {
            $('<option></option>').val(this[0]).text(this[1]).appendTo(select);
        });
        $('<td></td>').append(select).appendTo(row);
        $('<td></td>').append($('<input type="text" class="text" />').attr('name', 'mval' + name)).appendTo(row);
        $('<td><a href="javascript:void(0);" onclick="return LemoonMetaData.Remove(this);">' + LemoonResources.Remove + '</a></td>').appendTo(row);
        $('#' + tableId + ' tbody').append(row);
        return false;
    },

    Remove: function (element) {
        $(element).closest('tr').remove();
        return false;
    }
};
