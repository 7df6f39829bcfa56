using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Sysazo.Core.Validation
{
    /// <summary>
    /// Validates an object by the validation attributes on its public properties and,
    /// if it implements IValidate, by its own rules.
    /// </summary>
    public static class ValidationRunner
    {
        /// <exception cref="ValidationException">The object is not valid.</exception>
        public static void Validate(object instance)
        {
            var errors = new List<ValidationError>();

            foreach (PropertyInfo property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object[] attributes = property.GetCustomAttributes(typeof(ValidationAttribute), true);
                if (attributes.Length == 0 || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                // Only properties with validation attributes are read: others may load data lazily.
                object value = property.GetValue(instance, null);
                var context = new ValidationContext(instance, null, null) { MemberName = property.Name };
                foreach (ValidationAttribute attribute in attributes)
                {
                    ValidationResult result = attribute.GetValidationResult(value, context);
                    if (result != ValidationResult.Success)
                    {
                        errors.Add(new ValidationError(property.Name, result.ErrorMessage, instance));
                    }
                }
            }

            var validate = instance as IValidate;
            if (validate != null)
            {
                errors.AddRange(validate.AutoValidate());
            }

            if (errors.Count > 0)
            {
                throw new ValidationException(errors);
            }
        }
    }
}
