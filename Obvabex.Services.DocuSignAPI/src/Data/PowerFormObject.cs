/*
 * Exposes DocuSign PowerForm operations as SmartObject methods: creating a PowerForm from a
 * template, deleting it, mapping between PowerForm IDs and envelope IDs, and returning raw JSON
 * listings of envelopes and PowerForms. Each method reads its inputs from this instance's
 * properties. It then creates a fresh DocuSignAPIHelper, configures it from ServiceConfiguration
 * with the same seven keys plus the parent name, and makes one helper call. The outputs are
 * written back into properties, and the instance itself is returned, so one object carries both
 * the inputs and the results of a call.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

using System.Transactions;

using Obvabex.Services.DocuSignAPIHelper;

namespace Obvabex.Services.DocuSignAPI.Data
{
    /// <summary>
    /// Registers the class as the "PowerForm" service object, so its attributed properties and
    /// methods become SmartObject fields and operations.
    /// </summary>
    [ServiceObject("PowerForm", "PowerForm", "PowerForm Service Object provide methods to work with DocuSign PowerForms")]
    class PowerFormObject
    {
        #region Properties

        private ServiceConfiguration _serviceConfig;
        /// <summary>
        /// Must be set before any method is called, because every method reads seven named settings
        /// and Parent.Name from it.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration
        {           
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        /// <summary>
        /// Holds the outcome text from CreatePowerForm or DeletePowerForm; the remaining backing
        /// fields are declared after the properties, which C# allows.
        /// </summary>
        private string status = "";

        [Property("JSONResult", SoType.Memo, "JSONResult", "JSONResult")]
        public string JSONResult
        {
            get { return jsonResult; }
            set { jsonResult = value; }
        }

        [Property("EnvelopeID", SoType.Memo, "EnvelopeID", "EnvelopeID")]
        public string EnvelopeID
        {
            get { return envelopeID; }
            set { envelopeID = value; }
        }


        [Property("TemplateID", SoType.Memo, "TemplateID", "TemplateID")]
        public string TemplateID
        {
            get { return templateID; }
            set { templateID = value; }
        }

        [Property("PowerFormName", SoType.Memo, "PowerFormName", "PowerFormName")]
        public string PowerFormName
        {
            get { return powerFormName; }
            set { powerFormName = value; }
        }

        

        [Property("PowerFormURL", SoType.Memo, "PowerFormURL", "PowerFormURL")]
        public string PowerFormURL
        {
            get { return powerFormURL; }
            set { powerFormURL = value; }
        }



        [Property("PowerFormID", SoType.Memo, "PowerFormID", "PowerFormID")]
        public string PowerFormID
        {
            get { return powerFormID; }
            set { powerFormID = value; }
        }

        [Property("Status", SoType.Memo, "Status", "Status")]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }


        

        /// <summary>
        /// All backing fields start as empty strings, so an output a method did not fill reads as
        /// "" rather than null.
        /// </summary>
        private string powerFormURL = "";
        private string jsonResult = "";
        private string powerFormID = "";
        private string templateID = "";
        private string envelopeID = "";

        private string powerFormName = "";

        #endregion

        #region Methods

      

        /// <summary>
        /// Registered as Read, but it creates a PowerForm. PowerFormName and TemplateID are
        /// required, and Status, PowerFormURL and PowerFormID are returned.
        /// </summary>
        [Method("Create", MethodType.Read, "Create", "Create", 
            new string[] { "PowerFormName", "TemplateID" }, 
            new string[] { "PowerFormName", "TemplateID" }, 
            new string[] { "Status", "PowerFormURL", "PowerFormID" })]
        public PowerFormObject Create()
        {
            // These locals receive the helper's outputs by ref. The local powerFormID hides the
            // field of the same name, so the field changes only through the PowerFormID property
            // below.
            string url = "";
            string powerFormID = "";

            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // The helper returns the status and fills url and powerFormID through their ref
            // parameters. For example, if it writes a URL and an ID, both locals change from "" to
            // those values before being copied out.
            Status = helper.CreatePowerForm(PowerFormName, TemplateID, ref url, ref powerFormID);
            // If the helper leaves a ref argument untouched, the matching property is reset to ""
            // here, replacing any value the caller had set.
            PowerFormURL = url;
            PowerFormID = powerFormID;

            return this;
        }

        /// <summary>
        /// Maps a PowerForm to an envelope. PowerFormID is the only input, and the helper's answer
        /// overwrites EnvelopeID.
        /// </summary>
        [Method("GetEnvelopeID", MethodType.Read, "GetEnvelopeID", "GetEnvelopeID",
            new string[] { "PowerFormID" },
            new string[] { "PowerFormID" },
            new string[] { "EnvelopeID" })]
        public PowerFormObject GetEnvelopeID()
        {          

            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            EnvelopeID = helper.GetEnvelopeIDByPowerFormID(PowerFormID);

            return this;
        }

        /// <summary>
        /// Registered as Read, though it asks the helper to delete the PowerForm named by
        /// PowerFormID; the outcome is reported only through Status.
        /// </summary>
        [Method("Delete", MethodType.Read, "Delete", "Delete",
            new string[] { "PowerFormID" },
            new string[] { "PowerFormID" },
            new string[] { "Status" })]
        public PowerFormObject Delete()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Status holds whatever text the helper returns, and callers must inspect it to learn
            // whether the delete succeeded.
            Status = helper.DeletePowerForm(PowerFormID);
           
            return this;
        }

        /// <summary>
        /// Needs no inputs. The helper's JSON text is stored unparsed in JSONResult, leaving any
        /// parsing to the caller.
        /// </summary>
        [Method("GetJSONEnvelopes", MethodType.Read, "Get JSON Envelopes", "Get JSON Envelopes", new string[] { }, new string[] {  }, new string[] { "JSONResult" })]
        public PowerFormObject GetJSONEnvelopes()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            JSONResult = helper.PowerFormGetJSONEnvelopes();

            return this;
        }

        /// <summary>
        /// Works like GetJSONEnvelopes but lists PowerForms, and also writes to JSONResult, so a
        /// later call of either method overwrites the earlier result.
        /// </summary>
        [Method("GetJSONPowerForms", MethodType.Read, "Get JSON PowerForms", "Get JSON PowerForms", new string[] { }, new string[] { }, new string[] { "JSONResult" })]
        public PowerFormObject GetJSONPowerForms()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            JSONResult = helper.PowerFormGetJSONPowerForms();

            return this;
        }

        /// <summary>
        /// The reverse of GetEnvelopeID: EnvelopeID is the input, and PowerFormID receives the
        /// helper's result.
        /// </summary>
        [Method("GetPowerFormIDByEnvelopeID", MethodType.Read, "Get PowerFormID By EnvelopeID", "Get PowerFormID By EnvelopeID", new string[] { "EnvelopeID" }, new string[] { "EnvelopeID" }, new string[] { "PowerFormID" })]
        public PowerFormObject GetPowerFormIDByEnvelopeID()
        {
            DocuSignAPIHelper.DocuSignAPIHelper helper = new DocuSignAPIHelper.DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(), ServiceConfiguration["K2 Host Port"].ToString(),
                ServiceConfiguration["Base Url"].ToString(), ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(), ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            PowerFormID = helper.GetPowerFormIDByEnvelopeID(EnvelopeID);
           

            return this;
        }

        #endregion
    }

}
