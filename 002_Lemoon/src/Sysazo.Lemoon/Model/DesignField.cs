/*
 * Describes how field controls appear in the design interface. DesignFieldAttribute marks a
 * control class with its placeholder HTML and layout options. DesignPropertyAttribute marks a
 * property as editable in the designer, with a design type and an optional client script.
 * DesignField and DesignProperty carry those details for one type or one property.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.ComponentModel.DataAnnotations;
using Sysazo.Core.Helpers;

namespace Sysazo.Lemoon.Model
{
    /// <summary>
    /// Keeps details about a field which makes it renderable in the design interface.
    /// </summary>
    public class DesignField
    {
        public DesignField()
        {

        }

        public Type FieldType { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Reads FieldType.Name, so FieldType must be set before Name or Attribute is read, or a
        /// NullReferenceException follows.
        /// </summary>
        public string Name { get { return FieldType.Name; } }

        public DesignFieldAttribute Attribute
        {
            get
            {
                // Inherit is false, so a subclass without its own [DesignField] yields null even
                // when its base class has one. AllowMultiple = false keeps SingleOrDefault to at
                // most one match.
                return (DesignFieldAttribute)FieldType.GetCustomAttributes(typeof(DesignFieldAttribute), false).SingleOrDefault();
            }
        }
    }
    public class DesignProperty
    {
        public DesignProperty() { }

        public string Name { get; set; }
        public Type Type { get; set; }
        public string Value { get; set; }
        public DesignPropertyAttribute Attribute { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DesignFieldAttribute : System.Attribute
    {
        public DesignFieldAttribute(string html)
        {
            this.Html = html;
        }
        public string Html { get; set; }
        public string Area { get; set; }
        public string Icon { get; set; }
        public DataType DataType { get; set; }
        public string CustomDataType { get; set; }
        public string[] LayoutCss { get; set; } 
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DesignPropertyAttribute : System.Attribute
    {
        public DesignPropertyAttribute(string designType)
        {
            DesignType = designType;
        }
        public DesignPropertyAttribute(string designType, string action)
        {
            DesignType = designType;
            Action = action;
        }

        public string Action { get; set; }

        public string DesignType { get; set; }
    }

}
