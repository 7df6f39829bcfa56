/*
 * Prepares the admin upload form for files. OnInit checks the Files policy and Create access on
 * the current content. It then picks the cancel link and the upload endpoint from the "lid" query
 * value or the remembered files tab. OnLoad copies the forms-authentication cookie value into a
 * field, and MaxFileSize reports the configured request size limit.
 */
using System;
using System.Configuration;
using System.Configuration.Assemblies;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Sysazo.Core;
using Sysazo.Core.Collections;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Security;

namespace Sysazo.Lemoon.Admin._File
{
	public class FileUpload : Web.UI.Admin.PageBase
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Upload API URL chosen in OnInit: with lid it targets that language with parentID=0, on
		/// the list tab it has no parameters, and otherwise it targets the current content as
		/// parent.
		/// </summary>
		protected string ScriptUrl;
		/// <summary>
		/// Set in OnLoad to the forms-authentication cookie value, or an empty string when the
		/// request carries no such cookie.
		/// </summary>
		protected string AuthenticationCookie;
		protected const int _uploadLimit = 20000000;

		protected FileMenu fileMenu;
		protected Fieldset fieldset;
		protected FolderField destination;
		protected HtmlGenericControl flashupload;
		protected HtmlGenericControl selectFile;
		protected UploadField uploadsimple;
		protected Sysazo.Lemoon.Web.UI.WebControls.TextField description;
		protected Sysazo.Lemoon.Web.UI.WebControls.BooleanField uncompress;
		
		protected Web.UI.Admin.WebControls.HtmlButton save;
		protected Anchor cancel;

		protected string MaxFileSize
		{
			get
			{
				// MaxRequestLength is in kilobytes, so a limit of 4096 gives "4096kb"; "20mb" is
				// returned only when the section cannot be read.
				HttpRuntimeSection httpRuntimeSection = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
				if (httpRuntimeSection != null)
					return httpRuntimeSection.MaxRequestLength + "kb";

				return "20mb";
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// The policy and access checks run before any menu, tab or URL is set up.
			CheckPolicy(Policy.Files);
			this.CheckAccess(this.Content, Sysazo.Core.Security.AccessMask.Create);

			MainMenu.Selected = "file";
            Web.UI.Admin.WebControls.BreadCrumbHelper.AddFileBreadCrumbItems(this.BreadCrumb);
			Heading = Sysazo.Lemoon.Properties.Resources.Files;

			TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Sysazo.Lemoon.Properties.Resources.UploadFile});

			string lid = Request.QueryString["lid"];
			selectFile.InnerHtml = Sysazo.Lemoon.Properties.Resources.UploadFile;
			if (lid != null)
			{
				cancel.HRef = "~/admin/file/default.aspx?lid=" + lid;
				ScriptUrl = this.ResolveUrl("~/admin/api/file/upload?languageID=" + lid + "&parentID=0");
			}
			else
			{
				// The list tab has no current folder, so the destination folder field is shown for
				// choosing one.
				if (Helpers.PageHelper.GetFilesTab() == "list")
				{
					fileMenu.Visible = false;
					cancel.HRef = "~/admin/file/list.aspx";
					destination.Visible = true;
					ScriptUrl = this.ResolveUrl("~/admin/api/file/upload");
				}
				else
				{
					cancel.HRef = "~/admin/file/default.aspx?id=" + Content.ID;
					ScriptUrl = this.ResolveUrl("~/admin/api/file/upload?languageID=" + Site.LanguageID + "&parentID=" + Content.ID);	
				}
			}

			// Tells client script that Windows authentication is in use.
			if (SysazoConfiguration.Current.WindowsAuthentication)
				this.Page.ClientScript.RegisterStartupScript(this.GetType(), "fallback", "isWindowsAuthentication = true;", true);
		}
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			AuthenticationCookie = Request.Cookies[FormsAuthentication.FormsCookieName] == null ? string.Empty : Request.Cookies[FormsAuthentication.FormsCookieName].Value;
		}


	}
}
