using System.Collections.Generic;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    /// <summary>
    /// A form field (web control or user control) whose value is read and written untyped, e.g. from persisted values.
    /// </summary>
    public interface IFormField
    {
        object Value { get; set; }

        string Label { get; set; }

        string Description { get; set; }

        bool Required { get; set; }

        string ValidationError { get; set; }

        bool IsValid { get; }

        IDictionary<string, object> ControlParameters { get; set; }
    }

    public interface IFormField<T> : IFormField
    {
    }
}
