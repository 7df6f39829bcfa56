using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.UI;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Helpers
{
    public static class FormHelper
    {
        /// <summary>
        /// Creates the form field of each persisted field, set up from its attributes and holding its value
        /// (its default value when the item is new).
        /// </summary>
        public static List<IFormField> CreateFormControls(this List<PersistedField> fields, bool isNew)
        {
            var controls = new List<IFormField>();

            foreach (var field in fields)
            {
                var control = DesignHelper.GetFormField(field);
                ((Control)control).ID = field.Name;
                control.Label = field.DisplayName;
                control.Description = field.Description;
                control.Required = field.IsRequired;
                control.ControlParameters = field.ControlParameters;

                var properties = TypeDescriptor.GetProperties(control);
                var items = properties.Find("Items", false);
                if (items != null && !items.IsReadOnly && field.ControlParameters.Count > 0)
                {
                    // list fields offer the field's options (kept as control parameters: text = value)
                    var valueType = PersistanceHelper.GetElementType(items.PropertyType).GetGenericArguments()[0];
                    items.SetValue(control, typeof(FormHelper).GetMethod("GetLocalizedOptions").MakeGenericMethod(valueType).Invoke(null, new object[] { field }));
                }

                SetProperty(properties, control, "MinValue", field.MinValue);
                SetProperty(properties, control, "MaxValue", field.MaxValue);
                SetProperty(properties, control, "Width", field.Width);
                SetProperty(properties, control, "Height", field.Height);

                var value = isNew && field.DefaultValue != null ? field.DefaultValue : field.Value;
                var valueProperty = properties.Find("Value", false);
                if (value != null && valueProperty != null && !valueProperty.PropertyType.IsInstanceOfType(value))
                {
                    value = PersistanceHelper.ConvertFromString(PersistanceHelper.ConvertToString(value), valueProperty.PropertyType);
                }
                control.Value = value;

                controls.Add(control);
            }

            return controls;
        }

        /// <summary>
        /// The options of a list field (control parameters: text = value), the texts looked up in the resources of the field's Render attribute.
        /// </summary>
        public static List<ListItem<T>> GetLocalizedOptions<T>(this PersistedField field)
        {
            var render = field.Attributes.OfType<RenderAttribute>().SingleOrDefault();
            var property = render == null || render.ResourceType == null ? null : render.ResourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            var resources = property == null ? null : (ResourceManager)property.GetValue(null, null);

            return field.ControlParameters
                .Select(x => new ListItem<T>((resources == null ? null : resources.GetString(x.Key)) ?? x.Key, PersistanceHelper.ConvertFromString<T>(Convert.ToString(x.Value, CultureInfo.InvariantCulture))))
                .ToList();
        }

        /// <summary>
        /// Loads the posted form data into the field's controls now (the field was added to the page after the post data was read).
        /// </summary>
        public static void SetFormValue(IFormField control)
        {
            var form = HttpContext.Current.Request.Form;
            // called while the page initializes, before Mono has read the page's event validation data: the controls
            // load their data unvalidated here, and validated again when the page loads its post data
            var page = ((Control)control).Page;
            var validate = page.EnableEventValidation;
            page.EnableEventValidation = false;
            foreach (var handler in Descendants((Control)control).OfType<IPostBackDataHandler>())
            {
                var uniqueId = ((Control)handler).UniqueID;
                // an unchecked check box posts nothing
                if (form[uniqueId] != null || handler is System.Web.UI.WebControls.CheckBox)
                {
                    var list = handler as System.Web.UI.WebControls.ListBox; // Mono's ListBox fails on posted values it does not list
                    if (list != null) foreach (var key in form.GetValues(uniqueId)) if (list.Items.FindByValue(key) == null) list.Items.Add(key);
                    handler.LoadPostData(uniqueId, form);
                }
            }
            page.EnableEventValidation = validate;
        }

        /// <summary>
        /// The value of a posted metadata or setting row, typed by its type name ("string", "int", "double", "bool");
        /// text that does not parse stays text.
        /// </summary>
        public static object Parse(string typeName, string value)
        {
            switch (typeName)
            {
                case "int":
                    int i;
                    if (Int32.TryParse(value, out i)) return i;
                    break;
                case "double":
                    double d;
                    if (Double.TryParse(value, out d)) return d;
                    break;
                case "bool":
                    bool b;
                    if (Boolean.TryParse(value, out b)) return b;
                    break;
            }

            return value;
        }

        private static void SetProperty(PropertyDescriptorCollection properties, object control, string name, object value)
        {
            var property = properties.Find(name, false);
            if (property != null && !property.IsReadOnly && value != null && !String.Empty.Equals(value))
            {
                property.SetValue(control, property.PropertyType.IsInstanceOfType(value) ? value : property.Converter.ConvertFromInvariantString(Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
