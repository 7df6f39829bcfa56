// Lemoon image: the image button opens the image page beside this script in a dialog; the page hands the attributes
// of the image to insert() of the dialog's params.
tinymce.PluginManager.add('lemoonimage', function (editor, url) {
    function open() {
        var img = editor.selection.getNode();
        img = (img && img.nodeName === 'IMG') ? img : null;
        var args = ['action=' + (img ? 'update' : 'insert')];
        if (img) {
            tinymce.each(['src', 'alt', 'class', 'width', 'height'], function (name) {
                args.push(name + '=' + encodeURIComponent(editor.dom.getAttrib(img, name)));
            });
        }
        editor.windowManager.open({ title: 'Image', url: url + '/default.aspx?' + args.join('&'), width: 760, height: 560 }, {
            insert: function (attributes) {
                if (img) {
                    editor.dom.setAttribs(img, attributes);
                } else {
                    editor.insertContent(editor.dom.createHTML('img', attributes));
                }
                editor.windowManager.close();
            }
        });
    }

    editor.addCommand('mceLemoonImage', open);
    editor.addButton('lemoonimage', { icon: 'image', tooltip: 'Insert/edit image', onclick: open, stateSelector: 'img' });
});
