// Lemoon password strength: $(input).passwordStrength({ targetDiv, classes }) rates the password as it is typed
// (length, mixed case, digits, other characters) and sets the rating's class on the target's list.
(function ($) {
    $.fn.passwordStrength = function (options) {
        var target = $(options.targetDiv).find('ul');
        return this.keyup(function () {
            var value = $(this).val(), score = 0;
            if (value.length >= 8) { score++; }
            if (/[a-z]/.test(value) && /[A-Z]/.test(value)) { score++; }
            if (/\d/.test(value)) { score++; }
            if (/[^a-zA-Z\d]/.test(value)) { score++; }
            var rating = score <= 1 ? 0 : (score <= 2 ? 1 : 2);
            target.removeClass(options.classes.join(' ')).addClass(options.classes[rating]);
        });
    };
})(jQuery);
