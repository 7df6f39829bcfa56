// Lemoon admin: messages, root url, content deletion and the leave-page confirmation.
var Lemoon = {
    // Shows a message of the given type ("info", "alert") at the top of the page; delay > 0 hides it after delay ms.
    ShowMessage: function (message, type, delay) {
        var box = $('<div class="message"></div>').addClass(type || 'info').html(message);
        var close = (typeof LemoonResources !== 'undefined') ? LemoonResources.CloseMessage : 'Close';
        $('<span class="close"></span>').text(close).prependTo(box).click(function () { box.remove(); });
        var holder = $('#message');
        if (holder.length === 0) {
            holder = $('<div id="message"></div>').prependTo(document.body);
        }
        holder.empty().append(box);
        if (delay > 0) {
            setTimeout(function () { box.fadeOut(400, function () { box.remove(); }); }, delay);
        }
    },

    // The application root ("/" or "/app/"), published by the page as hidden field lemoon.rooturl.
    RootUrl: function () {
        var field = document.getElementById('lemoon.rooturl');
        return field ? field.value : '/';
    }
};

// Deletes a content item through the admin API, then goes to returnUrl.
function deleteContent(id, returnUrl) {
    $.post(Lemoon.RootUrl() + 'admin/api/content/delete', { contentID: id }, function (result) {
        if (result && result.Status === 'ok') {
            window.location.href = returnUrl;
        } else {
            Lemoon.ShowMessage(result && result.Message ? result.Message : 'Error', 'alert', 0);
        }
    }, 'json');
}

Lemoon.DeleteContent = deleteContent;

// Asks before leaving a page with unsaved changes (text from hidden field ConfirmLeavePagePhrase).
var LemoonForm = {
    needConfirm: false,
    cancelConfirm: false,
    setNeedConfirm: function (value) { LemoonForm.needConfirm = value; },
    setCancelConfirm: function (value) { LemoonForm.cancelConfirm = value; }
};

window.onbeforeunload = function () {
    if (LemoonForm.needConfirm && !LemoonForm.cancelConfirm) {
        var field = document.getElementById('ConfirmLeavePagePhrase');
        return field ? field.value : '';
    }
};

// Cut, copy and paste of content (or files, on the file pages) through the admin API's clipboard in the session.
var LemoonClipboard = {
    area: function () { return window.location.pathname.toLowerCase().indexOf('/admin/file/') >= 0 ? 'file' : 'site'; },

    set: function (id, isCopy) {
        $.post(Lemoon.RootUrl() + 'admin/api/content/setclipboard', { languageID: LemoonProperties.LanguageID, contentID: id, area: LemoonClipboard.area(), isCopy: isCopy }, function (result) {
            Lemoon.ShowMessage(result.Message, result.Status === 'ok' ? 'info' : 'alert', 5000);
        }, 'json');
    },

    cut: function (id) { LemoonClipboard.set(id, false); },

    copy: function (id) { LemoonClipboard.set(id, true); },

    // Pastes under id (0: the site's root); a copy of an item with children asks whether to copy them too.
    paste: function (id) {
        $.post(Lemoon.RootUrl() + 'admin/api/content/getclipboardstatus', {}, function (item) {
            if (!item || !window.confirm(item.IsCopy ? LemoonResources.ConfirmCopyPage : LemoonResources.ConfirmMovePage)) {
                return;
            }
            var recursive = item.IsCopy && item.HasChildren && window.confirm(LemoonResources.ConfirmCopySubpages);
            $.post(Lemoon.RootUrl() + 'admin/api/content/processclipboard', { languageID: LemoonProperties.LanguageID, contentID: id, recursive: recursive }, function (result) {
                if (result.Status === 'ok') {
                    window.location.href = result.Message;
                } else {
                    Lemoon.ShowMessage(result.Message || 'Error', 'alert', 0);
                }
            }, 'json');
        }, 'json');
    }
};

// The bulk buttons act on the checked items (checkboxes "item", "useritem", "roleitem", ...): enabled while one is checked.
$(document).on('change', 'input[type=checkbox][name$=item]', function () {
    if ($('input[name=' + this.name + ']:checked').length > 0) {
        $('.bulk a').removeAttr('disabled');
    } else {
        $('.bulk a').attr('disabled', 'disabled');
    }
});
