/*
 * An e-mail text field built on TextField. After the base creates its child controls, it sets the
 * regular-expression validator to an e-mail pattern and enables it. Before rendering, it builds
 * that validator's message from Label. ValidationExpression only reads back the pattern in use.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField("<input type=\"text\" class=\"fieldcontrol\" disabled=\"disabled\" />",
        LayoutCss = new[] { "TextboxSmall", "TextboxMedium", "TextboxLarge" },
        DataType = DataType.EmailAddress)]
    public class EmailField : TextField
    {
        /// <summary>
        /// The selected validation expression
        /// </summary>
        [DefaultValue("")]
        [Bindable(true)]
        public string ValidationExpression
        {
            get
            {
                EnsureChildControls();
                return _regex.ValidationExpression;
            }
        }
        protected override void CreateChildControls()
        {
            // The base call comes first, so the pattern and Enabled set below override whatever
            // the base applied to the validator.
            base.CreateChildControls();
            _regex.ValidationExpression = "^(?i:(?<local>(?!\\.)(\"([^\"\\r\\\\]|\\\\[\"\\r\\\\])*\"|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\\.)\\.)*)(?<!\\.))@(?<domain>(?:[a-z0-9][-a-z0-9]{0,61}[a-z0-9])|(?:[a-z0-9]\\.|[a-z0-9][-a-z0-9]{0,61}[a-z0-9]\\.)*(?:aero|arpa|asia|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|pro|tel|travel|[a-z][a-z])))$";
            _regex.Enabled = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The message is built at pre-render, so a Label assigned late still appears in it.
            _regex.ErrorMessage = string.Format(Resources.Validation_Email, Label);
        }




    }
}
