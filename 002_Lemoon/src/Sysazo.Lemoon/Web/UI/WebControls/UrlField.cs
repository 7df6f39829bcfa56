/*
 * Text field that turns on the base class's regular-expression validator with a fixed URL pattern
 * and an error message built from the field's label.
 */
namespace Sysazo.Lemoon.Web.UI.WebControls
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using Lemoon.Model;
    using Core.Properties;
    using System.Web.UI.WebControls;

    [DesignField("<input type=\"text\" class=\"fieldcontrol\" disabled=\"disabled\" />", Area = null, DataType = DataType.Url, LayoutCss = new[] { "TextboxSmall", "TextboxMedium", "TextboxLarge" })]
    public class UrlField : TextField
    {
        // Read-only: it returns the pattern set in CreateChildControls, creating the child
        // controls first if needed.
        [DefaultValue(""), Bindable(true)]
        public string ValidationExpression
        {
            get
            {
                EnsureChildControls();
                return _regex.ValidationExpression;
            }
        }

        /// <summary>
        /// Overrides this method in order to add the wanted Url validation.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Must run after the base call, which creates _regex. Enabling the validator makes
            // each non-empty value be checked against the pattern.
            _regex.ValidationExpression = @"^(?i:((https?|ftp)://|(www|ftp)\.)[\w]+(.[\w]+)([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#]))$";
            _regex.Enabled = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Formatted at pre-render so the message uses the final Label.
            _regex.ErrorMessage = string.Format(Resources.Validation_Url, Label);
        }
    }
}
