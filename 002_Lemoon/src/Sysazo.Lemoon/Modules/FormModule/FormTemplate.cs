/*
 * Builds a public form page from the holder's form type and turns a valid post into a stored child
 * item and an optional mail. OnInit loads the item named by FormContentID, creates one control per
 * field shown for edit, and puts every validator below the fields into the holder's validation
 * group. submit_Click then reads the controls back into that same item, matching control ID to
 * field name. The item and the control list are kept in _result and _controls, so OnInit must run
 * before the click handler. Without a FormContentID the submit button is hidden and no fields are
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Web.UI;
using System.Web.UI.WebControls;
using Content = Sysazo.Core.Model.Content;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Modules.FormModule
{
    /// <summary>
    /// The page of a form holder (~/Lemoon/Templates/FormTemplate.aspx): shows the fields of its form type. A valid
    /// submission is stored as a child item of that type, mailed to the receivers and goes on to the Redirect page.
    /// </summary>
    public class FormTemplate : PageBase<FormHolder>
    {
        protected PlaceHolder fields;
        protected Button submit;

        /// <summary>
        /// The item loaded in OnInit, then filled and inserted on submit; it stays null when the
        /// holder names no form type.
        /// </summary>
        private Content _result;
        /// <summary>
        /// Starts empty so the list is not null when OnInit returns early.
        /// </summary>
        private List<IFormField> _controls = new List<IFormField>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            submit.Visible = !string.IsNullOrEmpty(Content.FormContentID);
            if (!submit.Visible)
            {
                // Nothing to build: the page shows no fields and no submit button.
                return;
            }

            _result = ServiceLocator.Get<Content>(Content.FormContentID);
            // isNew is true, so each control starts with the field's default value where one is
            // set.
            _controls = FormHelper.CreateFormControls(PersistanceHelper.GetPersistedFields(_result).Where(x => x.ShowForEdit).ToList(), true);
            foreach (var control in _controls)
            {
                fields.Controls.Add((Control)control);
            }

            // The validators live inside the field controls; putting them in the button's group
            // makes submit check exactly these fields.
            foreach (var validator in Descendants(fields).OfType<BaseValidator>())
            {
                validator.ValidationGroup = Content.ValidationGroup;
            }
            submit.ValidationGroup = Content.ValidationGroup;
            if (!string.IsNullOrEmpty(Content.SubmitLabel))
            {
                submit.Text = Content.SubmitLabel;
            }
        }

        protected void submit_Click(object sender, EventArgs e)
        {
            if (!IsValid)
            {
                return;
            }

            var values = PersistanceHelper.GetPersistedValues(_result);
            foreach (var value in values)
            {
                // Each control's ID is its field name (set in CreateFormControls); fields without
                // a control keep the value loaded in OnInit.
                var control = _controls.SingleOrDefault(x => ((Control)x).ID == value.Name);
                if (control != null)
                {
                    value.Value = control.Value;
                }
            }
            PersistanceHelper.SetPersistedValues(_result, values);

            // Visitors may not create content: the result is stored on their behalf.
            _result.Title = Content.Title;
            _result.ParentID = Content.ID;
            _result.LanguageID = Content.LanguageID;
            ContentService.InsertInternal(_result);

            if (!string.IsNullOrEmpty(Content.EmailReceiver))
            {
                var message = new MailMessage();
                if (!string.IsNullOrEmpty(Content.EmailSender))
                {
                    message.From = new MailAddress(Content.EmailSender);
                }
                // Receivers form a comma list: "a@x, b@y" gives two addresses after trimming.
                foreach (var receiver in Content.EmailReceiver.Split(','))
                {
                    message.To.Add(receiver.Trim());
                }
                message.Subject = string.IsNullOrEmpty(Content.EmailSubject) ? Content.Title : Content.EmailSubject;
                // One line per field in page order, as "Label: value".
                message.Body = string.Join(Environment.NewLine, _controls.Select(x => x.Label + ": " + PersistanceHelper.ConvertToString(x.Value)));
                MailService.Send(message);
            }

            // Falls back to the holder's own page when no Redirect is set.
            Response.Redirect(ContentHelper.HasValue(Content.Redirect) ? Content.Redirect.Url() : Content.Url());
        }

        /// <summary>
        /// Walks the whole subtree depth first, each parent before its children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
