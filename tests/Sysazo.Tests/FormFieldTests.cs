/*
 * Runs single form fields through a real WebForms request in a separate ASP.NET application domain
 * and checks their markup, posted value and validity. StartHost copies the test assemblies into a
 * temporary web root's bin and creates one Host there for all the tests. Host builds the field
 * from its type name, wraps it in FieldPage and feeds it a Request: a GET when there is no body, a
 * form post when there is one. Post calls Run twice, first to render the page, then to post back
 * its hidden state with the field's value, which makes the page validate.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Xunit;

namespace Sysazo.Tests
{
    public class FormFieldTests
    {
        // a page holding one form field, run through the WebForms life cycle; a post back validates the page
        private class FieldPage : Page
        {
            /// <summary>
            /// Added in OnInit, so the field exists before post back data are loaded into it.
            /// </summary>
            public readonly Control Field;

            public FieldPage(Control field)
            {
                Field = field;
                AppRelativeVirtualPath = "~/default.aspx";
            }

            protected override void OnInit(EventArgs e)
            {
                base.OnInit(e);
                // The field sits inside a server form, as WebForms input controls require.
                var form = new HtmlForm { ID = "form" };
                Controls.Add(form);
                form.Controls.Add(Field);
            }

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                // Validating on post back sets IsValid, which Run reads after the request.
                if (IsPostBack)
                    Validate();
            }
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly byte[] _body;

            public Request(string body, TextWriter output)
                : base("default.aspx", null, output)
            {
                // A null body marks a GET; otherwise the UTF-8 form body is sent as a POST.
                _body = body == null ? null : Encoding.UTF8.GetBytes(body);
            }

            public override string GetHttpVerbName() { return _body == null ? "GET" : "POST"; }

            public override string GetKnownRequestHeader(int index)
            {
                if (_body == null) return base.GetKnownRequestHeader(index);
                // Posts declare URL-encoded form data of the body's length, so WebForms parses the
                // body into Form.
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength) return _body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            /// <summary>
            /// The whole body is handed over at once, as IsEntireEntityBodyIsPreloaded states.
            /// </summary>
            public override byte[] GetPreloadedEntityBody() { return _body; }

            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        // runs the pages in the application domain the web host sets up
        public class Host : MarshalByRefObject
        {
            /// <summary>
            /// Takes the field type by its assembly-qualified name and gives back the markup, the
            /// value as a string and the validity, so only plain values pass between the domains.
            /// </summary>
            public string Run(string fieldType, string id, string label, bool required, string body, out string value, out bool isValid)
            {
                var field = (Control)Activator.CreateInstance(Type.GetType(fieldType));
                field.ID = id;
                ((IFormField)field).Label = label;
                ((IFormField)field).Required = required;
                var output = new StringWriter();
                var context = new HttpContext(new Request(body, output));
                // Made current so that code reading HttpContext.Current during the page sees this
                // request.
                HttpContext.Current = context;
                try
                {
                    new FieldPage(field).ProcessRequest(context);
                }
                catch (HttpException ex)
                {
                    throw new InvalidOperationException(ex.GetBaseException().ToString()); // crosses the domains
                }
                // Flushed so that the rendered page is in output before it is returned.
                context.Response.Flush();
                value = Convert.ToString(((IFormField)field).Value);
                isValid = ((IFormField)field).IsValid;
                return output.ToString();
            }
        }

        /// <summary>
        /// Created once, on the class's first use, and shared by every test.
        /// </summary>
        private static readonly Host _host = StartHost();

        private static Host StartHost()
        {
            // a fresh web root whose bin holds the built assemblies
            var root = Path.Combine(Path.GetTempPath(), "formfields-" + Guid.NewGuid().ToString("N"));
            var bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
            // Every DLL beside the tests, the tested ones included, goes into bin so the new
            // domain can load Host and the fields.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            // Creates the domain rooted at the temporary directory and returns a proxy to a Host
            // inside it.
            return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", root);
        }

        // the form keys of a rendered page posted back, with the given field values
        private static string PostBack(string html, params string[] values)
        {
            var body = new StringBuilder();
            // Hidden inputs named with two leading underscores carry the page's state; their
            // values are HTML-decoded from the markup, then URL-encoded into the body.
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                body.Append(m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)) + "&");
            // values holds name/value pairs, appended after the state.
            for (var i = 0; i < values.Length; i += 2)
                body.Append(HttpUtility.UrlEncode(values[i]) + "=" + HttpUtility.UrlEncode(values[i + 1]) + "&");
            return body.ToString();
        }

        // the field's page first shown, then posted back with the given value
        private static string Post(Type fieldType, string id, string label, bool required, string posted, out string value, out bool isValid)
        {
            var html = _host.Run(fieldType.AssemblyQualifiedName, id, label, required, null, out value, out isValid);
            // The field's input is named by its ID plus $f; this second run sets the value and
            // validity that are returned.
            return _host.Run(fieldType.AssemblyQualifiedName, id, label, required, PostBack(html, id + "$f", posted), out value, out isValid);
        }

        [Fact]
        public void EmptyFieldIsNotValidOnlyWhenRequiredAndReportsItsLabel()
        {
            string value;
            bool isValid;
            // Required and empty: the field is invalid, its div gets the required and error
            // classes, and the message is built from the label.
            var html = Post(typeof(TextField), "title", "Title", true, "", out value, out isValid);

            Assert.False(isValid);
            Assert.Contains("<div class=\"field required error\">", html);
            Assert.Contains("Title is required.", html);

            Post(typeof(TextField), "title", "Title", false, "", out value, out isValid);
            Assert.True(isValid);
        }

        [Fact]
        public void ValueRoundTripsThroughPostBack()
        {
            string value;
            bool isValid;
            Post(typeof(TextField), "title", "Title", true, "Fish", out value, out isValid);
            Assert.True(isValid);
            Assert.Equal("Fish", value);

            // AllowDenyField posted with 2 reads back as Deny.
            Post(typeof(AllowDenyField), "policy3", "Files", false, "2", out value, out isValid);
            Assert.Equal("Deny", value);
        }
    }
}
