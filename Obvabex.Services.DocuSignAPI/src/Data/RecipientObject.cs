/*
 * Exposes DocuSign recipient tab operations as a SmartObject service object whose properties act
 * as both method inputs and outputs. Each method builds a fresh helper and hands it the connection
 * settings read from ServiceConfiguration. It then calls one helper operation with the current
 * EnvelopeID and RecipientID and writes the outcome back into properties before returning.
 * ServiceConfiguration therefore has to be assigned before any method runs, and no helper or state
 * is kept between calls. Reads return either a list of new rows or this same instance with JSON
 * filled in; updates report through Status and Result.
 */
using System;
using System.Collections.Generic;
using Obvabex.Services.DocuSignAPIHelper;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace Obvabex.Services.DocuSignAPI.Data
{
    [ServiceObject("Recipient", "Recipient", "Recipient Service Object provide methods to work with DocuSign Recipient")]
    class RecipientObject
    {
        string envelopeID = "";
        string envelope_status = "";
        string name = "";
        string _value = "";
        string recipient_id = "";
        string file_name = "";
        string tabID = "";
        string tabLabel = "";
        string jSONTabs = "";
        string stringOfTabNames = "";
        string status = "";
        string result = "";
        /// <summary>
        /// Holds the connection settings; every method reads its keys through the indexer, so it
        /// must be set before a call.
        /// </summary>
        private ServiceConfiguration _serviceConfig;
        private string attached_file;

        public ServiceConfiguration ServiceConfiguration
        {
            get { return this._serviceConfig; }
            set { this._serviceConfig = value; }
        }


        /// <summary>
        /// Passed to DeleteRecipientTabs unchanged; any splitting of the names is left to the
        /// helper.
        /// </summary>
        [Property("StringOfTabNames", SoType.Text, "String Of TabNames", "Comma separated string of tab names")]
        public string StringOfTabNames
        {get { return stringOfTabNames; }set { stringOfTabNames = value; }}
                

        /// <summary>
        /// Set from the helper's return value by UpdateRecipientTabsJSON, DeleteRecipientTabs and
        /// DeleteSingleTab.
        /// </summary>
        [Property("Status", SoType.Text, "Status", "Status")]
        public string Status
        { get { return status; } set { status = value; } }

        [Property("JSONTabs", SoType.Text, "JSONTabs", "JSONTabs")]
        public string JSONTabs
        { get { return jSONTabs; } set { jSONTabs = value; } }

        [Property("TabID", SoType.Text, "TabID", "TabID")]
        public string TabID
        { get { return tabID; } set { tabID = value; } }

        [Property("TabLabel", SoType.Text, "TabLabel", "TabLabel")]
        public string TabLabel
        { get { return tabLabel; } set { tabLabel= value; } }

        [Property("RecipientID", SoType.Text, "RecipientID", "RecipientID")]
        public string RecipientID
        { get { return recipient_id; } set { recipient_id = value; } }


        [Property("EnvelopeID", SoType.Text, "EnvelopeID", "EnvelopeID")]
        public string EnvelopeID
        { get { return envelopeID; } set { envelopeID = value; } }

        /// <summary>
        /// Filled only by UpdateRecipientTabsJSON, from the string the helper writes through its
        /// ref argument.
        /// </summary>
        [Property("Result", SoType.Text, "Result", "Result")]
        public string Result
        { get { return result; } set { result = value; } }

        public RecipientObject()
        {
        }


        /// <summary>
        /// In the Method attributes the three arrays list the required properties, the input
        /// properties and the returned properties, so this read needs EnvelopeID and RecipientID
        /// and returns only TabLabel and TabID per row.
        /// </summary>
        [Method("GetRecipientTabs", MethodType.Read, "GetRecipientTabs", "GetRecipientTabs", new string[] { "EnvelopeID", "RecipientID" }, new string[] {"EnvelopeID", "RecipientID" }, new string[] { "TabLabel", "TabID" })]
        public List<RecipientObject> GetRecipientTabs()
        {
            // This local list hides the result field; the field is not touched here.
            List<RecipientObject> result = new List<RecipientObject>();
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            // Settings are passed by position: host name, port, base URL, integration key, user
            // ID, authentication service URI, RSA key path, then the name of the configuration's
            // parent.
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);

            // The keys of the returned dictionary become tab IDs and its values become tab labels.
            Dictionary<string, string> helper_result = helper.GetRecipientTabs(this.EnvelopeID, this.RecipientID);

            // One row per dictionary entry: two entries {"a1":"Sign","b2":"Date"} give two rows
            // with TabID "a1" and "b2", and an empty dictionary yields an empty list. Rows are new
            // objects, so their EnvelopeID and RecipientID stay "" rather than echoing the inputs.
            foreach (KeyValuePair<string, string> entry in helper_result)
            {
                RecipientObject tab = new RecipientObject();
                tab.TabID = entry.Key;
                tab.TabLabel = entry.Value;
                result.Add(tab);
            }
            return result;
        }

        /// <summary>
        /// Returns this instance, so the caller gets its own EnvelopeID and RecipientID back
        /// alongside the JSONTabs text from the helper.
        /// </summary>
        [Method("GetRecipientTabsJSON", MethodType.Read, "GetRecipientTabsJSON", "GetRecipientTabsJSON", new string[] { "EnvelopeID", "RecipientID" }, new string[] { "EnvelopeID", "RecipientID" }, new string[] { "JSONTabs" })]
        public RecipientObject GetRecipientTabsJSON()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);

            this.JSONTabs = helper.GetRecipientTabsJSON(this.EnvelopeID, this.RecipientID);
            return this;
        }

        /// <summary>
        /// The JSON in JSONTabs goes to the helper as is; Status takes the helper's return value
        /// and Result takes the text it reports through the ref argument.
        /// </summary>
        [Method("UpdateRecipientTabsJSON", MethodType.Update, "UpdateRecipientTabsJSON", "UpdateRecipientTabsJSON", new string[] { "EnvelopeID", "RecipientID", "JSONTabs" }, new string[] { "EnvelopeID", "RecipientID", "JSONTabs" }, new string[] { "Status", "Result" })]
        public RecipientObject UpdateRecipientTabsJSON()
        {
            // Starts empty, so Result is "" if the helper leaves the ref argument unchanged.
            string result="";
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);

            this.Status = helper.UpdateRecipientTabsJSON(this.EnvelopeID, this.RecipientID, this.JSONTabs, ref result);
            this.Result = result;
            return this;
        }

        /// <summary>
        /// Identifies tabs by name rather than by TabID; the Status property carries the helper's
        /// return value.
        /// </summary>
        [Method("DeleteRecipientTabs", MethodType.Update, "Delete Recipient Tabs", "Remove tabs transffered as a comma(semicolon) separated string of tab names", new string[] { "EnvelopeID", "RecipientID", "StringOfTabNames" }, new string[] { "EnvelopeID", "RecipientID", "StringOfTabNames" }, new string[] { "Status" })]
        public RecipientObject DeleteRecipientTabs()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);

            this.Status = helper.DeleteRecipientTabs(this.EnvelopeID, this.RecipientID, this.StringOfTabNames);
            return this;
        }

        /// <summary>
        /// Identifies the tab by its TabLabel; TabID is neither required nor read.
        /// </summary>
        [Method("DeleteSingleTab", MethodType.Update, "DeleteSingleTab", "DeleteSingleTab", new string[] { "EnvelopeID", "RecipientID", "TabLabel" }, new string[] { "EnvelopeID", "RecipientID", "TabLabel" }, new string[] { "Status" })]
        public RecipientObject DeleteSingleTab()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);

            this.Status = helper.DeleteSingleTab(this.EnvelopeID, this.RecipientID, this.TabLabel);
            return this;
        }
    }
}
