using System.Collections.Generic;

namespace Sysazo.Core.Validation
{
    /// <summary>
    /// An object with validation rules of its own, beyond its validation attributes.
    /// </summary>
    public interface IValidate
    {
        List<ValidationError> AutoValidate();
    }
}
