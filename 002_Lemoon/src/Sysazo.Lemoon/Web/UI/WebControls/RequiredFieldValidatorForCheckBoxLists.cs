/*
 * Passes only when the CheckBoxList named by ControlToValidate has at least one checked item.
 * ControlPropertiesValid accepts the setup only when FindControl locates that control.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
	public class RequiredFieldValidatorForCheckBoxLists : BaseValidator
	{
		#region Methods

		protected override Boolean ControlPropertiesValid()
		{
			Control control = FindControl(this.ControlToValidate);

			if (control != null)
			{
				CheckBoxList ctrToValidate = (CheckBoxList)control;

				if (ctrToValidate == null)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		protected override Boolean EvaluateIsValid()
		{
			return EvaluateIsChecked();
		}

		#endregion Methods

		private Boolean EvaluateIsChecked()
		{
			CheckBoxList ctrToValidate = (CheckBoxList)FindControl(this.ControlToValidate);

			// An empty list, or one with nothing checked, fails validation.
			foreach (ListItem item in ctrToValidate.Items)
			{
				if (item.Selected)
				{
					return true;
				}
			}
			return false;
		}
	}
}
