using System;
using System.CodeDom;
using System.Resources;
using System.Web;
using System.Web.Compilation;

using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.Compilation
{
	[ExpressionPrefix("LemoonResources")]
	public class ResourceExpressionBuilder : ExpressionBuilder
	{
		private static ResourceManager _resourceManager = new ResourceManager(typeof(Resources));

		/// <summary>
		/// Called by the ASP.Net runtime to generate code for the data-binding expression
		/// </summary>
		public override System.CodeDom.CodeExpression GetCodeExpression(System.Web.UI.BoundPropertyEntry entry, object parsedData, ExpressionBuilderContext context)
		{
			CodeTypeReferenceExpression resourceBuilderExpression = new CodeTypeReferenceExpression(this.GetType());
			// The key is trimmed so spaces after the colon in <%$ LemoonResources: Key %> do not
			// become part of it.
			CodePrimitiveExpression resouceKeyExpression = new CodePrimitiveExpression(entry.Expression.Trim());

			return new CodeMethodInvokeExpression(resourceBuilderExpression, "GetResource", resouceKeyExpression);
		}

		/// <summary>
		/// Called by the ASP.Net runtime to evaluate the data-binding expression
		/// </summary>
		public static string GetResource(string key)
		{
			// A missing key renders as @Key@, so unresolved keys show on the page instead of as
			// blank text.
			return _resourceManager.GetString(key) ?? "@" + key + "@";
		}
	}
}
