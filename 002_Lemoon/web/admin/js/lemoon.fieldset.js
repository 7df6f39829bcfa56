// Lemoon admin: tabs of fieldsets. ShowTab shows the fieldset tabId, hides its sibling tabs and marks the clicked tab.
var LemoonFieldset = {
    ShowTab: function (tabId, element) {
        var tab = $('#' + tabId);
        tab.siblings('fieldset.tab').hide();
        tab.show();
        if (element) {
            $(element).closest('li').addClass('selected').siblings().removeClass('selected');
        }
        return false;
    }
};
