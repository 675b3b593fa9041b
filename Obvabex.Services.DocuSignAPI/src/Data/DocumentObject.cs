/*
 * Exposes DocuSign document operations as a K2 SmartObject service object. Load fetches one
 * document of an envelope. MergeDocuments and TestDocuments pass SmartObject query details (a
 * name, a return column, JSON filters and a group key) to the helper, together with the
 * "HostServer" connection string from the host's configuration file. Each method builds its own
 * DocuSignAPIHelper from the same configuration values as ConnectFailures, makes one call, stores
 * the string result in a property and returns the current instance.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Configuration;



namespace Obvabex.Services.DocuSignAPI.Data
{
    using Obvabex.Services.DocuSignAPIHelper;
    
    [ServiceObject("Document", "Document", "Document")]
    class DocumentObject
    {
        #region Declaration

        /// <summary>
        /// Assigned from outside; every method indexes it and throws NullReferenceException while
        /// it is null.
        /// </summary>
        private ServiceConfiguration _serviceConfig;
        private string envelopeID = "";
        private string _document = "";
        string documentID = "";

		#endregion

		#region Service Configuration

		public SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceConfiguration ServiceConfiguration
        {
            get
            {
                return _serviceConfig;
            }

            set
            {
                _serviceConfig = value;
            }
        }



        #endregion

        #region Available Fields

		/// <summary>
		/// The fields behind this property and the next four are declared further down; C# allows
		/// members in any order.
		/// </summary>
		[Property("ReturnDocumentName", SoType.Text, "ReturnDocumentName", "ReturnDocumentName")]
        public string ReturnDocumentName
        { 
            get
            {
                return return_document_name;
            }
            set
            {
                return_document_name = value;
            }
        }

		[Property("ReturnColumn", SoType.Text, "ReturnColumn", "ReturnColumn")]
        public string ReturnColumn
        { 
            get
            {
                return return_column;
            }
            set
            {
                return_column = value;
            }
        }
		
		/// <summary>
		/// Passed to the helper as an unparsed string; this class never checks that it is valid
		/// JSON.
		/// </summary>
		[Property("JSONFilters", SoType.Text, "JSONFilters", "JSONFilters")]
        public string JSONFilters
        { 
            get
            {
                return json_filters;
            }
            set
            {
                json_filters = value;
            }
        }

		[Property("GroupKeyName", SoType.Text, "GroupKeyName", "GroupKeyName")]
        public string GroupKeyName
        { 
            get
            {
                return group_key_name;
            }
            set
            {
                group_key_name = value;
            }
        }

		/// <summary>
		/// Paired with GroupKeyName. Both are optional inputs of MergeDocuments and TestDocuments
		/// and are passed through even when empty.
		/// </summary>
		[Property("GroupKeyValue", SoType.Text, "GroupKeyValue", "GroupKeyValue")]
        public string GroupKeyValue
        { 
            get
            {
                return group_key_value;
            }
            set
            {
                group_key_value = value;
            }
        }


		string smart_object_name = "";
		string group_key_name = "";
		string group_key_value = "";
		string return_column = "";
		string return_document_name = "";
		string json_filters = "";


		[Property("SmartObjectName", SoType.Text, "SmartObjectName", "SmartObjectName")]
        public string SmartObjectName
        { 
            get
            {
                return smart_object_name;
            }
            set
            {
                smart_object_name = value;
            }
        }
		
        [Property("DocumentID", SoType.Text, "DocumentID", "DocumentID")]
        public string DocumentID
        {
            get
            {
                return documentID;
            }
            set
            {
                documentID = value;
            }
        }

        [Property("EnvelopeID", SoType.Text, "EnvelopeID", "EnvelopeID")]
        public string EnvelopeID
        {
            get
            {
                return envelopeID;
            }
            set
            {
                envelopeID = value;
            }
        }

        /// <summary>
        /// Exposed under the SmartObject name "Document" rather than the C# name, which is why the
        /// method attributes list "Document" as a return property. Memo allows long text such as
        /// document content.
        /// </summary>
        [Property("Document", SoType.Memo, "Document", "Document")]
        public string ReturnedDocument
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
            }
        }


        /// <summary>
        /// Filled only by TestDocuments; the other methods leave it empty.
        /// </summary>
        string test_result = "";
		[Property("TestResult", SoType.Text, "TestResult", "TestResult")]
        public string TestResult
        { 
            get
            {
                return test_result;
            }
            set
            {
                test_result = value;
            }
        }

        #endregion

        public DocumentObject()
        {

        }

        #region Methods

        /// <summary>
        /// EnvelopeID and DocumentID are both required, and the string the helper returns becomes
        /// the Document property.
        /// </summary>
        [Method("Load", MethodType.Read, "Load", "Load Document", new string[] { "EnvelopeID", "DocumentID" }, new string[] { "EnvelopeID", "DocumentID" }, new string[] { "Document" })]
        public DocumentObject Load()
        {
            // Built per call, so separate instances never share helper state.
            DocuSignAPIHelper docuSignAPIHelperObject = new DocuSignAPIHelper();
            docuSignAPIHelperObject.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),  this.ServiceConfiguration["K2 Host Port"].ToString(),
                                                               this.ServiceConfiguration["Base Url"].ToString(), this.ServiceConfiguration["Integration Key"].ToString(),
                                       this.ServiceConfiguration["User ID"].ToString(), this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                                       this.ServiceConfiguration ["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            this.ReturnedDocument = docuSignAPIHelperObject.LoadDocument(this.EnvelopeID, this.DocumentID);
            return this;
        }

        /// <summary>
        /// The first array lists required properties, the second inputs and the third returned
        /// properties. JSONFilters, GroupKeyName and GroupKeyValue may be left empty, while
        /// SmartObjectName, ReturnColumn and ReturnDocumentName must be given.
        /// </summary>
        [Method("MergeDocuments", MethodType.Read, "Merge Documents", "Merge Documents", new string[] {"SmartObjectName", "ReturnColumn","ReturnDocumentName"}, new string[] {"SmartObjectName", "JSONFilters", "ReturnColumn", "GroupKeyName", "GroupKeyValue", "ReturnDocumentName" }, new string[] { "Document" })]

        public DocumentObject MergeDocuments()
        {
            DocuSignAPIHelper docuSignAPIHelperObject = new DocuSignAPIHelper();
            docuSignAPIHelperObject.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),  this.ServiceConfiguration["K2 Host Port"].ToString(),
                                                               this.ServiceConfiguration["Base Url"].ToString(), this.ServiceConfiguration["Integration Key"].ToString(),
                                       this.ServiceConfiguration["User ID"].ToString(), this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                                       this.ServiceConfiguration ["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // ConnectionStrings returns null for a missing "HostServer" entry, so reading
            // ConnectionString would then throw NullReferenceException before the helper is
            // called. The helper's arguments follow the connection string in this order: name,
            // return column, document name, filters, group key name, group key value.
            this.ReturnedDocument = docuSignAPIHelperObject.MergeDocuments(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString, this.SmartObjectName, this.ReturnColumn, this.ReturnDocumentName, this.JSONFilters, this.GroupKeyName, this.GroupKeyValue);
            return this;

        }


        /// <summary>
        /// Takes the same inputs as MergeDocuments except ReturnDocumentName, and returns
        /// TestResult instead of Document.
        /// </summary>
        [Method("TestDocuments", MethodType.Read, "Test Documents", "Test Documents", new string[] {"SmartObjectName", "ReturnColumn"}, new string[] {"SmartObjectName", "JSONFilters", "ReturnColumn", "GroupKeyName", "GroupKeyValue"}, new string[] { "TestResult" })]

        public DocumentObject TestDocuments()
        {
            DocuSignAPIHelper docuSignAPIHelperObject = new DocuSignAPIHelper();
            docuSignAPIHelperObject.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),  this.ServiceConfiguration["K2 Host Port"].ToString(),
                                                               this.ServiceConfiguration["Base Url"].ToString(), this.ServiceConfiguration["Integration Key"].ToString(),
                                       this.ServiceConfiguration["User ID"].ToString(), this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                                       this.ServiceConfiguration ["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Uses the same "HostServer" connection string and query arguments as MergeDocuments,
            // without a document name; Document is left unchanged.
            this.TestResult = docuSignAPIHelperObject.TestDocuments(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString, this.SmartObjectName, this.ReturnColumn, this.JSONFilters, this.GroupKeyName, this.GroupKeyValue);
            return this;
        }
        #endregion
    }

}
