using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    /// <summary>
    /// Base of the form field web controls: a label, an input and its validators inside a "field" wrapper.
    /// The field is a naming container, so its children keep short IDs ("f", "l", "r", "c").
    /// </summary>
    public abstract class FormField<T> : CompositeControl, IFormField<T>, IFormField
    {
        #region Properties

        public virtual string Label
        {
            get { return ViewState["Label"] as string; }
            set { ViewState["Label"] = value; }
        }

        public virtual string Description
        {
            get { return ViewState["Description"] as string; }
            set { ViewState["Description"] = value; }
        }

        /// <summary>
        /// False when one of the field's validators failed (or a validation error was set).
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                foreach (Control control in Controls)
                {
                    var validator = control as IValidator;
                    if (validator != null && !validator.IsValid)
                        return false;
                }
                return true;
            }
        }

        public virtual IDictionary<string, object> ControlParameters { get; set; }

        /// <summary>
        /// A JavaScript expression giving the field's current value in the browser.
        /// </summary>
        public abstract string ClientValue { get; }

        public abstract string Text { get; set; }

        public abstract bool Required { get; set; }

        public abstract string ValidationError { get; set; }

        public abstract T Value { get; set; }

        object IFormField.Value
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        #endregion

        #region Methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // the validators join Page.Validators here, also when nothing of the field is posted back
            EnsureChildControls();

            // a validation error set by code (ValidationError) holds for its own postback only
            foreach (Control control in Controls)
            {
                if (control is CustomValidator)
                    control.EnableViewState = false;
            }
        }

        /// <summary>
        /// Opens the wrapper: &lt;div class="field [CssClass] [required] [error]"&gt;.
        /// </summary>
        protected void WriteWrapperHead(HtmlTextWriter writer)
        {
            var css = "field";
            if (!string.IsNullOrEmpty(CssClass))
                css += " " + CssClass;
            if (Required)
                css += " required";
            if (!IsValid)
                css += " error";

            writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
        }

        protected void WriteWrapperFoot(HtmlTextWriter writer)
        {
            writer.RenderEndTag();
        }

        #endregion
    }
}
