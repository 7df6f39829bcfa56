/*
 * Classifies each ASP.NET request (static file, embedded resource, login, logout, installation,
 * upgrade, message, admin or public), gates it on setup, license and editorial login, and then
 * resolves the user, site, culture, preview settings and content before choosing the handler that
 * renders it. Each pipeline event fills per-request state on SysazoContext.Current, and later
 * events read it. BeginRequest sets RequestLocation, RouteData and ContentFilter.
 * AuthenticateRequest sets User. PostAuthorizeRequest sets Site and the thread cultures.
 * PostAcquireRequestState sets Preview and Content and picks the handler from that Content, so the
 * event order is what makes each step's input available.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Compilation;
using System.Web.Routing;
using System.Web.Security;
using System.Web.UI;
using log4net;
using log4net.Util;
using Sysazo.Core;
using Sysazo.Core.Configuration;
using Sysazo.Core.Daemons;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.Routing;
using Page = System.Web.UI.Page;

namespace Sysazo.Lemoon.Web
{
    /// <summary>
    /// Instance fields hold only the services resolved in Init. Everything that belongs to one
    /// request is kept on SysazoContext.Current, not on the module.
    /// </summary>
    public class LemoonModule : IHttpModule
    {
        /// <summary>
        /// Keys shared with other pages. The Preview* names are used in this class as Session keys,
        /// not as cookie names, despite their suffix.
        /// </summary>
        public const string AdminLanguageCookie = "Lemoon.Admin.Language";
        public const string AdminLanguageParam = "_lang";
        public const string AdminSiteCookie = "Lemoon.Admin.Site.LanguageID";
        public const string LanguageCookie = "Lemoon.Public.Language";
        public const string PreviewModeCookie = "Lemoon.Preview";
        public const string PreviewContentCookie = "Lemoon.Preview.ID";
        public const string PreviewLanguageCookie = "Lemoon.Preview.Language";
        public const string PreviewDateCookie = "Lemoon.Preview.Date";
        public const string PreviewAnonymousCookie = "Lemoon.Preview.Anonymous";
        public const string PreviewUnpublishedCookie = "Lemoon.Preview.Unpublished";
        /// <summary>
        /// Authentication-type strings passed to the GenericIdentity built in AuthenticateRequest,
        /// chosen by User.IsWindowsUser or fixed to Forms for token logins.
        /// </summary>
        public const string Windows = "Windows";
        public const string Forms = "Forms";

        /// <summary>
        /// Class logger for request timing, filter reasons and failures. Its Info and Debug levels
        /// also decide whether BeginRequest starts the request timer and whether EndRequest writes
        /// the timing line.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog _errorlog = LogManager.GetLogger("ErrorLogger");

        private SetupService _setupService;
        private LicenseService _licenseService;
        private SiteService _siteService;
        private ContentService _contentService;
        private PolicyService _policyService;
        private UserService _userService;
        private DaemonService _daemonService;
        private PermissionService _permissionService;

        /// <summary>
        /// Resolves every service once, then subscribes to the pipeline. ASP.NET raises these
        /// events in its own fixed order, so the order of the += lines does not matter.
        /// </summary>
        public void Init(HttpApplication context)
        {
            _setupService = ServiceLocator.Get<SetupService>();
            _licenseService = ServiceLocator.Get<LicenseService>();
            _siteService = ServiceLocator.Get<SiteService>();
            _contentService = ServiceLocator.Get<ContentService>();
            _policyService = ServiceLocator.Get<PolicyService>();
            _userService = ServiceLocator.Get<UserService>();
            _daemonService = ServiceLocator.Get<DaemonService>();
			_permissionService = ServiceLocator.Get<PermissionService>();
			context.BeginRequest += BeginRequest;
            context.AuthenticateRequest += AuthenticateRequest;
            context.PostAuthenticateRequest += PostAuthenticateRequest;
            context.PostAuthorizeRequest += PostAuthorizeRequest;
            context.PostAcquireRequestState += PostAcquireRequestState;
            context.Error += Error;
            context.EndRequest += EndRequest;
        }

        /// <summary>
        /// Releases some of the service references resolved in Init.
        /// </summary>
        public void Dispose()
        {
            _setupService = null;
            _siteService = null;
            _contentService = null;
        }

        /// <summary>
        /// Request classification runs first because CheckInstallationStatus and every later
        /// handler in this class branch on RequestLocation and RouteData.
        /// </summary>
        public void BeginRequest(object sender, EventArgs e)
        {
            SetRequestLocation();
            // These log4net thread properties let any log line written on this thread during the
            // request include the raw URL and the referer.
            ThreadContext.Properties["url"] = HttpContext.Current.Request.RawUrl;
            ThreadContext.Properties["ref"] = HttpContext.Current.Request.ServerVariables["HTTP_REFERER"];

            if (ContextHelper.IsLemoonRequest(SysazoContext.Current))
            {
                // The timer is started only when Info logging is on. EndRequest reads it only when
                // Debug is on, and in log4net Debug being enabled implies Info is enabled, so
                // under a fixed level the timer is already running when it is read.
                if (_log.IsInfoEnabled)
                {
                    SysazoContext.Current.RequestTimer.Reset();
                    SysazoContext.Current.RequestTimer.Start();
                }
                // This may end the request immediately, because Redirect is called with
                // endResponse set to true.
                CheckInstallationStatus();
            }
        }

        /// <summary>
        /// Writes one line per request, for example "GET 404 12ms =&gt; /login". An HttpException
        /// recorded as the last error supplies the status in place of Response.StatusCode, so a 404
        /// thrown by SetSite or SetContent is logged as 404.
        /// </summary>
        public void EndRequest(object sender, EventArgs e)
        {
            if (_log.IsDebugEnabled && ContextHelper.IsLemoonRequest(SysazoContext.Current))
            {
                SysazoContext.Current.RequestTimer.Stop();
                int status = HttpContext.Current.Response.StatusCode;
                string redirect = string.Empty;

                var httpEx = HttpContext.Current.Server.GetLastError() as HttpException;
                if (httpEx != null)
                {
                    status = httpEx.GetHttpCode();
                }

                if (HttpContext.Current.Response.IsRequestBeingRedirected)
                {
                    redirect = " => " + HttpContext.Current.Response.RedirectLocation;
                }

                _log.DebugFormat("{0} {1} {2}ms{3}", HttpContext.Current.Request.RequestType, status, SysazoContext.Current.RequestTimer.ElapsedMilliseconds, redirect);
            }
        }

        /// <summary>
        /// Maps the principal that ASP.NET Forms or Windows authentication produced onto a Lemoon
        /// User record, and installs that record as both SysazoContext.Current.User and
        /// HttpContext.User. Unauthenticated requests can instead log in with an encrypted forms
        /// ticket. Nothing happens until installation is complete.
        /// </summary>
        public void AuthenticateRequest(object sender, EventArgs e)
        {
            if (ContextHelper.IsLemoonRequest(SysazoContext.Current) && BootStrapper.InstallationState == InstallationState.Complete)
            {
                if (HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    User user = null;
                    UserService userService = ServiceLocator.Get<UserService>();
                    var username = HttpContext.Current.User.Identity.Name;
                    // Forms users are looked up within the current membership provider's name.
                    // SignOut only removes the forms cookie for later requests; this request
                    // continues, and a user record still found here is handled by the checks
                    // further down.
                    if (HttpContext.Current.User.Identity is FormsIdentity)
                    {
                        user = userService.GetByUsername(username, Membership.Provider.Name);
                        if (user == null || user.IsLockedOut || !user.IsApproved)
                        {
                            //User has been deleted or locked out.
                            FormsAuthentication.SignOut();
                        }
                    }
                    else if (HttpContext.Current.User.Identity is WindowsIdentity)
                    {
                        username = username.RightAfterLast("\\");
                        user = userService.GetByUsername(username);
                        if (user == null)
                        {
                            // An unknown Windows user is created through SynchronizeUser only when
                            // the Active Directory daemon has AutoImport on. Otherwise user stays
                            // null and the request keeps its plain Windows principal.
                            var activeDirectoryDaemon = _daemonService.Get<ActiveDirectoryDaemon>();
                            if (activeDirectoryDaemon.AutoImport)
                            {
                                user = userService.SynchronizeUser(username, null);
                            }
                        }
                    }

                    // A Forms login with no matching record is signed out. A Windows login with no
                    // record is not signed out; it simply gets no Lemoon user.
                    if (user == null && HttpContext.Current.User.Identity is FormsIdentity)
                    {
                        //User is not on whitelist.
                        FormsAuthentication.SignOut();
                    }

                    // Deleted records are never attached, so such a request keeps the principal
                    // ASP.NET gave it.
                    if (user != null && !user.IsDeleted)
                    {
                        if (user.IsLockedOut || !user.IsApproved)
                        {
                            // Locked-out or unapproved users are sent to the notice page under
                            // admin/message. Messages requests are excluded so that this page
                            // itself can run instead of transferring to itself again.
                            if (SysazoContext.Current.RequestLocation != RequestLocation.Messages)
                            {
                                HttpContext.Current.Server.Transfer("~/admin/message/usernotactivated.aspx");
                                return;
                            }
                        }

                        // The identity keeps the full original name, including any domain part for
                        // Windows users, while the lookup above used the shortened name. The User
                        // object is then assigned as HttpContext.User, so it serves as the
                        // request's principal.
                        user.Identity = new GenericIdentity(HttpContext.Current.User.Identity.Name, user.IsWindowsUser ? Windows : Forms);
                        SysazoContext.Current.User = user; //For Lemoon
                        if (HttpContext.Current != null)
                        {
                            HttpContext.Current.User = user; //For MVC
                        }
                    }
                }
                else
                {
                    //API
                    var authenticationToken = HttpContext.Current.Request.Params["AuthenticationToken"];
                    // Request.Params also searches form fields, cookies and server variables, not
                    // only the query string. A decrypted ticket that has expired is ignored, and
                    // only a user who is neither deleted, locked out nor unapproved is attached.
                    if (authenticationToken != null)
                    {
                        var ticket = FormsAuthentication.Decrypt(authenticationToken);
                        if (ticket != null && !ticket.Expired)
                        {
                            IIdentity formsIdentity = new FormsIdentity(ticket);
                            var userService = ServiceLocator.Get<UserService>();
                            var user = userService.GetByUsername(formsIdentity.Name, Membership.Provider.Name);
                            if (user != null && !user.IsDeleted && !user.IsLockedOut && user.IsApproved)
                            {
                                user.Identity = new GenericIdentity(formsIdentity.Name, Forms);
                                SysazoContext.Current.User = user;
                                if (HttpContext.Current != null)
                                {
                                    HttpContext.Current.User = user; //For MVC
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guards the Admin location only. Login, logout, install, upgrade and message pages sit
        /// under admin but receive their own RequestLocation in SetRequestLocation, so this check
        /// lets them through. Access needs an authenticated user with the EditorialLogin policy.
        /// </summary>
        public void PostAuthenticateRequest(object sender, EventArgs e)
        {
            if (SysazoContext.Current.RequestLocation == RequestLocation.Admin && BootStrapper.InstallationState == InstallationState.Complete)
            {
                if (SysazoContext.Current.User.Identity.IsAuthenticated && _policyService.HasPolicy(SysazoContext.Current.User, Policy.EditorialLogin))
                {
                    // OK
                    return;
                }

                // Under Windows authentication, an authenticated user is sent to set up an
                // administrator while GetAdministrators returns nothing. Any other refused request
                // is answered with a 401 HttpException.
                if (SysazoConfiguration.Current.WindowsAuthentication)
                {
                    if (SysazoContext.Current.User.Identity.IsAuthenticated && CollectionHelper.IsNullOrEmpty<User>(_userService.GetAdministrators(0, 0, null)))
                    {
                        HttpContext.Current.Response.Redirect("~/admin/upgrade/administrator.aspx?ReturnUrl=" + HttpUtility.UrlEncode(HttpContext.Current.Request.Url.PathAndQuery), true);
                        return;
                    }
                    throw new HttpException(401, "Unauthorized");
                }
                else
                {
                    // Under forms authentication the current path and query go to the login page
                    // URL-encoded. For example, /admin/pages.aspx?id=5 becomes
                    // ReturnUrl=%2fadmin%2fpages.aspx%3fid%3d5.
                    HttpContext.Current.Response.Redirect("~/admin/login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(HttpContext.Current.Request.Url.PathAndQuery), true);
                }

            }
        }

        /// <summary>
        /// License and site checks need a configured setup. An unconfigured public request was
        /// already redirected to the installer in BeginRequest, so when SetCulture reads Site for a
        /// public request, SetSite has run first.
        /// </summary>
        public void PostAuthorizeRequest(object sender, EventArgs e)
        {
            if (ContextHelper.IsLemoonRequest(SysazoContext.Current))
            {
                if (_setupService.IsConfigured())
                {
                    CheckLicense();
                    SetSite();
                }
                SetCulture();
            }
        }

        /// <summary>
        /// Runs once session state is available, which SetPreview needs. A handler must already be
        /// mapped, because SetContent and SetHandler branch on its type. Preview comes first, then
        /// Content, then the handler chosen from that Content.
        /// </summary>
        public void PostAcquireRequestState(object sender, EventArgs e)
        {
            if (ContextHelper.IsLemoonRequest(SysazoContext.Current) && HttpContext.Current.Handler != null && BootStrapper.InstallationState == InstallationState.Complete)
            {
                SetPreview();
                SetContent();
                SetHandler();
            }
        }

        /// <summary>
        /// Logs only exceptions that are not HttpExceptions, plus HttpExceptions with code 500. The
        /// 401 and 404 exceptions thrown by this class are skipped here; the places that throw them
        /// log the reason themselves. The error is not cleared, so ASP.NET's own error handling
        /// still runs.
        /// </summary>
        public void Error(object sender, EventArgs e)
        {
            var exception = HttpContext.Current.Server.GetLastError();
            if (exception != null)
            {
                var httpException = exception as HttpException;
                if (httpException == null || httpException.GetHttpCode() == 500)
                {
                     _log.Error(exception);
                }
            }
        }

        #region Request Filtering

        /// <summary>
        /// RouteData is stored for later use by SetSite ("lid"), SetContent ("slug") and GetInt. A
        /// route whose handler is an ILemoonRouteHandler skips the static-file and
        /// embedded-resource tests, so a routed URL ending in ".xml" still reaches the later
        /// checks. The admin subfolders are tested before IsAdmin, so "/admin/install/default.aspx"
        /// becomes Installation, not Admin.
        /// </summary>
        private void SetRequestLocation()
        {
            bool isMvcRequest = false;
            SysazoContext.Current.RouteData = RouteTable.Routes.GetRouteData(new HttpContextWrapper(HttpContext.Current));
            if (SysazoContext.Current.RouteData != null)
            {
                isMvcRequest = (SysazoContext.Current.RouteData.RouteHandler is ILemoonRouteHandler);
            }

            var request = HttpContext.Current.Request;
            if (!isMvcRequest && IsStaticFileRequest(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.StaticFile;
            }
            else if (!isMvcRequest && IsEmbeddedResource(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.EmbeddedResource;
            }
            else if (IsLogin(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.Login;
            }
            else if (IsLogout(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.Logout;
            }
            else if (IsInstallation(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.Installation;
            }
            else if (IsUpgrade(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.Upgrade;
            }
            else if (IsMessages(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.Messages;
            }
            else if (IsAdmin(request))
            {
                SysazoContext.Current.RequestLocation = RequestLocation.Admin;
                // Only the Admin and NotSpecified branches set ContentFilter. Admin pages work on
                // unpublished content, while public pages use PublishedCreate.
                SysazoContext.Current.ContentFilter = ContentFilter.Unpublished;
            }
            else
            {
                SysazoContext.Current.RequestLocation = RequestLocation.NotSpecified;
                SysazoContext.Current.ContentFilter = ContentFilter.PublishedCreate;
            }
        }

        /// <summary>
        /// Works in both directions. While setup is unconfigured, everything except the installer
        /// is sent to it. Once setup is configured, the installer pages send the user to the admin
        /// home.
        /// </summary>
        private void CheckInstallationStatus()
        {
            if (SysazoContext.Current.RequestLocation != RequestLocation.Installation && !_setupService.IsConfigured())
            {
                HttpContext.Current.Response.Redirect("~/admin/install/default.aspx", true);
            }
            else if (SysazoContext.Current.RequestLocation == RequestLocation.Installation && _setupService.IsConfigured())
            {
                HttpContext.Current.Response.Redirect("~/admin/default.aspx", true);
            }
        }

        /// <summary>
        /// Only the Admin location is checked. The license upgrade page lies under admin/upgrade
        /// and the notice under admin/message, so neither target is classified as Admin and the
        /// redirect cannot repeat.
        /// </summary>
        private void CheckLicense()
        {
            if (SysazoContext.Current.RequestLocation == RequestLocation.Admin)
            {
                var license = _licenseService.Get();
                if (!_licenseService.IsValid(license))
                {
                    if (SysazoContext.Current.User.IsAdmin)
                    {
                        HttpContext.Current.Response.Redirect("~/admin/upgrade/license.aspx", true);
                    }
                    else
                    {
                        HttpContext.Current.Response.Redirect("~/admin/message/invalidlicense.aspx", true);
                    }
                }
            }
        }

        /// <summary>
        /// Public requests resolve the site from the route's "lid" value or the host name.
        /// Admin-side requests use a cookie or a default site. Installation and Login requests
        /// return before anything is resolved, so Site stays unset for them.
        /// </summary>
        private void SetSite()
        {
            if (SysazoContext.Current.RequestLocation == RequestLocation.Installation || SysazoContext.Current.RequestLocation == RequestLocation.Login)
            {
                return;
            }

            Site site = null;
            var response = HttpContext.Current.Response;
            var request = HttpContext.Current.Request;

            if (SysazoContext.Current.RequestLocation == RequestLocation.NotSpecified)
            {
                // The route value is a one-character prefix followed by a number, and Substring(1)
                // drops the prefix. For example, "~3" gives languageID 3.
                var identifer = SysazoContext.Current.RouteData != null ? (string)SysazoContext.Current.RouteData.Values["lid"] : null;
                int languageID = 0;
                if (identifer != null && int.TryParse(identifer.Substring(1), out languageID))
                {
                    site = _siteService.GetInternal(languageID);
                    // A "~" prefix on a visible, non-shared site also pins the public language
                    // cookie for a year, then redirects to the same URL without the identifier. If
                    // Url(site) were "/sv/", then "/~3/news" would become "/sv" + "/news" =
                    // "/sv/news".
                    if (site != null && identifer.StartsWith("~") && site.ID != SiteService.SharedID && _siteService.Filter(site) != null)
                    {
                        //Force language cookie to match explicit language request.
                        HttpCookie c = new HttpCookie(LanguageCookie, site.LanguageID.ToString());
                        c.Expires = DateTime.Now.AddYears(1);
                        // Add is used when the browser sent no such cookie; otherwise Set replaces
                        // any same-named cookie already in the response.
                        if (request.Cookies[LanguageCookie] == null)
                        {
                            response.Cookies.Add(c);
                        }
                        else
                        {
                            response.Cookies.Set(c);
                        }

                        var redirectUrl = ContentHelper.Url(site).LeftBeforeLast("/") + request.RawUrl.RightAfter(identifer);
                        response.Redirect(redirectUrl, true);
                    }
                }
                
                if (site == null)
                {
                    bool wasCatchAll;
                    // The host-name lookup runs only when "lid" did not select a site.
                    site = _siteService.GetByHostNameInternal(request.Url.Host, out wasCatchAll);
                    if (site != null)
                    {
                        // Only a multi-language root reached through a catch-all match chooses a
                        // language. The cookie is tried first, then the browser's Accept-Language
                        // list.
                        if (wasCatchAll && site.IsMultiLanguage)
                        {
                            //Use cookie then browser preference to multi-language root.
                            List<Site> languages = _siteService.GetLanguagesInternal(site.ID);
                            Site selected = null;
                            if (request.Cookies[LanguageCookie] != null)
                            {
                                languageID = 0;
                                if (int.TryParse(request.Cookies[LanguageCookie].Value, out languageID))
                                {
                                    selected = languages.FirstOrDefault(x => x.LanguageID == languageID);
                                }
                            }
                            string[] browserprefs = HttpContext.Current.Request.UserLanguages;
                            if (selected == null && browserprefs != null)
                            {
                                // Each browser entry is reduced to a lowercase bare language code.
                                // For example, "en-US;q=0.8" becomes "en". The first site in the
                                // languages list whose code appears anywhere in the browser list
                                // wins, whatever the browser's own ranking.
                                browserprefs = browserprefs.ToList().Select(x => x.LeftBefore(";").LeftBefore("-").ToLower()).ToArray();
                                selected = languages.FirstOrDefault(x => browserprefs.Contains(x.LanguageCode));
                            }

                            // A matched but disabled language is ignored, and the root site found
                            // by host name is kept.
                            if (selected != null && selected.IsEnabled)
                            {
                                site = selected;
                            }
                        }
                    }
                }

                // Disabled sites and sites that the site filter hides produce the same 404. The
                // reason is logged at Info with the site's system name and language code.
                if (site != null && !site.IsEnabled)
                {
                    _log.InfoFormat("{0}: {1} [{2}]", FilterReason.SiteDisabled, site.SystemName, site.LanguageCode);
                    throw new HttpException(404, "Not Found");
                }

                if (site != null && _siteService.Filter(site) == null)
                {
                    _log.InfoFormat("{0}: {1} [{2}]", FilterReason.Unauthorized, site.SystemName, site.LanguageCode);
                    throw new HttpException(404, "Not Found");
                }
            }
            else
            {
                // The admin site cookie holds an id passed to SiteService.Get. The fallbacks run
                // in order: the cookie's site, then the default site, then the first site that is
                // not the shared one.
                var id = 0;
                if (request.Cookies[AdminSiteCookie] != null && int.TryParse(request.Cookies[AdminSiteCookie].Value, out id))
                {
                    site = _siteService.Get(id);
                }
                site = site ?? _siteService.GetDefault() ?? _siteService.GetAll().FirstOrDefault(x => x.ID != SiteService.SharedID);
            }

            // Both branches end here. With no site resolved, the request gets a 404 and an Error
            // log line with the raw URL.
            if (site == null)
            {
                _log.Error("Could not resolve site for " + request.RawUrl);
                throw new HttpException(404, "Not Found");
            }

            SysazoContext.Current.Site = site;
        }

        /// <summary>
        /// Public requests take the site's language code. Admin-side requests try the _lang query
        /// value, then the cookie, then the thread's current UI language, and keep the result only
        /// if it is among the configured languages. For example, ?_lang=de with only en and sv
        /// configured writes a "de" cookie but falls back to the first configured language.
        /// </summary>
        private void SetCulture()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            string cultureCode = null;
            if (SysazoContext.Current.RequestLocation == RequestLocation.NotSpecified)
            {
                cultureCode = SysazoContext.Current.Site.LanguageCode;
            }
            else
            {
                if (request.QueryString[AdminLanguageParam] != null)
                {
                    cultureCode = request.QueryString[AdminLanguageParam];
                    // The cookie is written before the code is validated, so an unsupported _lang
                    // value is still stored in it.
                    HttpCookie c = new HttpCookie(AdminLanguageCookie, cultureCode);
                    c.Expires = DateTime.Now.AddYears(1);
                    if (request.Cookies[AdminLanguageCookie] == null)
                    {
                        response.Cookies.Add(c);
                    }
                    else
                    {
                        response.Cookies.Set(c);
                    }
                }
                else if (request.Cookies[AdminLanguageCookie] != null)
                {
                    cultureCode = request.Cookies[AdminLanguageCookie].Value;
                }
                else
                {
                    cultureCode = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                }

                if (cultureCode != null)
                {
                    bool isSupported = false;
                    foreach (LanguageConfiguration ci in SysazoConfiguration.Current.Languages)
                    {
                        if (ci.Code.Equals(cultureCode, StringComparison.OrdinalIgnoreCase))
                        {
                            isSupported = true;
                            break;
                        }
                    }
                    if (!isSupported)
                    {
                        cultureCode = null; //force default
                    }
                }
                // Requires at least one configured language, since index 0 is read whenever the
                // chosen code was rejected or absent.
                cultureCode = cultureCode ?? SysazoConfiguration.Current.Languages[0].Code;
            }

            // This mapping applies to public and admin requests alike.
            if (cultureCode == "zh")
            {
                cultureCode = "zh-CN"; //force Simplified Chinese
            }

            // CreateSpecificCulture turns a neutral name into a specific culture; for example,
            // "sv" gives sv-SE. The neutral check below guards the CurrentCulture assignment, and
            // a code .NET does not know throws here.
            CultureInfo culture = CultureInfo.CreateSpecificCulture(cultureCode);
            Thread.CurrentThread.CurrentUICulture = culture;
            if (!culture.IsNeutralCulture)
            {
                Thread.CurrentThread.CurrentCulture = culture; //Avoid "Culture ID 0 (0x0) is a neutral culture; a specific culture is required"
            }
        }

        /// <summary>
        /// Copies preview settings from Session into SysazoContext.Current.Preview. Preview and
        /// PreviewDraft take a content id and a language. PreviewSite takes a language, a date
        /// (defaulting to UTC now) and anonymous and unpublished flags (defaulting to false). Any
        /// other mode leaves Preview as it was. Failures are logged and swallowed so the request
        /// continues without preview, for example when the session holds a value that cannot be
        /// unboxed as PreviewMode.
        /// </summary>
        private void SetPreview()
        {
            try
            {
                if (HttpContext.Current.Session != null && HttpContext.Current.Session[PreviewModeCookie] != null)
                {
                    PreviewMode mode = (PreviewMode)HttpContext.Current.Session[PreviewModeCookie];
                    if (mode == PreviewMode.Preview || mode == PreviewMode.PreviewDraft)
                    {
                        SysazoContext.Current.Preview.Mode = mode;
                        SysazoContext.Current.Preview.ID = HttpContext.Current.Session[PreviewContentCookie] as int?;
                        SysazoContext.Current.Preview.LanguageID = HttpContext.Current.Session[PreviewLanguageCookie] as int?;
                    }
                    else if (mode == PreviewMode.PreviewSite)
                    {
                        SysazoContext.Current.Preview.Mode = mode;
                        SysazoContext.Current.Preview.LanguageID = HttpContext.Current.Session[PreviewLanguageCookie] as int?;
                        SysazoContext.Current.Preview.Date = (HttpContext.Current.Session[PreviewDateCookie] as DateTime?) ?? DateTime.UtcNow;
                        SysazoContext.Current.Preview.AsAnonymous = (HttpContext.Current.Session[PreviewAnonymousCookie] as bool?) ?? false;
                        SysazoContext.Current.Preview.UnPublished = (HttpContext.Current.Session[PreviewUnpublishedCookie] as bool?) ?? false;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to set preview mode.", ex);
            }
        }

        private void SetContent()
        {
            Content content = null;
            if (SysazoContext.Current.RequestLocation == RequestLocation.NotSpecified)
            {

                // Public requests served by the content or file handler resolve content from the
                // route's slug. Any other request falls through to the id-based lookups below.
                if (HttpContext.Current.Handler is ContentHandler || HttpContext.Current.Handler is FileHandler)
                {
                    var slug = SysazoContext.Current.RouteData != null ? (string)SysazoContext.Current.RouteData.Values["slug"] : null;
                    // A trailing slash is dropped before the feed test. For example, slug
                    // "news/feed/" gives path "news/feed", which is a feed, and the page is looked
                    // up at "news".
                    var path = slug != null ? slug.TrimEnd('/') : slug;

                    var isFeed = path != null ? path.EndsWith("/feed", StringComparison.OrdinalIgnoreCase) : false;
                    if (isFeed)
                    {
                        path = path.LeftBeforeLast("/feed", StringComparison.OrdinalIgnoreCase);
                    }

                    content = RouteHelper.GetByPathInternal(SysazoContext.Current.Site, path);

                    // Any filter reason other than None, such as unpublished or unauthorized
                    // content, turns into a 404. The reason and the slug are logged at Debug.
                    var filter = _contentService.TryFilter(content);
                    if (filter != FilterReason.None)
                    {
                        _log.DebugFormat("{0}: /{1}", filter, slug);
                        throw new HttpException(404, "Not Found");
                    }

                    if (isFeed)
                    {
                        var type = FeedType.Creates;
                        try
                        {
                            // The ?type value is parsed case-insensitively. A missing or unknown
                            // value makes Enum.Parse throw, which is swallowed, so Creates
                            // remains.
                            type = (FeedType)Enum.Parse(typeof(FeedType), HttpContext.Current.Request.QueryString["type"], true);
                        }
                        catch { }
                        if (content.IsFeedEnabled(type))
                        {
                            // The resolved page is replaced by a Feed rooted at it in the current
                            // site language. SetHandler then gives any Feed to FeedHandler.
                            content = new Feed
                            {
                                Title = content.FeedTitle(),
                                Description = content.FeedDescription(),
                                Image = content.FeedImage(),
                                ShowFull = content.FeedShowsFull(),
                                FeedType = type,
                                SyndicationRoot = new ContentRef { ID = content.ID, LanguageID = SysazoContext.Current.Site.LanguageID },
                                Formatter = content.FeedFormat(),
                                LanguageID = SysazoContext.Current.Site.LanguageID
                            };
                        }
                        else
                        {
                            throw new HttpException(404, "Not Found");
                        }
                    }

                    SysazoContext.Current.Content = content;
                    // Returning here keeps the query-string fallbacks below from overriding
                    // content resolved by route.
                    return;
                }
            }

            var id = 0;
            // The file handler's route values choose the lookup. No lid and no version loads
            // Get(id). A lid without a version loads that language. Both load that exact version.
            // A version without a lid loads nothing, so content stays null.
            if (HttpContext.Current.Handler is FileHandler)
            {
                id = GetInt("id") ?? 0;
                var lid = GetInt("lid");
                var version = GetInt("version");
                if (!lid.HasValue && !version.HasValue)
                {
                    content = _contentService.Get(id);
                }
                else if (lid.HasValue && !version.HasValue)
                {
                    content = _contentService.Get(id, lid.Value);
                }
                else if (lid.HasValue && version.HasValue)
                {
                    content = _contentService.GetVersion(id, lid.Value, version.Value);
                }
            }

            var request = HttpContext.Current.Request;
            // The query-string fallbacks run only while id is still 0, so a non-zero id from the
            // file route suppresses them. For example, "?id=42" loads content 42. "?id=abc" leaves
            // id at 0 because TryParse sets it to 0 on failure, so "?slug=" is tried next, and so
            // is "?id=0".
            if (id == 0 && int.TryParse(request.QueryString["id"], out id))
            {
                content = _contentService.Get(id);
            }
            if (id == 0 && request.QueryString["slug"] != null)
            {
                content = _contentService.GetBySlug(request.QueryString["slug"]);
            }

            SysazoContext.Current.Content = content;
        }

        /// <summary>
        /// Only a ContentHandler is replaced. A Document goes to FileHandler, with a warning that
        /// the file route did not catch it. A Feed goes to FeedHandler. Other content is rendered
        /// by its template page, and an empty template path means 404.
        /// </summary>
        public void SetHandler()
        {
            if (HttpContext.Current.Handler is ContentHandler)
            {
                if (SysazoContext.Current.Content is Document)
                {
                    _log.WarnFormat("File {0} was not routed by the FileRoute", HttpContext.Current.Request.RawUrl);
                    HttpContext.Current.Handler = new FileHandler();
                }
                else if (SysazoContext.Current.Content is Feed)
                {
                    HttpContext.Current.Handler = new FeedHandler();
                }
                else
                {
                    var templatePath = TemplateHelper.GetTemplate(SysazoContext.Current.Content);
                    if (string.IsNullOrEmpty(templatePath))
                    {
                        _log.WarnFormat("Could not locate a template for '{0}'", SysazoContext.Current.Content.Slug);
                        throw new HttpException(404, "Not Found");
                    }
                    else
                    {
                        try
                        {
                            // BuildManager compiles the page at the template's virtual path, or
                            // reuses a compiled copy, and requires it to derive from Page. Page
                            // implements IHttpHandler, so the cast succeeds for any instance
                            // returned.
                            HttpContext.Current.Handler = BuildManager.CreateInstanceFromVirtualPath(templatePath, typeof(Page)) as IHttpHandler;
                        }
                        catch
                        {
                            _log.Error("Failed to load template " + templatePath);
                            // The template path is logged before the original exception is
                            // rethrown unchanged.
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches "/admin" itself or anything below "/admin/", relative to the application root.
        /// </summary>
        private bool IsAdmin(HttpRequest request)
        {
            return IsInSpecialDirectory(request, "admin");
        }

        /// <summary>
        /// Recognizes ASP.NET's script and web resource handlers by the end of FilePath, ignoring
        /// case.
        /// </summary>
        private bool IsEmbeddedResource(HttpRequest request)
        {
            var path = request.FilePath;
            return (path.EndsWith("ScriptResource.axd", StringComparison.OrdinalIgnoreCase) || path.EndsWith("WebResource.axd", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the folder prefix from the application path. With ApplicationPath "/site" and
        /// folder "admin", it matches "/site/admin" or "/site/admin/x" but not
        /// "/site/administration". In a root application the prefix is "/admin".
        /// </summary>
        private bool IsInSpecialDirectory(HttpRequest request, string folderName)
        {
            string path = request.ApplicationPath ?? string.Empty;
            if (!path.EndsWith("/"))
            {
                path += "/";
            }
            path += folderName;
            return request.Path.Equals(path, StringComparison.OrdinalIgnoreCase) || request.Path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsInstallation(HttpRequest request)
        {
            return IsInSpecialDirectory(request, "admin/install");
        }

        private bool IsUpgrade(HttpRequest request)
        {
            return IsInSpecialDirectory(request, "admin/upgrade");
        }

        private bool IsMessages(HttpRequest request)
        {
            return IsInSpecialDirectory(request, "admin/message");
        }

        /// <summary>
        /// This is a suffix test on Path, so "/foo/admin/login.aspx" also counts as the login page.
        /// IsLogout below works the same way.
        /// </summary>
        private bool IsLogin(HttpRequest request)
        {
            return (request.Path ?? string.Empty).EndsWith("admin/login.aspx", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsLogout(HttpRequest request)
        {
            return (request.Path ?? string.Empty).EndsWith("admin/logout.aspx", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decides by the end of FilePath, ignoring case. SetRequestLocation skips this test for
        /// requests routed to a Lemoon route handler.
        /// </summary>
        private bool IsStaticFileRequest(HttpRequest request)
        {
            var path = request.FilePath;
            return (
                path.EndsWith(".css", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".htm", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".html", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".ico", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".js", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)
                );
        }

        /// <summary>
        /// Reads a route value as a string and parses it. A missing or non-numeric value gives
        /// null, so SetContent can tell "not given" apart from 0.
        /// </summary>
        private int? GetInt(string key)
        {
            var value = 0;
            if (SysazoContext.Current.RouteData.Values[key] == null || !int.TryParse((string)SysazoContext.Current.RouteData.Values[key], out value))
            {
                return null;
            }
            else
            {
                return value;
            }
        }
        #endregion
    }
}
