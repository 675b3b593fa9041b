/*
 * Exposes DocuSign envelope data as SmartObject properties and methods: reading an envelope's form
 * fields as rows or as one string, pulling a single value back out of that string, and fetching a
 * file a recipient attached. Inputs arrive through the attributed properties, and each method
 * reads them from the same instance. Each method builds its own DocuSignAPIHelper and configures
 * it from ServiceConfiguration before making exactly one helper call, so no helper state carries
 * over between calls. Results are written back into properties, and the method returns either this
 * instance or a list of new instances.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Obvabex.Services.DocuSignAPIHelper;

namespace Obvabex.Services.DocuSignAPI.Data
{
    /// <summary>
    /// Registers the class as the "Envelope" service object; each Property-attributed member below
    /// becomes a SmartObject field and each Method-attributed member an operation.
    /// </summary>
    [ServiceObject("Envelope", "Envelope", "Envelope Service Object provide methods to work with DocuSign Envelope")]

    class EnvelopeObject
    {
        #region Properties

        /// <summary>
        /// Holds the service instance settings. Every method indexes it by fixed key names, so it
        /// must be assigned before any method runs.
        /// </summary>
        private ServiceConfiguration _serviceConfig;
        private string envelopeID = "";
        private string envelope_status = "";
        private string name = "";
        private string _value = "";
        private string recipient_id = "";
        private string file_name = "";
        private string attachment_file_label = "";
        /// <summary>
        /// Unlike the other backing fields, this one has no initializer and stays null until
        /// GetAttachedFile assigns it.
        /// </summary>
        private string attached_file;
        private string input_string = "";
        private string template_id = "";
        private string template_name = "";

        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        [Property("InputString", SoType.Memo, "InputString", "InputString")]
        public string InputString
        {
            get { return input_string; }
            set { input_string = value; }
        }


        [Property("AttachedFileLabel", SoType.Memo, "AttachedFileLabel", "AttachedFileLabel")]
        public string AttachedFileLabel
        {
            get { return attachment_file_label; }
            set { attachment_file_label = value; }
        }

        [Property("EnvelopeID", SoType.Memo, "EnvelopeID", "EnvelopeID")]
        public string EnvelopeID
        {
            get { return envelopeID; }
            set { envelopeID = value; }
        }

        [Property("Name", SoType.Memo, "Name", "Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Declared as a SmartObject File type but stored as a plain string; whatever format the
        /// helper returns is passed through unchanged.
        /// </summary>
        [Property("AttachedFile", SoType.File, "AttachedFile", "AttachedFile")]
        public string AttachedFile
        {
            get { return attached_file; }
            set { attached_file = value; }
        }

        [Property("Value", SoType.Memo, "Value", "Value")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [Property("EnvelopeStatus", SoType.Memo, "EnvelopeStatus", "EnvelopeStatus")]
        public string EnvelopeStatus
        {
            get { return envelope_status; }
            set { envelope_status = value; }
        }

        [Property("RecipientID", SoType.Memo, "RecipientID", "RecipientID")]
        public string RecipientID
        {
            get { return recipient_id; }
            set { recipient_id = value; }
        }

        [Property("FileName", SoType.Memo, "FileName", "FileName")]
        public string FileName
        {
            get { return file_name; }
            set { file_name = value; }
        }

        [Property("TemplateID", SoType.Memo, "TemplateID", "TemplateID")]
        public string TemplateID
        {
            get { return template_id; }
            set { template_id = value; }
        }

        [Property("TemplateName", SoType.Memo, "TemplateName", "TemplateName")]
        public string TemplateName
        {
            get { return template_name; }
            set { template_name = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The three string arrays name the required, input and returned properties. Only
        /// EnvelopeID is read, and each returned row carries just Name and Value.
        /// </summary>
        [Method("GetEnvelopeFormData", MethodType.List, "Get Envelope Form Data", "Get Envelope Form Data", new string[] { "EnvelopeID" }, new string[] { "EnvelopeID" }, new string[] { "Name", "Value" })]
        public List<EnvelopeObject> GetEnvelopeFormData()
        {
            var list = new List<EnvelopeObject>();

            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            // The seven setting keys and the parent name are read in this fixed order in every
            // method of this class; renaming a key here means changing it in every copy of this
            // call.
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // The helper returns field names mapped to values. The dictionary keys become row
            // names, so each field name appears at most once in the result.
            Dictionary<string, string> items = helper.GetEnvelopeFormData(EnvelopeID);            

            // An empty dictionary yields an empty list, and a null one would make foreach throw.
            // Rows come out in the dictionary's enumeration order.
            foreach (KeyValuePair<string, string> item in items)
            {
                // The new row objects get no ServiceConfiguration and keep empty defaults for
                // EnvelopeID and the other fields; only Name and Value are filled.
                EnvelopeObject info = new EnvelopeObject()
                {
                    Name = item.Key,
                    Value = item.Value
                };

                list.Add(info);
            }

            return list;
        }


        /// <summary>
        /// Registered as a List method but returns a single object: the same instance, with Value
        /// replaced by the combined form data string.
        /// </summary>
        [Method("GetEnvelopeFormDataOneString", MethodType.List, "Get Envelope Form Data One String", "Get Envelope Form Data One String", 
            new string[] { "EnvelopeID" }, 
            new string[] { "EnvelopeID" }, 
            new string[] { "Value" })]
        public EnvelopeObject GetEnvelopeFormDataOneString()
        {           
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // The string placed in Value is the one ExtractValueFromInputString expects as its
            // InputString, so the two methods are meant to be chained.
            Value = helper.GetEnvelopeFormDataOneString(EnvelopeID);            

            return this;
        }

        [Method("ExtractValueFromInputString", MethodType.Read, "Extract Value From Input String", "Extract Value From the string returned by GetEnvelopeFormDataOneString",
            new string[] { "InputString", "Name" },
            new string[] { "InputString", "Name" },
            new string[] { "Value" })]

        public EnvelopeObject ExtractValueFromInputString()
        {
            // The helper is configured here as in the other methods, even though its inputs are
            // only InputString and Name, not an envelope.
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Name selects which entry to pull out of InputString. The previous Value is
            // overwritten whatever the helper returns.
            Value = helper.ExtractValueFromInputString(InputString, Name);

            return this;
        }

        /// <summary>
        /// All three inputs are required: the envelope, the recipient within it, and the label that
        /// identifies the attachment.
        /// </summary>
        [Method("GetAttachedFile", MethodType.Read, "Get Attached File", "Get Attached File",
            new string[] { "EnvelopeID", "RecipientID", "AttachedFileLabel" },
            new string[] { "EnvelopeID", "RecipientID", "AttachedFileLabel" },
            new string[] { "AttachedFile" })]

        public EnvelopeObject GetAttachedFile()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // The helper's result replaces the null initial value, so a caller can read it
            // straight from the returned instance.
            AttachedFile = helper.GetAttachedFile(EnvelopeID, RecipientID, AttachedFileLabel);

            return this;
        }


        #endregion
    }


}
