// Lemoon admin: the content type and form designer (~/admin/manage/content/design.aspx).
// The palette (#palette li.fieldicon) adds fields to the stage (#stage) through api/content/GetFieldProperties;
// each field keeps its values in hidden inputs field_{index}_{name}; the property panel (#fieldproperties) edits
// them and runs the field's field_{index}_{property}_UpdateField($sender, $control) to update the preview.
// Save posts the designer's inputs to api/content/SaveContentType.
var _index = 1;

var LemoonDesigner = {
    current: null,

    Url: function (action) {
        return Lemoon.RootUrl() + 'admin/api/content/' + action;
    },

    Index: function (li) {
        return li.attr('id').substring('field_'.length);
    },

    Hidden: function (li, name) {
        return $('#field_' + LemoonDesigner.Index(li) + '_' + name);
    },

    // Shows or hides the required mark of the field being designed (the selected one, or the one being loaded).
    SetRequiredState: function (required) {
        var li = LemoonDesigner.current || $('#stage > li:last');
        li.children('span.required').text(required ? '*' : '');
    },

    // Adds a field of the palette item's type at the end of the stage.
    Add: function (item) {
        var index = _index++;
        $.post(LemoonDesigner.Url('GetFieldProperties'), { fieldTypeID: item.id, index: index }, function (field) {
            var li = $('<li></li>').attr('id', 'field_' + index).attr('alt', field.name).addClass(field.layoutCss || '');
            $('#stage').append(li);
            LemoonDesigner.current = li;
            li.html(field.designerHtml + '<div class="clearLabel"></div>');
            LemoonDesigner.Select(li);
        }, 'json');
    },

    Remove: function (li) {
        if (confirm($('input[name="lemoon.resources.ConfirmRemoveField"]').val())) {
            if (LemoonDesigner.current && LemoonDesigner.current[0] === li[0]) {
                LemoonDesigner.current = null;
                $('#fieldproperties').hide();
            }
            li.remove();
        }
    },

    // Copies a field under a new index and ID, with the values it has now.
    Duplicate: function (li) {
        var old = LemoonDesigner.Index(li), index = _index++;
        var oldName = LemoonDesigner.Hidden(li, 'id').val(), name = oldName + index;
        var values = {};
        li.find('input[name^="field_' + old + '_"]').each(function () { values[this.name.substring(('field_' + old).length)] = $(this).val(); });
        var html = li.html().split('field_' + old + '_').join('field_' + index + '_')
            .split('id="' + oldName + '_update"').join('id="' + name + '_update"')
            .split('name="fieldindex" value="' + old + '"').join('name="fieldindex" value="' + index + '"');
        var copy = $('<li></li>').attr('id', 'field_' + index).attr('alt', li.attr('alt')).attr('class', li.attr('class')).removeClass('selected');
        li.after(copy);
        LemoonDesigner.current = copy;
        copy.html(html);
        $.each(values, function (key, value) { $('#field_' + index + key).val(value); });
        $('#field_' + index + '_id').val(name);
        LemoonDesigner.Select(copy);
    },

    // Selects a field and fills the property panel with its values.
    Select: function (li) {
        LemoonDesigner.current = li;
        $('#stage > li').removeClass('selected');
        li.addClass('selected');
        var panel = $('#fieldproperties');

        var layout = $('#prop_layout').empty();
        $.each((LemoonDesigner.Hidden(li, 'layoutItems').val() || '').split(','), function (i, item) {
            if (item) {
                var parts = item.split(':');
                layout.append($('<option></option>').val(parts[0]).text(parts[1] || parts[0]));
            }
        });

        panel.find('[data-key]').each(function () {
            var value = LemoonDesigner.Hidden(li, $(this).data('key')).val() || '';
            if (this.type === 'checkbox') {
                this.checked = value !== '0';
            } else {
                $(this).val(value);
            }
        });

        var editors = $('#designproperties').empty();
        var json = $.evalJSON(LemoonDesigner.Hidden(li, 'json').val());
        $.each(json.properties, function (i, property) {
            editors.append(LemoonDesigner.Editor(li, property));
        });
        panel.show();
    },

    // The editor of one [DesignProperty] of the field: checkbox, textbox, select/selectmany (one option a line,
    // "Name=Value", a leading * marks the selected ones) or html (edited in the popup).
    Editor: function (li, property) {
        var hidden = LemoonDesigner.Hidden(li, property.Name);
        var value = hidden.val() || '';
        var row = $('<div class="field"></div>').append($('<label></label>').text(property.Name));
        var input;

        switch (property.Type) {
            case 'checkbox':
                input = $('<input type="checkbox" />').prop('checked', value === '1');
                input.change(function () { LemoonDesigner.Update(li, property.Name, this.checked ? '1' : '0'); });
                break;
            case 'select':
            case 'selectmany':
                var items = [];
                try { items = $.evalJSON(unescape(value)) || []; } catch (ex) { }
                input = $('<textarea rows="4"></textarea>').val($.map(items, function (item) {
                    return (item.Selected === '1' ? '*' : '') + item.Name + (item.Value !== item.Name ? '=' + item.Value : '');
                }).join('\n'));
                input.change(function () {
                    var options = $.map($(this).val().split('\n'), function (line) {
                        line = $.trim(line);
                        if (!line) return null;
                        var selected = line.charAt(0) === '*' ? '1' : '0';
                        if (selected === '1') line = line.substring(1);
                        var parts = line.split('=');
                        return { Name: parts[0], Value: parts.length > 1 ? parts.slice(1).join('=') : parts[0], Selected: selected };
                    });
                    LemoonDesigner.Update(li, property.Name, escape($.toJSON(options)));
                });
                break;
            case 'html':
                input = $('<a href="javascript:void(0);"></a>').text($('input[name="lemoon.resources.EditHtmlText"]').val());
                input.click(function () { LemoonDesigner.EditHtml(li, property.Name); return false; });
                break;
            default:
                input = $('<input type="text" />').val(value);
                input.change(function () { LemoonDesigner.Update(li, property.Name, $(this).val()); });
                break;
        }
        return row.append(input);
    },

    // Sets a value of the field and runs its update function on the preview.
    Update: function (li, name, value) {
        var hidden = LemoonDesigner.Hidden(li, name).val(value);
        var update = window['field_' + LemoonDesigner.Index(li) + '_' + name + '_UpdateField'];
        if (update) {
            update(hidden, li.find('.fieldcontrol'));
        }
    },

    // A value of the property panel changed.
    Change: function (input) {
        var li = LemoonDesigner.current;
        if (!li) return;
        var key = $(input).data('key');
        var hidden = LemoonDesigner.Hidden(li, key);
        var old = hidden.val();
        var value = input.type === 'checkbox' ? (input.checked ? '1' : '0') : $(input).val();
        hidden.val(value);

        switch (key) {
            case 'label': li.children('label.fieldlabel').text(value); break;
            case 'description': li.children('p.description').text(value); break;
            case 'layout': li.removeClass(old).addClass(value); break;
            case 'alignment': li.removeClass('form' + old).addClass(value ? 'form' + value : ''); break;
        }
    },

    html: null,

    EditHtml: function (li, name) {
        LemoonDesigner.html = { li: li, name: name };
        var value = decodeURI(LemoonDesigner.Hidden(li, name).val() || '');
        var id = $('input[name="lemoon.htmleditorid"]').val();
        if (window.tinyMCE && tinyMCE.get(id)) {
            tinyMCE.get(id).setContent(value);
        } else {
            $('#' + id).val(value);
        }
        $('.htmleditor').show();
    },

    SaveHtml: function () {
        var id = $('input[name="lemoon.htmleditorid"]').val();
        var value = (window.tinyMCE && tinyMCE.get(id)) ? tinyMCE.get(id).getContent() : $('#' + id).val();
        if (LemoonDesigner.html) {
            LemoonDesigner.Update(LemoonDesigner.html.li, LemoonDesigner.html.name, encodeURI(value));
        }
        $('.htmleditor').hide();
    },

    // Posts the settings and fields (in stage order) to api/content/SaveContentType.
    Save: function () {
        var data = $('#designer :input[name]').serializeArray();
        data.push({ name: 'setting_formtype', value: $('input[name="setting_formtype"]').val() });
        $.post(LemoonDesigner.Url('SaveContentType'), data, function (result) {
            if (result.status === 'ok') {
                window.location.href = $('#designer .buttons a:last').attr('href');
            } else {
                Lemoon.ShowMessage(result.message, 'alert', 0);
            }
        }, 'json');
    }
};

$(document).ready(function () {
    $('#palette').on('click', 'li.fieldicon', function () { LemoonDesigner.Add(this); });
    $('#stage').on('click', 'a.remove', function (e) { LemoonDesigner.Remove($(this).closest('#stage > li')); e.stopPropagation(); return false; })
        .on('click', 'a.duplicate', function (e) { LemoonDesigner.Duplicate($(this).closest('#stage > li')); e.stopPropagation(); return false; })
        .on('click', '> li', function () { LemoonDesigner.Select($(this)); });
    if ($.fn.sortable) {
        $('#stage').sortable();
    }
    $('#fieldproperties [data-key]').change(function () { LemoonDesigner.Change(this); });
    LemoonDesigner.current = null;
});
