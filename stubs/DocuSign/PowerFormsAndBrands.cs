// Stand-in for the DocuSign eSignature REST API and OAuth service, written for this project's tests and examples.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DocuSignStandIn
{
    public partial class StandInServer
    {
        #region PowerForms

        private PowerForm GetPowerFormById(string id)
        {
            PowerForm p;
            if (id == null || !powerForms.TryGetValue(id, out p)) throw Err(404, "INVALID_POWERFORM_ID", id);
            return p;
        }

        private JObject PowerFormJson(PowerForm p)
        {
            return new JObject
            {
                ["powerFormId"] = p.Id, ["name"] = p.Name, ["templateId"] = p.TemplateId,
                ["powerFormUrl"] = BaseAddress + "/Member/PowerFormSigning.aspx?PowerFormId=" + p.Id + "&env=demo&acct=" + AccountId + "&v=2",
                ["signingMode"] = p.SigningMode, ["emailSubject"] = p.Subject ?? "", ["isActive"] = p.Active,
                ["timesUsed"] = S(p.Envelopes.Count), ["createdDateTime"] = p.Created
            };
        }

        private Resp CreatePowerForm(Req q)
        {
            var b = q.Json;
            var t = Template(Str(b, "templateId") ?? "", 400);
            string mode = (Str(b, "signingMode") ?? "email").ToLowerInvariant();
            if (mode != "email" && mode != "direct") throw Err(400, "INVALID_REQUEST_PARAMETER", "signingMode must be email or direct.");
            var p = new PowerForm
            {
                Id = NewId(), TemplateId = t.Id, Name = Str(b, "name") ?? t.Name, SigningMode = mode, Subject = Str(b, "emailSubject") ?? t.Subject,
                Active = !Eq(Str(b, "isActive"), "false"), Created = Now()
            };
            powerForms[p.Id] = p;
            return Json(201, PowerFormJson(p));
        }

        private Resp ListPowerForms()
        {
            var list = new JArray(powerForms.Values.Select(PowerFormJson));
            return Json(200, new JObject { ["powerForms"] = list, ["resultSetSize"] = S(list.Count), ["totalSetSize"] = S(list.Count) });
        }

        private Resp GetPowerForm(Req q)
        {
            var p = GetPowerFormById(q.Seg[1]);
            var o = PowerFormJson(p);
            o["envelopes"] = new JArray(p.Envelopes.Select(id => new JObject { ["envelopeId"] = id }));
            return Json(200, o);
        }

        private Resp DeletePowerForm(Req q)
        {
            powerForms.Remove(GetPowerFormById(q.Seg[1]).Id);
            return Json(200, new JObject());
        }

        private Resp PowerFormData(Req q)
        {
            var list = new JArray(GetPowerFormById(q.Seg[1]).Envelopes.Select(id => envelopes[id]).Select(e => new JObject
            {
                ["envelopeId"] = e.Id,
                ["recipients"] = new JArray(e.Signers.OfType<JObject>().Select(s => new JObject
                {
                    ["recipientId"] = Str(s, "recipientId"), ["name"] = Str(s, "name") ?? "", ["email"] = Str(s, "email") ?? "", ["formData"] = FormData(s)
                }))
            }));
            return Json(200, new JObject { ["envelopes"] = list });
        }

        // The public PowerForm page: GET shows the form, POST signs it as a signer would.
        private Resp PowerFormSigning(Req q)
        {
            lock (sync)
            {
                var p = GetPowerFormById(q.Query["PowerFormId"]);
                string acct = q.Query["acct"];
                if (acct != null && !Eq(acct, AccountId)) throw Err(404, "INVALID_POWERFORM_ID", "account " + acct);
                if (!p.Active) throw Err(400, "POWERFORM_INACTIVE", p.Id);
                var t = Template(p.TemplateId, 404);
                var tabs = new JObject();
                foreach (JObject ts in t.Signers)
                {
                    foreach (var g in TabGroups(ts))
                    {
                        var arr = tabs[g.Name] as JArray ?? (JArray)(tabs[g.Name] = new JArray());
                        foreach (var tab in (JArray)g.Value) arr.Add(Norm(tab));
                    }
                }
                if (q.Method == "GET") return Page(p, tabs);
                if (q.Method != "POST") throw Err(405, "INVALID_REQUEST_METHOD", "Use GET or POST.");

                // In this stub, a POST completes the envelope at once from the posted fields, with
                // no signing ceremony. In DocuSign, the signer must go through its signing pages.
                var form = ParseForm(q.Body);
                string email = form["SignerEmail"] ?? "", now = Now();
                if (email.IndexOf('@') < 0) throw Err(400, "INVALID_EMAIL_ADDRESS_FOR_RECIPIENT", "SignerEmail");
                var e = new Item { Id = NewId(), Status = "completed", Subject = p.Subject, Created = now, Sent = now, Completed = now, FolderId = sentId };
                e.Docs.AddRange(t.Docs);
                foreach (var g in tabs.Properties().Where(x => IsValueGroup(x.Name)))
                {
                    foreach (JObject tab in (JArray)g.Value)
                    {
                        string label = Str(tab, "tabLabel");
                        if (label != null && form[label] != null) tab["value"] = form[label];
                    }
                }
                foreach (string key in form.AllKeys.Where(k => k != null && k.StartsWith("attachment:", StringComparison.Ordinal)))
                {
                    string label = key.Substring(11), content = form[key];
                    if (content.Length == 0) continue;
                    var tab = (tabs["signerAttachmentTabs"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(x => Str(x, "tabLabel") == label)
                        ?? throw Err(400, "INVALID_REQUEST_PARAMETER", "No attachment tab " + label);
                    var doc = new Doc { Name = form["attachmentName:" + label] ?? label, Type = "attachment", TabId = Str(tab, "tabId") };
                    doc.Ext = System.IO.Path.GetExtension(doc.Name).TrimStart('.');
                    doc.ContentType = Mime(doc.Ext);
                    doc.Id = S(e.Docs.Select(d => { int n; return int.TryParse(d.Id, out n) ? n : 0; }).DefaultIfEmpty(0).Max() + 1);
                    try
                    {
                        doc.Data = Convert.FromBase64String(content.Replace(' ', '+'));
                    }
                    catch (FormatException)
                    {
                        throw Err(400, "INVALID_REQUEST_BODY", "attachment:" + label);
                    }
                    e.Docs.Add(doc);
                }
                string role = t.Signers.OfType<JObject>().Select(s => Str(s, "roleName")).FirstOrDefault();
                e.Signers.Add(new JObject
                {
                    ["recipientId"] = "1", ["name"] = form["SignerName"] ?? "", ["email"] = email, ["routingOrder"] = "1",
                    ["roleName"] = role ?? "", ["status"] = "completed", ["tabs"] = tabs
                });
                envelopes[e.Id] = e;
                p.Envelopes.Add(e.Id);
                return Json(200, new JObject { ["envelopeId"] = e.Id });
            }
        }

        private static Resp Page(PowerForm p, JObject tabs)
        {
            Func<string, string> h = WebUtility.HtmlEncode;
            // This stub serves a bare HTML form of plain inputs and base64 text areas in place of
            // DocuSign's interactive signing page.
            var html = new StringBuilder("<html><body><h1>" + h(p.Name) + "</h1><form method=\"post\">Name <input name=\"SignerName\"><br>Email <input name=\"SignerEmail\"><br>");
            foreach (var tab in tabs.Properties().Where(x => IsValueGroup(x.Name)).SelectMany(x => x.Value.OfType<JObject>()))
            {
                html.AppendFormat("{0} <input name=\"{0}\" value=\"{1}\"><br>", h(Str(tab, "tabLabel") ?? ""), h(Str(tab, "value") ?? ""));
            }
            foreach (var tab in (tabs["signerAttachmentTabs"] as JArray ?? new JArray()).OfType<JObject>())
            {
                html.AppendFormat("{0}: file name <input name=\"attachmentName:{0}\"> base64 <textarea name=\"attachment:{0}\"></textarea><br>", h(Str(tab, "tabLabel") ?? ""));
            }
            html.Append("<button>Sign</button></form></body></html>");
            return new Resp { Body = Encoding.UTF8.GetBytes(html.ToString()), Type = "text/html; charset=utf-8" };
        }

        #endregion

        #region Brands

        private Brand GetBrand(string id)
        {
            Brand b;
            if (!brands.TryGetValue(id, out b)) throw Err(404, "INVALID_BRAND_ID", id);
            return b;
        }

        private JObject BrandJson(Brand b)
        {
            var logos = new JObject();
            foreach (var k in b.Logos.Keys) logos[k] = RestBase + "/brands/" + b.Id + "/logos/" + k;
            return new JObject { ["brandId"] = b.Id, ["brandName"] = b.Name, ["colors"] = b.Colors.DeepClone(), ["logos"] = logos };
        }

        private Resp CreateBrand(Req q)
        {
            string name = (Str(q.Json, "brandName") ?? "").Trim();
            if (name.Length == 0) throw Err(400, "INVALID_REQUEST_PARAMETER", "brandName missing.");
            if (brands.Values.Any(x => Eq(x.Name, name))) throw Err(400, "DUPLICATE_BRAND_NAME", name);
            var b = new Brand { Id = NewId(), Name = name, Colors = q.Json["colors"] is JArray c ? (JArray)Norm(c) : new JArray() };
            brands[b.Id] = b;
            var o = BrandJson(b);
            o.Remove("logos");
            return Json(201, new JObject { ["brands"] = new JArray(o) });
        }

        private Resp DeleteBrand(Req q)
        {
            brands.Remove(GetBrand(q.Seg[1]).Id);
            return Json(200, new JObject { ["brands"] = new JArray() });
        }

        private static string LogoType(string type)
        {
            type = type.ToLowerInvariant();
            if (type != "primary" && type != "secondary" && type != "email") throw Err(400, "INVALID_REQUEST_PARAMETER", "logoType " + type);
            return type;
        }

        private Resp PutLogo(Req q)
        {
            var b = GetBrand(q.Seg[1]);
            string type = LogoType(q.Seg[3]);
            if (q.Body.Length == 0) throw Err(400, "INVALID_REQUEST_BODY", "Empty image.");
            b.Logos[type] = new Doc { Name = type, Data = q.Body, ContentType = string.IsNullOrEmpty(q.ContentType) ? "application/octet-stream" : q.ContentType };
            return Json(200, new JObject());
        }

        private Resp GetLogo(Req q)
        {
            Doc logo;
            if (!GetBrand(q.Seg[1]).Logos.TryGetValue(LogoType(q.Seg[3]), out logo)) throw Err(404, "BRAND_LOGO_NOT_FOUND", q.Seg[3]);
            return new Resp { Body = logo.Data, Type = logo.ContentType };
        }

        private Resp PutEmailResource(Req q)
        {
            var b = GetBrand(q.Seg[1]);
            // This stub keeps only the email resource type. DocuSign also has sending, signing and
            // signing_captive brand resources, which give 404 here.
            if (!Eq(q.Seg[3], "email")) throw Err(404, "RESOURCE_NOT_FOUND", q.Seg[3]);
            string text = FilePart(q.ContentType, q.Body);
            if (string.IsNullOrEmpty(text)) throw Err(400, "INVALID_REQUEST_BODY", "No file part.");
            b.EmailResource = text;
            string uri = RestBase + "/brands/" + b.Id + "/resources/email";
            return Json(200, new JObject { ["resourcesContentType"] = "email", ["resourcesContentUri"] = uri });
        }

        private Resp GetEmailResource(Req q)
        {
            var b = GetBrand(q.Seg[1]);
            if (!Eq(q.Seg[3], "email") || b.EmailResource == null) throw Err(404, "RESOURCE_NOT_FOUND", q.Seg[3]);
            return new Resp { Body = Encoding.UTF8.GetBytes(b.EmailResource), Type = "text/xml; charset=utf-8" };
        }

        // Text of the first multipart part that is a file, else of the first non-empty part.
        private static string FilePart(string contentType, byte[] body)
        {
            var m = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            var latin1 = Encoding.GetEncoding(28591);
            string found = null;
            foreach (string part in latin1.GetString(body).Split(new[] { "--" + m.Groups[1].Value }, StringSplitOptions.None).Skip(1))
            {
                int i = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (i < 0) continue;
                string head = part.Substring(0, i), data = part.Substring(i + 4);
                if (data.EndsWith("\r\n", StringComparison.Ordinal)) data = data.Substring(0, data.Length - 2);
                if (data.Length == 0) continue;
                data = Encoding.UTF8.GetString(latin1.GetBytes(data));
                if (head.IndexOf("filename", StringComparison.OrdinalIgnoreCase) >= 0) return data;
                found = found ?? data;
            }
            return found;
        }

        #endregion
    }
}
