/*
 * Static helpers for admin pages. They cover a checkout test that refuses a page with HTTP 403, a
 * recursive control lookup by ID, the form's default button, and keyboard shortcuts registered as
 * startup script. They also keep the tab and view last chosen in the files and content areas in
 * the session, with a default when none is stored.
 */
using System;
using System.Web;
using System.Web.UI;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Helpers
{
    public static class PageHelper
    {
        private const string FilesTabKey = "lemoon.files.tab";
        private const string FilesViewKey = "lemoon.files.view";
        private const string ContentTabKey = "lemoon.content.tab";
        private const string ContentViewKey = "lemoon.content.view";

        #region Access

        /// <summary>
        /// Refuses the page when the content is checked out by another user (administrators pass).
        /// </summary>
        public static void CheckPageAccess(Page page, Content content, bool allowLocked)
        {
            var user = SysazoContext.Current.User;
            // Passes when there is no content, locks are allowed, the content is unlocked, the
            // current user holds the lock, or the user is an administrator.
            if (content != null && !allowLocked && content.IsLocked && content.LockedByID != user.ID && !user.IsAdmin)
            {
                throw new HttpException(403, String.Format(Resources.PageIsCheckedOut, content.LockedBy.DisplayName));
            }
        }

        #endregion

        #region Controls

        /// <summary>
        /// Depth-first with the root first; returns the first control whose ID matches, or null,
        /// regardless of naming containers.
        /// </summary>
        public static Control FindControlRecursive(this Control root, string id)
        {
            if (root.ID == id)
            {
                return root;
            }

            foreach (Control child in root.Controls)
            {
                var control = FindControlRecursive(child, id);
                if (control != null)
                {
                    return control;
                }
            }

            return null;
        }

        /// <summary>
        /// Makes the button the one that Enter submits.
        /// </summary>
        public static void SetDefaultButton(Web.UI.Admin.PageBase page, string uniqueId)
        {
            // the form looks the button up from its naming container (the master page, if any)
            var container = page.Form.NamingContainer;
            // With container UniqueID "ctl00" and separator '$', "ctl00$main$save" becomes
            // "main$save"; when the container is the page itself the ID is kept whole.
            var prefix = container is Page ? String.Empty : container.UniqueID + page.IdSeparator;
            page.Form.DefaultButton = uniqueId.StartsWith(prefix) ? uniqueId.Substring(prefix.Length) : uniqueId;
        }

        /// <summary>
        /// Runs the script when the keys of the shortcut (e.g. "Ctrl+S") are pressed on the page.
        /// </summary>
        public static void AddShortcut(Web.UI.Admin.PageBase page, string shortcut, string script)
        {
            // "Ctrl + S" becomes ["ctrl", "s"]: the last part is the key, and modifiers count
            // wherever they appear.
            var keys = shortcut.ToLowerInvariant().Replace(" ", String.Empty).Split('+');
            var key = keys[keys.Length - 1];
            var ctrl = Array.IndexOf(keys, "ctrl") >= 0;
            var alt = Array.IndexOf(keys, "alt") >= 0;
            var shift = Array.IndexOf(keys, "shift") >= 0;

            // Keyed by the shortcut, so each one is registered once per page. Modifiers must match
            // exactly, so Ctrl+S does not fire on Ctrl+Shift+S, and returning false stops the
            // browser's own action. The key is encoded, but the script is inserted as given.
            page.ClientScript.RegisterStartupScript(typeof(PageHelper), "shortcut." + shortcut, String.Format(
                "$(document).keydown(function(e) {{ if (e.ctrlKey == {0} && e.altKey == {1} && e.shiftKey == {2} && (e.key || '').toLowerCase() == '{3}') {{ {4}; return false; }} }});",
                ctrl ? "true" : "false", alt ? "true" : "false", shift ? "true" : "false", HttpUtility.JavaScriptStringEncode(key), script), true);
        }

        #endregion

        #region Tabs and views (kept for the session)

        public static string GetFilesTab()
        {
            return Get(FilesTabKey) ?? "tree";
        }

        public static void SetFilesTab(string tab)
        {
            Set(FilesTabKey, tab);
        }

        public static string GetFilesView()
        {
            return Get(FilesViewKey) ?? "thumbs";
        }

        public static void SetFilesView(string view)
        {
            Set(FilesViewKey, view);
        }

        public static string GetContentTab()
        {
            return Get(ContentTabKey) ?? "tree";
        }

        public static string GetContentView()
        {
            return Get(ContentViewKey) ?? "teaser";
        }

        public static void SetContentView(string view)
        {
            Set(ContentViewKey, view);
        }

        private static string Get(string key)
        {
            // A missing or non-string session value gives null, so each getter falls back to its
            // default.
            return HttpContext.Current.Session[key] as string;
        }

        private static void Set(string key, string value)
        {
            HttpContext.Current.Session[key] = value;
        }

        #endregion
    }
}
