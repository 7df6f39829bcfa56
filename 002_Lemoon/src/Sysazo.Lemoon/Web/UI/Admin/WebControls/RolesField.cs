/*
 * Presents a multi-select list of roles as a form field whose value is a list of RoleRef keys. A
 * submit script marks every listed option as selected, so the browser posts all keys in the list.
 * For that reason Value and Text read the posted keys from the request rather than from the list's
 * items. The list keeps no view state: on postback CreateChildControls rebuilds its items from the
 * posted keys, and the Value setter replaces them with roles that resolve to a name. Render adds
 * picker, clear and reorder icons next to the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [DesignField(@"<span class=""icon-32 selector role""></span>", Area = "contenttype", CustomDataType = "Roles")]
    public class RolesField : FormField<List<RoleRef>>
    {
        private CustomValidator _custom;
        private ListBox _field;
        private Label _label;
        private RequiredFieldValidator _required;

        public RolesField()
        {
            // System roles are included unless a caller turns this off. The flag only adds the
            // "system" class in Render.
            this.IncludeSystemRoles = true;
        }

        public bool IncludeSystemRoles
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a jQuery expression that joins the list's values with ", ". The || [] covers a
        /// null result when nothing is selected.
        /// </summary>
        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                return string.Format("($('#{0}').val() || []).join(', ')", this._field.ClientID);
            }
        }

        /// <summary>
        /// Built from the posted keys only: each key becomes a RoleRef with just Key set. When
        /// nothing was posted for the list, the result is an empty list, never null.
        /// </summary>
        public override List<RoleRef> Value
        {
            get
            {
                EnsureChildControls();
                List<RoleRef> refs = new List<RoleRef>();
                if (this.FormValues != null)
                {
                    foreach (string key in this.FormValues)
                    {
                        refs.Add(new RoleRef { Key = key });
                    }
                }

                return refs;
            }
            // Replaces all items. A ref whose Value is null is skipped, so keys that resolve to no
            // role do not appear; an empty list just clears the items.
            set
            {
                EnsureChildControls();
                this._field.Items.Clear();

                if (!value.IsNullOrEmpty())
                {
                    foreach (var obj in value)
                    {
                        if (obj.Value != null)
                        {
                            this._field.Items.Add(new ListItem(obj.Value.Name, obj.Key));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetValues returns every value posted under the list's UniqueID, one per selected option,
        /// or null when none was posted.
        /// </summary>
        public string[] FormValues
        {
            get
            {
                return HttpContext.Current.Request.Form.GetValues(_field.UniqueID);
            }
        }

        [DesignProperty("checkbox", Action = @"LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        [Bindable(true), DefaultValue(false)]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                return _required.Enabled;
            }
            set
            {
                EnsureChildControls();
                _required.Enabled = value;
            }
        }

        public override string ValidationError
        {
            get
            {
                EnsureChildControls();
                return _custom.ErrorMessage;
            }
            set
            {
                EnsureChildControls();
                // A non-null message enables the custom validator and marks it invalid
                // immediately. Null disables it and resets it to valid.
                _custom.ErrorMessage = value;
                if (value == null)
                {
                    _custom.Enabled = false;
                    _custom.IsValid = true;
                }
                else
                {
                    _custom.Enabled = true;
                    _custom.IsValid = false;
                }
            }
        }

        public override string Text
        {
            // Joins the posted keys with a comma and no space: keys a and b give "a,b". Returns
            // null when nothing was posted.
            get
            {
                EnsureChildControls();
                if (this.FormValues != null)
                {
                    return this.FormValues.Join(",", x => x);
                }
                else
                {
                    return null;
                }
            }
            // Splits on commas and passes the keys to the Value setter, so "a,b" becomes two
            // RoleRefs and any key without a resolved role is dropped. Null clears the list.
            set
            {
                EnsureChildControls();

                var items = new List<RoleRef>();
                if (value != null)
                {
                    var itemStrings = value.Split(',');
                    foreach (var s in itemStrings)
                    {
                        items.Add(new RoleRef { Key = s });
                    }
                }
                this.Value = items;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Creates the children here, so the list and its rebuilt posted items exist from load
            // onward.
            EnsureChildControls();

            if (!Page.ClientScript.IsClientScriptBlockRegistered("lemoon.picker"))
            {
                Page.ClientScript.RegisterClientScriptInclude("lemoon.picker", this.ResolveUrl("~/admin/js/lemoon.picker.js"));
            }
        }

        protected override void CreateChildControls()
        {
            _field = new ListBox();
            _field.SelectionMode = ListSelectionMode.Multiple;
            // Without view state, the items come only from the posted keys below or from the Value
            // setter.
            _field.EnableViewState = false;
            _field.ID = "f";
            this.Controls.Add(_field);
            // On postback, each posted key is added back as an item, labelled with the resolved
            // role name or with the raw key when it does not resolve.
            if (Page != null && Page.IsPostBack && FormValues != null) foreach (var key in FormValues) { var role = new RoleRef { Key = key }.Value; _field.Items.Add(new ListItem(role != null ? role.Name : key, key)); } // Mono's ListBox fails on posted values it does not list

            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            this.Controls.Add(_label);

            _required = new RequiredFieldValidator();
            _required.ID = "r";
            _required.ControlToValidate = _field.ID;
            _required.EnableClientScript = false;
            _required.Enabled = false;
            this.Controls.Add(_required);

            _custom = new CustomValidator();
            _custom.ID = "c";
            _custom.ControlToValidate = _field.ID;
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            _custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
            this.Controls.Add(_custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            this._label.Text = this.Label;
            this._required.ErrorMessage =
                string.Format(Resources.ValidatorRequired, this.Label);

            // Registered once per page under one key. The statement selects every option in each
            // multi picker, so one script covers all such fields and entries the user did not
            // highlight still post.
            if (!this.Page.ClientScript.IsOnSubmitStatementRegistered("multipickersubmit"))
            {
                this.Page.ClientScript.RegisterOnSubmitStatement(typeof(Page), "multipickersubmit",
@"
$('.field.picker.multi option').each(function() {
    $(this).attr('selected', true); 
});");
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Example: IncludeSystemRoles true, Required true and a valid state give "field picker
            // multi role system required".
            var classes = new List<string>();
            classes.Add("field");
            classes.Add("picker");
            classes.Add("multi");
            classes.Add("role");
            if (IncludeSystemRoles)
                classes.Add("system");
            if (Required)
                classes.Add("required");
            if (!IsValid)
                classes.Add("error");

            writer.AddAttribute("class", classes.Join(" ", x => x));
            writer.RenderBeginTag("div");

            this._label.RenderControl(writer);
            this._field.RenderControl(writer);

            // Icon spans for opening the picker, clearing it, and moving an entry up or down. They
            // carry only classes and localized titles; no handlers are written here.
            writer.WriteBeginTag("div");
            writer.WriteAttribute("class", "picker-icons");
            writer.Write('>');
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 role open-picker");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.ClickToSelect);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 delete clear-picker");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.Clear);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
            writer.WriteBreak();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 arrow-up");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.MoveUp);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 arrow-down");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.MoveDown);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
            writer.WriteEndTag("div");

            // The info line shows the required error first, then ValidationError, else the
            // description.
            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
                if (!this._required.IsValid)
                {
                    writer.Write(this._required.ErrorMessage);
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

            writer.RenderEndTag();
        }

        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            // Stays invalid while ValidationError is non-null.
            args.IsValid = this.ValidationError == null;
        }
    }
}
