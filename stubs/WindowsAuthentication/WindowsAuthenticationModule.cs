// Stand-in for the Windows sign-in of IIS (Integrated Windows Authentication), which Mono's fastcgi server does not
// have. It does nothing unless web.config's authentication mode is Windows. Then every request must name a user: one
// without credentials, or naming no enabled user of the Active Directory stand-in's directory file
// (App_Data/ActiveDirectory.xml, which holds no passwords), gets a 401 with a Basic challenge, so a browser asks for
// a name; a request whose Basic credentials name such a user ("sam" or "domain\sam") is signed in as that user:
// HttpContext.User is a WindowsPrincipal whose WindowsIdentity is named "domain\sam", as IIS gives it.
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Xml.Linq;

namespace WindowsAuthentication
{
    public class WindowsAuthenticationModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.AuthenticateRequest += AuthenticateRequest;
        }

        public void Dispose()
        {
        }

        private static void AuthenticateRequest(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var section = (AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication");
            if (section.Mode != AuthenticationMode.Windows)
            {
                return;
            }

            var file = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "ActiveDirectory.xml");
            var directory = File.Exists(file) ? XElement.Load(file) : new XElement("directory");
            var domain = (string)directory.Attribute("domain") ?? Environment.MachineName;

            var name = Username(application.Request.Headers["Authorization"]);
            if (name != null && name.StartsWith(domain + "\\", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(domain.Length + 1);
            }
            var user = directory.Elements("user").FirstOrDefault(x => string.Equals((string)x.Attribute("sam"), name, StringComparison.OrdinalIgnoreCase)
                && (string)x.Attribute("enabled") != "false");
            if (user == null)
            {
                application.Response.StatusCode = 401;
                application.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + domain + "\"");
                application.CompleteRequest();
                return;
            }
            application.Context.User = new WindowsPrincipal(new DirectoryIdentity(domain + "\\" + (string)user.Attribute("sam")));
        }

        // The user name of Basic credentials ("Basic " + base64 of "name:password"), or null.
        private static string Username(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                var colon = credentials.IndexOf(':');
                return colon < 0 ? credentials : credentials.Substring(0, colon);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A signed-in Windows identity of the directory's domain (Mono's own takes the name of the process's account).
        /// </summary>
        private class DirectoryIdentity : WindowsIdentity
        {
            private readonly string _name;

            public DirectoryIdentity(string name)
                : base(IntPtr.Zero, "Basic", WindowsAccountType.Normal, true)
            {
                _name = name;
            }

            public override string Name
            {
                get { return _name; }
            }
        }
    }
}
