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
