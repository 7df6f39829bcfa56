/*
 * Walks a fresh, uninstalled site through its install page and the login page. It then demotes the
 * only administrator, so that the upgrade page creates a new administrator who can sign in. xUnit
 * builds a new class instance for each test and disposes it afterwards, so every test gets its own
 * WebHost.
 */
using System;
using Sysazo.Core.Services;
using Xunit;

namespace Sysazo.Tests
{
    public class PageTests : IDisposable
    {
        private readonly WebHost _web = new WebHost();

        [Fact]
        public void InstallsThroughTheInstallPageAndSignsInThroughTheLoginPage()
        {
            // A refused postback's error does not outlive it: the corrected form installs.
            var page = _web.Get("/admin/install/default.aspx");
            // The repeated password differs, so the install is refused and the page shows the
            // error.
            page = _web.PostBack(page, "setupButton", "sitename", "My site", "username", "admin", "password", "secret1", "repeatpassword", "other12");
            Assert.Contains("Please correct the errors and try again.", page.Text);
            // Only the passwords are sent again. The site name and username come from the refused
            // page's own form.
            var login = _web.PostBack(page, "setupButton", "password", "secret1", "repeatpassword", "secret1");
            Assert.Equal("/admin/login.aspx?uid=admin", login.Url);
            Assert.Equal(200, login.Status);
            Assert.Equal("My site", _web.Run(() => ServiceLocator.Get<SiteService>().GetDefault().Title));

            // With redirects left unfollowed, the tests can read the Location header of each
            // redirect.
            _web.FollowRedirects = false;
            Assert.StartsWith("/admin/login.aspx?ReturnUrl=", _web.Get("/admin/default.aspx").Header("Location"));
            Assert.EndsWith("/admin/default.aspx", _web.SignIn().Header("Location"));
            Assert.True(_web.Cookies.ContainsKey("Lemoon.Auth"));

            // Signed in and licensed: the admin sends to neither the login page nor the licence page.
            Assert.Equal(200, _web.Get("/admin/default.aspx").Status);

            // Without an administrator, the upgrade page creates the first one, who signs in.
            _web.Run(() =>
            {
                var users = ServiceLocator.Get<UserService>();
                var admin = users.GetByUsername("admin");
                // With the only administrator demoted, the site has no administrator.
                admin.IsAdmin = false;
                users.Update(admin);
            });
            _web.Get("/admin/logout.aspx");
            var created = _web.PostBack(_web.Get("/admin/upgrade/administrator.aspx"), "saveButton", "username", "chief", "password", "secret2");
            // Creating the administrator redirects to the login page.
            Assert.Equal("/admin/login.aspx", created.Header("Location"));
            Assert.EndsWith("/admin/default.aspx", _web.SignIn("chief", "secret2").Header("Location"));
        }

        public void Dispose()
        {
            _web.Dispose();
        }
    }
}
