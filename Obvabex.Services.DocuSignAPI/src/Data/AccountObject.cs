namespace Obvabex.Services.DocuSignAPI.Data
{
    using System;
    using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System.IO;
    using System.Collections.Generic;
    using Obvabex.Services.DocuSignAPIHelper;

    #region Service Instance

    /// <summary>
    /// Account-level service object: reads API call limits and runs the sample envelope round trips
    /// used for sign-off.
    /// </summary>
    [ServiceObject("Account", "Account", "Account Service Object provide methods to work with DocuSign Account")]
    class AccountObject
    {
        #region Service Instance members

        ///<summary>
        /// Service configuration object
        ///</summary>
        ServiceConfiguration _serviceConfig;
        private string limit = "";
        private string remaining = "";
        private string reset_time = "";
        private string apiReference = "";
        private string httpRequestMethod = "";
        private string httpRequestURL = "";
        private string status = "";
        private string statusCode = "";
        private string statusDescription = "";
        private string envelopeID = "";
        private int apiCallID = 0;

        #endregion

        #region Service Instance properties

        ///<summary>
        /// Service configuration object
        ///</summary>
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        #endregion

            #region Service Instance constructor

        ///<summary>
        /// Service instance constructor
        ///</summary>
        public AccountObject()
        {
        }
        #endregion

        #region Service Methods

        ///<summary>
        ///Method for getting limits of API calls
        ///</summary>
        ///<returns>limit of API calls, remained API Calls and date of reset</returns>
        [Method("GetApiCallsLimit", MethodType.Read, "Get Api Calls Limit", "Get Api Calls Limit", new string[] { }, new string[] { }, new string[] { "Limit", "Remaining", "ResetTime" })]
        public AccountObject GetApiCallsLimit()
        {
            string limit;
            string remaining;
            string reset;
            DocuSignAPIHelper helper = new DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(),
                ServiceConfiguration["K2 Host Port"].ToString(), ServiceConfiguration["Base Url"].ToString(),
                ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Limit, remaining and reset values come back as strings even though Limit and
            // Remaining are declared as numbers.
            helper.GetCallsLimit(out limit,out remaining,out reset);
            Limit = limit;
            Remaining = remaining;
            ResetTime = reset;
            return this;
        }

        ///<summary>
        ///Method for testing minimalistic calls of API so that they can be used for Go-Live
        ///</summary>
        ///https://www.docusign.com/developers/docklog-reporting
        ///To make a docklog report without going through Service Broker email to
        ///apisupport@docusign.com with the following:
        ///  api_call_id: Unique identifying number for this API call. For use with the Developer Center and future versions of Docklog
        ///  api_reference: The name of the API function call. e.g. Envelope::create
        ///  http_request_uri : https://na3.docusign.net/restapi/v2/accounts/3/envelopes/33949
        ///  http_method(GET, POST, PUT, PATCH, DELETE)
        ///  http_status_code(200, 400, 402, etc)
        ///  status_code: The status code from the Status element of the result for this API call. i.e. The first item in the body of the API response.
        ///  status_description: The description element from the Status element of the result for this API call.
        ///  datetime_requested: The date time in GMT that this API call was requested. i.e. datetime that the request was created to be sent to the DocuSign API server.
        ///<returns>report</returns>
        [Method("MakeAPICallsForGoLive", MethodType.List, "Make API Calls For Go-Live", "Make API Calls For Go-Live", new string[] { }, new string[] { }, new string[] { "APICallID", "APIReference", "HTTPRequestMethod", "HTTPRequestURL", "Status", "StatusCode", "StatusDescription", "EnvelopeID"})]
        public AccountObject[] MakeAPICallsForGoLive()
        {
            DocuSignAPIHelper helper = new DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(),
                ServiceConfiguration["K2 Host Port"].ToString(), ServiceConfiguration["Base Url"].ToString(),
                ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            List<AccountObject> accountObjects = new List<AccountObject>();

            // i takes 2, 4, ... 20, so ten envelopes are made; each pass yields IDs i-1 and i,
            // giving 1 to 20 and 20 rows in total.
            for (var i = 2; i < 22; i=i+2)
            {
                AccountObject accountObject = new AccountObject();
                accountObject.APICallID = i - 1;
                accountObject.APIReference = "Envelope:create";
                accountObject.HTTPRequestMethod = "POST";
                accountObject.HTTPRequestURL = "/restapi/v2.1/accounts/{accountId}/envelopes";
                // Results are written straight into the new object's fields through out
                // parameters, skipping the property setters.
                helper.CreateSampleEnvelope("Sample envelope #" + i/2 + " from Obvabex DocuSignAPI service broker",out accountObject.status, out accountObject.statusCode, out accountObject.statusDescription, out accountObject.envelopeID);
                accountObjects.Add(accountObject);
               
                AccountObject accountObjectVoid = new AccountObject();
                accountObjectVoid.APICallID = i;
                accountObjectVoid.APIReference = "Envelope:update";
                accountObjectVoid.HTTPRequestMethod = "PUT";
                accountObjectVoid.HTTPRequestURL = "/restapi/v2.1/accounts/{accountId}/envelopes/{envelopeId}";
                // Each void targets the envelope created earlier in the same pass, so voiding must
                // come after creation.
                accountObjectVoid.EnvelopeID = accountObject.EnvelopeID;
                // Sample n is created and then voided, with n = i/2, for example i = 6 gives
                // "Sample #3".
                helper.VoidEnvelope(accountObjectVoid.envelopeID, "Sample #" + i/2, out accountObjectVoid.status, out accountObjectVoid.statusCode, out accountObjectVoid.statusDescription);
                accountObjects.Add(accountObjectVoid);
            }

            // Rows are returned in call order, each create followed by its void.
            return accountObjects.ToArray();
        }

        #endregion

        #region Service Properties

        ///<summary>
        ///Class Variable - Limit
        ///</summary>
        [Property("Limit", SoType.Number, "Limit", "API calls Limit")]
        public string Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        ///<summary>
        ///Class Variable - Remaining
        ///</summary>
        [Property("Remaining", SoType.Number, "Remaining", "Remaining API calls")]
        public string Remaining
        {
            get { return remaining; }
            set { remaining = value; }
        }

        ///<summary>
        ///Class Variable - reset_time
        ///</summary>
        [Property("ResetTime", SoType.Text, "ResetTime", "Time left to reset API calls")]
        public string ResetTime
        {
            get { return reset_time; }
            set { reset_time = value; }
        }

        ///<summary>
        ///Class Variable - apiCallID
        ///</summary>
        [Property("APICallID", SoType.Number, "APICallID", "Identificator of API call")]
        public int APICallID
        {
            get { return apiCallID; }
            set { apiCallID = value; }
        }

        ///<summary>
        ///Class Variable - apiReference
        ///</summary>
        [Property("APIReference", SoType.Text, "APIReference", "")]
        public string APIReference
        {
            get { return apiReference; }
            set { apiReference = value; }
        }

        ///<summary>
        ///Class Variable - HTTPRequestMethod
        ///</summary>
        [Property("HTTPRequestMethod", SoType.Text, "HTTPRequestMethod", "")]
        public string HTTPRequestMethod
        {
            get { return httpRequestMethod; }
            set { httpRequestMethod = value; }
        }

        ///<summary>
        ///Class Variable - HTTPRequestURL
        ///</summary>
        [Property("HTTPRequestURL", SoType.Text, "HTTPRequestURL", "")]
        public string HTTPRequestURL
        {
            get { return httpRequestURL; }
            set { httpRequestURL = value; }
        }

        ///<summary>
        ///Class Variable - Status
        ///</summary>
        [Property("Status", SoType.Text, "Status", "Status of execution an API call")]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        ///<summary>
        ///Class Variable - statusCode
        ///</summary>
        [Property("StatusCode", SoType.Text, "StatusCode", "Status code of an execution API call")]
        public string StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        ///<summary>
        ///Class Variable - statusDescription
        ///</summary>
        [Property("StatusDescription", SoType.Text, "StatusDescription", "Status description of an execution API call")]
        public string StatusDescription
        {
            get { return statusDescription; }
            set { statusDescription = value; }
        }
        ///<summary>
        ///Class Variable - envelopeID
        ///</summary>
        [Property("EnvelopeID", SoType.Text, "EnvelopeID", "Identificator of an envelope")]
        public string EnvelopeID
        {
            get { return envelopeID; }
            set { envelopeID = value; }
        }
        #endregion
    }
    #endregion
}
