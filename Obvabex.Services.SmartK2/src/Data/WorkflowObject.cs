/*
 * Lets SmartObject callers start workflow process instances and move a running instance to a named
 * activity. Each method builds a new SmartK2Helper and configures it from the WorkflowServer
 * connection string and the server name and port in the service configuration. It then calls the
 * helper with the values in this object's properties and returns the same object as the result
 * row. Start runs as the authenticated service user, while StartAs runs as the OriginatorFQN the
 * caller supplies. Failures inside the try blocks are swallowed and show only as Success = false,
 * with no error text.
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
	[ServiceObject("WorkflowObject", "Workflow", "Workflow Object")]
	class WorkflowObject
	{
        /// <summary>
        /// Must be assigned before any method runs; it supplies the server name and port and, for
        /// Start, the user name.
        /// </summary>
        ServiceConfiguration _serviceConfig;
        public ServiceConfiguration ServiceConfiguration
        {
            set { _serviceConfig = value; }
            get { return _serviceConfig; }
        }

        [Property("ProcessFullName", SoType.Text, "ProcessFullName", "ProcessFullName")]
        public string ProcessFullName
        {
            get
            {
                return pProcessFullName;
            }
            set
            {
                pProcessFullName = value;
            }
        }

        /// <summary>
        /// Defaults to false when the caller does not supply Synchronous; the value is passed
        /// unchanged to the helper's start call.
        /// </summary>
        bool pSynchronous = false;
        [Property("Synchronous", SoType.YesNo, "Synchronous", "Synchronous")]
        public bool Synchronous
        {
            get
            {
                return pSynchronous;
            }
            set
            {
                pSynchronous = value;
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
        [Property("ActivityName", SoType.Text, "ActivityName", "ActivityName")]
        public string ActivityName
        {
            get
            {
                return pActivityName;
            }
            set
            {
                pActivityName = value;
            }
        }

        /// <summary>
        /// Starts false and is the only status output; every catch block sets it to false, so a
        /// rejected start and a thrown exception look the same to the caller.
        /// </summary>
        bool pSuccess = false;
        [Property("Success", SoType.YesNo, "Success", "Success")]
        public bool Success
        {
            get
            {
                return pSuccess;
            }
            set
            {
                pSuccess = value;
            }
        }

        /// <summary>
        /// Text backing fields start empty, so unset inputs reach the helper as empty strings
        /// rather than null.
        /// </summary>
        string pProcessFullName = string.Empty;
        string pProcessVariablesJson = string.Empty;
        string pFolio = string.Empty;
        string pProcessInstanceID = string.Empty;
        string pActivityName = string.Empty;

        public WorkflowObject() { }

        [Method("Start", MethodType.List, "Start", "Start", new String[] { "ProcessFullName","Synchronous" },
              new String[] { "ProcessFullName", "Synchronous", "ProcessVariablesJson" ,"Folio"}, new String[] { "ProcessInstanceID", "Success" })]
        public WorkflowObject StartProcessInstance()
        {
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            bool success = false;
            string processInstanceId = string.Empty;
            // Read before the try block, so an unset ServiceConfiguration or a missing connection
            // string entry throws to the caller rather than yielding Success = false.
            string e2eUser = _serviceConfig.ServiceAuthentication.UserName;
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();

                s.SetConfiguration(connectionString, _serviceConfig["WorkflowServer Name"].ToString(), uint.Parse(_serviceConfig["WorkflowServer Port"].ToString()));
                // The helper reports the outcome through the two ref locals, which are copied to
                // the properties only after it returns, so after an exception ProcessInstanceID
                // keeps whatever value it held before.
                s.StartProcessInstance(this.ProcessFullName, this.ProcessVariablesJson, this.Folio, this.Synchronous, e2eUser, ref success, ref processInstanceId);
                this.ProcessInstanceID = processInstanceId;
                this.Success = success;
            }
            catch
            {
                this.Success = false;
            }
            return this;
        }

        /// <summary>
        /// Moves the instance named by ProcessInstanceID to ActivityName. The C# default of true
        /// for ActivityNameIsSystem applies only when a caller omits the argument, and the flag
        /// goes straight to the helper.
        /// </summary>
        [Method("GoToActivity", MethodType.List, "GoToActivity", "Go To Activity", new String[] { "ProcessInstanceID", "ActivityName" },
              new String[] { "ProcessInstanceID", "ActivityName" }, new String[] { "Success" })]
        public WorkflowObject GotoActivity([Parameter("ActivityNameIsSystem", SoType.YesNo, "ActivityNameIsSystem", "Activity Name property has System name by default", false)] bool ActivityNameIsSystem = true)
        {
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            // Server name and port are resolved before the try block here, so a missing key or
            // non-numeric port throws to the caller. In Start and StartAs the same parsing sits
            // inside the try and gives Success = false.
            string serverName = _serviceConfig["WorkflowServer Name"].ToString();
            uint serverPort = uint.Parse( _serviceConfig["WorkflowServer Port"].ToString());
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();
                s.SetConfiguration(connectionString, serverName, serverPort);

                // ProcessInstanceID is text but the helper takes an int: "1042" parses to 1042,
                // while an empty or non-numeric value throws FormatException and ends in Success =
                // false.
                this.Success = s.GotoActivity(int.Parse(this.ProcessInstanceID), this.ActivityName, ActivityNameIsSystem);
            }
            catch
            {
                this.Success = false;
            }
            return this;
        }


        /// <summary>
        /// Same flow as Start, except the process starts for the caller-supplied OriginatorFQN
        /// instead of the authenticated service user, so no ServiceAuthentication lookup is made.
        /// </summary>
        [Method("StartAs", MethodType.List, "StartAs", "Start As Specified user", new String[] { "ProcessFullName","Synchronous" },
              new String[] { "ProcessFullName", "Synchronous", "ProcessVariablesJson", "Folio" }, new String[] { "ProcessInstanceID", "Success" })]
        public WorkflowObject StartProcessInstanceAs([Parameter("OriginatorFQN", SoType.Text, "OriginatorFQN", "OriginatorFQN", true)]
        string OriginatorFQN)
        {
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            bool success = false;
            string processInstanceId = string.Empty;
            string e2eUser = OriginatorFQN;
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();

                s.SetConfiguration(connectionString, _serviceConfig["WorkflowServer Name"].ToString(), uint.Parse(_serviceConfig["WorkflowServer Port"].ToString()));
                s.StartProcessInstance(this.ProcessFullName, this.ProcessVariablesJson, this.Folio, this.Synchronous, e2eUser, ref success, ref processInstanceId);
                this.ProcessInstanceID = processInstanceId;
                this.Success = success;
            }
            catch
            {
                // The exception is discarded; Success is the only sign of failure.
                this.Success = false;
            }
            return this;
        }
    }


}
