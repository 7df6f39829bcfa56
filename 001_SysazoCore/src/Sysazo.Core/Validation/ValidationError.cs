/*
 * Immutable record of one validation failure: the property name, the message, and optionally the
 * object it concerns. The two-argument constructor leaves Object null.
 */
using System;

namespace Sysazo.Core.Validation
{
	[Serializable]
	public class ValidationError
	{
		public ValidationError( string propertyName, string errorMessage )
			: this( propertyName, errorMessage, null ) { }

		public ValidationError( string propertyName, string errorMessage, object onObject )
		{
			PropertyName = propertyName;
			ErrorMessage = errorMessage;
			Object = onObject;
		}

		public string PropertyName { get; private set; }
		public string ErrorMessage { get; private set; }
		public object Object { get; private set; }
	}
}
