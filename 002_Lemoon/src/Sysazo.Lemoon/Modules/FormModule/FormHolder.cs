/*
 * Defines a content type that hosts a chosen form together with the settings used when that form
 * is submitted, such as mail details, redirect target and validation group. Its attributes drive
 * how the editor shows each setting and which properties are persisted. AutoValidate extends the
 * base validation with a check of the receiver addresses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Sysazo.Core.Model;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Modules.FormModule
{
    /// <summary>
    /// Defaults enable the page, use the form template, disable comments, always show it in menus,
    /// and allow pages, links, other form holders and blogs beneath it.
    /// </summary>
    [Author("Sysazo Software")]
    [Icon("form")]
    [DefaultValues("IsEnabled", true, "Template", "~/Lemoon/Templates/FormTemplate.aspx", "IsSearchable", true, "Commenting", Commenting.Disabled, "DisplayInMenu", DisplayInMenu.Always, "AllowedChildren", new[] { "Sysazo.Lemoon.Modules.CoreModule.Page", "Sysazo.Lemoon.Modules.CoreModule.Link", "Sysazo.Lemoon.Modules.FormModule.FormHolder", "Sysazo.Lemoon.Modules.BlogModule.Blog" })]
    [Render(ResourceType = typeof(Resources), Name = "FormHolder_Name", Description = "FormHolder_Description")]
    [Serializable]
    public class FormHolder : Content
    {
        [Render(ResourceType = typeof(Resources), Weight = 10, Name = "FormHolder_Body_Name")]
        [Persisted]
        [DataType(DataType.Html)]
        public string Body { get; set; }

        [Render(ResourceType = typeof(Resources), Weight = 20, Name = "FormHolder_FormContentID_Name", Description = "FormHolder_FormContentID_Description")]
        [Persisted]
        [DataType("FormPicker")]
        public string FormContentID { get; set; }

        [Render(ResourceType = typeof(Resources), Weight = 30, Name = "FormHolder_SubmitLabel_Name", Description = "FormHolder_SubmitLabel_Description")]
        [Persisted]
        public string SubmitLabel { get; set; }

        [Render(ResourceType = typeof(Resources), Weight = 40, Name = "FormHolder_EmailSubject_Name", Description = "FormHolder_EmailSubject_Description")]
        [Persisted]
        public string EmailSubject { get; set; }

        [Render(ResourceType = typeof(Resources), Weight = 50, Name = "FormHolder_EmailSender_Name", Description = "FormHolder_EmailSender_Description")]
        [Persisted]
        [DataType(DataType.EmailAddress)]
        public string EmailSender { get; set; }

        [Render(ResourceType = typeof(Resources), Weight = 60, Name = "FormHolder_EmailReceiver_Name", Description = "FormHolder_EmailReceiver_Description")]
        [Persisted]
        public string EmailReceiver { get; set; }

        [Render(ResourceType = typeof(Resources), Weight = 70, Name = "FormHolder_Redirect_Name", Description = "FormHolder_Redirect_Description")]
        [Persisted]
        public ContentRef Redirect { get; set; }

        [Render(ResourceType = typeof(Resources), Weight = 80, Name = "FormHolder_ValidationGroup_Name", Description = "FormHolder_ValidationGroup_Description")]
        [Persisted]
        public string ValidationGroup { get; set; }

        #region Validation

        public override List<ValidationError> AutoValidate()
        {
            // Base errors come first and receiver errors are appended to the same list; an empty
            // receiver passes.
            var errors = base.AutoValidate();

            if (!string.IsNullOrEmpty(EmailReceiver))
            {
                // Case-insensitive pattern. The local part is a quoted string or dot-separated
                // atoms with no leading, trailing or doubled dots. The domain is a single label,
                // or dotted labels ending in one of the listed top-level names or any two-letter
                // one.
                var email = @"^(?i:(?<local>(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.))@(?<domain>(?:[a-z0-9][-a-z0-9]{0,61}[a-z0-9])|(?:[a-z0-9]\.|[a-z0-9][-a-z0-9]{0,61}[a-z0-9]\.)*(?:aero|arpa|asia|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|pro|tel|travel|[a-z][a-z])))$";
                if (this.EmailReceiver.Contains(","))
                {
                    var emails = this.EmailReceiver.Split(',');
                    foreach (string m in emails)
                    {
                        string mail = m.Trim();
                        if (!Regex.IsMatch(mail, email))
                        {
                            errors.Add(new ValidationError("EmailReceiver", string.Format(Resources.ValidatorEmail, mail)));
                        }
                    }
                }
                else if (!Regex.IsMatch(this.EmailReceiver, email))
                {
                    errors.Add(new ValidationError("EmailReceiver", string.Format(Resources.ValidatorEmail, this.EmailReceiver)));
                }
            }

            return errors;
        }

        #endregion
    }
}
