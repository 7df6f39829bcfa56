// Lemoon admin, file upload: posts the chosen files one by one to the upload API (hidden field uploadurl) with the
// description, "checked" = 1 to unpack zip files, and the sign-in token; then goes back to the folder.
var isWindowsAuthentication = false;

var LemoonUpload = {
    start: function () {
        var input = $('.uploader input[type=file]')[0];
        var files = input ? input.files : [];
        if (!files || files.length === 0) {
            Lemoon.ShowMessage($('#nofileselected').val(), 'alert', 5000);
            return false;
        }
        var url = $('#uploadurl').val();
        var destination = $('.field.picker input[type=hidden]').val();
        if (destination) {
            // "id/languageid" of the picked folder, or "/languageid" for a site root
            var parts = destination.split('/');
            url += (url.indexOf('?') < 0 ? '?' : '&') + 'languageID=' + parts[1] + '&parentID=' + (parts[0] || 0);
        }
        var back = $('.buttons a.link').attr('href');
        var i = 0;
        var next = function () {
            if (i >= files.length) {
                window.location.href = back;
                return;
            }
            var data = new FormData();
            data.append('file', files[i]);
            data.append('description', $('.uploader').closest('fieldset').find('input[type=text]').last().val() || '');
            data.append('checked', $('.uploader').closest('fieldset').find('input[type=checkbox]').is(':checked') ? '1' : '0');
            data.append('AuthenticationToken', $('#authenticationtoken').val());
            i++;
            $.ajax({ url: url, type: 'POST', data: data, processData: false, contentType: false, success: next,
                error: function () { Lemoon.ShowMessage('Upload of ' + files[i - 1].name + ' failed.', 'alert', 0); } });
        };
        next();
        return false;
    }
};

$(document).ready(function () {
    $('.uploader input[type=file]').attr('multiple', 'multiple');
});
