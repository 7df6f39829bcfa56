/*
 * Builds a generic edit form from a content item's persisted fields and copies the edited values
 * back on save. OnLoad adds one form control per field shown for edit. On postback it loads the
 * posted value into each control. OnSave finds the control whose ID equals each persisted value's
 * name.
 */
using System.Linq;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.WebControls;
using P = Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Admin._Content._Edit
{
	public class Default : EditContentBase
	{
		protected System.Web.UI.WebControls.PlaceHolder ph;

		public override void OnLoad(Content content)
		{
			var fields = PersistanceHelper.GetPersistedFields(content).Where(x => x.ShowForEdit).ToList();
			// Add mode is chosen when the query string has action=add.
			var controls = FormHelper.CreateFormControls(fields, (Request.QueryString["action"] == "add"));
			foreach (var control in controls)
			{
				// The control is added to the page tree before its value is set, so the posted
				// value can be read into it.
				ph.Controls.Add((System.Web.UI.Control)control);
				if (Page.IsPostBack)
				{
					FormHelper.SetFormValue(control);
				}
			}
		}


		public override void OnSave(Content content)
		{
			IFormField field = null;
			var values = PersistanceHelper.GetPersistedValues(content);
			foreach (var value in values)
			{
				// A value with no matching control keeps its current value.
				field = FindControl(value.Name) as Web.UI.WebControls.IFormField;
				if (field != null)
				{
					value.Value = field.Value;
				}
			}
			PersistanceHelper.SetPersistedValues(content, values);
		}
	}
}
