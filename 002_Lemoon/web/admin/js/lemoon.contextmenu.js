// Context menus of the admin trees: a right click on an item of a tree asks the admin API for the item's menu
// (content/GetMenu, or file/GetMenu for type "file") and shows it in div#contextmenu at the pointer.
var LemoonContextMenu = {
    init: function (type) {
        $(document).on('contextmenu', '.tree a[data-id]', function (e) {
            var a = $(this);
            var isSite = a.hasClass('site');
            var id = a.attr('data-id');
            var languageID = isSite ? id : (typeof LemoonProperties !== 'undefined' ? LemoonProperties.LanguageID : 0);
            var url = Lemoon.RootUrl() + 'admin/api/' + (type === 'file' ? 'file' : 'content') + '/GetMenu';
            // the id goes in the query string: the request's current content is read from there
            $.post(url + '?' + $.param({ id: id, languageID: languageID, isSite: isSite, menuType: type }), {}, function (items) {
                LemoonContextMenu.show(items, e.pageX, e.pageY);
            }, 'json');
            return false;
        });
        $(document).on('click', function () { $('#contextmenu').hide(); });
    },

    show: function (items, x, y) {
        var menu = $('#contextmenu');
        var ul = menu.find('ul').empty();
        $.each(items, function () {
            if (this.Visible === false) {
                return;
            }
            var a = $('<a></a>').text(this.Text);
            if (this.Enabled === false) {
                a.addClass('disabled');
            } else {
                a.attr('href', this.HRef || 'javascript:void(0);');
                if (this.OnClick) {
                    a.attr('onclick', this.OnClick);
                }
            }
            $('<li></li>').attr('id', this.ID || null).append(a).appendTo(ul);
        });
        menu.css({ position: 'absolute', left: x, top: y }).show();
    }
};

// File lists: a right click on a file asks file/GetMenuFile for its menu (edit, delete, move, permissions, revisions).
$(document).on('contextmenu', '.files [data-id]', function (e) {
    var languageID = typeof LemoonProperties !== 'undefined' ? LemoonProperties.LanguageID : 0;
    $.post(Lemoon.RootUrl() + 'admin/api/file/GetMenuFile?' + $.param({ id: $(this).attr('data-id'), languageID: languageID }), {}, function (items) {
        LemoonContextMenu.show(items, e.pageX, e.pageY);
    }, 'json');
    return false;
});
