/*
 * Runs the built web root through the full ASP.NET pipeline in a separate AppDomain and drives it
 * from the test side the way a browser would. WebHost copies the web root to a temporary
 * directory, removes its .db files and may add LicenceModule to web.config. It then has
 * ApplicationHost create a WebDomain proxy there. A request passes from Send to WebDomain.Process
 * to a WorkerRequest, whose callbacks fill a serializable WebResult that is returned across the
 * boundary. Send then updates the cookie jar that every request shares and may follow a redirect,
 * while PostBack rebuilds a form from the previous page's HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using Sysazo.Core.Services;
using Unity;

namespace Sysazo.Tests
{
    /// <summary>
    /// A response of the hosted web root, as data that crosses the AppDomain boundary.
    /// </summary>
    [Serializable]
    public class WebResult
    {
        /// <summary>
        /// Set by Send on the test side to the path it requested, not an absolute URL; PostBack and
        /// redirects resolve relative URLs against it.
        /// </summary>
        public string Url;
        public int Status;
        /// <summary>
        /// A list rather than a dictionary, so a repeated header such as several Set-Cookie lines
        /// keeps every value in arrival order.
        /// </summary>
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body;

        /// <summary>
        /// Always decodes as UTF-8, whatever charset the response declares; a null Body gives an
        /// empty string.
        /// </summary>
        public string Text => Encoding.UTF8.GetString(Body ?? new byte[0]);

        public string Header(string name)
        {
            // The first header whose name matches, ignoring case, or null if none does.
            return Headers.Where(x => string.Equals(x.Key, name, StringComparison.OrdinalIgnoreCase)).Select(x => x.Value).FirstOrDefault();
        }
    }

    /// <summary>
    /// Hosts a copy of the built web root (fresh database) in its own AppDomain with ApplicationHost: the whole
    /// ASP.NET pipeline runs. The client side keeps the cookies, follows redirects and does WebForms postbacks;
    /// a field or a postback target may be named by its short ID (sitename for ctl00$content$sitename$f).
    /// Licensed, the copy's web.config gets LicenceModule first: it registers the test's licence double in the
    /// container after Application_Start and before LemoonModule and its services take the LicenseService.
    /// </summary>
    public sealed class WebHost : IDisposable
    {
        /// <summary>
        /// Cookie name to value, shared by every request of this host: Send builds the Cookie
        /// header from it and updates it from Set-Cookie.
        /// </summary>
        private readonly Dictionary<string, string> _cookies = new Dictionary<string, string>();
        private readonly WebDomain _domain;

        // prepare: what a test adds to the copy (its directory) before the site starts, e.g. a class in App_Code.
        public WebHost(bool licensed = true, Action<string> prepare = null)
        {
            // A fresh GUID per host, so hosts running at the same time never share a copy.
            Directory = Path.Combine(Path.GetTempPath(), "sysazo-web-" + Guid.NewGuid().ToString("N"));
            Copy(new DirectoryInfo(DatabaseFixture.WebRoot()), Directory);
            foreach (var file in System.IO.Directory.GetFiles(Path.Combine(Directory, "App_Data"), "*.db"))
            {
                File.Delete(file);
            }
            System.IO.Directory.CreateDirectory(Path.Combine(Directory, "App_Data", "Logs"));
            System.IO.Directory.CreateDirectory(Path.Combine(Directory, "App_Data", "Mail"));
            // The hosted domain loads WebDomain and LicenceModule from the copy's bin, so the test
            // assembly must be there before the domain is created.
            File.Copy(typeof(WebHost).Assembly.Location, Path.Combine(Directory, "bin", Path.GetFileName(typeof(WebHost).Assembly.Location)), true);
            if (licensed)
            {
                var config = XDocument.Load(Path.Combine(Directory, "web.config"));
                // AddFirst makes this module's Init run before the other configured modules; a
                // web.config without system.web/httpModules throws here.
                config.Root.Element("system.web").Element("httpModules").AddFirst(new XElement("add", new XAttribute("name", "LicenceModule"), new XAttribute("type", typeof(LicenceModule).AssemblyQualifiedName)));
                config.Save(Path.Combine(Directory, "web.config"));
            }
            // Mono watches a hosted copy's files through inotify instances, of which a user has few (128) for all
            // the hosted copies of all test runs: its managed watcher polls instead
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "1");
            // Runs after the web.config edit and before the domain exists, so anything it writes
            // is in place when the site starts.
            prepare?.Invoke(Directory);
            _domain = (WebDomain)ApplicationHost.CreateApplicationHost(typeof(WebDomain), "/", Directory);
        }

        public string Directory { get; }

        /// <summary>
        /// Set to false to get the 30x response itself, with its Location header.
        /// </summary>
        public bool FollowRedirects { get; set; } = true;

        public IDictionary<string, string> Cookies => _cookies;

        // headers: name, value, name, value, ...
        public WebResult Get(string url, params string[] headers)
        {
            return Send("GET", url, null, headers);
        }

        public WebResult Post(string url, string contentType, byte[] body, params string[] headers)
        {
            // Content-Type goes after the caller's headers, and header lookup takes the first
            // match, so a Content-Type the caller passes wins.
            return Send("POST", url, body, headers.Concat(new[] { "Content-Type", contentType }).ToArray());
        }

        /// <summary>
        /// Posts the page's form back: its fields as the page rendered them, then the given ones (name, value, ...);
        /// target is the control whose __doPostBack (or submit input) raises the event, null for none.
        /// </summary>
        public WebResult PostBack(WebResult page, string target, params string[] fields)
        {
            // Submit inputs are kept apart so that only the one named by target is posted, as a
            // browser posts only the button that was clicked.
            var buttons = new Dictionary<string, string>();
            var form = Fields(page.Text, buttons);
            // Candidate full names for Name: every name attribute, plus every __doPostBack target,
            // whose quote may be written as ' or &#39;.
            var names = Regex.Matches(page.Text, @"\bname=""([^""]+)""").Cast<Match>().Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).Concat(Regex.Matches(page.Text, @"__doPostBack\((?:'|&#39;)([^'&]+)").Cast<Match>().Select(x => x.Groups[1].Value)).ToList();
            for (var i = 0; i < fields.Length; i += 2)
            {
                // Given fields override the scraped values; they must come in pairs, and an odd
                // count throws on the missing value.
                form[Name(names, fields[i])] = fields[i + 1];
            }
            if (target != null)
            {
                var name = Name(names, target);
                // A submit input is posted as name=value; any other target is raised the way
                // __doPostBack does it, through __EVENTTARGET.
                if (buttons.ContainsKey(name))
                {
                    form[name] = buttons[name];
                }
                else
                {
                    form["__EVENTTARGET"] = name;
                    form["__EVENTARGUMENT"] = "";
                }
            }
            var action = Regex.Match(page.Text, @"<form\b[^>]*?\baction=""([^""]*)""", RegexOptions.IgnoreCase);
            // Example: page "/admin/login.aspx" with action "./login.aspx?x=1" resolves to
            // "/admin/login.aspx?x=1"; with no action the page's own URL is used.
            var url = action.Success ? Resolve(page.Url, WebUtility.HtmlDecode(action.Groups[1].Value)) : page.Url;
            // EscapeDataString writes a space as %20, which form decoding reads like +; pairs
            // follow the dictionary's enumeration order.
            var body = string.Join("&", form.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value)));
            return Post(url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body));
        }

        /// <summary>
        /// Installs through the install page; licensed, it ends on the login page.
        /// </summary>
        public WebResult Install(string password = "secret1")
        {
            var page = Get("/admin/install/default.aspx");
            // Short IDs such as sitename are resolved by Name against the install page's own field
            // names.
            return PostBack(page, "setupButton", "sitename", "My site", "username", "admin", "password", password, "repeatpassword", password);
        }

        public WebResult SignIn(string username = "admin", string password = "secret1")
        {
            return PostBack(Get("/admin/login.aspx"), "login", "username", username, "password", password);
        }

        /// <summary>
        /// Runs code in the hosted domain: a static method or a lambda that captures nothing; the result must be serializable.
        /// </summary>
        public T Run<T>(Func<T> code)
        {
            return (T)_domain.Invoke(code);
        }

        public void Run(Action code)
        {
            _domain.Invoke(code);
        }

        public void Dispose()
        {
            try
            {
                // Any failure to unload is ignored, so that deleting the directory is still
                // attempted.
                AppDomain.Unload(_domain.Domain);
            }
            catch (Exception)
            {
            }
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
            }
        }

        private WebResult Send(string method, string url, byte[] body, string[] headers)
        {
            // Header lookup returns the first match, so these defaults win over same-named headers
            // a caller passes: Host, and Cookie or Content-Length when they are present.
            var all = new List<string> { "Host", "localhost" };
            if (_cookies.Count > 0)
            {
                // Example: a jar holding a=1 and b=2 gives "Cookie: a=1; b=2".
                all.AddRange(new[] { "Cookie", string.Join("; ", _cookies.Select(x => x.Key + "=" + x.Value)) });
            }
            if (body != null)
            {
                all.AddRange(new[] { "Content-Length", body.Length.ToString() });
            }
            all.AddRange(headers);

            // GET sends an empty array rather than null, so the body lengths the WorkerRequest
            // reports are 0.
            var result = _domain.Process(method, url, all.ToArray(), body ?? new byte[0]);
            result.Url = url;
            // Only the part before the first ';' counts, split at the first '=' so a value
            // containing '=' stays whole; attributes such as path and expires are ignored.
            foreach (var cookie in result.Headers.Where(x => x.Key.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase)).Select(x => x.Value.Split(';')[0].Split(new[] { '=' }, 2)))
            {
                // A cookie with an empty value or no '=' is dropped, e.g. "auth=; expires=..."
                // gives ["auth", ""] and removes auth.
                if (cookie.Length < 2 || cookie[1].Length == 0)
                {
                    _cookies.Remove(cookie[0].Trim());
                }
                else
                {
                    _cookies[cookie[0].Trim()] = cookie[1];
                }
            }
            var location = result.Header("Location");
            // Only 301 to 303 are followed, always as a GET without the body; 307 and others are
            // returned as they are. Each hop recurses through Get, and nothing limits the number
            // of hops.
            if (FollowRedirects && location != null && result.Status >= 301 && result.Status <= 303)
            {
                return Get(Resolve(url, location));
            }
            return result;
        }

        private static string Resolve(string url, string relative)
        {
            return new Uri(new Uri(new Uri("http://localhost/"), url), relative).PathAndQuery;
        }

        // A given name: a full field name, or a short ID matching <UniqueID>$f or <UniqueID>.
        internal static string Name(List<string> names, string id)
        {
            // Tried in order: an exact name, then a name ending in "$id$f", then one ending in
            // "$id", else the id unchanged; within each rule the earliest name in page order wins.
            // Example: "sitename" resolves to "ctl00$content$sitename$f".
            return names.FirstOrDefault(x => x == id) ?? names.FirstOrDefault(x => x.EndsWith("$" + id + "$f")) ?? names.FirstOrDefault(x => x.EndsWith("$" + id)) ?? id;
        }

        // The fields a browser posts: inputs (checked boxes only), selected options, textareas; buttons apart.
        internal static Dictionary<string, string> Fields(string html, Dictionary<string, string> buttons)
        {
            var fields = new Dictionary<string, string>();
            // Input tags have no closing tag, so the optional group fails and is skipped; for
            // select and textarea it captures the content up to the matching closing tag.
            foreach (Match match in Regex.Matches(html, @"<(input|select|textarea)\b([^>]*)>(?:(.*?)</\1>)?", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                var tag = match.Groups[1].Value.ToLower();
                var attributes = Attributes(match.Groups[2].Value);
                string name, type, value;
                // Controls without a name, and disabled ones, are never posted.
                if (!attributes.TryGetValue("name", out name) || attributes.ContainsKey("disabled"))
                {
                    continue;
                }
                attributes.TryGetValue("type", out type);
                attributes.TryGetValue("value", out value);
                if (tag == "textarea")
                {
                    value = WebUtility.HtmlDecode(match.Groups[3].Value);
                }
                else if (tag == "select")
                {
                    var options = Regex.Matches(match.Groups[3].Value, @"<option\b([^>]*)>", RegexOptions.IgnoreCase).Cast<Match>().Select(x => Attributes(x.Groups[1].Value)).ToList();
                    // The option marked selected, or else the first option, so at most one value
                    // per select is posted; a select with no options is skipped.
                    var option = options.FirstOrDefault(x => x.ContainsKey("selected")) ?? options.FirstOrDefault();
                    if (option == null)
                    {
                        continue;
                    }
                    // An option without a value attribute leaves value null, which posts an empty
                    // string rather than the option's text.
                    option.TryGetValue("value", out value);
                }
                else if (new[] { "submit", "button", "image" }.Contains(type))
                {
                    buttons[name] = value ?? "";
                    continue;
                }
                else if (type == "file" || type == "reset" || (new[] { "checkbox", "radio" }.Contains(type) && !attributes.ContainsKey("checked")))
                {
                    continue;
                }
                // A checked box or radio without a value posts "on"; any other control without a
                // value posts "".
                fields[name] = value ?? (type == "checkbox" || type == "radio" ? "on" : "");
            }
            return fields;
        }

        private static Dictionary<string, string> Attributes(string text)
        {
            // Names are lowercased and the first of any duplicates wins. Attributes without a
            // value, such as checked, map to "". Only quoted values are read, so name=foo yields
            // name with "" and a separate attribute foo.
            return Regex.Matches(text, @"([\w:-]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'))?").Cast<Match>()
                .GroupBy(x => x.Groups[1].Value.ToLower()).ToDictionary(x => x.Key, x => WebUtility.HtmlDecode(x.First().Groups[2].Value + x.First().Groups[3].Value));
        }

        private static void Copy(DirectoryInfo from, string to)
        {
            // The target directory is new, so CopyTo never has to overwrite a file.
            System.IO.Directory.CreateDirectory(to);
            foreach (var file in from.GetFiles())
            {
                file.CopyTo(Path.Combine(to, file.Name));
            }
            foreach (var directory in from.GetDirectories())
            {
                Copy(directory, Path.Combine(to, directory.Name));
            }
        }
    }

    /// <summary>
    /// A hosted site, installed and signed in as the administrator, shared by the tests of one class.
    /// </summary>
    public sealed class SignedInSite : IDisposable
    {
        /// <summary>
        /// Each SignedInSite gets its own WebHost, and so its own copy of the site and its own
        /// domain.
        /// </summary>
        public readonly WebHost Web = new WebHost();

        public SignedInSite()
        {
            // Install must come first: SignIn uses the default administrator name and password
            // that Install sets.
            Web.Install();
            Web.SignIn();
        }

        public void Dispose()
        {
            Web.Dispose();
        }
    }

    /// <summary>
    /// The object ApplicationHost creates in the hosted domain: it runs requests and code there.
    /// </summary>
    public class WebDomain : MarshalByRefObject
    {
        /// <summary>
        /// Read through the proxy, this is evaluated inside the hosted domain, so Dispose gets the
        /// domain it must unload.
        /// </summary>
        public AppDomain Domain => AppDomain.CurrentDomain;

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remoting proxy alive; otherwise it would be disconnected once
            // the default lease ran out between calls.
            return null;
        }

        public WebResult Process(string method, string url, string[] headers, byte[] body)
        {
            var request = new WorkerRequest(method, url, headers, body);
            // ProcessRequest may return before the request finishes, so Result is complete only
            // after EndOfRequest signals Ended; a request that takes more than two minutes throws
            // TimeoutException naming the method and URL.
            HttpRuntime.ProcessRequest(request);
            if (!request.Ended.WaitOne(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException(method + " " + url);
            }
            return request.Result;
        }

        public object Invoke(Delegate code)
        {
            try
            {
                return code.DynamicInvoke();
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the code's own exception with its original stack, not the
                // TargetInvocationException that DynamicInvoke wraps around it.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string _method;
            private readonly string _path;
            private readonly string _query;
            private readonly string[] _headers;
            private readonly byte[] _body;
            private readonly MemoryStream _output = new MemoryStream();

            public WorkerRequest(string method, string url, string[] headers, byte[] body)
                : base(url.Split('?')[0].TrimStart('/'), url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "", TextWriter.Null)
            {
                _method = method;
                // Keeps the leading slash, and GetPathInfo returns "", so no path info is ever
                // split off the file path.
                _path = url.Split('?')[0];
                _query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "";
                _headers = headers;
                _body = body;
            }

            public readonly ManualResetEvent Ended = new ManualResetEvent(false);
            public readonly WebResult Result = new WebResult();

            public override string GetHttpVerbName() => _method;
            public override string GetUriPath() => _path;
            public override string GetFilePath() => _path;
            public override string GetPathInfo() => "";
            public override string GetQueryString() => _query;
            public override string GetRawUrl() => _query.Length > 0 ? _path + "?" + _query : _path;
            /// <summary>
            /// Maps the request path onto the file in the copied directory.
            /// </summary>
            public override string GetFilePathTranslated() => Path.Combine(HttpRuntime.AppDomainAppPath, _path.TrimStart('/'));
            public override string GetServerName() => "localhost";
            /// <summary>
            /// Known headers are looked up by name in the same flat list, so a Content-Type passed
            /// as a pair is found through its known index.
            /// </summary>
            public override string GetKnownRequestHeader(int index) => GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
            /// <summary>
            /// Pairs with a known name are left out, so no header is reported twice; with an odd
            /// number of entries the last one is dropped.
            /// </summary>
            public override string[][] GetUnknownRequestHeaders() => Enumerable.Range(0, _headers.Length / 2).Select(i => new[] { _headers[2 * i], _headers[2 * i + 1] }).Where(x => GetKnownRequestHeaderIndex(x[0]) < 0).ToArray();
            public override byte[] GetPreloadedEntityBody() => _body;
            public override int GetPreloadedEntityBodyLength() => _body.Length;
            public override int GetTotalEntityBodyLength() => _body.Length;
            public override bool IsEntireEntityBodyIsPreloaded() => true;
            /// <summary>
            /// The whole body is preloaded, so nothing is left to read.
            /// </summary>
            public override int ReadEntityBody(byte[] buffer, int size) => 0;

            public override string GetUnknownRequestHeader(string name)
            {
                for (var i = 0; i < _headers.Length; i += 2)
                {
                    if (string.Equals(_headers[i], name, StringComparison.OrdinalIgnoreCase))
                    {
                        return _headers[i + 1];
                    }
                }
                return null;
            }

            /// <summary>
            /// Only the code is kept; the status description is dropped.
            /// </summary>
            public override void SendStatus(int statusCode, string statusDescription) => Result.Status = statusCode;
            public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
            public override void SendUnknownResponseHeader(string name, string value) => Result.Headers.Add(new KeyValuePair<string, string>(name, value));
            public override void SendResponseFromMemory(byte[] data, int length) => _output.Write(data, 0, length);

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var file = File.OpenRead(filename))
                {
                    file.Seek(offset, SeekOrigin.Begin);
                    // A negative length means up to the end of the file; only the bytes the read
                    // actually returns are sent.
                    var data = new byte[length < 0 ? file.Length - offset : length];
                    SendResponseFromMemory(data, file.Read(data, 0, data.Length));
                }
            }

            /// <summary>
            /// Nothing to flush: the output stays in _output until EndOfRequest.
            /// </summary>
            public override void FlushResponse(bool finalFlush)
            {
            }

            public override void EndOfRequest()
            {
                // Body is filled before Ended is set, so Process never returns a result without
                // its body.
                Result.Body = _output.ToArray();
                Ended.Set();
            }
        }
    }

    /// <summary>
    /// The licensed host's first module: registers the licence double in the application's container.
    /// </summary>
    public class LicenceModule : IHttpModule
    {
        /// <summary>
        /// Init runs once for each HttpApplication instance, but this static field lives for the
        /// whole hosted domain, so the licence is registered only once per container.
        /// </summary>
        private static IUnityContainer _container;

        public void Init(HttpApplication context)
        {
            var container = ServiceLocator.Get<IUnityContainer>();
            if (container != _container)
            {
                // The container receives one LicenseService instance, built from the container's
                // SettingService and a new IssuingServer.
                container.RegisterInstance(new LicenseService(ServiceLocator.Get<SettingService>(), new IssuingServer()));
                _container = container;
            }
        }

        public void Dispose()
        {
        }
    }
}
