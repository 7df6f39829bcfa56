/*
 * Adds a Role extension that returns the start page stored in the role's metadata, or null when it
 * is missing or not a ContentRef.
 */
using Sysazo.Core.Model;
using System.Web.UI;


namespace Sysazo.Lemoon.Helpers
{
	public static class RoleHelper
	{
		public static string DefaultStartPageKey = "_role.defaultstartpage";

		public static ContentRef DefaultStartPage(this Role role)
		{
			if (role.MetaData[DefaultStartPageKey] != null)
				return role.MetaData[DefaultStartPageKey] as ContentRef;
			else 
				return null;
		}


	}
}
