/*
 * Base for content edit controls, with empty load and save hooks.
 */
using Sysazo.Core.Model;

namespace Sysazo.Lemoon.Web.UI.Admin
{
	public class EditContentBase : UserControlBase
	{
		public virtual void OnLoad(Content content)
		{
		}


		public virtual void OnSave(Content content)
		{
		}
	}
}
