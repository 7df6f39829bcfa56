/*
 * Renders a text area as a TinyMCE editor. Before rendering it registers the editor and translate
 * script includes, a shared gzip loader startup script once per page, and an init script chosen by
 * Mode. It then sets the size, a CSS class built from Mode, and a hidden field holding the current
 * content's slug. Both scripts are read from App_Data/Settings and kept in the ASP.NET cache until
 * their file changes.
 */
using Sysazo.Core;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Web;
    using System.Web.Caching;
    using System.Web.UI.WebControls;

    public class TinyMCE : Editor
    {
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterClientScriptInclude("tinymce", ResolveUrl("~/admin/js/tiny_mce/tiny_mce_gzip.js"));
            Page.ClientScript.RegisterClientScriptInclude("googletranslate", ResolveUrl("~/admin/js/jquery.translate-1.4.7.min.js"));
            if (!Page.ClientScript.IsStartupScriptRegistered("tinymce-gzip"))
            {
                // The gzip script is registered once per page, however many editors there are. It
                // is added without script tags (last argument false), unlike the init script, so
                // the file must supply its own tags.
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "tinymce-gzip", GetGzipInitScript(), false);
            }

            if (!Page.ClientScript.IsStartupScriptRegistered("tinymce-" + Mode))
            {
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "tinymce" + Mode, GetInitScript(), true);
            }

            // The class name carries Mode's text. Rows and Columns are fixed here, overriding any
            // values set on the control earlier.
            CssClass = "tinymce-" + Mode;
            Rows = 10;
            Columns = 80;

            if (!string.IsNullOrEmpty(Width.ToString()))
            {
                Style.Add("width", Width.ToString());
            }

            if (!string.IsNullOrEmpty(Height.ToString()))
            {
                Style.Add("height", Height.ToString());
            }

            var slug = string.Empty;
            if (SysazoContext.Current.Content != null)
                slug = SysazoContext.Current.Content.Slug;

            // Holds an empty string when the current context has no content.
            Page.ClientScript.RegisterHiddenField("lemoon.content.slug", slug);
        }

        /// <summary>
        /// Gets the gzip init script.
        /// </summary>
        /// <returns></returns>
        private string GetGzipInitScript()
        {
            const string key = "tinymce-gzip.js";
            var gzipInitScript = HttpContext.Current.Cache[key] as string;
            if (gzipInitScript == null)
            {
                var path = HttpContext.Current.Server.MapPath("~/App_Data/Settings/" + key);
                gzipInitScript = File.ReadAllText(path);
                // The cache entry depends on the file, so editing the file drops the entry and the
                // next request reads it again; otherwise the entry never expires.
                HttpContext.Current.Cache.Insert(key, gzipInitScript, new CacheDependency(path), DateTime.MaxValue, TimeSpan.Zero);
            }

            return gzipInitScript;
        }

        /// <summary>
        /// Gets the init script.
        /// </summary>
        /// <returns></returns>
        private string GetInitScript()
        {
            var key = "tinymce-" + Mode + ".js";
            var initScript = HttpContext.Current.Cache[key] as string;
            if (initScript == null)
            {
                var path = HttpContext.Current.Server.MapPath("~/App_Data/Settings/" + key);
                initScript = File.ReadAllText(path);
                HttpContext.Current.Cache.Insert(key, initScript, new CacheDependency(path), DateTime.MaxValue, TimeSpan.Zero);
            }

            // Applied after caching, so the cached text stays without a language option. The
            // option is spliced in before the last closing brace: text ending "...});" becomes
            // everything before that brace, trimmed, plus ",\r\n  language: \"sv\"\r\n});". A
            // script with no "}" makes LastIndexOf return -1, and Substring then throws.
            if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "sv")
            {
                var i = initScript.LastIndexOf("}");
                initScript = initScript.Substring(0, i).Trim() + ",\r\n  language: \"sv\"\r\n});";
            }

            return initScript;
        }
    }
}
