/*
 * Serves the upload control's server calls. A page first gets a create-method token from
 * ProtectMethod, bound to a SmartObject name. Later a post to SaveFiles carries that token and the
 * same name, and UnprotectMethod turns the token back into the method name or fails.
 * GetControlContainer renders the drop-zone markup from request values, and the two licence
 * methods answer JSON or a bool from the licensing helpers. SaveFiles opens one SmartObject server
 * connection, runs the create method once per posted file and returns a JSON array describing the
 * saved rows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.Security;
using LicenseService;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Client;
using LicensingHelper = Obvabex.Services.SmartK2Helper.LicensingHelper;

namespace ObvaBex.Controls.MultiFilesUploadHelper;

/// <summary>Server side of the upload control: method protection, licence, upload area and saving the files.</summary>
public static class BZmultifilesUploadHelper {
    /// <summary>
    /// Class name passed to the licence service when a key is validated.
    /// </summary>
    const string LicenseServiceClass = "ObvaBex.Controls.MultiFilesUpload";

    /// <summary>Protects the create method name, bound to the SmartObject name, so a page cannot call another method.</summary>
    public static string ProtectMethod(string method, string? smartObject) =>
        string.IsNullOrEmpty(method) || string.IsNullOrEmpty(smartObject)
            ? ""
            : HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(method), smartObject));

    /// <summary>
    /// Reverses ProtectMethod. The same SmartObject name must be given as the purpose, otherwise
    /// MachineKey.Unprotect fails. A missing token or name fails before any decoding is tried.
    /// </summary>
    static string UnprotectMethod(string? token, string? smartObject) {
        if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(smartObject)) {
            throw new InvalidOperationException("No SmartObject or create method is set for the upload.");
        }
        try {
            // The catch below replaces the decoding or purpose error with a message naming the
            // SmartObject.
            return Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(token), smartObject)!);
        }
        catch (Exception) {
            throw new InvalidOperationException($"The create method is not valid for SmartObject '{smartObject}'.");
        }
    }

    /// <summary>
    /// Answers a JSON object with LicenseAvailable and Information, both read from the licensing
    /// helper on each call.
    /// </summary>
    public static string GetLicensingInfo() =>
        JsonConvert.SerializeObject(new {
            LicenseAvailable = LicensingHelper.IsValidLicenseAvailable(),
            Information = LicensingHelper.ReadAdditonalLicenseInformation()
        });

    /// <summary>
    /// A missing or blank licenseKey gives false without contacting the licence service; otherwise
    /// the trimmed key is checked against the control's class name.
    /// </summary>
    public static bool CheckLicenseKey(HttpRequest request) {
        var key = request["licenseKey"];
        return !string.IsNullOrWhiteSpace(key) && LicenseServiceClient.ValidateLicenseKey(LicenseServiceClass, key.Trim());
    }

    /// <summary>The upload area the control script puts into the control's container.</summary>
    public static string GetControlContainer(HttpRequest request) {
        // Unvalidated: a watermark may hold markup characters; it is encoded below.
        var values = request.Unvalidated;
        var watermark = values["watermarkText"];
        // Splits allowedTypes on commas, semicolons and spaces and adds a leading dot where one is
        // missing, so "pdf; .docx" gives .pdf and .docx.
        var types = (values["allowedTypes"] ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.StartsWith(".") ? t : "." + t);
        // With no types the accept attribute is left out, so the file picker offers every file.
        var accept = types.Any() ? $" accept=\"{HttpUtility.HtmlAttributeEncode(string.Join(",", types))}\"" : "";
        // Only a fileLimit of exactly "1" drops the multiple attribute; an absent or any other
        // value allows several files.
        var multiple = values["fileLimit"] == "1" ? "" : " multiple";
        // The watermark is HTML-encoded and falls back to a default text when it is empty. The
        // list and message elements are left empty for the control script to fill.
        return $"<div class=\"bzmfu-dropzone\" tabindex=\"0\"><span class=\"bzmfu-watermark\">" +
               $"{HttpUtility.HtmlEncode(string.IsNullOrEmpty(watermark) ? "Drop files here or click to upload" : watermark)}</span>" +
               $"<input type=\"file\" class=\"bzmfu-input\"{multiple}{accept} /></div>" +
               "<ul class=\"bzmfu-list\"></ul><div class=\"bzmfu-message\"></div>";
    }

    /// <summary>
    /// Creates one row per posted file through the protected create method and answers each row's ID, name and size.
    /// </summary>
    public static string SaveFiles(HttpRequest request) {
        var form = request.Form;
        var soName = form["AssociationSO"];
        // The token is unprotected before the files are looked at, so a missing or mismatched
        // token fails the request before any connection is opened.
        var method = UnprotectMethod(form["AssociationMethod"], soName);
        if (request.Files.Count == 0) {
            throw new InvalidOperationException("No file was posted.");
        }

        var server = new SmartObjectClientServer();
        server.CreateConnection();
        // The connection string comes from configuration. The finally block closes the connection
        // even when a later file fails, by which point the create calls for earlier files have
        // already run.
        server.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"]?.ConnectionString);
        try {
            var saved = new List<object>();
            for (var i = 0; i < request.Files.Count; i++) {
                var file = request.Files[i];
                // Path.GetFileName keeps only the last segment, so a posted name such as
                // C:\x\a.pdf is stored as a.pdf.
                var name = Path.GetFileName(file.FileName);
                using var content = new MemoryStream();
                file.InputStream.CopyTo(content);

                // A SmartObject is fetched anew for each file rather than reused across
                // iterations.
                var so = server.GetSmartObject(soName);
                so.MethodToExecute = method;
                // Each target property name comes from the form. Set skips any property whose name
                // was not posted.
                Set(so, form["FileNameProperty"], name);
                Set(so, form["FileSizeProperty"], content.Length.ToString());
                Set(so, form["FileContentProperty"],
                    $"<file><name>{SecurityElement.Escape(name)}</name><content>{Convert.ToBase64String(content.ToArray())}</content></file>");
                Set(so, form["GroupKeyProperty"], form["GroupKey"]);
                server.ExecuteScalar(so);

                var idProperty = form["IdProperty"];
                // Id is null when no IdProperty was posted; otherwise it is read from that
                // property after the create call ran.
                saved.Add(new { Id = string.IsNullOrEmpty(idProperty) ? null : so.Properties[idProperty].Value, Name = name, Size = content.Length });
            }
            return JsonConvert.SerializeObject(saved);
        }
        finally {
            server.Connection.Close();
        }
    }

    /// <summary>
    /// A null or empty property name writes nothing, and a null value is written as an empty
    /// string.
    /// </summary>
    static void Set(SmartObject so, string? property, string? value) {
        if (!string.IsNullOrEmpty(property)) {
            so.Properties[property!].Value = value ?? "";
        }
    }
}
