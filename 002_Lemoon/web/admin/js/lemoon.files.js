// Lemoon admin, file lists: the checked files (checkboxes "fileitem") enable the bulk links. "Move" opens the move
// page (hidden field moveurl) with the checked ids as "bulk"; "Trash" moves them to the recycle bin through the API.
var LemoonFiles = {
    selected: function () {
        return $('input[name=fileitem]:checked').map(function () { return this.value; }).get().join(',');
    },

    update: function () {
        var ids = LemoonFiles.selected();
        var move = $('.bulk a:has(.move)'), trash = $('.bulk a:has(.delete)');
        if (ids) {
            move.removeAttr('disabled').attr('href', $('#moveurl').val() + '&bulk=' + ids);
            trash.removeAttr('disabled');
        } else {
            move.attr('disabled', 'disabled').removeAttr('href');
            trash.attr('disabled', 'disabled');
        }
    },

    trashSelected: function (button) {
        var ids = LemoonFiles.selected();
        if (ids && window.confirm($(button).attr('data-confirm') || 'Move the selected files to the recycle bin?')) {
            $.post(Lemoon.RootUrl() + 'admin/api/content/delete', { contentID: 0, bulk: ids }, function () {
                window.location.reload();
            }, 'json');
        }
        return false;
    }
};

$(document).ready(function () {
    $(document).on('change', 'input[name=fileitem]', LemoonFiles.update);
    $(document).on('change', 'input.selectall', function () {
        $('input[name=fileitem]').prop('checked', this.checked);
        LemoonFiles.update();
    });
    LemoonFiles.update();
});
