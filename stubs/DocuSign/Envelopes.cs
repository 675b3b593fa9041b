// Stand-in for the DocuSign eSignature REST API and OAuth service, written for this project's tests and examples.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DocuSignStandIn
{
    public partial class StandInServer
    {
        #region Folders

        private string AddFolder(string name, string type)
        {
            string id = NewId();
            folders.Add(new JObject { ["folderId"] = id, ["name"] = name, ["type"] = type });
            return id;
        }

        private string FolderName(string id) => Str(folders.First(f => Str(f, "folderId") == id), "name");

        private Resp GetFolders(Req q)
        {
            bool all = Eq(q.Query["template"], "include");
            return Json(200, new JObject { ["folders"] = new JArray(folders.Where(f => all || Str(f, "folderId") != templatesId).Select(f => f.DeepClone())) });
        }

        private Resp MoveToFolder(Req q)
        {
            var folder = folders.FirstOrDefault(f => Eq(Str(f, "folderId"), q.Seg[1])) ?? throw Err(404, "INVALID_FOLDERID", q.Seg[1]);
            var ids = (q.Json["envelopeIds"] as JArray)?.Select(x => x.ToString()).ToList();
            if (ids == null || ids.Count == 0) throw Err(400, "INVALID_REQUEST_BODY", "envelopeIds missing.");
            var items = new List<Item>();
            foreach (string id in ids)
            {
                Item e;
                if (!envelopes.TryGetValue(id, out e) && !templates.TryGetValue(id, out e)) throw Err(400, "ENVELOPE_DOES_NOT_EXIST", id);
                items.Add(e);
            }
            foreach (var e in items) e.FolderId = Str(folder, "folderId");
            return Json(200, new JObject());
        }

        #endregion

        #region Envelopes

        private Item Envelope(string id)
        {
            Item e;
            if (!envelopes.TryGetValue(id, out e)) throw Err(404, "ENVELOPE_DOES_NOT_EXIST", id);
            return e;
        }

        private static string SignerStatus(string status) => status == "created" || status == "completed" ? status : "sent";

        private Resp CreateEnvelope(Req q)
        {
            var b = q.Json;
            string status = (Str(b, "status") ?? "created").ToLowerInvariant(), templateId = Str(b, "templateId");
            if (status != "sent" && status != "created") throw Err(400, "INVALID_REQUEST_PARAMETER", "status must be sent or created.");
            var docs = b["documents"] as JArray;
            if ((docs == null || docs.Count == 0) && string.IsNullOrEmpty(templateId)) throw Err(400, "ENVELOPE_IS_INCOMPLETE", "No documents nor templateId.");
            var e = new Item { Id = NewId(), Status = status, Created = Now() };
            if (!string.IsNullOrEmpty(templateId))
            {
                var t = Template(templateId, 400);
                e.Subject = t.Subject;
                e.Docs.AddRange(t.Docs);
                var roles = (b["templateRoles"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                foreach (JObject ts in t.Signers)
                {
                    var s = (JObject)Norm(ts);
                    var role = roles.FirstOrDefault(r => Eq(Str(r, "roleName"), Str(s, "roleName")));
                    if (role != null)
                    {
                        s["email"] = Str(role, "email");
                        s["name"] = Str(role, "name");
                    }
                    e.Signers.Add(s);
                }
            }
            if (docs != null) e.Docs.AddRange(ReadDocs(docs));
            foreach (var s in ReadSigners(b["recipients"])) e.Signers.Add(s);
            e.Subject = Str(b, "emailSubject") ?? e.Subject;
            foreach (JObject s in e.Signers)
            {
                // This stub checks an address only for an @, while DocuSign applies its full email
                // validation, so addresses that DocuSign would reject are accepted here.
                if ((Str(s, "email") ?? "").IndexOf('@') < 0) throw Err(400, "INVALID_EMAIL_ADDRESS_FOR_RECIPIENT", "Recipient " + Str(s, "recipientId"));
                s["status"] = status;
            }
            e.FolderId = draftId;
            envelopes[e.Id] = e;
            if (status == "sent") MarkSent(e, q);
            return Json(201, new JObject { ["envelopeId"] = e.Id, ["status"] = e.Status, ["statusDateTime"] = e.Sent ?? e.Created, ["uri"] = "/envelopes/" + e.Id });
        }

        /// <summary>
        /// Sending in this stub only changes the stored state and queues the envelope id for a
        /// notification when a listener is set. No email goes out, unlike DocuSign, which emails
        /// the recipients.
        /// </summary>
        private void MarkSent(Item e, Req q)
        {
            e.Status = "sent";
            e.Sent = Now();
            e.FolderId = sentId;
            foreach (JObject s in e.Signers) s["status"] = "sent";
            if (listenerUrl != null) q.Notify.Add(e.Id);
        }

        private Resp GetEnvelope(Req q)
        {
            var e = Envelope(q.Seg[1]);
            var o = new JObject { ["envelopeId"] = e.Id, ["status"] = e.Status, ["emailSubject"] = e.Subject ?? "", ["createdDateTime"] = e.Created };
            if (e.Sent != null) o["sentDateTime"] = e.Sent;
            if (e.Completed != null) o["completedDateTime"] = e.Completed;
            if (e.Voided != null) o["voidedDateTime"] = e.Voided;
            if (e.VoidedReason != null) o["voidedReason"] = e.VoidedReason;
            return Json(200, o);
        }

        private Resp UpdateEnvelope(Req q)
        {
            var e = Envelope(q.Seg[1]);
            string status = (Str(q.Json, "status") ?? "").ToLowerInvariant(), reason = Str(q.Json, "voidedReason");
            if (status == "voided")
            {
                if (string.IsNullOrWhiteSpace(reason)) throw Err(400, "INVALID_REQUEST_BODY", "voidedReason missing.");
                // This stub lets only a sent envelope be voided. DocuSign also allows voiding a
                // delivered envelope, a status this stub never sets.
                if (e.Status != "sent") throw Err(400, "ENVELOPE_CANNOT_VOID_INVALID_STATE", "Envelope is " + e.Status);
                e.Status = "voided";
                e.Voided = Now();
                e.VoidedReason = reason;
            }
            else if (status == "sent" && e.Status == "created")
            {
                MarkSent(e, q);
            }
            else
            {
                throw Err(400, "INVALID_REQUEST_BODY", "Only voided, or sent for a draft.");
            }
            return Json(200, new JObject { ["envelopeId"] = e.Id });
        }

        private Resp ListDocuments(Req q)
        {
            var e = Envelope(q.Seg[1]);
            var list = new JArray(e.Docs.Select(d =>
            {
                var o = new JObject { ["documentId"] = d.Id, ["name"] = d.Name, ["type"] = d.Type, ["uri"] = "/envelopes/" + e.Id + "/documents/" + d.Id };
                if (d.Type == "attachment") o["attachmentTabId"] = d.TabId;
                return o;
            }));
            return Json(200, new JObject { ["envelopeId"] = e.Id, ["envelopeDocuments"] = list });
        }

        private static Resp DocumentBytes(Item item, string documentId)
        {
            var d = item.Docs.FirstOrDefault(x => x.Id == documentId) ?? throw Err(404, "DOCUMENT_DOES_NOT_EXIST", documentId);
            var r = new Resp { Body = d.Data, Type = d.ContentType };
            r.Headers["Content-Disposition"] = "file; filename=\"" + d.Name + "\"";
            return r;
        }

        private Resp EnvelopeFormData(Req q)
        {
            var e = Envelope(q.Seg[1]);
            var all = new JArray();
            var per = new JArray();
            foreach (JObject s in e.Signers)
            {
                var data = FormData(s);
                foreach (var x in data) all.Add(x.DeepClone());
                per.Add(new JObject { ["recipientId"] = Str(s, "recipientId"), ["name"] = Str(s, "name") ?? "", ["email"] = Str(s, "email") ?? "", ["formData"] = data });
            }
            return Json(200, new JObject { ["envelopeId"] = e.Id, ["status"] = e.Status, ["formData"] = all, ["recipientFormData"] = per });
        }

        private Resp GetRecipients(Req q)
        {
            var e = Envelope(q.Seg[1]);
            var list = new JArray(e.Signers.OfType<JObject>().Select(s => new JObject
            {
                ["recipientId"] = Str(s, "recipientId"), ["name"] = Str(s, "name") ?? "", ["email"] = Str(s, "email") ?? "",
                ["status"] = Str(s, "status"), ["routingOrder"] = Str(s, "routingOrder"), ["roleName"] = Str(s, "roleName") ?? ""
            }));
            return Json(200, new JObject { ["signers"] = list, ["recipientCount"] = S(list.Count) });
        }

        private static JObject Signer(Item e, string id) => e.Signers.OfType<JObject>().FirstOrDefault(s => Str(s, "recipientId") == id) ?? throw Err(404, "INVALID_RECIPIENT_ID", id);

        private Resp GetTabs(Req q)
        {
            var s = Signer(Envelope(q.Seg[1]), q.Seg[3]);
            var o = new JObject();
            foreach (var p in TabGroups(s)) if (((JArray)p.Value).Count > 0) o[p.Name] = p.Value.DeepClone();
            return Json(200, o);
        }

        private Resp EditTabs(Req q, bool delete)
        {
            var s = Signer(Envelope(q.Seg[1]), q.Seg[3]);
            var tabs = s["tabs"] as JObject ?? (JObject)(s["tabs"] = new JObject());
            var o = new JObject();
            foreach (var p in q.Json.Properties().Where(x => x.Value is JArray))
            {
                var have = tabs[p.Name] as JArray ?? new JArray();
                var echo = new JArray();
                foreach (var t in ((JArray)p.Value).OfType<JObject>().Select(x => (JObject)Norm(x)))
                {
                    string id = Str(t, "tabId");
                    var cur = have.OfType<JObject>().FirstOrDefault(x => id != null && Eq(Str(x, "tabId"), id));
                    if (cur == null)
                    {
                        t["errorDetails"] = new JObject { ["errorCode"] = "INVALID_TAB_ID", ["message"] = "Invalid tab ID " + id };
                        echo.Add(t);
                        continue;
                    }
                    if (delete) cur.Remove();
                    else foreach (var f in t.Properties().Where(f => f.Name != "tabId")) cur[f.Name] = f.Value;
                    echo.Add(cur.DeepClone());
                }
                o[p.Name] = echo;
            }
            return Json(200, o);
        }

        private Resp ApplyTemplates(Req q)
        {
            var e = Envelope(q.Seg[1]);
            string docId = q.Seg[3];
            if (!e.Docs.Any(d => d.Id == docId)) throw Err(404, "DOCUMENT_DOES_NOT_EXIST", docId);
            var list = (q.Json["documentTemplates"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (list.Count == 0) throw Err(400, "INVALID_REQUEST_BODY", "documentTemplates missing.");
            var used = list.Select(x => Template(Str(x, "templateId") ?? "", 404)).ToList();
            var result = new JArray();
            for (int i = 0; i < list.Count; i++)
            {
                foreach (JObject ts in used[i].Signers)
                {
                    var copy = (JObject)Norm(ts);
                    foreach (var tab in Tabs(copy))
                    {
                        tab["tabId"] = NewId();
                        tab["documentId"] = docId;
                    }
                    var es = e.Signers.OfType<JObject>().FirstOrDefault(s => Str(s, "recipientId") == Str(copy, "recipientId"));
                    if (es == null)
                    {
                        copy["status"] = SignerStatus(e.Status);
                        e.Signers.Add(copy);
                        continue;
                    }
                    var target = es["tabs"] as JObject ?? (JObject)(es["tabs"] = new JObject());
                    foreach (var p in TabGroups(copy))
                    {
                        var arr = target[p.Name] as JArray ?? (JArray)(target[p.Name] = new JArray());
                        foreach (var tab in (JArray)p.Value) arr.Add(tab.DeepClone());
                    }
                }
                result.Add(new JObject { ["templateId"] = used[i].Id, ["documentId"] = Str(list[i], "documentId") ?? docId, ["name"] = used[i].Name });
            }
            return Json(200, new JObject { ["documentTemplates"] = result });
        }

        #endregion

        #region Templates

        private Item Template(string id, int status)
        {
            Item t;
            if (!templates.TryGetValue(id, out t)) throw Err(status, "INVALID_TEMPLATE_ID", id);
            return t;
        }

        private Resp CreateTemplate(Req q)
        {
            var b = q.Json;
            string name = Str(b, "name");
            if (string.IsNullOrWhiteSpace(name)) throw Err(400, "INVALID_REQUEST_PARAMETER", "name missing.");
            var t = new Item { Id = NewId(), Name = name, Description = Str(b, "description"), Subject = Str(b, "emailSubject"), FolderId = templatesId, Created = Now() };
            if (b["documents"] is JArray docs) t.Docs.AddRange(ReadDocs(docs));
            foreach (var s in ReadSigners(b["recipients"])) t.Signers.Add(s);
            templates[t.Id] = t;
            return Json(201, new JObject { ["templateId"] = t.Id, ["name"] = t.Name, ["uri"] = "/templates/" + t.Id });
        }

        /// <summary>
        /// This stub takes no query, so paging and search parameters are ignored and every template
        /// comes back in one page. DocuSign honors count and start_position.
        /// </summary>
        private Resp ListTemplates()
        {
            var list = new JArray(templates.Values.Select(t => new JObject
            {
                ["templateId"] = t.Id, ["name"] = t.Name, ["description"] = t.Description ?? "", ["folderId"] = t.FolderId, ["folderName"] = FolderName(t.FolderId)
            }));
            return Json(200, new JObject { ["envelopeTemplates"] = list, ["resultSetSize"] = S(list.Count), ["totalSetSize"] = S(list.Count) });
        }

        private Resp GetTemplate(Req q)
        {
            var t = Template(q.Seg[1], 404);
            var signers = (JArray)t.Signers.DeepClone();
            if (!(q.Query["include"] ?? "").Split(',').Any(i => Eq(i.Trim(), "tabs")))
            {
                foreach (var signer in signers.OfType<JObject>()) signer.Remove("tabs");
            }
            return Json(200, new JObject
            {
                ["templateId"] = t.Id, ["name"] = t.Name, ["description"] = t.Description ?? "", ["emailSubject"] = t.Subject ?? "",
                ["folderId"] = t.FolderId, ["folderName"] = FolderName(t.FolderId),
                ["documents"] = new JArray(t.Docs.Select(d => new JObject { ["documentId"] = d.Id, ["name"] = d.Name, ["fileExtension"] = d.Ext })),
                ["recipients"] = new JObject { ["signers"] = signers }
            });
        }

        #endregion

        #region Documents, signers and tabs

        private static IEnumerable<Doc> ReadDocs(JArray docs)
        {
            int n = 0;
            var result = new List<Doc>();
            foreach (var d in docs.OfType<JObject>())
            {
                n++;
                var doc = new Doc { Id = Str(d, "documentId") ?? S(n), Name = Str(d, "name") ?? "Document " + n, Ext = Str(d, "fileExtension") };
                if (string.IsNullOrEmpty(doc.Ext)) doc.Ext = Path.GetExtension(doc.Name).TrimStart('.');
                if (doc.Ext.Length == 0) doc.Ext = "pdf";
                doc.ContentType = Mime(doc.Ext);
                try
                {
                    doc.Data = Convert.FromBase64String(Str(d, "documentBase64") ?? "");
                }
                catch (FormatException)
                {
                    throw Err(400, "INVALID_REQUEST_BODY", "documentBase64 of " + doc.Id);
                }
                result.Add(doc);
            }
            return result;
        }

        // Copies of the signers, with recipientId, routingOrder and every tabId filled in.
        private static List<JObject> ReadSigners(JToken recipients)
        {
            var list = new List<JObject>();
            foreach (var x in ((recipients as JObject)?["signers"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var s = (JObject)Norm(x);
                if (Str(s, "recipientId") == null) s["recipientId"] = S(list.Count + 1);
                if (Str(s, "routingOrder") == null) s["routingOrder"] = "1";
                foreach (var tab in Tabs(s)) if (Str(tab, "tabId") == null) tab["tabId"] = NewId();
                list.Add(s);
            }
            return list;
        }

        private static IEnumerable<JProperty> TabGroups(JObject signer)
        {
            var tabs = signer["tabs"] as JObject;
            return tabs == null ? Enumerable.Empty<JProperty>() : tabs.Properties().Where(p => p.Value is JArray).ToList();
        }

        private static IEnumerable<JObject> Tabs(JObject signer) => TabGroups(signer).SelectMany(p => p.Value.OfType<JObject>()).ToList();

        // Groups of tabs that carry a typed value: all but signature, initials and attachment tabs.
        private static bool IsValueGroup(string g) => g != "signHereTabs" && g != "initialHereTabs" && g != "signerAttachmentTabs";

        private static JArray FormData(JObject signer) => new JArray(TabGroups(signer).Where(p => IsValueGroup(p.Name)).SelectMany(p => p.Value.OfType<JObject>())
            .Select(t => new JObject { ["name"] = Str(t, "tabLabel") ?? "", ["value"] = Str(t, "value") ?? "" }));

        #endregion
    }
}
