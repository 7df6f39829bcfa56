// Lazy loading for jquery.treeview as the admin's TreeView control uses it: settings.url holds "{0}" for the id of the
// item to open; the admin API answers with that item (TreeViewItem) and its Children, drawn as the control draws them.
;(function ($) {
    function node(item) {
        var li = $('<li></li>');
        if (item.IsOpen) {
            li.addClass('open');
        } else if (item.HasChildren) {
            li.addClass('hasChildren');
        }
        var a = $('<a></a>').attr('href', (item.Link || '').replace('{id}', item.ID)).attr('data-id', item.ID).appendTo(li);
        if (item.Message) {
            a.attr('title', item.Message);
        }
        a.addClass((item.CssClass || '') + (item.IsSelected ? ' selected' : ''));
        $('<span></span>').addClass('icon-12 ' + (item.Icon || '')).appendTo(a);
        $('<span class="title"></span>').text(item.Title).appendTo(a);
        if (item.IsOpen || item.HasChildren) {
            var ul = $('<ul></ul>').appendTo(li);
            $.each(item.Children || [], function () { ul.append(node(this)); });
        }
        return li;
    }

    var proxied = $.fn.treeview;
    $.fn.treeview = function (settings) {
        if (!settings || !settings.url) {
            return proxied.apply(this, arguments);
        }
        var container = this;
        var userToggle = settings.toggle;
        return proxied.call(this, $.extend({}, settings, {
            collapsed: true,
            toggle: function () {
                var li = $(this);
                if (li.hasClass('hasChildren')) {
                    var ul = li.removeClass('hasChildren').find('>ul');
                    $.post(settings.url.replace('{0}', li.find('>a').attr('data-id')), {}, function (item) {
                        ul.empty();
                        $.each(item.Children || [], function () { ul.append(node(this)); });
                        container.treeview({ add: ul });
                    }, 'json');
                }
                if (userToggle) {
                    userToggle.apply(this, arguments);
                }
            }
        }));
    };
})(jQuery);
