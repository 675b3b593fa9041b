/*
 * Exposes a workflow process instance's data to the SmartObject service layer: Read fetches the
 * instance's variables as JSON and its folio, and Update writes them back. Both methods take the
 * instance from ProcessInstanceID and create a fresh SmartK2Helper. They configure it with the
 * WorkflowServer connection string from the application config plus the server name and port from
 * the service configuration, then pass the authenticated service user's name with the call. Errors
 * thrown inside the try blocks are not rethrown; their message goes into Result.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using System.Configuration;
using System.Security.Principal;
using Obvabex.Services.SmartK2Helper;


namespace Obvabex.Services.SmartK2.Data
{
	[ServiceObject("WorkflowDataObject", "WorkflowData", "Workflow Data Object")]
	class WorkflowDataObject
	{
        /// <summary>
        /// Must be assigned before Read or Update runs; both methods take the server name, port and
        /// authenticated user name from it.
        /// </summary>
        ServiceConfiguration _serviceConfig;
        public ServiceConfiguration ServiceConfiguration
        {
            set { _serviceConfig = value; }
            get { return _serviceConfig; }
        }

        [Property("ProcessInstanceID", SoType.Text, "ProcessInstanceID", "ProcessInstanceID")]
        public string ProcessInstanceID
        {
            get
            {
                return pProcessInstanceID;
            }
            set
            {
                pProcessInstanceID = value;
            }
        }
        [Property("ProcessVariablesJson", SoType.Text, "ProcessVariablesJson", "ProcessVariablesJson")]
        public string ProcessVariablesJson
        {
            get
            {
                return pProcessVariablesJson;
            }
            set
            {
                pProcessVariablesJson = value;
            }
        }

        [Property("Result", SoType.Text, "Result", "Result")]
        public string Result
        {
            get
            {
                return pResult;
            }
            set
            {
                pResult = value;
            }
        }
        [Property("Folio", SoType.Text, "Folio", "Folio")]
        public string Folio
        {
            get
            {
                return pFolio;
            }
            set
            {
                pFolio = value;
            }
        }

        /// <summary>
        /// Backing fields start as empty strings, so an output a method never fills comes back
        /// empty rather than null.
        /// </summary>
        string pProcessInstanceID = string.Empty;
        string pProcessVariablesJson = string.Empty;
        string pResult = string.Empty;
        string pFolio = string.Empty;

        public WorkflowDataObject() { }

        [Method("Read", MethodType.List, "Read", "Read", new String[] { "ProcessInstanceID" },
              new String[] { "ProcessInstanceID" }, new String[] { "ProcessVariablesJson", "Folio", "Result" })]
        public WorkflowDataObject  DataRead()
        {
            // The connection string and user name are read before the try block, so a missing
            // WorkflowServer entry or unset configuration throws to the caller instead of landing
            // in Result.
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            string processVariablesJson = string.Empty;
            string folio = string.Empty;
            string e2eUser = _serviceConfig.ServiceAuthentication.UserName;
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();
                // A non-numeric WorkflowServer Port value makes uint.Parse throw here, and the
                // catch turns that into a Result message.
                s.SetConfiguration(connectionString, _serviceConfig["WorkflowServer Name"].ToString(), uint.Parse(_serviceConfig["WorkflowServer Port"].ToString()));
                // The helper fills the two locals by reference, and they are copied to the
                // properties only after it returns, so after an exception ProcessVariablesJson and
                // Folio keep their earlier values.
                s.ProcessInstanceDataRead(this.ProcessInstanceID, e2eUser, ref processVariablesJson, ref folio);
                this.ProcessVariablesJson = processVariablesJson;
                this.Folio = folio;
            }
            catch (Exception e)
            {
                // Read sets Result only on failure; on success it keeps its prior value, which is
                // empty by default.
                this.Result = e.Message;
            }
            return this;
        }

        [Method("Update", MethodType.List, "Update", "Update", new String[] { "ProcessInstanceID" },
              new String[] { "ProcessInstanceID","ProcessVariablesJson","Folio" }, new String[] { "Result" })]
        public WorkflowDataObject Update()
        {
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            string e2eUser = _serviceConfig.ServiceAuthentication.UserName;
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();
                s.SetConfiguration(connectionString, _serviceConfig["WorkflowServer Name"].ToString(), uint.Parse(_serviceConfig["WorkflowServer Port"].ToString()));
                // Result carries whatever string the helper returns for the update; the catch
                // below replaces it with the exception message instead.
                this.Result = s.ProcessInstanceDataUpdate(this.ProcessInstanceID,e2eUser, this.ProcessVariablesJson,this.Folio);
            }
            catch (Exception e)
            {
                this.Result = e.Message;
            }
            return this;
        }
    }


}
