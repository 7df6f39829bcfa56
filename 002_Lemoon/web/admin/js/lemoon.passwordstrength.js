// Lemoon admin: password strength indicator. Sets one of options.classes (weak, medium, strong) on the list in options.targetDiv.
(function ($) {
    $.fn.passwordStrength = function (options) {
        return this.each(function () {
            var input = $(this);
            var target = input.closest('.field').find(options.targetDiv).find('ul');
            input.keyup(function () {
                var value = input.val(), score = 0;
                if (value.length >= 8) score++;
                if (/[a-z]/.test(value) && /[A-Z]/.test(value)) score++;
                if (/\d/.test(value) || /[^a-zA-Z\d]/.test(value)) score++;
                target.removeClass(options.classes.join(' ')).addClass(options.classes[Math.max(score - 1, 0)]);
            });
        });
    };
})(jQuery);
