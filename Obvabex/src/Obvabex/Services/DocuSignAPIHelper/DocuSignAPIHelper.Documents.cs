/*
 * Merges or checks PDFs stored as K2 file values in one SmartObject column. MergeDocuments and
 * TestDocuments both select rows through SelectDocumentRows, which opens its own connection and
 * runs the first list method with the JSON filter pairs and an optional group key set as inputs.
 * Each row's value then goes through OpenMergeDocument, which throws a short reason when the value
 * cannot be used. MergeDocuments stops at the first bad row, while TestDocuments records every
 * row's outcome and counts the good ones. RowLabel gives both methods the same 1-based row naming.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SourceCode.SmartObjects.Client;

namespace Obvabex.Services.DocuSignAPIHelper
{
    public partial class DocuSignAPIHelper
    {
        #region Documents

        /// <summary>
        /// Merges the PDFs held in returnColumn of the chosen SmartObject rows, in row order, into one
        /// PDF returned as a K2 file value named returnDocumentName.
        /// </summary>
        public string MergeDocuments(string hostServerConnectionString, string smartObjectName, string returnColumn, string returnDocumentName,
                                     string jsonFilters, string groupKeyName, string groupKeyValue)
        {
            // Checked before the list call, so a missing name fails without contacting the server.
            if (string.IsNullOrWhiteSpace(returnDocumentName))
            {
                throw new Exception("ReturnDocumentName is required.");
            }
            List<SmartObject> rows = this.SelectDocumentRows(hostServerConnectionString, smartObjectName, returnColumn, jsonFilters, groupKeyName, groupKeyValue);
            if (rows.Count == 0)
            {
                throw new Exception("No rows of SmartObject '" + smartObjectName + "' match the filters; there is nothing to merge.");
            }
            // Pages are appended in the order the list method returned the rows; for example, rows
            // with 2 and 3 pages give a 5-page result.
            using (PdfDocument merged = new PdfDocument())
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    string name = "";
                    try
                    {
                        // OpenMergeDocument fills name before it can throw for an empty or
                        // unreadable file, so the error can name the file whenever the file value
                        // itself could be read.
                        using (PdfDocument pdf = OpenMergeDocument(rows[i].Properties[returnColumn].Value, out name))
                        {
                            foreach (PdfPage page in pdf.Pages)
                            {
                                merged.AddPage(page);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Combines the row label, the reason and a pointer to TestDocuments. The
                        // first failing row aborts the whole merge, and later rows are not
                        // examined.
                        throw new Exception(RowLabel(i, name) + ": " + ex.Message + " Run TestDocuments to see every row.", ex);
                    }
                }
                using (MemoryStream output = new MemoryStream())
                {
                    // false keeps the output stream open after saving.
                    merged.Save(output, false);
                    // The trimmed name and the merged bytes become a K2 file value through
                    // FileValue in the main part of this class.
                    return FileValue(returnDocumentName.Trim(), output.ToArray());
                }
            }
        }

        /// <summary>
        /// Tells, per chosen row, whether its document in returnColumn can be merged (and why not), and the count.
        /// </summary>
        public string TestDocuments(string hostServerConnectionString, string smartObjectName, string returnColumn,
                                    string jsonFilters, string groupKeyName, string groupKeyValue)
        {
            // Unlike MergeDocuments, zero rows is not an error here; the summary then reads "0 of
            // 0 document(s) can be merged."
            List<SmartObject> rows = this.SelectDocumentRows(hostServerConnectionString, smartObjectName, returnColumn, jsonFilters, groupKeyName, groupKeyValue);
            StringBuilder result = new StringBuilder();
            int mergeable = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                string name = "";
                try
                {
                    using (PdfDocument pdf = OpenMergeDocument(rows[i].Properties[returnColumn].Value, out name))
                    {
                        result.AppendLine(RowLabel(i, name) + ": can be merged (" + pdf.PageCount + " page(s)).");
                        mergeable++;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are caught per row, so one bad document does not hide the state of
                    // the rows after it.
                    result.AppendLine(RowLabel(i, name) + ": cannot be merged: " + ex.Message);
                }
            }
            // For example, three rows of which one holds no document end in "2 of 3 document(s)
            // can be merged."
            result.Append(mergeable + " of " + rows.Count + " document(s) can be merged.");
            return result.ToString();
        }

        /// <summary>
        /// The rows of the SmartObject's list method whose properties equal the JSON filter pairs and the group key.
        /// </summary>
        private List<SmartObject> SelectDocumentRows(string connectionString, string smartObjectName, string returnColumn,
                                                     string jsonFilters, string groupKeyName, string groupKeyValue)
        {
            // Filter values are kept as strings. Later keys replace earlier ones of the same name.
            Dictionary<string, string> filters = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(jsonFilters))
            {
                JObject pairs;
                try
                {
                    pairs = JObject.Parse(jsonFilters);
                }
                catch (Exception)
                {
                    throw new Exception("JSONFilters must be a JSON object of property names and values, e.g. {\"Name\":\"a.pdf\"}.");
                }
                foreach (JProperty pair in pairs.Properties())
                {
                    // Objects and arrays are refused because a property input takes a single
                    // value.
                    JValue value = pair.Value as JValue;
                    if (value == null)
                    {
                        throw new Exception("JSONFilters: the value of '" + pair.Name + "' must be a single value.");
                    }
                    // Values are converted with the invariant culture, so a JSON number 1.5
                    // becomes "1.5" and true becomes "True".
                    filters[pair.Name] = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                }
            }
            // The group key is added after the JSON pairs, so it overrides a JSON filter of the
            // same name.
            if (!string.IsNullOrEmpty(groupKeyName))
            {
                if (string.IsNullOrEmpty(groupKeyValue))
                {
                    throw new Exception("GroupKeyValue is required when GroupKeyName is given.");
                }
                filters[groupKeyName] = groupKeyValue;
            }

            SmartObjectClientServer server = new SmartObjectClientServer();
            server.CreateConnection();
            server.Connection.Open(connectionString);
            try
            {
                SmartObject smartObject = server.GetSmartObject(smartObjectName);
                List<string> names = smartObject.Properties.Select(p => p.Name).ToList();
                // Every filter name and returnColumn must exist on the SmartObject. The first
                // absent one is reported before any value is set, and names are matched
                // case-sensitively.
                string missing = filters.Keys.Concat(new[] { returnColumn }).FirstOrDefault(n => !names.Contains(n));
                if (missing != null)
                {
                    throw new Exception("SmartObject '" + smartObjectName + "' has no property '" + missing + "'.");
                }
                foreach (KeyValuePair<string, string> filter in filters)
                {
                    smartObject.Properties[filter.Key].Value = filter.Value;
                }
                if (smartObject.ListMethods.Count == 0)
                {
                    throw new Exception("SmartObject '" + smartObjectName + "' has no list method.");
                }
                // Only the first list method is used, whatever others the SmartObject has; the
                // filter values set above are its inputs.
                smartObject.MethodToExecute = smartObject.ListMethods[0].Name;
                return server.ExecuteList(smartObject).SmartObjectsList;
            }
            finally
            {
                // The connection is closed here, before callers read property values from the
                // returned rows.
                server.Connection.Close();
            }
        }

        /// <summary>
        /// Opens the PDF of a K2 file value for import; throws with the reason it cannot be merged.
        /// </summary>
        private static PdfDocument OpenMergeDocument(string fileValue, out string name)
        {
            // name starts empty so callers can use it even when the method throws before the value
            // is read.
            name = "";
            if (string.IsNullOrWhiteSpace(fileValue))
            {
                throw new Exception("the row holds no document.");
            }
            byte[] content = ReadFileValue(fileValue, "the value", out name);
            if (content.Length == 0)
            {
                throw new Exception("the file is empty.");
            }
            PdfDocument pdf;
            try
            {
                // Import mode is what lets PdfDocument.AddPage take these pages into another
                // document.
                pdf = PdfReader.Open(new MemoryStream(content), PdfDocumentOpenMode.Import);
            }
            catch (Exception ex)
            {
                throw new Exception("the file is not a readable PDF (" + ex.Message.TrimEnd('.') + ").");
            }
            // A PDF with no pages is disposed here because the caller's using block never receives
            // it.
            if (pdf.PageCount == 0)
            {
                pdf.Dispose();
                throw new Exception("the PDF has no pages.");
            }
            return pdf;
        }

        private static string RowLabel(int index, string name)
        {
            // Row numbers are 1-based: index 0 with name a.pdf gives "Row 1 (a.pdf)", and with no
            // name just "Row 1".
            return "Row " + (index + 1) + (name.Length > 0 ? " (" + name + ")" : "");
        }

        #endregion
    }
}
