/*
 * Serves the administration page for system information, with the visible panel chosen by the
 * "tab" query value. Before the page is built, a request carrying "d" or "v" streams a file from
 * App_Data/Logs as plain text and ends the response. The remaining code fills each tab, which
 * covers usage sizes, versions and license details, and the log file list. Handlers cover license
 * update, cache clearing, deleting logs (one via a postback event argument, several via checked
 * form items) and sending a test mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using log4net;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core;
using Sysazo.Core.Helpers;
using Sysazo.Core.Repositories;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Web.UI.WebControls;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin.Manage._System
{
    public partial class Default : Sysazo.Lemoon.Web.UI.Admin.PageBase, IPostBackEventHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected string Tab
        {
            get
            {
                // A missing tab value falls back to "about".
                return Request.QueryString["tab"] ?? "about";
            }
        }

        /// <summary>
        /// Filled only in OnLoad when the logs tab is shown; it stays null on the other tabs.
        /// </summary>
        protected List<FileInfo> LogFiles { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // When both are present, "d" (download) wins over "v" (view).
            string file = Request.QueryString["d"] ?? Request.QueryString["v"];

            if (file != null) 
            {
                // Path.GetFileName drops any directory part of the query value, so only a file
                // name inside the logs folder is looked up. A missing file simply falls through to
                // the normal page.
                var logfile = new FileInfo(SysazoContext.Current.ApplicationDirectory + @"App_Data/Logs/" + Path.GetFileName(file));

                if (logfile.Exists) 
                {
                    Response.ClearContent();
                    Response.ClearHeaders();

                    // The length is read from FileInfo before copying, so a log that grows
                    // meanwhile may not match the header.
                    Response.AddHeader("Content-Length", logfile.Length.ToString());
                    Response.ContentType = "text/plain";

                    if (Request.QueryString["d"] != null)
                    {
                        // The attachment disposition makes the browser download the file. Without
                        // it ("v"), the text is shown inline.
                        Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", logfile.Name));
                    }

                    // FileShare.ReadWrite lets a log still open for writing elsewhere be read.
                    using (var fs = new FileStream(logfile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        fs.CopyTo(Response.OutputStream);
                    }

                    // Ending here stops the rest of the page from rendering into the file output.
                    Response.End();
                }
            }

            MainMenu.Selected = "manage";

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.SystemInformation });

            Heading = Resources.SystemInformation;

            // System
            TabStrip.Items.Add(new MenuItem { Text = Resources.AboutLemoon, HRef = "~/admin/manage/system/default.aspx?tab=about", IsSelected = Tab == "about" });
            about.Visible = Tab == "about";

            TabStrip.Items.Add(new MenuItem { Text = Resources.Usage, HRef = "~/admin/manage/system/default.aspx?tab=usage", IsSelected = Tab == "usage" });
            TabStrip.Items.Add(new MenuItem { Text = Resources.Logs, HRef = "~/admin/manage/system/default.aspx?tab=logs", IsSelected = Tab == "logs" });
            TabStrip.Items.Add(new MenuItem { Text = "Test mail settings", HRef = "~/admin/manage/system/default.aspx?tab=mail", IsSelected = Tab == "mail" });

            // Non-admins do not see the buttons panel.
            if (!User.IsAdmin)
            {
                buttons.Visible = false;
            }

            delete.OnClientClick = string.Format("return window.confirm('{0}');", Resources.ConfirmDeleteLogs);

            if (!Page.IsPostBack) 
            {
                // The delete button starts disabled on the first load. On postback this attribute
                // is not added again.
                delete.Attributes.Add("disabled", "disabled");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Any tab value other than logs, usage or mail is treated as "about".
            if (Tab == "logs") 
            {
                LogFiles = Directory.GetFiles(SysazoContext.Current.ApplicationDirectory + @"App_Data/Logs").ToList().ConvertAll(x => new FileInfo(x));
            }
            else if (Tab == "usage") 
            {
                repoSize.Text = FileHelper.FileSizeAsString(ServiceLocator.Get<IRepositoryProvider>().TotalSize);
                blobSize.Text = FileHelper.FileSizeAsString(ServiceLocator.Get<BlobService>().TotalSize);

                cacheCount.Text = System.Web.HttpRuntime.Cache.Count.ToString();
            }
            else if (Tab == "mail")
            { 
                
            }
            else
            {
                about.Visible = true;

                var version = Assembly.GetAssembly(typeof(SysazoContext)).GetName().Version;
                coreVersion.Text = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
                
                version = Assembly.GetExecutingAssembly().GetName().Version;
                lemoonVersion.Text = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);

                about.Visible = true;

                var license = ServiceLocator.Get<LicenseService>().Get();
                licenseKey.Text = license.Key;
                licenseIssuedTo.Text = license.IssuedTo;
                // A null expiry shows "Never"; otherwise the date uses the current culture's short
                // date pattern.
                licenseExpires.Text = license.Expires == null ? Resources.Never : license.Expires.Value.ToString("d");
                support.Text = license.HasModule("Support") ? Resources.Yes : Resources.No;
            }
        }

        public void update_Click(object sender, EventArgs e)
        {
            // Non-admin clicks do nothing.
            if (User.IsAdmin) 
            {
                var licenseService = ServiceLocator.Get<LicenseService>();

                var license = licenseService.Update();

                // A failed update returns before the displayed license fields are touched, so they
                // keep their earlier values.
                if (license == null)
                {
                    SetMessage(Resources.License_UpdateFailed, "alert", 0);

                    return;
                }

                licenseKey.Text = license.Key;
                licenseIssuedTo.Text = license.IssuedTo;
                licenseExpires.Text = license.Expires == null ? Resources.Never : license.Expires.Value.ToString("d");
                support.Text = license.HasModule("Support") ? Resources.Yes : Resources.No;

                SetMessage(Resources.License_Updated, "info", 3000);
            }
        }

        public void clearCache_Click(object sender, EventArgs e)
        {
            var cacheService = ServiceLocator.Get<CacheService>();
            cacheService.Clear();

            Response.Redirect("~/admin/manage/system/default.aspx?tab=cache");
        }

        /// <summary>
        /// Called for postbacks targeted at the page itself; the argument is the name of one log
        /// file to delete.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            string file = eventArgument;

            var logfile = new FileInfo(SysazoContext.Current.ApplicationDirectory + @"App_Data/Logs/" + Path.GetFileName(file));

            logfile.Delete();

            // Redirecting returns the browser to the logs list with a fresh request.
            Response.Redirect("~/admin/manage/system/default.aspx?tab=logs");
        }

        protected void delete_Click(object sender, EventArgs e)
        {
            // GetValues returns every posted value named "item", one per checked log file.
            var logfiles = Request.Form.GetValues("item");

            foreach(var file in logfiles) {
                // Each value is reduced to its file name before deletion, as in OnInit.
                var logfile = new FileInfo(SysazoContext.Current.ApplicationDirectory + @"App_Data/Logs/" + Path.GetFileName(file));
                logfile.Delete();
            }

            Response.Redirect("~/admin/manage/system/default.aspx?tab=logs");
        }

        protected void sendMail_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless every validator on the page passes.
            if (Page.IsValid)
            {
                MailMessage mail = new MailMessage("noreply@mailer.example", email.Value);
                mail.Body = "This is a test message sent from Lemoon.";
                mail.Subject = "Lemoon test message";

                try
                {
                    // The parameterless SmtpClient takes its host and delivery settings from the
                    // application's mail configuration.
                    SmtpClient mailClient = new SmtpClient();
                    mailClient.Send(mail);

                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "alertscript", "alert('Mail successfully sent. Please verify that you received an email from noreply@mailer.example');", true);
                }
                catch (Exception ex)
                {
                    // Success and failure are both reported through a browser alert. On failure,
                    // the exception message is inserted into the script text.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "alertscript", string.Format("alert('An error occurred when sending the mail. Exception: {0}');", ex.Message), true);
                }
            }
        }

    }
}
