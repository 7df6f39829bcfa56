/*
 * Publishes files that already sit in the server's App_Data/Upload folder as content. OnInit
 * checks the files policy and edit access, reads the target from the query string, and on first
 * load lists the upload folder. save_Click handles each selected file. A selected zip is unpacked
 * through ContentHelper when the user asks for that; any other file becomes a binary document that
 * is inserted and given inherited permissions. Each source file is then deleted, and the user is
 * redirected to the URL stored in cancel.HRef.
 */
using System;
using System.Collections.Generic;
using Sysazo.Core.Services;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Model;
using System.IO;
using Sysazo.Lemoon.Helpers;

namespace Sysazo.Lemoon.Admin._File
{
    public class FileUploadLocal : PageBase
    {
        /// <summary>
        /// Parsed from "lid"; a nonzero value means files go to the root of that language's site
        /// instead of under a parent.
        /// </summary>
        private int _languageID;
        /// <summary>
        /// Parsed from "id"; used as the parent only when _languageID is 0.
        /// </summary>
        private int _parentID;

        protected Web.UI.Admin.WebControls.Fieldset fieldset;
        protected Web.UI.WebControls.SelectManyField localfiles;
        protected Web.UI.WebControls.TextField description;
        protected Web.UI.WebControls.BooleanField uncompress;
        protected Web.UI.Admin.WebControls.Button save;
        protected Web.UI.Admin.WebControls.Anchor cancel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.Files);
            CheckAccess(Content, AccessMask.Edit);

            MainMenu.Selected = "file";
            BreadCrumbHelper.AddFileBreadCrumbItems(BreadCrumb);

            Heading = Resources.File;
            TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Resources.UploadLocalFile });

            // TryParse leaves 0 when the parameter is missing or not a number, which selects the
            // parent-based path.
            int.TryParse(Request.QueryString["lid"], out _languageID);
            int.TryParse(Request.QueryString["id"], out _parentID);


            // The file list is built only on first load, not on postbacks.
            if (!this.Page.IsPostBack)
            {

                // The folder is created on demand; any failure is rethrown with the full path so
                // the message shows where creation was attempted.
                if (!Directory.Exists(this.Server.MapPath("~/App_Data/Upload")))
                {
                    try
                    {
                        Directory.CreateDirectory(this.Server.MapPath("~/App_Data/Upload"));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(
                            string.Format("Could not create the upload directory: {0}", this.Server.MapPath("~/App_Data/Upload")), 
                            ex);
                    }
                }

                List<Web.UI.WebControls.ListItem<string>> files = new List<Web.UI.WebControls.ListItem<string>>();
                if (Directory.GetFiles(this.Server.MapPath("~/App_Data/Upload")).Length > 0)
                {
                    foreach (string fn in Directory.GetFiles(this.Server.MapPath("~/App_Data/Upload")))
                    {
                        // The text is the bare file name and the value is the full path, so
                        // localfiles.Value returns full paths for save_Click to open and delete.
                        files.Add(new Web.UI.WebControls.ListItem<string>(Path.GetFileName(fn), fn));
                    }
                }
                localfiles.Items = files;
            }

            // The cancel link goes back to the language listing when lid was given, otherwise to
            // the listing of the current content. save_Click also redirects here after saving.
            if (this._languageID != 0)
            {
                cancel.HRef = Sysazo.Core.Helpers.StringHelper.NamedFormat("~/admin/file/default.aspx?lid={languageid}", new { languageid = this._languageID });
            }
            else
            {
                cancel.HRef = Sysazo.Core.Helpers.StringHelper.NamedFormat("~/admin/file/default.aspx?id={id}", new { id = this.Content.ID });
            }
        }

        public void save_Click(object sender, EventArgs e)
        {
            if (this.Page.IsValid)
            {
                Sysazo.Core.Model.Document d = null;
                foreach (string fn in localfiles.Value)
                {
                    // The extension is lower-cased, so "A.ZIP" is unpacked too; a zip with
                    // uncompress unchecked is stored as a single document.
                    if (uncompress.Value && Path.GetExtension(fn).ToLower() == ".zip")
                    {
                        if (_languageID != 0)
                        {
                            // If no site is found, the zip is not published, but it is still
                            // deleted below.
                            var site = SiteService.Get(this._languageID);
                            if (site != null)
                                ContentHelper.PublishCompressedFile(fn, this.Content as Sysazo.Core.Model.Folder, site, description.Text);
                        }
                        else
                        {
                            ContentHelper.PublishCompressedFile(fn, this.Content as Sysazo.Core.Model.Folder, null, description.Text);
                        }
                    }
                    else
                    {
                        FileInfo fi = new FileInfo(fn);
                        // The document type is chosen from the file's extension.
                        d = this.ContentService.ResolveBinaryContent(Sysazo.Core.Helpers.FileHelper.GetExtension(fi.Name));

                        d.Title = fi.Name;
                        d.Description = description.Text;
                        d.Stream = fi.OpenRead();

                        if (_languageID != 0)
                        {
                            var site = SiteService.Get(this._languageID);
                            if (site != null)
                                d.LanguageID = site.LanguageID;
                            // Language-root items have no parent, and their language comes from
                            // the site.
                            d.ParentID = null;
                        }
                        else
                        {
                            d.ParentID = this._parentID;
                            var parent = ContentService.Get<Sysazo.Core.Model.Content>(this._parentID);
                            // Under a parent, the language is copied only when that parent belongs
                            // to the shared site.
                            if (parent != null && parent.Site.ID == SiteService.SharedID)
                            {
                                d.LanguageID = parent.LanguageID;
                            }
                        }
                        ContentService.Insert(d);

                        // Permissions are inherited after Insert because the new d.ID is needed.
                        if (_languageID != 0)
                        {
                            ContentHelper.InheritPermissions(this._languageID, null, d.ID);
                        }
                        else
                        {
                            ContentHelper.InheritPermissions(null, this._parentID, d.ID);
                        }
                    }
                    // Deletion runs for every selected file, zip or not, and any failure to delete
                    // is ignored.
                    try
                    {
                        System.IO.File.Delete(fn);
                    }
                    catch { }
                }
                Response.Redirect(this.cancel.HRef);
            }
            else
            {
                // When validation fails, a startup script registered under the key "enablebuttons"
                // calls ExecuteUpload(false) as the page renders again.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "enablebuttons", "ExecuteUpload(false);", true);
            }
        }
    }
}
