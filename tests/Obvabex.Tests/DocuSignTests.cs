/*
 * Runs xUnit tests of the DocuSign service broker, loaded from Obvabex.Services.DocuSignAPI.dll
 * into a BrokerHost, against a local StandInServer. DocuSignFixture is built once for the class
 * and shared by every test in it. It creates a temporary folder holding two RSA keys, picks free
 * ports and starts the server, and its Dispose stops the server and deletes the folder. Each test
 * builds a host through Host or Ready and calls broker methods by "Object.Method" name with
 * "Name=Value" strings. Rows and Get require a call to return a table, while Fails requires a null
 * result. SignedPowerForm is shared setup that creates a template and a PowerForm and then submits
 * the form.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DocuSignStandIn;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ServiceHost;
using SourceCode.SmartObjects.Client;
using Xunit;

namespace Obvabex.Tests
{
    /// <summary>The DocuSign stand-in, started once for the class with a key pair made here.</summary>
    public class DocuSignFixture : IDisposable
    {
        /// <summary>
        /// A fresh folder per fixture holds both key files and, later, the K2Home folder of the
        /// document test; Dispose deletes it with everything inside.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly string ListenerUrl;
        public readonly StandInServer Server;

        public DocuSignFixture()
        {
            Directory.CreateDirectory(Dir);
            // Only private.pem's public key is handed to the server. The public key made for
            // other.pem is discarded, which is why signing with other.pem is refused (the
            // wrong-key case expects no_valid_keys_or_signatures).
            string publicKey = Key("private.pem");
            Key("other.pem");
            // FreePort is called twice: once for the Connect listener URL the server posts
            // envelope events to, and once for the server itself. Nothing listens on the listener
            // URL except while the Connect test runs its HttpListener.
            ListenerUrl = "http://127.0.0.1:" + FreePort() + "/connect/";
            // The integration key and user ID given here are the same values that Host applies as
            // defaults, so a default host authenticates.
            Server = new StandInServer(FreePort(), "test-key", "test-user", publicKey, ListenerUrl);
            Server.Start();
        }

        /// <summary>Writes a new RSA private key to the file; returns its public key (PEM).</summary>
        private string Key(string file)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            File.WriteAllText(Path.Combine(Dir, file), Pem(pair.Private));
            return Pem(pair.Public);
        }

        private static string Pem(object key)
        {
            var text = new StringWriter();
            var writer = new PemWriter(text);
            writer.WriteObject(key);
            // Flushes the PemWriter's buffered text into the StringWriter before it is read.
            writer.Writer.Flush();
            return text.ToString();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose an unused loopback port. The listener is stopped at once
            // so that the port is free to be bound again by the server or the HttpListener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Stop();
            // Clears the variable the document test sets, so it does not keep pointing at the
            // folder deleted on the next line.
            Environment.SetEnvironmentVariable("K2_STANDIN_HOME", null);
            Directory.Delete(Dir, true);
        }
    }

    public class DocuSignTests : IClassFixture<DocuSignFixture>
    {
        private readonly DocuSignFixture ds;

        public DocuSignTests(DocuSignFixture fixture)
        {
            ds = fixture;
        }

        /// <summary>
        /// Only GetConfigSection has run on this host, so its configuration still holds the
        /// broker's defaults, which the first test checks.
        /// </summary>
        private static BrokerHost Bare()
        {
            var host = new BrokerHost(Path.Combine(Path.GetDirectoryName(typeof(DocuSignTests).Assembly.Location), "Obvabex.Services.DocuSignAPI.dll"));
            host.Broker.GetConfigSection();
            return host;
        }

        private BrokerHost Host(params string[] settings)
        {
            BrokerHost host = Bare();
            foreach (string s in new[] { "DocuSign URL=" + ds.Server.BaseAddress, "URI of the Authentication Service Instance=" + ds.Server.BaseAddress,
                "Integration Key=test-key", "User ID=test-user", "RSA Private Key File Path=" + Path.Combine(ds.Dir, "private.pem"), "AuthenticationMode=Service" }.Concat(settings))
            {
                host.ApplySetting(s.Substring(0, s.IndexOf('=')), s.Substring(s.IndexOf('=') + 1));
            }
            return host;
        }

        private BrokerHost Ready()
        {
            BrokerHost host = Host();
            // If DescribeSchema fails, the broker's messages become the assertion text.
            Assert.True(host.DescribeSchema(), string.Join("\n", host.Messages));
            return host;
        }

        private static DataTable Run(BrokerHost host, string method, params string[] values)
        {
            // Splits each "Name=Value" at the first '=' into a dictionary; ToDictionary throws if
            // a name is repeated. The result is null when the call fails, which Fails relies on.
            return host.Execute(method, values.ToDictionary(v => v.Substring(0, v.IndexOf('=')), v => v.Substring(v.IndexOf('=') + 1)));
        }

        /// <summary>The rows of a call that must succeed.</summary>
        private static DataRow[] Rows(BrokerHost host, string method, params string[] values)
        {
            DataTable table = Run(host, method, values);
            Assert.True(table != null, method + ": " + string.Join("\n", host.Messages));
            return table.Rows.Cast<DataRow>().ToArray();
        }

        private static string Get(BrokerHost host, string method, string column, params string[] values)
        {
            // Reads the first row only, so a call that returns an empty table throws an index
            // error here.
            return Rows(host, method, values)[0][column].ToString();
        }

        /// <summary>The messages of a call that must fail.</summary>
        private static string Fails(BrokerHost host, string method, params string[] values)
        {
            Assert.Null(Run(host, method, values));
            return string.Join("\n", host.Messages);
        }

        /// <summary>
        /// Builds a PDF of the given number of blank pages and returns it as base64. Save(stream,
        /// false) leaves the stream open, so ToArray can still read it.
        /// </summary>
        private static string Pdf(int pages)
        {
            var document = new PdfDocument();
            for (int i = 0; i < pages; i++)
            {
                document.AddPage();
            }
            var stream = new MemoryStream();
            document.Save(stream, false);
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Builds the K2 file value as XML, inserting name and base64 content as given; Content
        /// reverses this by decoding the content element.
        /// </summary>
        private static string K2File(string name, string base64)
        {
            return "<file><name>" + name + "</name><content>" + base64 + "</content></file>";
        }

        private static byte[] Content(string fileValue)
        {
            return Convert.FromBase64String((string)System.Xml.Linq.XElement.Parse(fileValue).Element("content"));
        }

        /// <summary>A template with two text tabs and an attachment tab, a PowerForm on it and the envelope a signer made through it:
        /// template ID, PowerForm ID, envelope ID.</summary>
        private static string[] SignedPowerForm(BrokerHost host)
        {
            // Shared tail of each tab object: document 1, page 1, at (100, 100), including the
            // closing brace. Each tab is therefore written as "{\"tabLabel\":\"…\"," + at.
            string at = "\"documentId\":\"1\",\"pageNumber\":\"1\",\"xPosition\":\"100\",\"yPosition\":\"100\"}";
            // The template name carries a new Guid, so every call creates a template with a
            // distinct name. It has one one-page document, two text tabs (Company, City) and one
            // signer attachment tab (IdCard) for the role Customer.
            string templateId = Get(host, "Template.Create", "TemplateID", "Json={\"name\":\"Order " + Guid.NewGuid() + "\",\"emailSubject\":\"Please sign\","
                + "\"documents\":[{\"documentId\":\"1\",\"name\":\"order.pdf\",\"fileExtension\":\"pdf\",\"documentBase64\":\"" + Pdf(1) + "\"}],"
                + "\"recipients\":{\"signers\":[{\"recipientId\":\"1\",\"roleName\":\"Customer\",\"tabs\":{\"textTabs\":[{\"tabLabel\":\"Company\"," + at
                + ",{\"tabLabel\":\"City\"," + at + "],\"signerAttachmentTabs\":[{\"tabLabel\":\"IdCard\"," + at + "]}}]}}");
            DataRow form = Rows(host, "PowerForm.Create", "PowerFormName=Order form", "TemplateID=" + templateId)[0];
            Assert.Equal("Success", form["Status"]);
            // The posted form holds the signer's name and email, each text tab's value keyed by
            // its label, and the attachment as base64 under "attachment:" plus the label, with its
            // file name under "attachmentName:" plus the label.
            var fields = new NameValueCollection
            {
                { "SignerName", "Ann Lee" }, { "SignerEmail", "ann@example.test" }, { "Company", "Acme & Co" }, { "City", "Oslo" },
                { "attachment:IdCard", Convert.ToBase64String(Encoding.UTF8.GetBytes("id card")) }, { "attachmentName:IdCard", "id.txt" }
            };
            // Posts the form to the PowerFormURL the broker returned; the server answers with JSON
            // whose envelopeId is the envelope made from the submission.
            byte[] answer = new WebClient().UploadValues(form["PowerFormURL"].ToString(), fields);
            return new[] { templateId, form["PowerFormID"].ToString(), (string)JObject.Parse(Encoding.UTF8.GetString(answer))["envelopeId"] };
        }

        [Fact]
        public void ServiceInstanceChecksSettingsAndDescribesNineServiceObjects()
        {
            var config = Bare().Broker.Service.ServiceConfiguration;
            // The seven configuration items must appear in exactly this order.
            Assert.Equal(new[] { "DocuSign URL", "Integration Key", "User ID", "URI of the Authentication Service Instance", "K2 Host Name", "K2 Host Port", "RSA Private Key File Path" },
                config.Items.Select(i => i.Name));
            Assert.Equal("account-d.docusign.com", config["URI of the Authentication Service Instance"]);

            BrokerHost host = Ready();
            config = host.Broker.Service.ServiceConfiguration;
            // After DescribeSchema, Base Url is built from the server address,
            // /restapi/v2.1/accounts/ and the account ID, and a RecycleBin folder ID has been
            // filled in.
            Assert.Equal(ds.Server.BaseAddress + "/restapi/v2.1/accounts/" + ds.Server.AccountId, config["Base Url"]);
            Assert.False(string.IsNullOrEmpty((string)config["RecycleBin Folder ID"]));
            Assert.Equal(new[] { "LicensingInfo", "Account", "AccountBrands", "Document", "Envelope", "PowerForm", "Recipient", "Template", "ConnectFailures" },
                host.Broker.Service.ServiceObjects.Select(so => so.MetaData.DisplayName));

            // Extend is not implemented, so the package reports failure and a message says so.
            host.Broker.Extend();
            Assert.False(host.Broker.ServicePackage.IsSuccessful);
            Assert.Contains(host.Messages, m => m.Contains("\"Extend()\" is not implemented"));
        }

        [Fact]
        public void WrongKeyUserUrlOrModeFailsDescribeSchemaWithTheReason()
        {
            // Each case overrides exactly one default and keeps the rest valid, so the failure can
            // only come from that setting.
            var cases = new[]
            {
                new[] { "RSA Private Key File Path=" + Path.Combine(ds.Dir, "other.pem"), "no_valid_keys_or_signatures" },
                new[] { "User ID=nobody", "user_not_found" },
                new[] { "DocuSign URL=https://demo.docusign.net", "No DocuSign account with base URI 'https://demo.docusign.net'" },
                new[] { "AuthenticationMode=Impersonate", "Authentication Mode must be Service Account" }
            };
            foreach (string[] c in cases)
            {
                BrokerHost host = Host(c[0]);
                Assert.False(host.DescribeSchema());
                // Errors from DescribeSchema arrive as messages prefixed "Error:".
                Assert.Contains(host.Messages, m => m.StartsWith("Error:") && m.Contains(c[1]));
            }
        }

        [Fact]
        public void LicensingInfoHasNoRowsWhileNoLicenceIsHeld()
        {
            Assert.Empty(Rows(Ready(), "LicensingInfo.GetInfo"));
        }

        [Fact]
        public void AccountReportsFallingCallLimitsAndMakesTwentyGoLiveCalls()
        {
            BrokerHost host = Ready();
            DataRow first = Rows(host, "Account.GetApiCallsLimit")[0];
            Assert.Equal("1000", first["Limit"].ToString());
            Assert.True(DateTime.Parse(first["ResetTime"].ToString()) > DateTime.Now);
            // A second call reports fewer remaining calls than the first, because each API call
            // uses up the limit.
            Assert.True(Convert.ToInt32(Rows(host, "Account.GetApiCallsLimit")[0]["Remaining"]) < Convert.ToInt32(first["Remaining"]));

            DataRow[] calls = Rows(host, "Account.MakeAPICallsForGoLive");
            // The go-live run returns 20 rows spread over 10 distinct envelope IDs; the first two
            // rows report sent and then voided.
            Assert.Equal(20, calls.Length);
            Assert.All(calls, r => Assert.Equal("Success", r["Status"]));
            Assert.Equal(new[] { "sent", "voided" }, calls.Take(2).Select(r => r["StatusDescription"].ToString()));
            Assert.Equal(10, calls.Select(r => r["EnvelopeID"]).Distinct().Count());
        }

        [Fact]
        public void BrandsAreCreatedColouredGivenLogosAndEmailAndDeleted()
        {
            BrokerHost host = Ready();
            string name = "Brand " + Guid.NewGuid();
            // The name is padded with spaces, yet a second create with the unpadded name reports
            // DUPLICATE_BRAND_NAME. This shows names are compared after trimming, and that a
            // duplicate is reported in Status rather than by failing the call.
            DataRow brand = Rows(host, "AccountBrands.Create Brand", "BrandName= " + name + " ")[0];
            Assert.Equal("Success", brand["Status"]);
            Assert.Contains("DUPLICATE_BRAND_NAME", Get(host, "AccountBrands.Create Brand", "Status", "BrandName=" + name));
            string id = Get(host, "AccountBrands.Create Account Brand", "BrandID", "BrandName=" + name + " coloured", "ButtonBackgroundColor=#003366",
                "ButtonTextColor=#FFFFFF", "HeaderBackgroundColor=#EEEEEE", "HeaderTextColor=#000000");
            Assert.False(string.IsNullOrEmpty(id));

            // Updating a logo needs at least one logo, and the call fails without one.
            Assert.Contains("Provide at least one logo", Fails(host, "AccountBrands.Update Brand Logo", "BrandID=" + id));
            string png = Convert.ToBase64String(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            // The Primary logo is given as a K2 file XML value and the Email logo as bare base64;
            // both forms are accepted.
            Assert.Equal("Updated", Get(host, "AccountBrands.Update Brand Logo", "Status", "BrandID=" + id, "Primary=" + K2File("logo.png", png), "Email=" + png));
            Assert.Equal("Success", Get(host, "AccountBrands.Update Email Resource Sender", "Status", "BrandID=" + id, "SenderName=Bob <Sales>", "ContactName=Ann"));

            // Deletes the padded-name brand. Deleting it again still returns a row, with
            // INVALID_BRAND_ID in Status.
            Assert.Equal("Success", Get(host, "AccountBrands.Delete Account Brand", "Status", "BrandID=" + brand["BrandID"]));
            Assert.Contains("INVALID_BRAND_ID", Get(host, "AccountBrands.Delete Account Brand", "Status", "BrandID=" + brand["BrandID"]));
        }

        [Fact]
        public void ConnectFailuresAreCountedListedAndRetried()
        {
            BrokerHost host = Ready();
            // The go-live envelopes produce Connect failures because nothing listens on the
            // listener URL. The count is checked as at least 10 because other tests sharing the
            // fixture may add more. xUnit runs the tests of one class one at a time, so the count
            // cannot change before the retry.
            Rows(host, "Account.MakeAPICallsForGoLive");
            int count = Convert.ToInt32(Rows(host, "ConnectFailures.Count")[0]["TotalRecords"]);
            DataRow[] failures = Rows(host, "ConnectFailures.List");
            Assert.True(count >= 10);
            Assert.Equal(count, failures.Length);
            Assert.All(failures, f => Assert.False(string.IsNullOrEmpty(f["Error"].ToString())));

            // While this listener runs, each request gets an empty 200 response, so retried
            // deliveries succeed.
            var listener = new HttpListener();
            listener.Prefixes.Add(ds.ListenerUrl);
            listener.Start();
            // A background thread keeps the test process from being held open. When Stop is
            // called, GetContext throws; the exception is swallowed, and the loop ends because
            // IsListening is then false.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        listener.GetContext().Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            try
            {
                // Two real IDs, one followed by a space, plus an unknown ID. The Result reports
                // one line per success and a note for the unknown ID instead of failing. The count
                // then drops by exactly 2 (for example, from 12 to 10).
                string ids = failures[0]["EnvelopeID"] + ", " + failures[1]["EnvelopeID"] + ",no-such-envelope";
                string result = Get(host, "ConnectFailures.Retry", "Result", "EnvelopeIDs=" + ids);
                Assert.Equal(2, result.Split('\n').Count(l => l.Contains(": Success")));
                Assert.Contains("No failure for envelope no-such-envelope", result);
                Assert.Equal(count - 2, Convert.ToInt32(Rows(host, "ConnectFailures.Count")[0]["TotalRecords"]));
            }
            finally
            {
                // Stopping the listener makes later deliveries fail again for the other tests.
                listener.Stop();
            }
        }

        [Fact]
        public void DocumentLoadsFromAnEnvelopeAndMergesAndTestsSmartObjectRows()
        {
            BrokerHost host = Ready();
            string envelopeId = SignedPowerForm(host)[2];
            // Document 1 comes back as a K2 file value carrying the template's file name, with the
            // one page made by Pdf(1).
            string loaded = Get(host, "Document.Load", "Document", "EnvelopeID=" + envelopeId, "DocumentID=1");
            Assert.StartsWith("<file><name>order.pdf</name>", loaded);
            Assert.Equal(1, PdfReader.Open(new MemoryStream(Content(loaded)), PdfDocumentOpenMode.Import).PageCount);

            string home = Path.Combine(ds.Dir, "K2Home");
            Directory.CreateDirectory(home);
            // Points the SmartObject client at this folder's smartobjects.xml. The variable stays
            // set for the process until the fixture's Dispose clears it.
            Environment.SetEnvironmentVariable("K2_STANDIN_HOME", home);
            File.WriteAllText(Path.Combine(home, "smartobjects.xml"), "<smartobjects><smartobject name=\"Documents\"><property name=\"ID\" type=\"autonumber\" />"
                + "<property name=\"GroupKey\" type=\"text\" /><property name=\"Name\" type=\"text\" /><property name=\"Document\" type=\"file\" />"
                + "<method name=\"Create\" type=\"create\" /><method name=\"GetList\" type=\"list\" /></smartobject></smartobjects>");
            var server = new SmartObjectClientServer();
            server.CreateConnection();
            server.Connection.Open("Host=localhost;Port=5555");
            // Group G1 gets a.pdf (2 pages) and b.pdf (3 pages). Group G2 gets c.pdf (1 page) and
            // notes.txt, whose content is not a PDF.
            foreach (string[] row in new[] { new[] { "G1", "a.pdf", Pdf(2) }, new[] { "G2", "c.pdf", Pdf(1) }, new[] { "G1", "b.pdf", Pdf(3) }, new[] { "G2", "notes.txt", "bm90ZXM=" } })
            {
                SmartObject so = server.GetSmartObject("Documents");
                so.MethodToExecute = "Create";
                so.Properties["GroupKey"].Value = row[0];
                so.Properties["Name"].Value = row[1];
                so.Properties["Document"].Value = K2File(row[1], row[2]);
                server.ExecuteScalar(so);
            }

            string[] common = { "SmartObjectName=Documents", "ReturnColumn=Document", "GroupKeyName=GroupKey" };
            // Merging G1 gives 2 + 3 = 5 pages, and the result takes the name from
            // ReturnDocumentName.
            string merged = Get(host, "Document.MergeDocuments", "Document", common.Concat(new[] { "GroupKeyValue=G1", "ReturnDocumentName=merged.pdf" }).ToArray());
            Assert.StartsWith("<file><name>merged.pdf</name>", merged);
            Assert.Equal(5, PdfReader.Open(new MemoryStream(Content(merged)), PdfDocumentOpenMode.Import).PageCount);

            // Rows are numbered from 1 in insertion order within the group, and a summary line of
            // mergeable documents ends the text.
            string test = Get(host, "Document.TestDocuments", "TestResult", common.Concat(new[] { "GroupKeyValue=G2", "JSONFilters={}" }).ToArray());
            Assert.Contains("Row 1 (c.pdf): can be merged (1 page(s)).", test);
            Assert.Contains("Row 2 (notes.txt): cannot be merged: the file is not a readable PDF", test);
            Assert.EndsWith("1 of 2 document(s) can be merged.", test);
            // Merging G2 fails, and the message names the unreadable row.
            Assert.Contains("Row 2 (notes.txt)", Fails(host, "Document.MergeDocuments", common.Concat(new[] { "GroupKeyValue=G2", "ReturnDocumentName=m.pdf" }).ToArray()));
            // JSONFilters given as an array is rejected, because it must be a JSON object.
            Assert.Contains("JSONFilters must be a JSON object", Fails(host, "Document.TestDocuments", "SmartObjectName=Documents", "ReturnColumn=Document", "JSONFilters=[1]"));
        }

        [Fact]
        public void EnvelopeGivesFormDataAsRowsAndOneStringAndTheAttachedFile()
        {
            BrokerHost host = Ready();
            string envelopeId = SignedPowerForm(host)[2];
            DataRow[] fields = Rows(host, "Envelope.GetEnvelopeFormData", "EnvelopeID=" + envelopeId);
            // Tab values come back exactly as submitted, including the ampersand.
            Assert.Equal("Acme & Co", fields.Single(f => f["Name"].ToString() == "Company")["Value"]);
            Assert.Equal("Oslo", fields.Single(f => f["Name"].ToString() == "City")["Value"]);

            string all = Get(host, "Envelope.GetEnvelopeFormDataOneString", "Value", "EnvelopeID=" + envelopeId);
            Assert.Equal("Acme & Co", Get(host, "Envelope.ExtractValueFromInputString", "Value", "InputString=" + all, "Name=Company"));
            // A name missing from the combined string yields an empty value rather than a failed
            // call.
            Assert.Equal("", Get(host, "Envelope.ExtractValueFromInputString", "Value", "InputString=" + all, "Name=Country"));

            // The attachment comes back under the submitted attachmentName, with the posted bytes
            // intact; an unknown label fails the call.
            string file = Get(host, "Envelope.GetAttachedFile", "AttachedFile", "EnvelopeID=" + envelopeId, "RecipientID=1", "AttachedFileLabel=IdCard");
            Assert.StartsWith("<file><name>id.txt</name>", file);
            Assert.Equal("id card", Encoding.UTF8.GetString(Content(file)));
            Assert.Contains("no signer attachment tab labelled 'Passport'", Fails(host, "Envelope.GetAttachedFile", "EnvelopeID=" + envelopeId, "RecipientID=1", "AttachedFileLabel=Passport"));
        }

        [Fact]
        public void PowerFormIsCreatedUsedListedAndDeleted()
        {
            BrokerHost host = Ready();
            string[] ids = SignedPowerForm(host);
            // Lookups work both ways: from PowerForm to envelope and from envelope back to
            // PowerForm.
            Assert.Equal(ids[2], Get(host, "PowerForm.GetEnvelopeID", "EnvelopeID", "PowerFormID=" + ids[1]));
            Assert.Equal(ids[1], Get(host, "PowerForm.GetPowerFormIDByEnvelopeID", "PowerFormID", "EnvelopeID=" + ids[2]));
            Assert.Contains(ids[2], Get(host, "PowerForm.GetJSONEnvelopes", "JSONResult"));
            Assert.Contains(ids[1], Get(host, "PowerForm.GetJSONPowerForms", "JSONResult"));

            // A second delete, or a create with an unknown template, still returns a row, with the
            // error code in Status.
            Assert.Equal("Success", Get(host, "PowerForm.Delete", "Status", "PowerFormID=" + ids[1]));
            Assert.Contains("INVALID_POWERFORM_ID", Get(host, "PowerForm.Delete", "Status", "PowerFormID=" + ids[1]));
            Assert.Contains("INVALID_TEMPLATE_ID", Get(host, "PowerForm.Create", "Status", "PowerFormName=Lost", "TemplateID=no-such-template"));
        }

        [Fact]
        public void RecipientTabsAreReadUpdatedAndDeleted()
        {
            BrokerHost host = Ready();
            string[] where = { "EnvelopeID=" + SignedPowerForm(host)[2], "RecipientID=1" };
            // Labels are sorted so the check does not depend on the order in which tabs are
            // returned.
            Func<string[]> labels = () => Rows(host, "Recipient.GetRecipientTabs", where).Select(r => r["TabLabel"].ToString()).OrderBy(l => l).ToArray();
            Assert.Equal(new[] { "City", "Company", "IdCard" }, labels());
            Assert.Contains("\"value\":\"Oslo\"", Get(host, "Recipient.GetRecipientTabsJSON", "JSONTabs", where));

            // The update changes only the City text tab, and Result echoes the new value.
            DataRow update = Rows(host, "Recipient.UpdateRecipientTabsJSON", where.Concat(new[] { "JSONTabs={\"textTabs\":[{\"tabLabel\":\"City\",\"value\":\"Bergen\"}]}" }).ToArray())[0];
            Assert.Equal("Success", update["Status"]);
            Assert.Contains("Bergen", update["Result"].ToString());
            // An unknown label is reported in Status, while the call itself still returns a row.
            Assert.Contains("No textTabs tab labelled 'Town'", Get(host, "Recipient.UpdateRecipientTabsJSON", "Status",
                where.Concat(new[] { "JSONTabs={\"textTabs\":[{\"tabLabel\":\"Town\",\"value\":\"x\"}]}" }).ToArray()));

            // Tab names separated by "; " are each deleted, leaving only the attachment tab.
            Assert.Equal("Success", Get(host, "Recipient.DeleteRecipientTabs", "Status", where.Concat(new[] { "StringOfTabNames=Company; City" }).ToArray()));
            Assert.Equal(new[] { "IdCard" }, labels());
            Assert.Equal("Success", Get(host, "Recipient.DeleteSingleTab", "Status", where.Concat(new[] { "TabLabel=IdCard" }).ToArray()));
            Assert.Contains("No tab labelled 'IdCard'", Get(host, "Recipient.DeleteSingleTab", "Status", where.Concat(new[] { "TabLabel=IdCard" }).ToArray()));
            // An unknown recipient makes the call fail outright instead of reporting in Status.
            Assert.Contains("INVALID_RECIPIENT_ID", Fails(host, "Recipient.GetRecipientTabs", where[0], "RecipientID=9"));
        }

        [Fact]
        public void TemplatesAreCreatedAppliedCopiedAndDeleted()
        {
            BrokerHost host = Ready();
            string[] ids = SignedPowerForm(host);
            // Applies the template to document 1 of the envelope; an unknown template ID is
            // reported in Status.
            Assert.Equal("Success", Get(host, "Template.ApplyToDocument", "Status", "EnvelopeID=" + ids[2], "TemplateID=" + ids[0], "DocumentID=1"));
            Assert.Contains("INVALID_TEMPLATE_ID", Get(host, "Template.ApplyToDocument", "Status", "EnvelopeID=" + ids[2], "TemplateID=nope", "DocumentID=1"));

            // The copy gets a new template ID that works like the original, as PowerForm.Create on
            // it succeeds before the copy is deleted.
            string copy = Get(host, "Template.CopyTemplateWithNewDocument", "TemplateID", "TemplateID=" + ids[0], "Document=" + K2File("contract.pdf", Pdf(2)));
            Assert.NotEqual(ids[0], copy);
            Assert.Equal("Success", Get(host, "PowerForm.Create", "Status", "PowerFormName=Copy", "TemplateID=" + copy));
            Assert.Equal("Success", Get(host, "Template.DeleteTemplate", "Status", "TemplateID=" + copy));
            // Input that is not JSON fails the create call.
            Assert.Contains("Json is not a JSON template definition", Fails(host, "Template.Create", "Json=name: T"));
        }
    }
}
