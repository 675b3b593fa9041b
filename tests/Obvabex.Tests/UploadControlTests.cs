/*
 * Exercises the multi-file upload control and its request handler under System.Web, outside a web
 * server. The rendering tests draw the control at run time and design time, plus the property
 * dialogs named in its embedded definition. Call builds a GET or POST request through
 * WorkerRequest, optionally with a multipart body, runs the handler directly and returns the
 * status code and body text. Each test writes a smartobjects.xml describing an Attachment
 * SmartObject into a temporary folder named by K2_STANDIN_HOME. Uploads add rows to
 * smartobjects.rows.xml beside it, and the upload tests read those rows back.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml.Linq;
using ObvaBex.Controls.MultiFilesUpload;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using Xunit;

namespace Obvabex.Tests
{
    public class UploadControlTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static UploadControlTests()
        {
            // Once Mono's HttpRuntime starts it points ConfigurationManager at web configuration, which outside ASP.NET is
            // the test host's own config; put App.config back so this process keeps reading the test connection strings.
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // On a runtime without the private configSystem field, appConfig stays null and
            // nothing is put back after the context is created.
            var appConfig = field == null ? null : field.GetValue(null);
            new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "", "", TextWriter.Null));
            if (appConfig != null)
                field.SetValue(null, appConfig);
        }

        public UploadControlTests()
        {
            Directory.CreateDirectory(_home);
            // Attachment gets an autonumber ID plus text, number and file properties whose names
            // match what Mapping sends, and a Create and a GetList method.
            File.WriteAllText(Path.Combine(_home, "smartobjects.xml"),
                "<smartobjects><smartobject name=\"Attachment\"><property name=\"ID\" type=\"autonumber\" /><property name=\"FileName\" type=\"text\" />" +
                "<property name=\"FileSize\" type=\"number\" /><property name=\"FileContent\" type=\"file\" /><property name=\"GroupKey\" type=\"text\" />" +
                "<method name=\"Create\" type=\"create\" /><method name=\"GetList\" type=\"list\" /></smartobject></smartobjects>");
            Environment.SetEnvironmentVariable("K2_STANDIN_HOME", _home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("K2_STANDIN_HOME", null);
            Directory.Delete(_home, true);
        }

        /// <summary>A request as the web server hands it to the handler: a query string and, when posted, a body.</summary>
        private sealed class WorkerRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// A null body makes the request a GET; otherwise it is a POST with this preloaded
            /// body.
            /// </summary>
            private readonly byte[] _body;
            private readonly string _contentType;

            public WorkerRequest(string query, byte[] body, string contentType, TextWriter output)
                : base("/", Path.GetTempPath(), "BZmultifilesUpload.handler", query, output)
            {
                _body = body;
                _contentType = contentType;
            }

            public override string GetHttpVerbName() { return _body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return _body; }
            /// <summary>
            /// The whole body is handed over as preloaded, so ReadEntityBody has nothing more to
            /// give and returns 0.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

            /// <summary>
            /// Content-Type and Content-Length come from the constructor arguments, and
            /// Content-Length is null for a GET. All other headers fall back to the base request.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType)
                    return _contentType;
                if (index == HeaderContentLength)
                    return _body == null ? null : _body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }

        /// <summary>
        /// form is a URL-encoded body. When fields are given, a multipart body replaces it, and
        /// each file becomes a part named files.
        /// </summary>
        private static Tuple<int, string> Call(string method, string form = null, string[] fields = null, params string[] files)
        {
            byte[] body = form == null ? null : Encoding.UTF8.GetBytes(form);
            string contentType = "application/x-www-form-urlencoded";
            if (fields != null)
            {
                var sb = new StringBuilder();
                // fields holds name and value pairs at even and odd indexes, so an odd count would
                // read past the end.
                for (int i = 0; i < fields.Length; i += 2)
                    sb.Append("--b\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
                foreach (var file in files)
                    sb.Append("--b\r\nContent-Disposition: form-data; name=\"files\"; filename=\"" + file + "\"\r\nContent-Type: text/plain\r\n\r\n" + "content of " + file + "\r\n");
                // The closing --b-- ends the multipart body whose boundary b is named in the
                // content type below.
                body = Encoding.UTF8.GetBytes(sb.Append("--b--\r\n").ToString());
                contentType = "multipart/form-data; boundary=b";
            }
            var output = new StringWriter();
            // A null method leaves the query string empty, and the handler answers that with the
            // same 404 as an unknown method.
            var context = new HttpContext(new WorkerRequest(method == null ? "" : "method=" + method, body, contentType, output));
            ((IHttpHandler)new Handler()).ProcessRequest(context);
            // Flush pushes the buffered response into the StringWriter before it is read.
            context.Response.Flush();
            return Tuple.Create(context.Response.StatusCode, output.ToString());
        }

        private static string Render(Control control)
        {
            var writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        private static string[] Mapping(string method)
        {
            // Name and value pairs for the upload form: the SmartObject, the method to call, which
            // property takes each part of a file, and the group key g-1 that is stored on every
            // row.
            return new[] { "AssociationSO", "Attachment", "AssociationMethod", method, "IdProperty", "ID", "FileNameProperty", "FileName",
                "FileSizeProperty", "FileSize", "FileContentProperty", "FileContent", "GroupKeyProperty", "GroupKey", "GroupKey", "g-1" };
        }

        private static string RenderedMethod()
        {
            var html = Render(new BZmultifilesUploadControl { AssociationSO = "Attachment", AssociationMethod = "Create", FileLimit = "3" });
            Assert.Contains("style=\"width: 100%\"", html);
            Assert.Contains("FileLimit=\"3\"", html);
            Assert.Contains("<div class=\"container\">", html);
            // Pulls the AssociationMethod attribute value out of the rendered HTML; if there is no
            // match it is an empty string. The upload tests post this value, not Create.
            return Regex.Match(html, "AssociationMethod=\"([^\"]+)\"").Groups[1].Value;
        }

        [Fact]
        public void RendersAtRunTimeWithProtectedMethodAndContainer()
        {
            var method = RenderedMethod();
            Assert.NotEqual("", method);
            // The rendered method is neither empty nor the configured Create. Even so, the handler
            // creates rows with it, and rejects it once its first character is removed.
            Assert.NotEqual("Create", method);
        }

        [Fact]
        public void RendersAtDesignTimeWithPanelAndWatermark()
        {
            var html = Render(new BZmultifilesUploadControl { State = ControlState.Designtime });
            Assert.Contains("<div class=\"bzmultifilesupload-control-designtime\">", html);
            Assert.Contains("Drop files here or click to upload", html);
            // Design time renders a panel without the run-time container.
            Assert.DoesNotContain("container", html);
        }

        [Fact]
        public void DefinitionNamesBothDialogsAndTheyRender()
        {
            var type = typeof(BZmultifilesUploadControl);
            // The attribute names the embedded resource holding the control's XML definition. Each
            // PropertyConfiguration in it names a dialog type, which is created below (even
            // through a non-public constructor) and rendered.
            var name = type.GetCustomAttributes(typeof(ControlTypeDefinitionAttribute), false).Cast<ControlTypeDefinitionAttribute>().Single().ResourceName;
            var definition = XElement.Load(type.Assembly.GetManifestResourceStream(name));
            var html = string.Concat(definition.Descendants("PropertyConfiguration")
                .Select(c => Render((Control)Activator.CreateInstance(type.Assembly.GetType((string)c.Attribute("type")), true))));

            Assert.Contains("id=\"BZmultifilesUploadLicense_PageInternal\"", html);
            Assert.Contains("id=\"BZmultifilesUploadConfig_SOTextBox\" readonly=\"readonly\"", html);
            foreach (var list in new[] { "AssociationMethod", "KeyPropertyName", "FileNamePropertyName", "FileSizePropertyName", "FileContentPropertyName", "GroupKeyPropertyName" })
                Assert.Contains("<select id=\"BZmultifilesUploadConfig_ddList" + list + "\"", html);
            Assert.Contains("id=\"propertyConfig_propertiesXml\" style=\"display:none;\"", html);
        }

        [Fact]
        public void LicenceDialogShowsInformationAndRefusesKey()
        {
            // With no licence held, Information is an empty object and a licence key is answered
            // with invalid.
            Assert.Equal(Tuple.Create(200, "{\"LicenseAvailable\":false,\"Information\":{}}"), Call("getLicensingInfo"));
            Assert.Equal(Tuple.Create(200, "invalid"), Call("validateLicenseKey", "licenseKey=ABCD-1234"));
        }

        [Fact]
        public void InternalControlHasDropZoneInputListAndWatermark()
        {
            // The watermark decodes to Drop <here> and comes back HTML-encoded. The allowed types
            // pdf;.txt become the accept list .pdf,.txt, with the missing dot added.
            var answer = Call("getInternalControl", "watermarkText=Drop+%3Chere%3E&allowedTypes=pdf;.txt&fileLimit=2");
            Assert.Equal(200, answer.Item1);
            Assert.Contains("<span class=\"bzmfu-watermark\">Drop &lt;here&gt;</span>", answer.Item2);
            Assert.Contains("<input type=\"file\" class=\"bzmfu-input\" multiple accept=\".pdf,.txt\" />", answer.Item2);
            Assert.Contains("<ul class=\"bzmfu-list\"></ul>", answer.Item2);
        }

        [Fact]
        public void UploadCreatesOneRowPerFileAndAnswersTheirIds()
        {
            // form is empty, but the fields argument replaces it with the multipart body.
            var answer = Call("uploadFiles", "", Mapping(RenderedMethod()), "a.txt", "b.txt");

            // Ids count from 1 in file order, and each Size is the 16 bytes of "content of a.txt"
            // or "content of b.txt".
            Assert.Equal(Tuple.Create(200, "[{\"Id\":\"1\",\"Name\":\"a.txt\",\"Size\":16},{\"Id\":\"2\",\"Name\":\"b.txt\",\"Size\":16}]"), answer);
            // Reads back the last row written, the one for b.txt, as a map from property name to
            // value.
            var row = XDocument.Load(Path.Combine(_home, "smartobjects.rows.xml")).Root.Elements("row").Last()
                .Elements("property").ToDictionary(p => (string)p.Attribute("name"), p => p.Value);
            Assert.Equal("b.txt", row["FileName"]);
            Assert.Equal("16", row["FileSize"]);
            Assert.Equal("g-1", row["GroupKey"]);
            // The file property is stored as a file element holding the name and the content in
            // Base64.
            Assert.Equal("<file><name>b.txt</name><content>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("content of b.txt")) + "</content></file>", row["FileContent"]);
        }

        [Fact]
        public void TamperedMethodAnswers500AndSavesNothing()
        {
            // With the first character of the rendered method removed, the handler refuses the
            // create and answers 500.
            var answer = Call("uploadFiles", "", Mapping(RenderedMethod().Substring(1)), "a.txt");

            Assert.Equal(Tuple.Create(500, "The create method is not valid for SmartObject 'Attachment'."), answer);
            // When the method is refused, no rows file is written at all.
            Assert.False(File.Exists(Path.Combine(_home, "smartobjects.rows.xml")));
        }

        [Fact]
        public void UnknownOrMissingMethodAnswers404()
        {
            Assert.Equal(Tuple.Create(404, "Page not found"), Call("deleteFiles"));
            Assert.Equal(Tuple.Create(404, "Page not found"), Call(null));
        }
    }
}
