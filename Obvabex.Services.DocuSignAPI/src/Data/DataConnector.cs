/*
 * Configures and describes the DocuSign service instance by working on the broker passed to the
 * constructor. SetupConfiguration declares the settings and their defaults, and SetupService names
 * the service. GetConfiguration checks the authentication mode, validates the entered values
 * through the helper, and stores the derived "Base Url" and "RecycleBin Folder ID". DescribeSchema
 * registers the service object types. The stored "Base Url" is the value ConnectFailures and
 * DocumentObject later pass to their helpers.
 */
using Obvabex.Services.DocuSignAPI.Interfaces;
using LicensingHelper = Obvabex.Services.SmartK2Helper.LicensingHelper;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;

namespace Obvabex.Services.DocuSignAPI.Data
{
    class DataConnector : IDataConnector, IDisposable
    {
        /// <summary>
        /// Every method reaches the service through this reference; once Dispose sets it to null,
        /// any further call throws NullReferenceException.
        /// </summary>
        private SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase serviceBroker = null;

        public DataConnector(SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase serviceBroker)
        {
            this.serviceBroker = serviceBroker;
        }

        public void SetupConfiguration()
        {
            // Each setting is added as required, with a default value. "Base Url" is not declared
            // here; only GetConfiguration sets it.
            this.serviceBroker.Service.ServiceConfiguration.Add("DocuSign URL", true, "https://demo.docusign.net");
            this.serviceBroker.Service.ServiceConfiguration.Add("Integration Key", true, string.Empty);
            this.serviceBroker.Service.ServiceConfiguration.Add("User ID", true, string.Empty);
            this.serviceBroker.Service.ServiceConfiguration.Add("URI of the Authentication Service Instance", true, "account-d.docusign.com");

            this.serviceBroker.Service.ServiceConfiguration.Add("K2 Host Name", true, "localhost");
            this.serviceBroker.Service.ServiceConfiguration.Add("K2 Host Port", true, "5555");

            this.serviceBroker.Service.ServiceConfiguration.Add("RSA Private Key File Path", true, "PrivateKey.pem");
        }

        /// <summary>
        /// Each DataConnector holds its own copy, so instances configured at the same time do not
        /// overwrite each other's values.
        /// </summary>
        string docu_sign_url = String.Empty;
        string integration_key = String.Empty;
        string user_id = String.Empty;
        string aud = String.Empty;
        string k2HostName = String.Empty;
        string k2HostPort = String.Empty;
        string privateKeyFilePath = String.Empty;

        public void GetConfiguration()
        {
            // Only service-account authentication is accepted; any other mode stops configuration
            // with an exception before a single value is read.
            if (this.serviceBroker.Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != SourceCode.SmartObjects.Services.ServiceSDK.Authentication.AuthenticationMode.Service)
                throw new Exception("\nAuthentication Mode must be Service Account.");

            // Output slots that CheckInstanceConfiguration fills through its ref parameters.
            string urlResult = "";
            string recyclebinFolderId = "";

            docu_sign_url = this.serviceBroker.Service.ServiceConfiguration["DocuSign URL"].ToString();
            integration_key = this.serviceBroker.Service.ServiceConfiguration["Integration Key"].ToString();
            user_id = this.serviceBroker.Service.ServiceConfiguration["User ID"].ToString();
            aud = this.serviceBroker.Service.ServiceConfiguration["URI of the Authentication Service Instance"].ToString();
            k2HostName = this.serviceBroker.Service.ServiceConfiguration["K2 Host Name"].ToString();
            k2HostPort = this.serviceBroker.Service.ServiceConfiguration["K2 Host Port"].ToString();
            privateKeyFilePath = this.serviceBroker.Service.ServiceConfiguration["RSA Private Key File Path"].ToString();
            
            // Must run before the two writes below, because they store what it returns. If it
            // throws, "Base Url" and "RecycleBin Folder ID" keep their previous values and the
            // licensing read is skipped.
            Obvabex.Services.DocuSignAPIHelper.DocuSignAPIHelper.CheckInstanceConfiguration(k2HostName, k2HostPort, docu_sign_url, 
                                                         integration_key, user_id, aud, privateKeyFilePath, this.serviceBroker.Service.Name, 
                                                         ref urlResult, ref recyclebinFolderId);

            // Written back into the same configuration that the service objects later read by key.
            this.serviceBroker.Service.ServiceConfiguration["Base Url"] = urlResult;
            this.serviceBroker.Service.ServiceConfiguration["RecycleBin Folder ID"] = recyclebinFolderId;

            LicensingHelper.ReadAdditonalLicenseInformation(); 
        }

        public void SetupService()
        {
            this.serviceBroker.Service.Name = "Obvabex.Service.DocuSignAPI";
            this.serviceBroker.Service.MetaData.DisplayName = "Obvabex DocuSignAPI Service";
            this.serviceBroker.Service.MetaData.Description = "DocuSign API Integration by Obvabex";
        }

        public void DescribeSchema()
        {
            // The SDK builds each service object from the attributes on the given type, so the
            // [Property] and [Method] attributes in classes such as ConnectFailures define what
            // callers see. Nine types are registered here.
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(LicensingInfoObject))); 
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(AccountObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(AccountBrandsObject))); 
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(DocumentObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(EnvelopeObject))); 
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(PowerFormObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(RecipientObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(TemplateObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(ConnectFailures))); 
        }

        public void Dispose()
        {
            serviceBroker = null;
        }
    }
}
