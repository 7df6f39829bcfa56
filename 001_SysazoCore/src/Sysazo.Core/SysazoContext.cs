/*
 * Holds per-request state (site, user, current content, preview, route data and a request timer)
 * and exposes one instance through Current. Inside a web request the instance lives in
 * HttpContext.Items, so it is created on first access and dropped with the request. Outside one,
 * it is kept in CallContext, so code without HttpContext still gets an instance. A new instance
 * starts on the shared site with language "en", the anonymous user and the Published content
 * filter. ApplicationDirectory and ApplicationPath are resolved on first read, and internal
 * setters can fill them beforehand so no HttpContext is needed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.Routing;
using Sysazo.Core.Model;
using Sysazo.Core.Services;

namespace Sysazo.Core
{
    [Serializable]
    public class SysazoContext
    {
        /// <summary>
        /// The constructor is internal, so outside this assembly an instance is obtained only
        /// through Current.
        /// </summary>
        internal SysazoContext()
        {
            Site = new Site
            {
                ID = SiteService.SharedID,
                LanguageCode = "en"
            };
            User = UserService.GetAnonymous();
            Content = null;
            Preview = new Preview();
            ContentFilter = ContentFilter.Published;
            RequestTimer = new Stopwatch();
        }

        public static SysazoContext Current
        {
            get
            {
                // Both branches use the key "SysazoContext" and create the instance on first read,
                // so repeated reads in the same scope return the same object.
                if (HttpContext.Current != null)
                {
                    if (HttpContext.Current.Items["SysazoContext"] == null)
                    {
                        HttpContext.Current.Items["SysazoContext"] = new SysazoContext();
                    }
                    return (SysazoContext)HttpContext.Current.Items["SysazoContext"];
                }
                else
                {
                    if (CallContext.GetData("SysazoContext") == null)
                    {
                        CallContext.SetData("SysazoContext", new SysazoContext());
                    }
                    return (SysazoContext)CallContext.GetData("SysazoContext");
                }
            }
        }

        public Content Content { get; set; }
        public Site Site { get; set; }

        // Set references to current User and assign logging properties
        private User _user;
        /// <summary>
        /// Setting the user also stores its username in the log4net thread context under "user".
        /// Setting null leaves the previous username in the log context.
        /// </summary>
        public User User
        {
            get { return _user; }
            set
            {
                _user = value;
                if (_user != null)
                {
                    log4net.ThreadContext.Properties["user"] = _user.Username;
                }
            }
        }

        public RequestLocation RequestLocation { get; set; }
        public ContentFilter ContentFilter { get; set; }
        public Preview Preview { get; set; }

        // Set applicationDirectory explicity to bypass
        // the need for HttpContext (thus running safely from tests)
        private String _applicationDirectory;
        /// <summary>
        /// The resolved value is cached on this instance; an empty string counts as unset and
        /// triggers a fresh lookup.
        /// </summary>
        public String ApplicationDirectory
        {
            get
            {
                if (String.IsNullOrEmpty(_applicationDirectory))
                {
                    if (HttpContext.Current != null)
                    {
                        _applicationDirectory = HttpContext.Current.Server.MapPath("~/");
                    }
                    else
                    {
                        // Without HttpContext, the directory of the executing assembly is used
                        // with a trailing separator added, so it ends in a separator just like the
                        // mapped "~/" path.
                        _applicationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
                    }
                }
                return _applicationDirectory;
            }
            internal set { _applicationDirectory = value; }
        }

        // Set applicationPath explicity to bypass
        // the need for HttpContext (thus running safely from tests)
        private String _applicationPath;
        /// <summary>
        /// Always ends with "/": an application path "/app" becomes "/app/", and the root "/" stays
        /// unchanged.
        /// </summary>
        public String ApplicationPath
        {
            get
            {
                if (String.IsNullOrEmpty(_applicationPath))
                {
                    if (HttpContext.Current != null && HttpContext.Current.Request != null)
                    {
                        _applicationPath = HttpContext.Current.Request.ApplicationPath;
                        if (!_applicationPath.EndsWith("/"))
                            _applicationPath += "/";
                    }
                    else
                    {
                        _applicationPath = "/";
                    }
                }
                return _applicationPath;
            }
            internal set { _applicationPath = value; }
        }

        public RouteData RouteData { get; internal set; }
        /// <summary>
        /// The constructor creates this timer but does not start it.
        /// </summary>
        public Stopwatch RequestTimer { get; internal set; }
    }
}
