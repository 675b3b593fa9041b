/*
 * Exposes DocuSign template operations as a SmartObject service object, following the same pattern
 * as the recipient object. Each method builds a new helper, configures it from
 * ServiceConfiguration, runs one helper call on the current property values and returns this
 * instance with the outcome written back. ApplyToDocument and DeleteTemplate report through
 * Status, while CopyTemplateWithNewDocument and Create replace TemplateID with the identifier the
 * helper returns. DeleteTemplate is the only method that reads an extra setting, the recycle bin
 * folder ID.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Obvabex.Services.DocuSignAPIHelper;

namespace Obvabex.Services.DocuSignAPI.Data
{
    [ServiceObject("Template", "Template", "Template Service Object provide methods to work with DocuSign Templates")]
    class TemplateObject
    {
        string envelopeID = "";
        string templateID = "";
        string documentID = "";
        string document = "";
        string status = "";
        string json = "";
        /// <summary>
        /// Must be assigned before any method runs, since each one reads its connection keys
        /// through the indexer.
        /// </summary>
        private ServiceConfiguration _serviceConfig;

        public ServiceConfiguration ServiceConfiguration
        {
            get { return this._serviceConfig; }
            set { this._serviceConfig = value; }
        }

        /// <summary>
        /// Declared as SoType.Memo, like Json, while the ID properties are Text;
        /// CopyTemplateWithNewDocument hands its content to the helper unchanged.
        /// </summary>
        [Property("Document", SoType.Memo, "Document", "Document")]
        public string Document
        {get { return document; }set {document = value; }}
                

        [Property("EnvelopeID", SoType.Text, "EnvelopeID", "EnvelopeID")]
        public string EnvelopeID
        { get { return envelopeID; } set { envelopeID = value; } }

        [Property("TemplateID", SoType.Text, "TemplateID", "TemplateID")]
        public string TemplateID
        { get { return templateID; } set { templateID = value; } }

        [Property("DocumentID", SoType.Text, "DocumentID", "DocumentID")]
        public string DocumentID
        { get { return documentID; } set { documentID = value; } }

        /// <summary>
        /// Written by ApplyToDocument and DeleteTemplate from the helper's return value.
        /// </summary>
        [Property("Status", SoType.Text, "Status", "Status")]
        public string Status
        { get { return status; } set { status = value; } }

        [Property("Json", SoType.Memo, "Json", "Json")]
        public string Json
        { get { return json; } set { json = value; } }

        public TemplateObject()
        {
        }

        /// <summary>
        /// All three IDs are required and forwarded in the order envelope, template, document; only
        /// Status is returned.
        /// </summary>
        [Method("ApplyToDocument", MethodType.Create, "Apply To Document", "Apply Templeta to Document", new string[] { "EnvelopeID", "TemplateID", "DocumentID" }, new string[] { "EnvelopeID", "TemplateID", "DocumentID" }, new string[] { "Status" })]
        public TemplateObject ApplyToDocument()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            // The same eight settings are passed by position in every method: host, port, base
            // URL, integration key, user ID, authentication URI, RSA key path and the
            // configuration parent's name.
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);
            this.Status = helper.TemplateApplyToDocument(this.EnvelopeID, this.TemplateID, this.DocumentID);
            return this;
        }


        /// <summary>
        /// Declared with the Update method type, not a delete type; only TemplateID is needed.
        /// </summary>
        [Method("DeleteTemplate", MethodType.Update, "Delete Template", "Delete Template", new string[] { "TemplateID" }, new string[] { "TemplateID" }, new string[] { "Status" })]
        public TemplateObject DeleteTemplate()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);
            // Besides the template ID, the helper receives the "RecycleBin Folder ID" setting, so
            // this call also depends on that key in the service configuration.
            this.Status = helper.DeleteTemplate(this.TemplateID, this.ServiceConfiguration["RecycleBin Folder ID"].ToString());
            return this;
        }

        /// <summary>
        /// TemplateID is both input and output: the value supplied names the template to copy, and
        /// on return it holds whatever the helper gives back, so the original ID is no longer on
        /// the object.
        /// </summary>
        [Method("CopyTemplateWithNewDocument", MethodType.Create, "Copy Template With New Document", "CopyTemplateWithNewDocument", new string[] { "TemplateID","Document" }, new string[] {"TemplateID","Document" }, new string[] {"TemplateID"})]
        public TemplateObject CopyTemplateWithNewDocument()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);

            this.TemplateID = helper.CopyTemplateWithNewDocument(this.TemplateID, this.Document);
            
            return this;
        }

        /// <summary>
        /// Takes only Json and returns only TemplateID; the JSON is not checked here before the
        /// helper receives it.
        /// </summary>
        [Method("Create", MethodType.Create, "Create", "Create new template from the input JSON", new string[] { "Json" }, new string[] { "Json" }, new string[] { "TemplateID" })]
        public TemplateObject Create()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),
                    this.ServiceConfiguration["K2 Host Port"].ToString(), this.ServiceConfiguration["Base Url"].ToString(),
                    this.ServiceConfiguration["Integration Key"].ToString(), this.ServiceConfiguration["User ID"].ToString(),
                    this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                    this.ServiceConfiguration["RSA Private Key File Path"].ToString(), this.ServiceConfiguration.Parent.Name);
            // TemplateID starts as "" on a new object and is overwritten with the helper's return
            // value.
            this.TemplateID = helper.Create(this.Json);
            return this;
        }
    }
}
