using System;
using System.Collections.Generic;

namespace Sysazo.Core.Validation
{
    /// <summary>
    /// Thrown when an object fails validation; holds every error found.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(IEnumerable<ValidationError> errors)
            : base("The object is not valid.")
        {
            Errors = errors;
        }

        public IEnumerable<ValidationError> Errors { get; private set; }
    }
}
