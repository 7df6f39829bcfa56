// Lemoon link: the link button opens the link page beside this script in a dialog; the page hands the attributes of
// the link to insert() of the dialog's params.
tinymce.PluginManager.add('lemoonlink', function (editor, url) {
    function open() {
        var a = editor.dom.getParent(editor.selection.getNode(), 'a[href]');
        var args = ['action=' + (a ? 'update' : 'insert')];
        if (a) {
            tinymce.each(['href', 'title', 'class', 'target'], function (name) {
                args.push(name + '=' + encodeURIComponent(editor.dom.getAttrib(a, name)));
            });
        }
        editor.windowManager.open({ title: 'Link', url: url + '/default.aspx?' + args.join('&'), width: 760, height: 520 }, {
            insert: function (attributes) {
                if (!a && editor.selection.isCollapsed()) {
                    editor.insertContent(editor.dom.createHTML('a', attributes, editor.dom.encode(attributes.title || attributes.href)));
                } else {
                    editor.execCommand('mceInsertLink', false, attributes);
                }
                editor.windowManager.close();
            }
        });
    }

    editor.addCommand('mceLemoonLink', open);
    editor.addButton('lemoonlink', { icon: 'link', tooltip: 'Insert/edit link', onclick: open, stateSelector: 'a[href]' });
});
