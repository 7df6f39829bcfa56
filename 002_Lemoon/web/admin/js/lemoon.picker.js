// Lemoon admin: picker fields (content, folder, file, role, user). An open-picker icon opens the picker popup of its
// kind; the popup calls LemoonPicker.SetValue (single field: shown text and hidden value) or LemoonPicker.AddValue
// (multi field: an option of its list) on its opener, for the field whose picker was opened last.
var LemoonPicker = {
    field: null,

    // The popup of a kind, with the options the field's classes ask for.
    Url: function (field, kind) {
        var url = Lemoon.RootUrl() + 'admin/popups/';
        var args = [];
        if (kind === 'role' || kind === 'user') {
            url += kind + 'field.aspx';
            if (kind === 'role' && field.hasClass('system')) args.push('issystem=1');
        } else if (kind === 'file') {
            url += 'filefield.aspx';
        } else {
            url += 'contentfield.aspx';
            if (kind === 'folder') args.push('isfolder=1');
            if (kind === 'folder' && field.hasClass('site')) args.push('issite=1');
        }
        if (field.hasClass('multi')) args.push('ismulti=1');
        return url + (args.length ? '?' + args.join('&') : '');
    },

    Open: function (icon) {
        var field = $(icon).closest('.field.picker');
        var kind = $.grep(['content', 'folder', 'file', 'role', 'user'], function (k) { return $(icon).hasClass(k); })[0];
        LemoonPicker.field = field;
        // a window of its own for each level: a picker opened from a picker popup does not replace that popup
        window.open(LemoonPicker.Url(field, kind), window.name + 'picker', 'width=760,height=560,scrollbars=yes,resizable=yes');
    },

    // text: what the field shows, value: the key it posts (extra: a thumbnail, url or description the popup passes).
    SetValue: function (text, value, extra) {
        LemoonPicker.field.find('input[type=text]').val(text);
        LemoonPicker.field.find('input[type=hidden]').val(value);
    },

    AddValue: function (text, value, extra) {
        var list = LemoonPicker.field.find('select');
        if (list.find('option').filter(function () { return this.value === String(value); }).length === 0) {
            $('<option></option>').val(value).text(text).appendTo(list);
        }
    },

    // Search in a popup: the popup's address (without q) with the text typed.
    Search: function (url, text) {
        window.location.href = url + (url.indexOf('?') < 0 ? '?' : '&') + 'q=' + encodeURIComponent(text);
        return false;
    }
};

$(document).on('click', '.field.picker .open-picker', function () {
    LemoonPicker.Open(this);
});

$(document).on('click', '.field.picker .clear-picker', function () {
    var field = $(this).closest('.field.picker');
    field.find('input[type=text], input[type=hidden]').val('');
    field.find('select option').remove();
});

$(document).on('click', '.field.picker .arrow-up, .field.picker .arrow-down', function () {
    var options = $(this).closest('.field.picker').find('select option:selected');
    if ($(this).hasClass('arrow-up')) {
        options.first().prev().before(options);
    } else {
        options.last().next().after(options);
    }
});
