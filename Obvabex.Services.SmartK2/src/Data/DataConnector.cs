/*
 * Registers the service's name, its two workflow-server settings and its service objects with the
 * broker passed to the constructor, and reads those settings back. That broker is the only shared
 * state. SetupService writes the name and metadata. SetupConfiguration adds the two setting
 * entries. DescribeSchema creates one ServiceObject per attributed data class. GetConfiguration
 * copies the stored values into this instance's fields, so it expects the two keys that
 * SetupConfiguration adds to exist.
 */
using Obvabex.Services.SmartK2.Interfaces;
using System;
using Helper = Obvabex.Services.SmartK2Helper.LicensingHelper;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;


namespace Obvabex.Services.SmartK2.Data
{
    class DataConnector : IDataConnector, IDisposable
    {
        private const string TYPEMAPPINGS = "Type Mappings";
        private ServiceAssemblyBase serviceBroker;
        /// <summary>
        /// These values are the defaults offered when the settings are first registered;
        /// GetConfiguration later replaces them with the stored values.
        /// </summary>
        string workflowServer = "localhost";
        int workflowPort = 5252;
        public DataConnector(SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase serviceBroker)
        {
            this.serviceBroker = serviceBroker;
        }

        public void SetupConfiguration()
        {
            // The key strings here must match the ones the worklist objects read in GetItems, or
            // their lookups fail.
            this.serviceBroker.Service.ServiceConfiguration.Add("WorkflowServer Name", true, workflowServer);
            this.serviceBroker.Service.ServiceConfiguration.Add("WorkflowServer Port", true, workflowPort.ToString());
        }

        public void GetConfiguration()
        {
            workflowServer = this.serviceBroker.Service.ServiceConfiguration["WorkflowServer Name"].ToString();
            // int.Parse throws on a non-numeric or out-of-range port, so a bad stored value stops
            // configuration loading at this step.
            workflowPort = int.Parse(this.serviceBroker.Service.ServiceConfiguration["WorkflowServer Port"].ToString());
            Helper.ReadAdditonalLicenseInformation();
        }

        public void SetupService()
        {
            this.serviceBroker.Service.Name = "Obvabex.Service.SmartK2";
            this.serviceBroker.Service.MetaData.DisplayName = "Obvabex SmartK2 Service";
            this.serviceBroker.Service.MetaData.Description = "K2 Admin and Workflow smart methods by Obvabex";
        }

        public void DescribeSchema()
        {
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(LicensingInfoObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(WorkflowObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(WorkflowDataObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(WorklistItemObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(WorklistItemActionObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(UserWorklistObject)));
            this.serviceBroker.Service.ServiceObjects.Create(new ServiceObject(typeof(ManagementWorklistObject)));
        }

        public void Dispose()
        {
            // Only the reference is dropped, so any later call to the other methods dereferences
            // null.
            serviceBroker = null;
        }
    }
}
