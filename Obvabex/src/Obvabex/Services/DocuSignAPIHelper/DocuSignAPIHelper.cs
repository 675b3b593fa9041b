/*
 * Wraps the DocuSign REST calls behind the service objects. SetConfiguration stores one instance's
 * settings, while the static CheckInstanceConfiguration validates settings, signs in, caches the
 * token and resolves the account REST base URL and recycle-bin folder ID. Every request passes
 * through Http. Send prefixes the base URL and adds a token from AccessToken, retrying once with a
 * fresh token on 401, and Call wraps Send for JSON and throws the text ErrorText builds. Tokens
 * live in a static dictionary keyed by service instance name and shared, under a lock, by all
 * instances. Many public methods wrap their work in Run, which returns "Success" or the exception
 * message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Obvabex.Services.DocuSignAPIHelper
{
    /// <summary>
    /// Calls the DocuSign eSignature REST API v2.1 for the service objects, signing in by JWT grant.
    /// </summary>
    public partial class DocuSignAPIHelper
    {
        #region Fields

        /// <summary>
        /// Access tokens per service instance name: token, expiry (UTC) and the settings it was issued for.
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, DateTime, string>> tokens = new Dictionary<string, Tuple<string, DateTime, string>>();

        /// <summary>
        /// Holds the account REST base without a trailing slash; Send refuses every call while it
        /// is empty.
        /// </summary>
        private string baseUrl = "";
        private string integrationKey = "";
        private string userId = "";
        private string authServiceUri = "";
        private string rsaPrivateKeyFilePath = "";
        private string serviceInstanceName = "";
        /// <summary>
        /// User info cached per helper instance by UserInfo after its first read.
        /// </summary>
        private JObject user;

        /// <summary>
        /// Adds TLS 1.2 to the allowed protocols once per process, before any request from this
        /// class runs, and keeps any protocol already enabled.
        /// </summary>
        static DocuSignAPIHelper()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Every setting except the instance name is trimmed. The instance name keys the shared
        /// token cache as given, and null becomes "".
        /// </summary>
        public void SetConfiguration(string k2HostName, string k2HostPort, string baseUrl, string integrationKey, string userId,
                                     string authServiceUri, string rsaPrivateKeyFilePath, string serviceInstanceName)
        {
            // Trailing slashes are removed so paths starting with / can be appended; " X/ " is
            // stored as X.
            this.baseUrl = (baseUrl ?? "").Trim().TrimEnd('/');
            this.integrationKey = (integrationKey ?? "").Trim();
            this.userId = (userId ?? "").Trim();
            this.authServiceUri = (authServiceUri ?? "").Trim();
            this.rsaPrivateKeyFilePath = (rsaPrivateKeyFilePath ?? "").Trim();
            this.serviceInstanceName = serviceInstanceName ?? "";
        }

        /// <summary>
        /// Signs in by JWT grant, finds the account whose base URI is docuSignUrl and returns its REST base URL
        /// and recycle-bin folder ID; throws naming the step that failed.
        /// </summary>
        public static void CheckInstanceConfiguration(string k2HostName, string k2HostPort, string docuSignUrl, string integrationKey,
                                                      string userId, string authServiceUri, string privateKeyPath, string serviceName,
                                                      ref string baseUrl, ref string recycleBinFolderId)
        {
            // The settings are checked for blanks in the listed order, and the first blank one is
            // named in the exception before any network call.
            foreach (string[] setting in new[] { new[] { "DocuSign URL", docuSignUrl }, new[] { "Integration Key", integrationKey },
                                                 new[] { "User ID", userId }, new[] { "URI of the Authentication Service Instance", authServiceUri },
                                                 new[] { "RSA Private Key File Path", privateKeyPath } })
            {
                if (string.IsNullOrWhiteSpace(setting[1]))
                {
                    throw new Exception("The setting '" + setting[0] + "' is empty.");
                }
            }
            DateTime expires;
            string token = RequestToken(authServiceUri.Trim(), integrationKey.Trim(), userId.Trim(), privateKeyPath.Trim(), out expires);
            // The token is stored with the settings signature. A later AccessToken call on an
            // instance with the same instance name and settings reuses it until a minute before
            // expiry.
            lock (tokens)
            {
                tokens[serviceName ?? ""] = Tuple.Create(token, expires, Signature(authServiceUri, integrationKey, userId, privateKeyPath));
            }
            JObject info = FetchUserInfo(authServiceUri.Trim(), token);
            // Base URIs are compared case-insensitively and without trailing slashes, so a value
            // typed with or without the slash matches.
            string wanted = docuSignUrl.Trim().TrimEnd('/');
            JToken account = Arr(info, "accounts").FirstOrDefault(a =>
                string.Equals((Str(a, "base_uri") ?? "").TrimEnd('/'), wanted, StringComparison.OrdinalIgnoreCase));
            if (account == null)
            {
                throw new Exception("No DocuSign account with base URI '" + wanted + "' for user '" + userId.Trim() + "'.");
            }
            // Builds the REST base from the account, so base_uri B/ with account_id 123 gives
            // B/restapi/v2.1/accounts/123.
            string url = Str(account, "base_uri").TrimEnd('/') + "/restapi/v2.1/accounts/" + Str(account, "account_id");
            int status;
            WebHeaderCollection headers;
            // Reads the folders with the fresh token through Http directly, because this static
            // method has no instance base URL to go through Send.
            byte[] answer = Http("GET", url + "/folders", token, null, null, out status, out headers);
            if (status >= 400)
            {
                throw new Exception("Reading the DocuSign folders failed: " + ErrorText(answer, status));
            }
            // Only the first folder whose type is exactly recyclebin is taken.
            JToken recycleBin = Arr(Parse(answer), "folders").FirstOrDefault(f => Str(f, "type") == "recyclebin");
            if (recycleBin == null)
            {
                throw new Exception("The DocuSign account " + Str(account, "account_id") + " has no recycle-bin folder.");
            }
            // Both ref outputs are written only after every step succeeded, so any failure leaves
            // the caller's values unchanged.
            baseUrl = url;
            recycleBinFolderId = Str(recycleBin, "folderId");
        }

        #endregion

        #region Account

        public void GetCallsLimit(out string limit, out string remaining, out string reset)
        {
            int status;
            WebHeaderCollection headers;
            // A GET of the account itself, with an empty path, is made only for its rate-limit
            // headers; the body is used only to describe an error.
            byte[] answer = this.Send("GET", "", null, null, out status, out headers);
            if (status >= 400)
            {
                throw new Exception(ErrorText(answer, status));
            }
            limit = headers["X-RateLimit-Limit"];
            remaining = headers["X-RateLimit-Remaining"];
            long epoch;
            // All three headers must be present and the reset value numeric; otherwise the call
            // fails instead of returning partial values.
            if (limit == null || remaining == null || !long.TryParse(headers["X-RateLimit-Reset"], out epoch))
            {
                throw new Exception("DocuSign answered without the X-RateLimit headers.");
            }
            // The reset header holds Unix seconds, which become a UTC time in ISO form ending in
            // Z, formatted with the invariant culture.
            reset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(epoch).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends a one-page envelope to the signed-in user. Status is Success or Error, StatusCode the HTTP code,
        /// StatusDescription the envelope status or the error.
        /// </summary>
        public void CreateSampleEnvelope(string subject, out string status, out string statusCode, out string statusDescription, out string envelopeId)
        {
            // envelopeId is set first so it has a value when the try fails before the POST.
            envelopeId = "";
            try
            {
                // The signer is the signed-in user from the cached user info, so the sample
                // envelope goes to that user's own email.
                JObject me = this.UserInfo();
                // One sign-here tab on page 1 of document 1, at x 72 and y 120.
                JObject signer = new JObject
                {
                    ["email"] = Str(me, "email"), ["name"] = Str(me, "name"), ["recipientId"] = "1", ["routingOrder"] = "1",
                    ["tabs"] = new JObject { ["signHereTabs"] = new JArray(new JObject { ["documentId"] = "1", ["pageNumber"] = "1", ["xPosition"] = "72", ["yPosition"] = "120" }) }
                };
                // The status sent makes the envelope go out right away. Its single document is the
                // one-page PDF SamplePdf builds from the subject.
                JObject envelope = new JObject
                {
                    ["emailSubject"] = subject, ["status"] = "sent",
                    ["documents"] = new JArray(new JObject { ["documentId"] = "1", ["name"] = "Sample.pdf", ["fileExtension"] = "pdf", ["documentBase64"] = Convert.ToBase64String(SamplePdf(subject)) }),
                    ["recipients"] = new JObject { ["signers"] = new JArray(signer) }
                };
                int code;
                JObject answer = this.Call("POST", "/envelopes", envelope, out code);
                statusCode = code.ToString(CultureInfo.InvariantCulture);
                envelopeId = Str(answer, "envelopeId") ?? "";
                // Codes below 400 count as Success. A refused call still yields its code and the
                // error text, while an exception leaves statusCode empty.
                status = code < 400 ? "Success" : "Error";
                statusDescription = code < 400 ? Str(answer, "status") : ErrorText(answer);
            }
            catch (Exception ex)
            {
                status = "Error";
                statusCode = "";
                statusDescription = ex.Message;
            }
        }

        public void VoidEnvelope(string envelopeId, string reason, out string status, out string statusCode, out string statusDescription)
        {
            try
            {
                int code;
                // Voiding is a PUT of the envelope with status voided and the reason; Id rejects a
                // blank envelope ID and URL-escapes the rest.
                JObject answer = this.Call("PUT", "/envelopes/" + Id(envelopeId, "EnvelopeID"), new JObject { ["status"] = "voided", ["voidedReason"] = reason }, out code);
                statusCode = code.ToString(CultureInfo.InvariantCulture);
                status = code < 400 ? "Success" : "Error";
                statusDescription = code < 400 ? "voided" : ErrorText(answer);
            }
            catch (Exception ex)
            {
                status = "Error";
                statusCode = "";
                statusDescription = ex.Message;
            }
        }

        #endregion

        #region Brands

        public void CreateBrand(string brandName, out string brandId, out string status)
        {
            // Same as CreateAccountBrand with every color null, so only the name is sent.
            this.CreateAccountBrand(brandName, null, null, null, null, out brandId, out status);
        }

        public void CreateAccountBrand(string brandName, string buttonBackgroundColor, string buttonTextColor, string headerBackgroundColor,
                                       string headerTextColor, out string brandId, out string status)
        {
            string id = "";
            // Run turns any exception into the status text. id is a local copied out afterwards
            // because out parameters cannot be assigned inside a lambda.
            status = Run(() =>
            {
                JArray colors = new JArray();
                string[] names = { "buttonPrimaryBackground", "buttonPrimaryText", "headerBackground", "headerText" };
                string[] values = { buttonBackgroundColor, buttonTextColor, headerBackgroundColor, headerTextColor };
                // Only non-blank colors are sent, each paired by index with its fixed name; a lone
                // button text color gives one entry named buttonPrimaryText.
                for (int i = 0; i < names.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(values[i]))
                    {
                        colors.Add(new JObject { ["name"] = names[i], ["value"] = values[i].Trim() });
                    }
                }
                JObject brand = new JObject { ["brandName"] = (brandName ?? "").Trim() };
                if (colors.Count > 0)
                {
                    brand["colors"] = colors;
                }
                // Takes the brandId of the first entry in the answer's brands array, or "" when
                // there is none.
                id = Str(this.Call("POST", "/brands", brand)["brands"]?.FirstOrDefault(), "brandId") ?? "";
            });
            brandId = id;
        }

        public void DeleteAccountBrand(string brandId, out string status)
        {
            // Run reports Success or the message, such as "BrandID is required." for a blank ID.
            status = Run(() => this.Call("DELETE", "/brands/" + Id(brandId, "BrandID"), null));
        }

        /// <summary>
        /// Uploads each non-empty image (a K2 image value or Base64) as the brand's primary, secondary or email logo.
        /// </summary>
        public void UpdateBrandLogo(string brandId, string primary, string secondary, string email)
        {
            // The brand ID is validated before the logos, so a blank ID fails first.
            string id = Id(brandId, "BrandID");
            string[] types = { "primary", "secondary", "email" };
            string[] images = { primary, secondary, email };
            // At least one image is required. Blank ones are skipped, and each given logo is
            // uploaded with its own request in the order primary, secondary, email.
            if (images.All(string.IsNullOrWhiteSpace))
            {
                throw new Exception("Provide at least one logo");
            }
            for (int i = 0; i < types.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(images[i]))
                {
                    continue;
                }
                string name;
                // Accepts a K2 image value or bare Base64; the carried name is not used here.
                byte[] image = ReadFileValue(images[i], types[i] + " logo", out name);
                // The content type comes from the first two bytes, matched against the PNG, JPEG
                // and GIF signatures. Data of four bytes or fewer, or anything else, is sent as
                // application/octet-stream.
                string type = image.Length > 3 && image[0] == 0x89 && image[1] == 'P' ? "image/png"
                            : image.Length > 3 && image[0] == 0xFF && image[1] == 0xD8 ? "image/jpeg"
                            : image.Length > 3 && image[0] == 'G' && image[1] == 'I' ? "image/gif" : "application/octet-stream";
                int status;
                WebHeaderCollection headers;
                byte[] answer = this.Send("PUT", "/brands/" + id + "/logos/" + types[i], type, image, out status, out headers);
                // A refused logo stops the loop, so the logos after it are not sent.
                if (status >= 400)
                {
                    throw new Exception("The " + types[i] + " logo was not saved: " + ErrorText(answer, status));
                }
            }
        }

        public string UpdateEmailResourceSender(string brandId, string emailResource)
        {
            return Run(() =>
            {
                // A random boundary keeps the multipart marker from matching text inside the XML.
                // The XML travels as one form part named file.xml.
                string boundary = "----Obvabex" + Guid.NewGuid().ToString("N");
                byte[] body = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file.xml\"; filename=\"email.xml\"\r\n"
                                                     + "Content-Type: text/xml\r\n\r\n" + emailResource + "\r\n--" + boundary + "--\r\n");
                int status;
                WebHeaderCollection headers;
                // Send is used instead of Call because the body is multipart, not JSON; a refused
                // status is thrown inside Run and comes back as the returned text.
                byte[] answer = this.Send("PUT", "/brands/" + Id(brandId, "BrandID") + "/resources/email", "multipart/form-data; boundary=" + boundary, body, out status, out headers);
                if (status >= 400)
                {
                    throw new Exception(ErrorText(answer, status));
                }
            });
        }

        #endregion

        #region Connect

        public int GetConnectFailuresTotal()
        {
            // The count comes from totalRecords. A missing value counts as 0, and a non-numeric
            // one makes int.Parse throw.
            return int.Parse(Str(this.Call("GET", "/connect/failures", null), "totalRecords") ?? "0", CultureInfo.InvariantCulture);
        }

        public List<Dictionary<string, string>> GetConnectFailures()
        {
            string[] keys = { "accountId", "envelopeId", "subject", "created", "userName", "status", "lastTry", "retryCount", "error", "connectId", "failureId" };
            JArray failures = Arr(this.Call("GET", "/connect/failures", null), "failures");
            // Each failure becomes a dictionary holding every listed key. A key absent from the
            // answer maps to null, and nested values become compact JSON text.
            return failures.Select(f => keys.ToDictionary(k => k, k => Str(f, k))).ToList();
        }

        /// <summary>
        /// Puts the comma (or semicolon) separated envelopes on the Connect retry queue; one line per envelope.
        /// </summary>
        public string RetryFailures(string envelopeIds)
        {
            // Split trims the IDs and drops empty entries, so "a, ;b" gives a and b.
            string[] ids = Split(envelopeIds);
            if (ids.Length == 0)
            {
                throw new Exception("Provide at least one envelope ID in EnvelopeIDs.");
            }
            JObject answer = this.Call("PUT", "/connect/envelopes/retry_queue", new JObject { ["envelopeIds"] = new JArray(ids) });
            // One line per queue entry, in the form "<id>: <status> (<statusMessage>)", with the
            // parentheses only when a statusMessage is present.
            return string.Join(Environment.NewLine, Arr(answer, "retryQueue").Select(r =>
                Str(r, "envelopeId") + ": " + Str(r, "status") + (string.IsNullOrEmpty(Str(r, "statusMessage")) ? "" : " (" + Str(r, "statusMessage") + ")")));
        }

        #endregion

        #region Envelopes and documents

        public string LoadDocument(string envelopeId, string documentId)
        {
            string name;
            byte[] content = this.Download("/envelopes/" + Id(envelopeId, "EnvelopeID") + "/documents/" + Id(documentId, "DocumentID"), out name);
            // The name comes from the Content-Disposition header, or else the trimmed document ID
            // plus .pdf.
            return FileValue(name ?? documentId.Trim() + ".pdf", content);
        }

        public Dictionary<string, string> GetEnvelopeFormData(string envelopeId)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            JObject answer = this.Call("GET", "/envelopes/" + Id(envelopeId, "EnvelopeID") + "/form_data", null);
            foreach (JToken field in Arr(answer, "formData"))
            {
                // A repeated field name keeps its last value, and a field without a name is stored
                // under the key "".
                fields[Str(field, "name") ?? ""] = Str(field, "value") ?? "";
            }
            return fields;
        }

        public string GetEnvelopeFormDataOneString(string envelopeId)
        {
            // Serialized compactly so ExtractValueFromInputString can read it back.
            return JObject.FromObject(this.GetEnvelopeFormData(envelopeId)).ToString(Formatting.None);
        }

        /// <summary>
        /// Reads a field from the string GetEnvelopeFormDataOneString returned; an absent field gives "".
        /// </summary>
        public string ExtractValueFromInputString(string inputString, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("Name is required.");
            }
            JObject fields;
            try
            {
                // Goes through Parse, so empty input gives an empty object, and any lookup on it
                // then returns "".
                fields = Parse(Encoding.UTF8.GetBytes(inputString ?? ""));
            }
            catch (Exception)
            {
                throw new Exception("InputString is not the JSON object that GetEnvelopeFormDataOneString returns.");
            }
            // Field names match case-insensitively.
            JToken value = fields.GetValue(name, StringComparison.OrdinalIgnoreCase);
            // Wrapping the token lets Str render it: plain values as invariant strings, objects or
            // arrays as compact JSON, and JSON null as "".
            return value == null ? "" : Str(new JObject { ["v"] = value }, "v") ?? "";
        }

        /// <summary>
        /// The file the recipient attached under the signer attachment tab labelled label, as a K2 file value.
        /// </summary>
        public string GetAttachedFile(string envelopeId, string recipientId, string label)
        {
            // Both IDs are validated and URL-escaped once and reused by the two calls.
            string envelope = Id(envelopeId, "EnvelopeID"), recipient = Id(recipientId, "RecipientID");
            JObject tabs = this.Call("GET", "/envelopes/" + envelope + "/recipients/" + recipient + "/tabs", null);
            // Takes the first attachment tab whose label equals the trimmed label, compared
            // case-sensitively.
            JToken tab = Arr(tabs, "signerAttachmentTabs").FirstOrDefault(t => Str(t, "tabLabel") == (label ?? "").Trim());
            if (tab == null)
            {
                throw new Exception("Recipient " + recipientId + " has no signer attachment tab labelled '" + label + "'.");
            }
            JObject documents = this.Call("GET", "/envelopes/" + envelope + "/documents", null);
            // The attached file is the envelope document whose attachmentTabId equals the tab's
            // tabId.
            JToken document = Arr(documents, "envelopeDocuments").FirstOrDefault(d => Str(d, "attachmentTabId") == Str(tab, "tabId"));
            if (document == null)
            {
                throw new Exception("Recipient " + recipientId + " attached no file under '" + label + "'.");
            }
            string name;
            byte[] content = this.Download("/envelopes/" + envelope + "/documents/" + Uri.EscapeDataString(Str(document, "documentId")), out name);
            // The name is the document name from the list, then the name from the download header,
            // then "attachment".
            return FileValue(Str(document, "name") ?? name ?? "attachment", content);
        }

        #endregion

        #region PowerForms

        public string CreatePowerForm(string name, string templateId, ref string url, ref string powerFormId)
        {
            // Locals carry the results out of the lambda. The ref parameters are overwritten even
            // on failure, and then receive "".
            string link = "", id = "";
            string status = Run(() =>
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new Exception("PowerFormName is required.");
                }
                // Creates an active form with email signing mode that uses its trimmed name as the
                // email subject.
                JObject powerForm = this.Call("POST", "/powerforms", new JObject
                {
                    ["name"] = name.Trim(), ["templateId"] = Id(templateId, "TemplateID"), ["signingMode"] = "email", ["isActive"] = true, ["emailSubject"] = name.Trim()
                });
                link = Str(powerForm, "powerFormUrl") ?? "";
                id = Str(powerForm, "powerFormId") ?? "";
            });
            url = link;
            powerFormId = id;
            return status;
        }

        /// <summary>
        /// The envelope most recently created through the PowerForm; "" when it has not been used.
        /// </summary>
        public string GetEnvelopeIDByPowerFormID(string powerFormId)
        {
            JArray envelopes = Arr(this.Call("GET", "/powerforms/" + Id(powerFormId, "PowerFormID"), null), "envelopes");
            // An empty envelopes array gives "" instead of an error; otherwise the last entry's ID
            // is returned.
            return envelopes.Count == 0 ? "" : Str(envelopes.Last, "envelopeId");
        }

        public string GetPowerFormIDByEnvelopeID(string envelopeId)
        {
            // Rejects a blank envelope ID before any PowerForm is fetched.
            Id(envelopeId, "EnvelopeID");
            // One GET per PowerForm until a match is found, so the number of calls grows with the
            // number of PowerForms. IDs are compared after trimming and case-insensitively.
            foreach (JToken powerForm in this.PowerForms())
            {
                JArray envelopes = Arr(this.Call("GET", "/powerforms/" + Uri.EscapeDataString(Str(powerForm, "powerFormId")), null), "envelopes");
                if (envelopes.Any(e => string.Equals(Str(e, "envelopeId"), envelopeId.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    return Str(powerForm, "powerFormId");
                }
            }
            throw new Exception("Envelope " + envelopeId + " was not created through a PowerForm.");
        }

        /// <summary>
        /// {"envelopes":[{"powerFormId","powerFormName","envelopeId","recipients"}]} for every PowerForm.
        /// </summary>
        public string PowerFormGetJSONEnvelopes()
        {
            JArray result = new JArray();
            foreach (JToken powerForm in this.PowerForms())
            {
                // Form data is read once per PowerForm, and each of its envelopes becomes one row
                // of the result.
                JObject data = this.Call("GET", "/powerforms/" + Uri.EscapeDataString(Str(powerForm, "powerFormId")) + "/form_data", null);
                foreach (JToken envelope in Arr(data, "envelopes"))
                {
                    JObject row = new JObject { ["powerFormId"] = Str(powerForm, "powerFormId"), ["powerFormName"] = Str(powerForm, "name") };
                    // The row starts with the PowerForm's ID and name; Merge then adds the
                    // envelope's properties, and one of the same name replaces them.
                    row.Merge(envelope);
                    result.Add(row);
                }
            }
            return new JObject { ["envelopes"] = result }.ToString(Formatting.None);
        }

        public string PowerFormGetJSONPowerForms()
        {
            // The raw PowerForm list is returned under powerForms as compact JSON.
            return new JObject { ["powerForms"] = this.PowerForms() }.ToString(Formatting.None);
        }

        public string DeletePowerForm(string powerFormId)
        {
            return Run(() => this.Call("DELETE", "/powerforms/" + Id(powerFormId, "PowerFormID"), null));
        }

        private JArray PowerForms()
        {
            return Arr(this.Call("GET", "/powerforms", null), "powerForms");
        }

        #endregion

        #region Recipients

        public Dictionary<string, string> GetRecipientTabs(string envelopeId, string recipientId)
        {
            JObject tabs = this.Call("GET", TabsPath(envelopeId, recipientId), null);
            // Flattens the tabs of every type into a map from tabId to tabLabel. Two tabs without
            // a tabId share the key "", and ToDictionary throws on the duplicate.
            return tabs.Properties().Where(p => p.Value is JArray).SelectMany(p => p.Value)
                       .ToDictionary(t => Str(t, "tabId") ?? "", t => Str(t, "tabLabel") ?? "");
        }

        public string GetRecipientTabsJSON(string envelopeId, string recipientId)
        {
            return this.Call("GET", TabsPath(envelopeId, recipientId), null).ToString(Formatting.None);
        }

        /// <summary>
        /// Updates the tabs of jsonTabs (the GetRecipientTabsJSON shape; a tab without tabId is found by its tabLabel).
        /// result gets DocuSign's answer.
        /// </summary>
        public string UpdateRecipientTabsJSON(string envelopeId, string recipientId, string jsonTabs, ref string result)
        {
            string answerText = "";
            string status = Run(() =>
            {
                JObject update;
                try
                {
                    // Parse gives an empty object for empty text. An array or other non-object
                    // JSON throws and is reported with the expected shape.
                    update = Parse(Encoding.UTF8.GetBytes(jsonTabs ?? ""));
                }
                catch (Exception)
                {
                    throw new Exception("JSONTabs is not a JSON object of tab arrays, e.g. {\"textTabs\":[{\"tabLabel\":\"Name\",\"value\":\"x\"}]}.");
                }
                string path = TabsPath(envelopeId, recipientId);
                JObject current = null;
                // Only tabs without a tabId are looked up. The current tabs are fetched at most
                // once, and only when such a tab exists.
                foreach (JProperty type in update.Properties().Where(p => p.Value is JArray))
                {
                    foreach (JObject tab in type.Value.OfType<JObject>().Where(t => string.IsNullOrEmpty(Str(t, "tabId"))))
                    {
                        current = current ?? this.Call("GET", path, null);
                        // The label is matched exactly, within the same tab type; the first
                        // match's ID is written into the update.
                        JToken match = Arr(current, type.Name).FirstOrDefault(t => Str(t, "tabLabel") == Str(tab, "tabLabel"));
                        if (match == null)
                        {
                            throw new Exception("No " + type.Name + " tab labelled '" + Str(tab, "tabLabel") + "' for recipient " + recipientId + ".");
                        }
                        tab["tabId"] = Str(match, "tabId");
                    }
                }
                // The whole update, with the IDs filled in, is sent as one PUT. The answer is kept
                // even when TabErrors then throws on per-tab errorDetails.
                JObject answer = this.Call("PUT", path, update);
                answerText = answer.ToString(Formatting.None);
                TabErrors(answer);
            });
            // result is overwritten even on failure, and gets "" when no answer came.
            result = answerText;
            return status;
        }

        /// <summary>
        /// Deletes the tabs whose labels are listed, split by ',' or ';'; nothing is deleted when a label is unknown.
        /// </summary>
        public string DeleteRecipientTabs(string envelopeId, string recipientId, string tabNames)
        {
            // Split trims the labels and drops empty entries, so a blank list reaches DeleteTabs
            // empty and is rejected there.
            return Run(() => this.DeleteTabs(envelopeId, recipientId, Split(tabNames)));
        }

        public string DeleteSingleTab(string envelopeId, string recipientId, string tabLabel)
        {
            // A blank label becomes an empty list, which DeleteTabs rejects.
            return Run(() => this.DeleteTabs(envelopeId, recipientId, string.IsNullOrWhiteSpace(tabLabel) ? new string[0] : new[] { tabLabel.Trim() }));
        }

        private void DeleteTabs(string envelopeId, string recipientId, string[] labels)
        {
            if (labels.Length == 0)
            {
                throw new Exception("Provide at least one tab label.");
            }
            string path = TabsPath(envelopeId, recipientId);
            // Every label is resolved against one read of the current tabs before the single
            // DELETE, so an unknown label throws before anything is deleted.
            JObject current = this.Call("GET", path, null), delete = new JObject();
            foreach (string label in labels)
            {
                // Uses the first tab type holding the label; every tab with that label in that
                // type is deleted.
                JProperty type = current.Properties().FirstOrDefault(p => p.Value is JArray && p.Value.Any(t => Str(t, "tabLabel") == label));
                if (type == null)
                {
                    throw new Exception("No tab labelled '" + label + "' for recipient " + recipientId + ".");
                }
                // Reuses the type's array when an earlier label already created it, so two
                // textTabs labels end in one textTabs array.
                JArray list = delete[type.Name] as JArray ?? (JArray)(delete[type.Name] = new JArray());
                foreach (JToken tab in type.Value.Where(t => Str(t, "tabLabel") == label))
                {
                    list.Add(new JObject { ["tabId"] = Str(tab, "tabId") });
                }
            }
            // One DELETE for all labels, and per-tab errors in its answer still throw.
            TabErrors(this.Call("DELETE", path, delete));
        }

        private static string TabsPath(string envelopeId, string recipientId)
        {
            return "/envelopes/" + Id(envelopeId, "EnvelopeID") + "/recipients/" + Id(recipientId, "RecipientID") + "/tabs";
        }

        private static void TabErrors(JObject answer)
        {
            // Collects errorDetails from every tab of every array in the answer. One or more make
            // the call throw, joined by "; ", even though the HTTP status was a success.
            string[] errors = answer.Properties().Where(p => p.Value is JArray).SelectMany(p => p.Value)
                                    .Where(t => t["errorDetails"] != null).Select(t => ErrorText(t["errorDetails"])).ToArray();
            if (errors.Length > 0)
            {
                throw new Exception(string.Join("; ", errors));
            }
        }

        #endregion

        #region Templates

        public string TemplateApplyToDocument(string envelopeId, string templateId, string documentId)
        {
            return Run(() =>
            {
                string document = Id(documentId, "DocumentID");
                // The path uses the escaped document ID, while the body carries the trimmed raw
                // ID.
                this.Call("POST", "/envelopes/" + Id(envelopeId, "EnvelopeID") + "/documents/" + document + "/templates", new JObject
                {
                    ["documentTemplates"] = new JArray(new JObject { ["templateId"] = Id(templateId, "TemplateID"), ["documentId"] = documentId.Trim() })
                });
            });
        }

        public string DeleteTemplate(string templateId, string recycleBinFolderId)
        {
            return Run(() =>
            {
                // A blank folder ID fails before any call. Deleting is a PUT that moves the
                // template ID into that folder.
                if (string.IsNullOrWhiteSpace(recycleBinFolderId))
                {
                    throw new Exception("The RecycleBin Folder ID setting is empty; refresh the service instance.");
                }
                this.Call("PUT", "/folders/" + Uri.EscapeDataString(recycleBinFolderId.Trim()), new JObject { ["envelopeIds"] = new JArray(Id(templateId, "TemplateID")) });
            });
        }

        /// <summary>
        /// Creates a template with the recipients and tabs of templateId on the given document (a K2 file value); returns its ID.
        /// </summary>
        public string CopyTemplateWithNewDocument(string templateId, string document)
        {
            string name;
            // Accepts a K2 file value or bare Base64, and an empty file is refused.
            byte[] content = ReadFileValue(document, "Document", out name);
            if (content.Length == 0)
            {
                throw new Exception("Document holds no file.");
            }
            // Without a carried name the document is called Document.pdf, which also sets its
            // extension.
            name = string.IsNullOrEmpty(name) ? "Document.pdf" : name;
            JObject source = this.Call("GET", "/templates/" + Id(templateId, "TemplateID") + "?include=tabs", null);
            JObject recipients = source["recipients"] as JObject ?? new JObject();
            // Walks every recipient list and every tab type of each recipient. Each tabId is
            // removed so the tabs are sent without their source IDs, and each tab is moved onto
            // the single new document 1.
            foreach (JObject tab in recipients.Properties().Where(p => p.Value is JArray).SelectMany(p => p.Value).OfType<JObject>()
                                              .Select(r => r["tabs"] as JObject).Where(t => t != null)
                                              .SelectMany(t => t.Properties()).Where(p => p.Value is JArray).SelectMany(p => p.Value).OfType<JObject>())
            {
                tab.Remove("tabId");
                tab["documentId"] = "1";
            }
            // The copy keeps the source's description and email subject and is named after the
            // source plus the file name, such as "Contract (a.pdf)"; the file extension comes from
            // that name.
            JObject copy = new JObject
            {
                ["name"] = Str(source, "name") + " (" + name + ")", ["description"] = Str(source, "description"), ["emailSubject"] = Str(source, "emailSubject"),
                ["documents"] = new JArray(new JObject
                {
                    ["documentId"] = "1", ["name"] = name, ["fileExtension"] = Path.GetExtension(name).TrimStart('.'), ["documentBase64"] = Convert.ToBase64String(content)
                }),
                ["recipients"] = recipients
            };
            return Str(this.Call("POST", "/templates", copy), "templateId");
        }

        public string Create(string json)
        {
            JObject template;
            try
            {
                // Empty input parses to an empty object, which is still posted.
                template = Parse(Encoding.UTF8.GetBytes(json ?? ""));
            }
            catch (Exception)
            {
                throw new Exception("Json is not a JSON template definition, e.g. {\"name\":\"T\",\"documents\":[...],\"recipients\":{...}}.");
            }
            // The parsed JSON is posted as it is, and the new templateId is returned.
            return Str(this.Call("POST", "/templates", template), "templateId");
        }

        #endregion

        #region Sign-in

        private static string Signature(string authServiceUri, string integrationKey, string userId, string privateKeyPath)
        {
            // Joins the trimmed settings with '|'. A change to any of them gives a different
            // signature, so AccessToken no longer reuses the old token.
            return string.Join("|", authServiceUri.Trim(), integrationKey.Trim(), userId.Trim(), privateKeyPath.Trim());
        }

        /// <summary>
        /// The cached token of this service instance, or a new one when it expired, the settings changed or renew is set.
        /// </summary>
        private string AccessToken(bool renew)
        {
            string signature = Signature(this.authServiceUri, this.integrationKey, this.userId, this.rsaPrivateKeyFilePath);
            Tuple<string, DateTime, string> cached;
            lock (tokens)
            {
                // A cached token is reused only when renew is false, it was issued for the same
                // settings, and it stays valid for more than another minute; one expiring in 30
                // seconds is replaced.
                if (!renew && tokens.TryGetValue(this.serviceInstanceName, out cached) && cached.Item3 == signature && cached.Item2 > DateTime.UtcNow.AddMinutes(1))
                {
                    return cached.Item1;
                }
            }
            DateTime expires;
            // The request runs outside the lock, so other instances are not held up by the network
            // call. Concurrent callers may each request a token, and the last one stored is kept.
            string token = RequestToken(this.authServiceUri, this.integrationKey, this.userId, this.rsaPrivateKeyFilePath, out expires);
            lock (tokens)
            {
                tokens[this.serviceInstanceName] = Tuple.Create(token, expires, signature);
            }
            return token;
        }

        private static Uri AuthServer(string authServiceUri)
        {
            Uri uri;
            string value = authServiceUri.Contains("://") ? authServiceUri : "https://" + authServiceUri;
            if (!Uri.TryCreate(value.TrimEnd('/'), UriKind.Absolute, out uri))
            {
                throw new Exception("The URI of the Authentication Service Instance '" + authServiceUri + "' is not valid.");
            }
            return uri;
        }

        /// <summary>
        /// JWT grant: an RS256 assertion signed with the PEM private key (PKCS#1 or PKCS#8).
        /// </summary>
        private static string RequestToken(string authServiceUri, string integrationKey, string userId, string privateKeyPath, out DateTime expires)
        {
            // A relative path is resolved against the process's current directory, and the message
            // shows that full path.
            if (!File.Exists(privateKeyPath))
            {
                throw new Exception("RSA private key file not found: " + Path.GetFullPath(privateKeyPath));
            }
            AsymmetricKeyParameter key;
            try
            {
                using (StreamReader reader = File.OpenText(privateKeyPath))
                {
                    object pem = new PemReader(reader).ReadObject();
                    // A key pair yields its private half and a single key object is used as it is;
                    // anything else leaves null and is rejected below.
                    key = pem is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)pem).Private : pem as AsymmetricKeyParameter;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("RSA private key file " + privateKeyPath + " cannot be read: " + ex.Message);
            }
            if (key == null || !key.IsPrivate)
            {
                throw new Exception("RSA private key file " + privateKeyPath + " holds no RSA private key.");
            }
            Uri server = AuthServer(authServiceUri);
            // Current Unix seconds. The assertion is issued now and expires one hour later.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // aud is the host part of the auth server, and the scope asks for signature and
            // impersonation.
            JObject claims = new JObject
            {
                ["iss"] = integrationKey, ["sub"] = userId, ["aud"] = server.Authority, ["iat"] = now, ["exp"] = now + 3600, ["scope"] = "signature impersonation"
            };
            // Header and claims are Base64url-encoded compact JSON joined by a dot. The RS256
            // signature over exactly these ASCII bytes is appended as the third part.
            string unsigned = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, key);
            byte[] data = Encoding.ASCII.GetBytes(unsigned);
            signer.BlockUpdate(data, 0, data.Length);
            // The assertion needs no escaping because Base64url uses only letters, digits, '-' and
            // '_', plus the dots.
            byte[] form = Encoding.ASCII.GetBytes("grant_type=" + Uri.EscapeDataString("urn:ietf:params:oauth:grant-type:jwt-bearer")
                                                  + "&assertion=" + unsigned + "." + Base64Url(signer.GenerateSignature()));
            int status;
            WebHeaderCollection headers;
            byte[] answer;
            try
            {
                // The token endpoint is /oauth/token below the auth server root. An answer with no
                // response at all is rewrapped as an authentication failure.
                answer = Http("POST", server.AbsoluteUri.TrimEnd('/') + "/oauth/token", null, "application/x-www-form-urlencoded", form, out status, out headers);
            }
            catch (Exception ex)
            {
                throw new Exception("DocuSign authentication failed: " + ex.Message);
            }
            if (status >= 400)
            {
                throw new Exception("DocuSign authentication failed: " + ErrorText(answer, status));
            }
            JObject grant = Parse(answer);
            double seconds;
            // expires_in counts seconds from now, and an hour is assumed when it is absent or
            // unreadable; 3600 gives a UTC expiry one hour ahead.
            expires = DateTime.UtcNow.AddSeconds(double.TryParse(Str(grant, "expires_in"), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? seconds : 3600);
            return Str(grant, "access_token") ?? throw new Exception("DocuSign authentication failed: the answer holds no access_token.");
        }

        private static JObject FetchUserInfo(string authServiceUri, string token)
        {
            int status;
            WebHeaderCollection headers;
            // The userinfo endpoint sits below the same auth server root as the token endpoint.
            byte[] answer = Http("GET", AuthServer(authServiceUri).AbsoluteUri.TrimEnd('/') + "/oauth/userinfo", token, null, null, out status, out headers);
            if (status >= 400)
            {
                throw new Exception("Reading the DocuSign user info failed: " + ErrorText(answer, status));
            }
            return Parse(answer);
        }

        private JObject UserInfo()
        {
            // Fetched once per helper instance with a cached or fresh token, then kept in user.
            return this.user ?? (this.user = FetchUserInfo(this.authServiceUri, this.AccessToken(false)));
        }

        #endregion

        #region HTTP

        /// <summary>
        /// Sends a request and returns the answer's body whatever its status; throws only when no answer came.
        /// </summary>
        private static byte[] Http(string method, string url, string token, string contentType, byte[] body, out int status, out WebHeaderCollection headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (token != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            }
            // Accept is set only for JSON calls, so downloads take whatever type the server sends.
            if (contentType == "application/json")
            {
                request.Accept = contentType;
            }
            HttpWebResponse response;
            try
            {
                // Content type and length are set only when there is a body, so a GET without a
                // body sends neither.
                if (body != null)
                {
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // An HTTP error status still carries a response, which is read like a success so
                // callers decide by status. Only failures with no response at all, such as
                // connection errors, throw.
                response = (HttpWebResponse)ex.Response;
            }
            catch (WebException ex)
            {
                throw new Exception(method + " " + url + " failed: " + ex.Message, ex);
            }
            using (response)
            using (MemoryStream content = new MemoryStream())
            {
                // The whole body is read into memory and returned together with the status and the
                // headers.
                response.GetResponseStream().CopyTo(content);
                status = (int)response.StatusCode;
                headers = response.Headers;
                return content.ToArray();
            }
        }

        /// <summary>
        /// A REST call below Base Url, signing in again once when the cached token is refused.
        /// </summary>
        private byte[] Send(string method, string path, string contentType, byte[] body, out int status, out WebHeaderCollection headers)
        {
            if (this.baseUrl.Length == 0)
            {
                throw new Exception("Base Url is empty: the service instance settings have not been checked.");
            }
            // The token comes from the shared cache. A 401 triggers exactly one retry with a
            // freshly requested token, and that answer is returned whatever its status.
            byte[] answer = Http(method, this.baseUrl + path, this.AccessToken(false), contentType, body, out status, out headers);
            if (status == 401)
            {
                answer = Http(method, this.baseUrl + path, this.AccessToken(true), contentType, body, out status, out headers);
            }
            return answer;
        }

        private JObject Call(string method, string path, JToken body, out int status)
        {
            WebHeaderCollection headers;
            // A null body sends no content; otherwise the body is compact JSON in UTF-8.
            byte[] data = body == null ? null : Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            byte[] answer = this.Send(method, path, "application/json", data, out status, out headers);
            try
            {
                return Parse(answer);
            }
            catch (Exception)
            {
                // A non-JSON answer, such as an HTML error page, is wrapped with errorCode "HTTP
                // <status>" and the raw text, so ErrorText can still report it.
                return new JObject { ["errorCode"] = "HTTP " + status, ["message"] = Encoding.UTF8.GetString(answer) };
            }
        }

        /// <summary>
        /// A JSON REST call; throws "errorCode: message" when DocuSign refuses it.
        /// </summary>
        private JObject Call(string method, string path, JToken body)
        {
            int status;
            JObject answer = this.Call(method, path, body, out status);
            if (status >= 400)
            {
                // For example, {"errorCode":"X","message":"Y"} becomes "X: Y".
                throw new Exception(ErrorText(answer));
            }
            return answer;
        }

        private byte[] Download(string path, out string fileName)
        {
            int status;
            WebHeaderCollection headers;
            byte[] answer = this.Send("GET", path, null, null, out status, out headers);
            if (status >= 400)
            {
                throw new Exception(ErrorText(answer, status));
            }
            string disposition = headers["Content-Disposition"] ?? "";
            int at = disposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            // Takes the text after filename= up to the next ';', trimmed of spaces and quotes;
            // filename="a.pdf"; size=1 gives a.pdf, and no filename gives null.
            fileName = at < 0 ? null : disposition.Substring(at + 9).Split(';')[0].Trim().Trim('"');
            return answer;
        }

        private static JObject Parse(byte[] json)
        {
            string text = Encoding.UTF8.GetString(json).Trim();
            // An empty body gives an empty object. DateParseHandling.None keeps date strings as
            // text, so Str returns them unchanged; a body that is not an object throws.
            return text.Length == 0 ? new JObject()
                : JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? throw new JsonException("No JSON object.");
        }

        private static string ErrorText(byte[] answer, int status)
        {
            try
            {
                // A body that cannot be parsed as a JSON object falls back to "HTTP <status>:
                // <body>".
                return ErrorText(Parse(answer));
            }
            catch (Exception)
            {
                return "HTTP " + status + ": " + Encoding.UTF8.GetString(answer);
            }
        }

        private static string ErrorText(JToken error)
        {
            // Reads two error shapes: errorCode with message, and error with error_description as
            // the sign-in endpoints answer. Any other JSON is returned as compact text.
            if (Str(error, "errorCode") != null)
            {
                return Str(error, "errorCode") + (string.IsNullOrEmpty(Str(error, "message")) ? "" : ": " + Str(error, "message"));
            }
            if (Str(error, "error") != null)
            {
                return Str(error, "error") + (string.IsNullOrEmpty(Str(error, "error_description")) ? "" : " (" + Str(error, "error_description") + ")");
            }
            return error.ToString(Formatting.None);
        }

        #endregion

        #region Values

        /// <summary>
        /// Turns success into "Success" and any exception into its message, so callers can return
        /// the text as a status.
        /// </summary>
        private static string Run(Action action)
        {
            try
            {
                action();
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Required values are trimmed and URL-escaped for use in a path; " a b " gives a%20b, and
        /// a blank value throws "&lt;name&gt; is required.".
        /// </summary>
        private static string Id(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new Exception(name + " is required.");
            }
            return Uri.EscapeDataString(value.Trim());
        }

        private static string[] Split(string list)
        {
            // A null list gives an empty array.
            return (list ?? "").Split(',', ';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        private static string Str(JToken token, string name)
        {
            // Returns null when the token is not an object or the property is missing or JSON
            // null. Scalars are converted with the invariant culture, so 2.5 gives "2.5", and
            // objects or arrays come back as compact JSON.
            JToken value = (token as JObject)?[name];
            if (value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            return value is JValue ? Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture) : value.ToString(Formatting.None);
        }

        private static JArray Arr(JToken token, string name)
        {
            // Never returns null: a missing property, or one that is not an array, gives a new
            // empty array, so callers can enumerate without checks.
            return (token as JObject)?[name] as JArray ?? new JArray();
        }

        private static string Base64Url(byte[] data)
        {
            // Base64url without padding: '+' and '/' become '-' and '_', and trailing '=' signs
            // are dropped.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static string FileValue(string name, byte[] content)
        {
            return new XElement("file", new XElement("name", name), new XElement("content", Convert.ToBase64String(content))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The bytes of a K2 file or image value (or of plain Base64) and the file name it carries.
        /// </summary>
        private static byte[] ReadFileValue(string value, string what, out string name)
        {
            name = "";
            string content = (value ?? "").Trim();
            try
            {
                // Input starting with '<' is read as the XML value, and anything else is taken as
                // bare Base64. Missing elements give an empty name and empty content, which
                // decodes to zero bytes.
                if (content.StartsWith("<"))
                {
                    XElement file = XElement.Parse(content);
                    name = ((string)file.Element("name") ?? "").Trim();
                    content = (string)file.Element("content") ?? "";
                }
                return Convert.FromBase64String(content.Trim());
            }
            catch (Exception)
            {
                // Any XML or Base64 error is replaced by one message naming the value, so the
                // underlying detail is not shown.
                throw new Exception(what + " is not a K2 file value (<file><name>N</name><content>BASE64</content></file>).");
            }
        }

        private static byte[] SamplePdf(string text)
        {
            // Characters outside printable ASCII become '?', and backslashes and parentheses are
            // escaped for a PDF string literal, so a(b) becomes a\(b\).
            string line = new string((text ?? "").Select(c => c < 32 || c > 126 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            // Draws the line in 16-point Helvetica at 72,720, counted from the lower-left corner
            // of the 612 by 792 page.
            string stream = "BT /F1 16 Tf 72 720 Td (" + line + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // Offsets are string lengths, which equal byte positions because every character
                // is ASCII.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The cross-reference table has the free entry for object 0 plus one 10-digit offset
            // line per object, and startxref points at where the table begins.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        #endregion
    }
}
