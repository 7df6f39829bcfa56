// Admin popups (the Popup control): ToggleDialog shows or hides the popup element as a modal dialog.
var LemoonPopup = {
    ToggleDialog: function (element, show) {
        if (show) {
            $(element).modal();
        } else {
            $.modal.close();
        }
        return false;
    }
};
