using System;
using System.CodeDom;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;

using Sysazo.Core;

namespace Sysazo.Lemoon.Web.Compilation
{
	/// <summary>
	/// Markup form is &lt;%$ Content: PropertyName %&gt;; the text after the colon arrives as
	/// entry.Expression.
	/// </summary>
	[ExpressionPrefix("Content")]
	public class ContentExpressionBuilder : ExpressionBuilder
	{
		// This is called by GetCodeExpression at runtime to evaluate the expression.
		// The first argument is the name of the property on the current content whose value is returned.
		public static object GetEvalData(string expression, Type target, string entry)
		{
			// Names must match exactly and are case-sensitive. SingleOrDefault gives null when no
			// property matches and throws if two descriptors share the name.
			var propertyInfo = TypeDescriptor.GetProperties(SysazoContext.Current.Content).Cast<PropertyDescriptor>().Where(prop => prop.Name == expression).SingleOrDefault();
			if (propertyInfo != null)
			{
				var value = propertyInfo.GetValue(SysazoContext.Current.Content);
				return value;
			}
			return null;
		}

		// Called by ASP.NET at compile-time to build an expression
		public override CodeExpression GetCodeExpression(BoundPropertyEntry entry, object parsedData, ExpressionBuilderContext context)
		{
			// Note that what we return is an expression which gets the evaluated value by calling GetEvalData above.
			// So we don't return a primitive expression that directly represents the original string.

			var targetType = entry.DeclaringType;
			var tds = TypeDescriptor.GetProperties(targetType);

			// GetEvalData returns object, so the cast to the bound property's type is needed for
			// the generated assignment to compile.
			return new CodeCastExpression(tds[entry.PropertyInfo.Name].PropertyType,
				new CodeMethodInvokeExpression(
					new CodeTypeReferenceExpression(this.GetType()), "GetEvalData",
					new CodePrimitiveExpression(entry.Expression.Trim()),
					new CodeTypeOfExpression(targetType),
					new CodePrimitiveExpression(entry.Name)));
		}
	}
}
