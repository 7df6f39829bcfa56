/*
 * Plain data holders for the content type designer: type-level settings, a field property
 * descriptor, and a field value carrying name, HTML, layout CSS, designer HTML and a property
 * list.
 */
using System;
using System.Collections.Generic;

namespace Sysazo.Lemoon.Model {
    public class ContentTypeSetting {
        public ContentTypeSetting() {
            // Labels start top-aligned unless a caller sets another value.
            LabelAlignment = "top";
        }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Namespace { get; set; }
        public string LabelAlignment { get; set; }
        public string Type { get; set; }
    }

    public class FieldProperty {
        public FieldProperty() {}
        public string Name { get; set; }
        public string Type { get; set; }
        public string Action { get; set; }
    }

    public class FieldValue {
        private List<FieldProperty> _properties;
        public FieldValue() {
            // The list starts empty, but the properties setter accepts any list, including null.
            _properties = new List<FieldProperty>();
        }
        public string name { get; set; }
        public string html { get; set; }
        public string layoutCss { get; set; }
        public string designerHtml { get; set; }
        public List<FieldProperty> properties {
            get { return _properties; }
            set { _properties = value; }
        }
    }
}
