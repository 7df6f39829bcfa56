/*
 * Base for form fields built as user controls. Label and Description live in the control's
 * attribute collection, and the other field members are plain virtual properties. The untyped
 * IFormField.Value casts to and from the abstract typed Value.
 */
using System.Collections.Generic;
using Sysazo.Lemoon.Web.UI.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Sysazo.Lemoon.Web.UI
{
    public abstract class UserControlFormField<T> : UserControl, IFormField<T>, IFormField
    {
        public virtual string Label
        {
            get { return Attributes["label"]; }
            set { Attributes["label"] = value; }
        }

        public virtual string Description
        {
            get { return Attributes["description"]; }
            set { Attributes["description"] = value; }
        }

        public virtual bool IsValid
        {
            get
            {
                // Only direct children are checked, so validators nested deeper are not seen. With
                // no validator children the field counts as valid.
                foreach (Control control in Controls)
                    if (control is IValidator)
                    {
                        IValidator validator = control as IValidator;
                        if (!validator.IsValid)
                            return false;
                    }

                return true;
            }
        }

        public virtual IDictionary<string, object> ControlParameters { get; set; }

        public virtual string ClientValue { get; set; }

        public virtual string Text { get; set; }

        public virtual bool Required { get; set; }

        public virtual string ValidationError { get; set; }

        public virtual string ValidationGroup { get; set; }

        public virtual string Css { get; set; }

        public virtual HtmlTextWriterTag? Wrapper { get; set; }

        object IFormField.Value
        {
            get { return Value; }
            // The cast throws for a value of another type, and for null when T is a non-nullable
            // value type.
            set { Value = (T)value; }
        }

        public abstract T Value { get; set; }
    }
}
