// Stand-in for the DocuSign eSignature REST API and OAuth service, written for this project's tests and examples.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace DocuSignStandIn
{
    #region Model

    internal class ApiError : Exception
    {
        public readonly int Status;
        public readonly string Code;

        public ApiError(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }
    }

    internal class Doc
    {
        public string Id, Name, Ext, Type = "content", TabId, ContentType;
        public byte[] Data;
    }

    // An envelope or a template.
    internal class Item
    {
        public string Id, Name, Description, Subject, Status, FolderId, VoidedReason;
        public string Created, Sent, Completed, Voided;
        public List<Doc> Docs = new List<Doc>();
        public JArray Signers = new JArray();
    }

    internal class PowerForm
    {
        public string Id, Name, TemplateId, SigningMode, Subject, Created;
        public bool Active;
        public List<string> Envelopes = new List<string>();
    }

    internal class Brand
    {
        public string Id, Name, EmailResource;
        public JArray Colors;
        public Dictionary<string, Doc> Logos = new Dictionary<string, Doc>();
    }

    internal class Failure
    {
        public int Id, Retries;
        public string EnvelopeId, Event, Created, LastTry, Error;
    }

    internal class Resp
    {
        public int Status = 200;
        public byte[] Body;
        public string Type = "application/json; charset=utf-8";
        public NameValueCollection Headers = new NameValueCollection();
    }

    internal class Req
    {
        public string Method, ContentType;
        public string[] Seg;
        public NameValueCollection Query;
        public byte[] Body;
        public List<string> Notify = new List<string>();
        private JObject json;

        public JObject Json
        {
            get
            {
                if (json != null || Body.Length == 0) return json = json ?? new JObject();
                try
                {
                    json = JToken.ReadFrom(new JsonTextReader(new StringReader(Encoding.UTF8.GetString(Body))) { DateParseHandling = DateParseHandling.None }) as JObject;
                }
                catch (JsonException)
                {
                }
                return json ?? throw StandInServer.Err(400, "INVALID_REQUEST_BODY", "The body is not a JSON object.");
            }
        }
    }

    #endregion

    public partial class StandInServer
    {
        private readonly object sync = new object();
        private readonly int port;
        private readonly string integrationKey, userId, listenerUrl;
        private readonly AsymmetricKeyParameter publicKey;
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        private readonly List<JObject> folders = new List<JObject>();
        private readonly string sentId, draftId, templatesId;
        private readonly Dictionary<string, Item> envelopes = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Item> templates = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, PowerForm> powerForms = new Dictionary<string, PowerForm>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Brand> brands = new Dictionary<string, Brand>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Failure> failures = new List<Failure>();
        private int nextFailureId = 1, remaining = 1000;
        private DateTime resetAt;
        private HttpListener http;

        public StandInServer(int port, string integrationKey, string userId, string publicKeyPem, string connectListenerUrl)
        {
            this.port = port;
            this.integrationKey = integrationKey;
            this.userId = userId;
            listenerUrl = string.IsNullOrEmpty(connectListenerUrl) ? null : connectListenerUrl;
            using (var r = new StringReader(publicKeyPem ?? ""))
            {
                object o = new PemReader(r).ReadObject();
                publicKey = (o as AsymmetricCipherKeyPair)?.Public ?? o as AsymmetricKeyParameter ?? throw new ArgumentException("publicKeyPem holds no RSA public key");
            }
            BaseAddress = "http://127.0.0.1:" + port;
            AccountId = Guid.NewGuid().ToString();
            AddFolder("Deleted Items", "recyclebin");
            sentId = AddFolder("Sent Items", "sentitems");
            draftId = AddFolder("Draft", "draft");
            AddFolder("Inbox", "inbox");
            templatesId = AddFolder("My Templates", "templates");
        }

        public string BaseAddress { get; }

        public string AccountId { get; }

        private string RestBase => BaseAddress + "/restapi/v2.1/accounts/" + AccountId;

        #region Listener

        public void Start()
        {
            http = new HttpListener();
            http.Prefixes.Add(BaseAddress + "/");
            http.Start();
            new Thread(Loop) { IsBackground = true, Name = "DocuSign stand-in" }.Start();
        }

        public void Stop()
        {
            if (http == null) return;
            http.Close();
            http = null;
        }

        private void Loop()
        {
            var listener = http;
            while (listener.IsListening)
            {
                try
                {
                    var c = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(c));
                }
                catch (Exception)
                {
                }
            }
        }

        private void Handle(HttpListenerContext c)
        {
            Resp r;
            var q = new Req { Method = c.Request.HttpMethod.ToUpperInvariant(), Query = c.Request.QueryString, ContentType = c.Request.ContentType };
            try
            {
                using (var ms = new MemoryStream())
                {
                    c.Request.InputStream.CopyTo(ms);
                    q.Body = ms.ToArray();
                }
                string path = c.Request.Url.AbsolutePath.TrimEnd('/'), lower = path.ToLowerInvariant();
                const string rest = "/restapi/v2.1/accounts/";
                // OAuth and the REST API share this one host and port here, unlike DocuSign, which
                // serves OAuth from its own account hosts and the REST API from each account's
                // base URI.
                if (lower == "/oauth/token" && q.Method == "POST") r = Token(q);
                else if (lower == "/oauth/userinfo" && q.Method == "GET") r = UserInfo(c.Request.Headers["Authorization"]);
                else if (lower == "/member/powerformsigning.aspx") r = PowerFormSigning(q);
                else if (lower.StartsWith(rest)) r = Rest(q, c.Request.Headers["Authorization"], path.Substring(rest.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                else throw Err(404, "RESOURCE_NOT_FOUND", path);
            }
            catch (ApiError e)
            {
                r = Error(e);
            }
            catch (Exception e)
            {
                r = Json(500, new JObject { ["errorCode"] = "UNSPECIFIED_ERROR", ["message"] = e.Message });
            }
            // Each envelope queued for notice is posted to the listener once, and a failed post is
            // only recorded; unlike DocuSign Connect, nothing retries it later unless a client
            // calls the retry_queue route.
            foreach (string id in q.Notify)
            {
                string error = Send(id, "envelope-sent");
                if (error == null) continue;
                lock (sync)
                {
                    string now = Now();
                    failures.Add(new Failure { Id = nextFailureId++, EnvelopeId = id, Event = "envelope-sent", Created = now, LastTry = now, Error = error });
                }
            }
            try
            {
                c.Response.StatusCode = r.Status;
                c.Response.ContentType = r.Type;
                foreach (string k in r.Headers) c.Response.AddHeader(k, r.Headers[k]);
                c.Response.ContentLength64 = r.Body.Length;
                c.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
                c.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private Resp Rest(Req q, string auth, string[] seg)
        {
            Resp r = null;
            bool retry = false;
            string limit, reset;
            lock (sync)
            {
                var n = DateTime.UtcNow;
                if (n >= resetAt)
                {
                    resetAt = new DateTime(n.Year, n.Month, n.Day, n.Hour, 0, 0, DateTimeKind.Utc).AddHours(1);
                    remaining = 1000;
                }
                try
                {
                    if (!TokenValid(auth)) throw Err(401, "USER_AUTHENTICATION_FAILED", "Missing, unknown or expired access token.");
                    if (seg.Length == 0 || !Eq(seg[0], AccountId)) throw Err(400, "ACCOUNT_LACKS_PERMISSIONS", "No permission for account " + seg.FirstOrDefault());
                    if (remaining == 0) throw Err(429, "HOURLY_APIINVOCATION_LIMIT_EXCEEDED", "Hourly call limit reached.");
                    remaining--;
                    q.Seg = seg.Skip(1).ToArray();
                    retry = q.Method == "PUT" && string.Join("/", q.Seg).ToLowerInvariant() == "connect/envelopes/retry_queue";
                    if (!retry) r = Dispatch(q);
                }
                catch (ApiError e)
                {
                    r = Error(e);
                }
                limit = S(remaining);
                reset = new DateTimeOffset(resetAt).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            }
            if (retry)
            {
                try
                {
                    r = RetryQueue(q);
                }
                catch (ApiError e)
                {
                    r = Error(e);
                }
            }
            r.Headers["X-RateLimit-Limit"] = "1000";
            r.Headers["X-RateLimit-Remaining"] = limit;
            r.Headers["X-RateLimit-Reset"] = reset;
            return r;
        }

        private Resp Dispatch(Req q)
        {
            string[] s = q.Seg;
            bool connect = s.Length > 0 && s[0].ToLowerInvariant() == "connect";
            string route = q.Method + " " + string.Join("/", s.Select((x, i) => i % 2 == 1 && !connect ? "*" : x.ToLowerInvariant()));
            switch (route)
            {
                case "GET ": return Json(200, new JObject { ["accountId"] = AccountId, ["accountName"] = "Stand-in Account" });
                case "GET folders": return GetFolders(q);
                case "PUT folders/*": return MoveToFolder(q);
                case "POST envelopes": return CreateEnvelope(q);
                case "GET envelopes/*": return GetEnvelope(q);
                case "PUT envelopes/*": return UpdateEnvelope(q);
                case "GET envelopes/*/documents": return ListDocuments(q);
                case "GET envelopes/*/documents/*": return DocumentBytes(Envelope(s[1]), s[3]);
                case "POST envelopes/*/documents/*/templates": return ApplyTemplates(q);
                case "GET envelopes/*/form_data": return EnvelopeFormData(q);
                case "GET envelopes/*/recipients": return GetRecipients(q);
                case "GET envelopes/*/recipients/*/tabs": return GetTabs(q);
                case "PUT envelopes/*/recipients/*/tabs": return EditTabs(q, false);
                case "DELETE envelopes/*/recipients/*/tabs": return EditTabs(q, true);
                case "POST templates": return CreateTemplate(q);
                case "GET templates": return ListTemplates();
                case "GET templates/*": return GetTemplate(q);
                case "GET templates/*/documents/*": return DocumentBytes(Template(s[1], 404), s[3]);
                case "POST powerforms": return CreatePowerForm(q);
                case "GET powerforms": return ListPowerForms();
                case "GET powerforms/*": return GetPowerForm(q);
                case "DELETE powerforms/*": return DeletePowerForm(q);
                case "GET powerforms/*/form_data": return PowerFormData(q);
                case "POST brands": return CreateBrand(q);
                case "GET brands": return Json(200, new JObject { ["brands"] = new JArray(brands.Values.Select(b => BrandJson(b))) });
                case "GET brands/*": return Json(200, BrandJson(GetBrand(s[1])));
                case "DELETE brands/*": return DeleteBrand(q);
                case "PUT brands/*/logos/*": return PutLogo(q);
                case "GET brands/*/logos/*": return GetLogo(q);
                case "PUT brands/*/resources/*": return PutEmailResource(q);
                case "GET brands/*/resources/*": return GetEmailResource(q);
                case "GET connect/failures": return ListFailures();
                default: throw Err(404, "RESOURCE_NOT_FOUND", route);
            }
        }

        #endregion

        #region OAuth

        private Resp Token(Req q)
        {
            var form = ParseForm(q.Body);
            if (form["grant_type"] != "urn:ietf:params:oauth:grant-type:jwt-bearer")
            {
                return Json(400, new JObject { ["error"] = "unsupported_grant_type" });
            }
            string problem = CheckAssertion(form["assertion"] ?? "");
            if (problem != null) return Json(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = problem });
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            lock (sync)
            {
                tokens[token] = DateTime.UtcNow.AddSeconds(3600);
            }
            return Json(200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
        }

        /// <summary>
        /// The scope claim is never read and no user consent is checked, unlike DocuSign, which
        /// expects the signature and impersonation scopes in the assertion and answers
        /// consent_required until the user has granted consent.
        /// </summary>
        private string CheckAssertion(string jwt)
        {
            const string bad = "no_valid_keys_or_signatures";
            string[] p = jwt.Split('.');
            if (p.Length != 3) return bad;
            JObject header, claims;
            try
            {
                header = JObject.Parse(Encoding.UTF8.GetString(Base64Url(p[0])));
                claims = JObject.Parse(Encoding.UTF8.GetString(Base64Url(p[1])));
                if (Str(header, "alg") != "RS256") return bad;
                var verifier = SignerUtilities.GetSigner("SHA256withRSA");
                verifier.Init(false, publicKey);
                byte[] signed = Encoding.ASCII.GetBytes(p[0] + "." + p[1]);
                verifier.BlockUpdate(signed, 0, signed.Length);
                if (!verifier.VerifySignature(Base64Url(p[2]))) return bad;
            }
            catch (Exception)
            {
                return bad;
            }
            if (!Eq(Str(claims, "iss"), integrationKey)) return "issuer_not_found";
            if (!Eq(Str(claims, "sub"), userId)) return "user_not_found";
            // The audience must be this loopback host and port, where DocuSign expects the host
            // name of its own account server instead.
            if (Str(claims, "aud") != "127.0.0.1:" + port) return "invalid aud";
            double exp, iat;
            bool ok = double.TryParse(Str(claims, "exp"), NumberStyles.Float, CultureInfo.InvariantCulture, out exp)
                & double.TryParse(Str(claims, "iat"), NumberStyles.Float, CultureInfo.InvariantCulture, out iat);
            return ok && exp > DateTimeOffset.UtcNow.ToUnixTimeSeconds() && exp - iat <= 3600 ? null : "expired";
        }

        private Resp UserInfo(string auth)
        {
            lock (sync)
            {
                if (!TokenValid(auth))
                {
                    return Json(401, new JObject { ["error"] = "invalid_token", ["error_description"] = "Missing, unknown or expired access token." });
                }
            }
            var account = new JObject { ["account_id"] = AccountId, ["is_default"] = true, ["account_name"] = "Stand-in Account", ["base_uri"] = BaseAddress };
            return Json(200, new JObject { ["sub"] = userId, ["name"] = "Stand-in User", ["email"] = "user@example.test", ["accounts"] = new JArray(account) });
        }

        private bool TokenValid(string auth)
        {
            DateTime expires;
            return auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && tokens.TryGetValue(auth.Substring(7).Trim(), out expires) && expires > DateTime.UtcNow;
        }

        #endregion

        #region Connect

        private string Send(string envelopeId, string evt)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(listenerUrl);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.Timeout = req.ReadWriteTimeout = 2000;
                req.Proxy = null;
                // The message carries only the event name and the two ids, far fewer fields than
                // the JSON payload DocuSign Connect posts.
                var msg = new JObject { ["event"] = evt, ["data"] = new JObject { ["envelopeId"] = envelopeId, ["accountId"] = AccountId } };
                byte[] data = Encoding.UTF8.GetBytes(msg.ToString(Formatting.None));
                using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                using (req.GetResponse())
                {
                }
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private Resp ListFailures()
        {
            // The Connect configuration id, user name and email in each failure are fixed values
            // rather than the account's real configuration and sender.
            var list = new JArray(failures.Select(f =>
            {
                var e = envelopes[f.EnvelopeId];
                return new JObject
                {
                    ["accountId"] = AccountId, ["envelopeId"] = e.Id, ["subject"] = e.Subject ?? "", ["created"] = f.Created,
                    ["userName"] = "Stand-in User", ["email"] = "user@example.test", ["status"] = e.Status, ["lastTry"] = f.LastTry,
                    ["retryCount"] = S(f.Retries), ["error"] = f.Error, ["connectId"] = "1", ["failureId"] = S(f.Id),
                    ["failureUri"] = "/connect/failures/" + f.Id, ["retryUri"] = "/connect/envelopes/" + e.Id + "/retry_queue"
                };
            }));
            return Json(200, new JObject { ["failures"] = list, ["totalRecords"] = S(list.Count) });
        }

        private Resp RetryQueue(Req q)
        {
            var ids = (q.Json["envelopeIds"] as JArray)?.Select(x => x.ToString()).ToList();
            if (ids == null || ids.Count == 0) throw Err(400, "INVALID_REQUEST_BODY", "envelopeIds missing.");
            var results = new JArray();
            foreach (string id in ids)
            {
                Failure f;
                lock (sync)
                {
                    f = failures.FirstOrDefault(x => Eq(x.EnvelopeId, id));
                }
                string error = f == null ? "No failure for envelope " + id : Send(f.EnvelopeId, f.Event);
                if (f != null)
                {
                    lock (sync)
                    {
                        if (error == null)
                        {
                            failures.Remove(f);
                        }
                        else
                        {
                            f.Retries++;
                            f.LastTry = Now();
                            f.Error = error;
                        }
                    }
                }
                results.Add(new JObject
                {
                    ["envelopeId"] = id, ["status"] = error == null ? "Success" : "Error", ["statusMessage"] = error ?? "", ["configId"] = "1", ["configUrl"] = listenerUrl ?? ""
                });
            }
            return Json(201, new JObject { ["retryQueue"] = results });
        }

        #endregion

        #region Helpers

        internal static ApiError Err(int status, string code, string message) => new ApiError(status, code, message);

        private static Resp Error(ApiError e) => Json(e.Status, new JObject { ["errorCode"] = e.Code, ["message"] = e.Message });

        private static Resp Json(int status, JToken body) => new Resp { Status = status, Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)) };

        private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);

        private static string NewId() => Guid.NewGuid().ToString();

        private static string S(int n) => n.ToString(CultureInfo.InvariantCulture);

        private static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // A property as a string (null when absent).
        internal static string Str(JToken o, string name)
        {
            var v = (o as JObject)?[name];
            if (v == null || v.Type == JTokenType.Null) return null;
            var jv = v as JValue;
            return jv != null ? Convert.ToString(jv.Value, CultureInfo.InvariantCulture) : v.ToString(Formatting.None);
        }

        // Deep copy with every scalar but booleans as a string, as DocuSign answers.
        private static JToken Norm(JToken t)
        {
            var o = t as JObject;
            if (o != null)
            {
                var r = new JObject();
                foreach (var p in o.Properties()) r[p.Name] = Norm(p.Value);
                return r;
            }
            var a = t as JArray;
            if (a != null) return new JArray(a.Select(Norm));
            var v = (JValue)t;
            return v.Type == JTokenType.Boolean || v.Type == JTokenType.Null ? new JValue(v) : new JValue(Convert.ToString(v.Value, CultureInfo.InvariantCulture));
        }

        private static byte[] Base64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        private static NameValueCollection ParseForm(byte[] body)
        {
            var form = new NameValueCollection();
            foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                if (pair.Length == 0) continue;
                int i = pair.IndexOf('=');
                form[Unescape(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : Unescape(pair.Substring(i + 1));
            }
            return form;
        }

        private static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        private static string Mime(string ext)
        {
            switch ((ext ?? "").ToLowerInvariant())
            {
                case "pdf": return "application/pdf";
                case "png": return "image/png";
                case "jpg":
                case "jpeg": return "image/jpeg";
                case "txt": return "text/plain";
                case "xml": return "text/xml";
                default: return "application/octet-stream";
            }
        }

        #endregion
    }
}
