// Lemoon admin dashboard: widgets in three sortable columns; add, remove, settings and layout through admin/api/widget.
var LemoonDashboard = {
    post: function (url, data, done) {
        $.post(Lemoon.RootUrl() + 'admin/api/' + url, data, done, 'json');
    },

    // The widget's settings, published by the page in the widget head's hidden field (JSON).
    settings: function (id) {
        var value = $('#' + id + ' .widget-head input').val();
        return value ? new Function('return ' + value)() : [];
    },

    setting: function (id, name, fallback) {
        var found = $.grep(LemoonDashboard.settings(id), function (x) { return x.Name === name; });
        return found.length > 0 && found[0].Default !== '' ? found[0].Default : fallback;
    },

    addWidget: function (name) {
        LemoonDashboard.post('widget/insert', { name: name, shared: $('#sharedTab').val() === 'True' }, function () {
            window.location.reload();
        });
    },

    remove: function (id) {
        if (window.confirm($('#ConfirmRemoveWidget').val())) {
            LemoonDashboard.post('widget/remove', { id: id }, function () { $('#' + id).remove(); });
        }
    },

    // Shows a form of the widget's settings; saving posts them in the query string, as SaveSettings reads them.
    edit: function (id) {
        var content = $('#' + id + ' .widget-content');
        if (content.find('.settings').length > 0) {
            content.find('.settings').remove();
            return;
        }
        var form = $('<div class="settings"></div>').prependTo(content);
        $.each(LemoonDashboard.settings(id), function (i, s) {
            if (s.DataType === 'hidden') {
                return;
            }
            var field = $('<div class="field"><label></label></div>').appendTo(form);
            field.find('label').text(s.DisplayName || s.Name);
            var input;
            if (s.DataType === 'enum') {
                input = $('<select></select>');
                $.each(s.EnumValues, function (j, e) { $('<option></option>').val(e.Key).text(e.Value).appendTo(input); });
            } else if (s.DataType === 'bool') {
                input = $('<input type="checkbox" />').prop('checked', String(s.Default).toLowerCase() === 'true');
            } else {
                input = $('<input />').attr('type', s.DataType === 'password' ? 'password' : 'text');
            }
            if (s.DataType !== 'bool' && s.DataType !== 'password') {
                input.val(s.Default);
            }
            input.attr('name', s.Name).appendTo(field);
        });
        $('<a class="button" href="javascript:void(0);"></a>').text(LemoonResources.Save).appendTo(form).click(function () {
            var values = { id: id }, missing = false;
            form.find(':input').each(function () {
                values[this.name] = this.type === 'checkbox' ? this.checked : $(this).val();
            });
            $.each(LemoonDashboard.settings(id), function (i, s) {
                if (s.Required && !values[s.Name] && s.DataType !== 'bool') {
                    missing = true;
                }
            });
            if (missing) {
                Lemoon.ShowMessage($('#ValidatorRequired').val(), 'alert', 5000);
                return;
            }
            LemoonDashboard.post('widget/savesettings?' + $.param(values), {}, function () { window.location.reload(); });
        });
    },

    // Posts the columns' order as "id:column:row;".
    saveLayout: function () {
        var layout = '';
        $('#dashboard ul.column').each(function (column) {
            $(this).children('li.widget').each(function (row) { layout += this.id + ':' + column + ':' + row + ';'; });
        });
        LemoonDashboard.post('widget/savelayout', { layout: layout });
    },

    // Fills the widget's list from a paged admin API action: render(item) gives an item's HTML.
    list: function (id, action, render) {
        var list = $('#list' + id);
        LemoonDashboard.post(action, { PageIndex: 0, PageSize: LemoonDashboard.setting(id, 'size', 5) }, function (result) {
            list.empty();
            if (!result.Data) {
                $('<li class="empty"></li>').text(result.Message || '').appendTo(list);
                return;
            }
            $.each(result.Data, function (i, item) { $('<li></li>').html(render(item)).appendTo(list); });
        });
    },

    link: function (url, text) {
        return $('<a></a>').attr('href', url).text(text).prop('outerHTML');
    }
};

$(function () {
    $('#dashboard li.widget').each(function () {
        var id = this.id, head = $(this).children('.widget-head');
        $('<a class="remove" href="javascript:void(0);">x</a>').appendTo(head).click(function () { LemoonDashboard.remove(id); });
        if (LemoonDashboard.settings(id).length > 0) {
            $('<a class="edit" href="javascript:void(0);">...</a>').appendTo(head).click(function () { LemoonDashboard.edit(id); });
        }
    });
    $('#dashboard ul.column').sortable({ connectWith: '#dashboard ul.column', handle: '.widget-head', update: function (e, ui) {
        if (this === ui.item.parent()[0]) {
            LemoonDashboard.saveLayout();
        }
    } });
});
