using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
	/// <summary>
	/// A folder field, allowing the user to pick one or more folders.
	/// </summary>
	[DesignField("<span class=\"icon-32 selector folder\"></span>", Area = "contenttype", CustomDataType = "Folders")]
	public class FoldersField : ContentsField
	{
		/// <summary>
		/// Always Folders; the setter discards any assigned value, so the pickers cannot be
		/// changed.
		/// </summary>
		public override ContentSection Pickers
		{
			get { return ContentSection.Folders; }
			set {  }
		}
	}
}
