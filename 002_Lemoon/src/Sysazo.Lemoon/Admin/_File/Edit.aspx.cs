/*
 * Edits an existing file document. It checks page access in PreInit and the Files policy plus edit
 * rights in Init. OnInit builds client-side tabs, points the cancel link at the list page or the
 * parent's file listing, and fills the fields only on the first request. save_Click validates the
 * page, can replace the stored file with a newly uploaded one, copies the field values and the
 * child controls' settings onto the document, and then updates it. A ValidationException keeps the
 * user on the page with field errors set by SetErrorMessages; success redirects to the cancel URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI.HtmlControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Admin._File
{
    /// <summary>
    /// Edit file.
    /// </summary>
    public class FileEdit : PageBase
    {
        #region Protected Fields

        protected double _ratio;

        #endregion

        #region Controls

        protected FileMenu fileMenu;
        protected Sysazo.Lemoon.Web.UI.WebControls.TextField title;
        protected Sysazo.Lemoon.Web.UI.WebControls.TextField description;
        protected TagField tags;
        protected HtmlGenericControl selectFile;
        protected HtmlInputFile file;
        protected Fieldset propertiestab;
        protected Sysazo.Lemoon.Admin.Controls.Properties properties;
        protected Fieldset visibilitytab;
        protected Sysazo.Lemoon.Admin.Controls.Visibility visibility;
        protected Fieldset metadatatab;
        protected Sysazo.Lemoon.Admin.Controls.MetaData metadata;
        protected Button save;
        protected Anchor cancel;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Raises the System.Web.UI.Page.PreInit event at the beginning of page initialization.
        /// </summary>
        /// <param name="e">An System.EventArgs object that contains the event data.</param>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            
            // Runs in PreInit, before any control setup in OnInit.
            PageHelper.CheckPageAccess(this, Content, false);
        }

        /// <summary>
        /// Raises the System.Web.UI.Control.Init event.
        /// </summary>
        /// <param name="e">An System.EventArgs object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.Files);
            // Requires Edit rights on this item on top of the Files policy, before any field is
            // filled.
            CheckAccess(Content, Sysazo.Core.Security.AccessMask.Edit);

            MainMenu.Selected = "file";
            Lemoon.Web.UI.Admin.WebControls.BreadCrumbHelper.AddFileBreadCrumbItems(BreadCrumb);
            Heading = Resources.EditFile;
            // Tabs only switch visible fieldsets in the browser, so every tab posts back together
            // when the form is saved.
            TabStrip.Items.Add(new MenuItem {Text = Resources.Edit, OnClick = "LemoonFieldset.ShowTab('edit', this);", IsSelected = true});
            TabStrip.Items.Add(new MenuItem {Text = Resources.Properties, OnClick = "LemoonFieldset.ShowTab('propertiestab', this);"});
            TabStrip.Items.Add(new MenuItem {Text = Resources.Visibility, OnClick = "LemoonFieldset.ShowTab('visibilitytab', this);"});
            TabStrip.Items.Add(new MenuItem {Text = Resources.MetaData, OnClick = "LemoonFieldset.ShowTab('metadatatab', this);"});

            // The multipart encoding lets the file input send a replacement file.
            Form.Enctype = "multipart/form-data";
            selectFile.InnerHtml = Resources.ReplaceFile;

            // The cancel target follows the stored files tab: the list page, with the file menu
            // hidden, or the tree listing of the file's parent item.
            if (PageHelper.GetFilesTab() == "list")
            {
                cancel.HRef = "~/admin/file/list.aspx";
                fileMenu.Visible = false;
            }
            else
            {
                cancel.HRef = "~/admin/file/default.aspx?id={id}".NamedFormat(new { id = Content.ParentID });
            }

            if (!Content.ContentType.IsTaggingEnabled) {
                tags.Visible = false;
            }
            
            // Fields are filled only on the first request, so a postback keeps what the user
            // typed.
            if (!Page.IsPostBack)
            {
                title.Text = Content.Title;
                description.Text = ((Document)Content).Description;
                // Tags are shown as one comma-separated string, which save_Click parses back with
                // TagService.
                tags.Value = String.Join(", ", Content.Tags.ToArray());

                metadata.LoadMetaData(Content);
                properties.LoadProperties(Content);
                visibility.LoadVisibility(Content);
            }

            Page.ClientScript.RegisterClientScriptInclude("lemoon.metadata", ResolveUrl("~/admin/js/lemoon.metadata.js"));

        }

        /// <summary>
        /// Handles the Click event of the save control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void save_Click(object sender, EventArgs e)
        {
            // Content is treated as a Document here and when the description is loaded.
            var doc = Content as Document;

            if (!Page.IsValid)
            {
                SetMessage(Resources.ValidationError, "alert", 5000);
                return;
            }

            // if new file upload is set, then load it
            if (file.PostedFile != null && file.PostedFile.ContentLength > 0) {
                var httpfile = file.PostedFile;
                var filename = Path.GetFileName(httpfile.FileName);
                title.Text = filename; // overwrite Title with the uploaded file name
                doc.Stream = httpfile.InputStream;
            }

            // Double quotes are stripped, so My "big" file becomes My big file.
            doc.Title = title.Text.Replace("\"", ""); // remove invalid characters
            doc.Description = description.Text;

            // An empty tag field clears the tags by setting null instead of an empty set.
            doc.Tags = String.IsNullOrEmpty(tags.Value)
                                ? null
                                : TagService.FromTagString(tags.Value);

            doc.MetaData = metadata.SetMetaData(doc);

            properties.SetProperties(doc);
            visibility.SetVisibility(doc);

            // Checked again after all controls have written to the document, because they can make
            // it invalid.
            if (!doc.IsValid)
            {
                SetMessage(Resources.ValidationError, "alert", 5000);
                return;
            }

            // save document
            try {
                // The redirect below runs only after a successful update, and it reuses the cancel
                // target.
                ContentService.Update(doc, true);
            } catch (ValidationException ex) {
                SetErrorMessages(ex);
                return;
            }

            Response.Redirect(cancel.HRef);
        }

        /// <summary>
        /// Sets the error messages.
        /// </summary>
        /// <param name="ex">The validation exception.</param>
        private void SetErrorMessages(ValidationException ex)
        {
            // The property and visibility controls mark their own fields first; then the errors
            // are mapped onto this page's fields.
            properties.SetErrorMessages(ex);
            visibility.SetErrorMessages(ex);

            foreach (var error in ex.Errors)
            {
                Sysazo.Lemoon.Web.UI.WebControls.IFormField field = null;

                // Name errors are shown on the title field, because the title is the only
                // name-like input here.
                if (error.PropertyName == "Title")
                    field = title;
                else if (error.PropertyName == "Description")
                    field = description;
                else if (error.PropertyName == "Name")
                    field = title;

                // The first error that no field can show is displayed on its own and ends
                // processing. Any later errors are dropped, and the generic message is not shown.
                if (field != null)
                    field.ValidationError = error.ErrorMessage;
                else
                {
                    SetMessage(error.ErrorMessage, "alert", 5000);
                    return;
                }

            }
            // Reached only when every error was mapped to a field.
            SetMessage(Resources.ValidationError, "alert", 5000);
        }

        /// <summary>
        /// Used by the page markup to build the content URL of an item.
        /// </summary>
        protected string GetUrl(Content item) {
            return Lemoon.Helpers.ContentHelper.Url(item);
        }

        #endregion
    }
}
