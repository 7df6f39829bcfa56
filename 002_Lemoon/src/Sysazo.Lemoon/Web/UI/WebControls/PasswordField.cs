/*
 * A text field whose box renders in password mode, keeping the typed text across round trips and
 * optionally showing a strength meter. It reuses the base TextField children and validators.
 * CreateChildControls only switches the mode, and OnPreRender registers the meter scripts. Render
 * writes the same info line as the base and then adds the meter markup.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField(@"<input type=""password"" class=""fieldcontrol"" disabled=""disabled"" />", DataType = DataType.Password, LayoutCss = new[] { "TextboxSmall", "TextboxMedium", "TextboxLarge" })]
    public class PasswordField : TextField
    {
        public bool PasswordStrengthIndicator
        {
            get;
            set;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Must run after base.CreateChildControls, which creates _field.
            this._field.TextMode = TextBoxMode.Password;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (this.PasswordStrengthIndicator)
            {
                this.Page.ClientScript.RegisterClientScriptInclude("passwordstrength", this.ResolveUrl("~/admin/js/lemoon.passwordstrength.js"));
                var init = StringHelper.NamedFormat(@"
$(document).ready(function() {{
  $('#{fieldid}').passwordStrength({{ targetDiv: '.passwordstrength', classes: Array('weak', 'medium', 'strong') }});
}});
"
                    , new
                {
                    fieldid = this._field.ClientID
                });

                // The startup key includes ClientID, so each password field on a page gets its own
                // init call, while the shared include is registered once under one key.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "passwordstrength_" + this.ClientID, init, true);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);

            this._label.RenderControl(writer);

            // A password-mode TextBox does not write its text into the value attribute, so the
            // text is copied in here. Without this the box would come back empty after a postback.
            if (this._field.TextMode == TextBoxMode.Password)
            {
                this._field.Attributes["value"] = this._field.Text;
            }
            this._field.RenderControl(writer);

            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
                // Same priority as the base: required, minimum length, maximum length, pattern,
                // custom error, then description.
                if (!this._required.IsValid)
                {
                    writer.Write(this._required.ErrorMessage);
                }
                else if (!this._min.IsValid)
                {
                    writer.Write(this._min.ErrorMessage);
                }
                else if (!this._max.IsValid)
                {
                    writer.Write(this._max.ErrorMessage);
                }
                else if (!this._regex.IsValid)
                {
                    writer.Write(this._regex.ErrorMessage);
                }
                else if (!string.IsNullOrEmpty(this.ValidationError))
                {
                    writer.Write(this.ValidationError);
                }
                else
                {
                    writer.Write(this.Description);
                }

                writer.WriteEndTag("div");
            }

            if (this.PasswordStrengthIndicator)
            {
                // The init script targets this outer div through '.passwordstrength'. The list
                // inside starts with class "weak".
                writer.AddAttribute("class", "passwordstrength");
                writer.RenderBeginTag("div");

                writer.AddAttribute("class", "weak");
                writer.RenderBeginTag("ul");
                writer.Write("<li id=\"iWeak\">" + Resources.Weak + "</li>");
                writer.Write("<li id=\"iMedium\">" + Resources.Medium + "</li>");
                writer.Write("<li id=\"iStrong\">" + Resources.Strong + "</li>");
                writer.RenderEndTag();

                writer.RenderEndTag();
            }

            WriteWrapperFoot(writer);
        }
    }
}
