/*
 * Builds the admin shell's header menus on each request. OnInit sends the X-UA-Compatible header,
 * resolves the license service, and shows the custom icon link only when its file exists. OnLoad
 * then calls CreateMenus and clears the preview session entry on every page except preview.aspx.
 * CreateMenus fills three menus: the user menu, a site/language switcher whose return URLs come
 * from GetCurrentPath, and a help menu whose entries depend on the UI culture and the license. The
 * license-based properties read _licenseService, so they work only after OnInit has set it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using Sysazo.Core;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Admin.Master {
	public partial class Main : MasterPageBase {
		/// <summary>
		/// Set in OnInit and null until then, so reading HasSupport or SupportUrl before OnInit
		/// throws.
		/// </summary>
		private LicenseService _licenseService = null;

		/// <summary>
		/// Fetches the license on every read. The result is false when there is no license or it
		/// lacks the "support" module.
		/// </summary>
		private bool HasSupport {
			get {
				License license = _licenseService.Get();

				return (license != null && license.HasModule("support"));
			}
		}

		private string SupportUrl {
			get {
				var url = "http://www.cms-product.example/support";

				// A Swedish UI culture ("sv") switches to the Swedish-language site; the license
				// query string is appended in both cases.
				if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "sv") {
					url = "http://www.cms-product-se.example/support";
				}

				url += _licenseService.GetSupportQueryString();

				return url;
			}
		}

		private string ActivateSupportUrl {
			get {
				var url = "http://www.cms-product.example/activate-support";

				// Same culture switch as SupportUrl, but no license query string is added.
				if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "sv") {
					url = "http://www.cms-product-se.example/aktivera-support";
				}

				return url;
			}
		}

		/// <summary>
		/// Base for both help links; CreateMenus appends a page-specific key or "index" to it.
		/// </summary>
		protected string HelpSite {
			get {
				var url = "http://help.cms-product.example/";

				if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "sv") {
					url = "http://help.cms-product-se.example/";
				}

				return url;
			}
		}

		protected string HelpUrl { get; private set; }

		/// <summary>
		/// Page-specific help key, appended after a hyphen. A content page must set it before this
		/// master's Load runs CreateMenus, for example in its own Init or Load.
		/// </summary>
		public string HelpIDSuffix { get; set; }

		protected override void OnInit(EventArgs e) {
			base.OnInit(e);

			Page.Response.AddHeader("X-UA-Compatible", "IE=edge");

			_licenseService = ServiceLocator.Get<LicenseService>();

			string path = ResolveUrl(customicons.Href);

			// The Href is app-relative, so it is resolved and then mapped to a physical path; when
			// no file exists, the link keeps the visibility set in the markup.
			if (File.Exists(Server.MapPath(path))) {
				customicons.Visible = true;
			}
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

			CreateMenus();

			// The preview session entry survives only while preview.aspx itself is served, so
			// moving to any other admin page drops it.
			if (!Request.CurrentExecutionFilePath.ToLower().EndsWith("preview.aspx")) {
				Session.Remove("Lemoon.Preview");
			}
		}

		private void CreateMenus() {
			usermenu.Text = StringHelper.Ellipsis(User.DisplayName, 15);
			usermenu.Controls.Add(new MenuItem {Text = Resources.UserProfile, HRef = "~/admin/manage/user/userprofile.aspx"});

			// Password change and sign-out are offered only when Windows authentication is off.
			if (!SysazoConfiguration.Current.WindowsAuthentication) {
				usermenu.Controls.Add(new MenuItem {Text = Resources.ChangePassword, HRef = "~/admin/manage/user/changepassword.aspx"});
				usermenu.Controls.Add(new MenuItem {Text = Resources.SignOut, HRef = "~/admin/logout.aspx"});
			}

			int siteCounter = 0;

			sitemenu.Text = string.Format("{0} [{1}]", StringHelper.Ellipsis(Site.SystemName, 15).HtmlSafe(), Site.LanguageCode);

			// Lists other-language sites, skipping the current language and the shared site. The
			// counter rises before the check, so the tenth match breaks out of the loop and at
			// most nine sites are shown.
			foreach (Site s in SiteService.GetAll()) {
				if (s.LanguageID != Site.LanguageID && s.ID != SiteService.SharedID) {
					siteCounter++;

					if (siteCounter >= 10) {
						break;
					}

					string url;

					// In the file section, the switch returns to the file list for the target
					// language; elsewhere it returns to the current page via GetCurrentPath.
					if (mainmenu.Selected == "file") {
						url = Server.UrlEncode(ResolveUrl(string.Format("~/admin/file/default.aspx?lid={0}", s.LanguageID)));
					} else {
						url = Server.UrlEncode(GetCurrentPath());
					}

					sitemenu.Controls.Add(new MenuItem {
						Text = string.Format("{0} [{1}]", StringHelper.Ellipsis(s.SystemName, 20).HtmlSafe(), s.LanguageCode),
						HRef = ResolveUrl(StringHelper.NamedFormat("~/admin/api/content/setlanguage?languageid={lid}&returnurl={url}", new {lid = s.LanguageID, url})),
					});
				}
			}

			// The link to the full site list appears only when at least one other site was listed.
			if (sitemenu.Controls.Count > 0) {
				sitemenu.Controls.Add(new MenuItem {
					Text = Resources.More,
					HRef = ResolveUrl(StringHelper.NamedFormat("~/admin/site/list.aspx?returnurl={url}", new {url = Server.UrlEncode(GetCurrentPath())}))
				});
			}

			helpmenu.Text = HtmlHelper.HtmlSafe(Resources.HelpAndSupport);

			// The help key is built from the current app-relative path with slashes turned into
			// hyphens; the optional HelpIDSuffix and then "index" are appended after it.
			HelpUrl = HelpSite + StringHelper.LeftBeforeLast(StringHelper.RightAfter(Request.AppRelativeCurrentExecutionFilePath, "admin/"), ".aspx").Replace("/", "-");

			if (!string.IsNullOrEmpty(HelpIDSuffix)) {
				HelpUrl += "-" + HelpIDSuffix;
			}

			HelpUrl += "index";

			helpmenu.Controls.Add(new MenuItem {Text = Resources.HelpForThisPage, HRef = HelpUrl, Target = "_blank"});
			helpmenu.Controls.Add(new MenuItem {Text = Resources.HelpIndex, HRef = HelpSite + "index", Target = "_blank"});

			// Installs without the support module get the activation link instead of the support
			// link.
			if (!HasSupport) {
				helpmenu.Controls.Add(new MenuItem {Text = Resources.ActivateSupport, HRef = ActivateSupportUrl, Target = "_blank"});
			} else {
				helpmenu.Controls.Add(new MenuItem {Text = Resources.Support, HRef = SupportUrl, Target = "_blank"});
			}

			// On the content edit page, clicking any of the three menus first runs the client call
			// setNeedConfirm(false).
			if (HttpContext.Current.Request.CurrentExecutionFilePath.ToLower().EndsWith("/admin/content/edit.aspx")) {
				usermenu.OnClick = "LemoonForm.setNeedConfirm(false);";
				sitemenu.OnClick = "LemoonForm.setNeedConfirm(false);";
				helpmenu.OnClick = "LemoonForm.setNeedConfirm(false);";
			}
		}

		/// <summary>
		/// Builds the return URL for the language switcher. The rebuilt query string is kept only
		/// for pages ending in default.aspx; other pages return just their folder. For example,
		/// "/admin/content/edit.aspx?id=5" gives "/admin/content", while
		/// "/admin/file/default.aspx?lid=2" keeps its "?lid=2".
		/// </summary>
		private string GetCurrentPath() {
			var queryString = new StringBuilder();

			// Null keys, which come from query parts without "=", are skipped; values are
			// URL-encoded, but keys are written as they are.
			foreach (var key in Page.Request.QueryString.AllKeys) {
				if (key != null) {
					var value = Page.Request.QueryString[key];

					queryString.AppendFormat((queryString.Length == 0 ? "?" : "&") + "{0}={1}", key, Page.Server.UrlEncode(value));
				}
			}

			string url = Page.Request.RawUrl;
			int index = url.IndexOf("?");

			// Strips the incoming query so only the path is tested and returned.
			if (index > 0) {
				url = url.Substring(0, index);
			}

			if (!url.EndsWith("default.aspx")) {
				return url.Substring(0, url.LastIndexOf("/"));
			} else {
				return url + queryString.ToString();
			}
		}
	}
}
