/*
 * Acts on one worklist item identified by SerialNumber. It can list the actions available on the
 * item, perform one of them, or finish the step while setting one process variable. Each method
 * creates a new SmartK2Helper and configures it from the WorkflowServer connection string plus the
 * server name and port in the service configuration. It then turns the helper's reply into the
 * Result property. A ResponseDto with ReturnCode true becomes the literal text "Success";
 * otherwise Result holds the DTO's message, or the exception message when a call inside the try
 * block throws. List returns one row per action, while the other methods return this object.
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
using Obvabex.Services.SmartK2Helper.HelperClasses;

namespace Obvabex.Services.SmartK2.Data
{
	[ServiceObject("WorklistItemActionObject", "WorklistItemAction", "WorklistItem Item Action Object")]
	class WorklistItemActionObject
	{
        /// <summary>
        /// The text fields have no initializer and start null, so unset inputs reach the helper as
        /// null and an unset Result comes back null.
        /// </summary>
        ServiceConfiguration _serviceConfig;
        string _serialNumber;
        string _UserName;
        string _Action;
        string _Result;
        string _VariableName;
        string _VariableValue;
        /// <summary>
        /// Defaults to false and is passed to PerformActionBySerial unchanged.
        /// </summary>
        bool _processSync;

        public ServiceConfiguration ServiceConfiguration
        {
            set { _serviceConfig = value; }
            get { return _serviceConfig; }
        }


        [Property("SerialNumber", SoType.Text, "SerialNumber", "SerialNumber")]
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }

        [Property("UserName", SoType.Text, "UserName", "UserName")]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                _UserName = value;
            }
        }
        [Property("Action", SoType.Text, "Action", "Action")]
        public string Action
        {
            get
            {
                return _Action;
            }
            set
            {
                _Action = value;
            }
        }

        [Property("ProcessSync", SoType.YesNo, "ProcessSync", "ProcessSync")]
        public bool ProcessSync
        {
            get
            {
                return _processSync;
            }
            set
            {
                _processSync = value;
            }
        }


        [Property("Result", SoType.Text, "Result", "Result")]
        public string Result
        {
            get
            {
                return _Result;
            }
            set
            {
                _Result = value;
            }
        }

        [Property("VariableName", SoType.Text, "VariableName", "VariableName")]
        public string VariableName
        {
            get
            {
                return _VariableName;
            }
            set
            {
                _VariableName = value;
            }
        }

        [Property("VariableValue", SoType.Text, "VariableValue", "VariableValue")]
        public string VariableValue
        {
            get
            {
                return _VariableValue;
            }
            set
            {
                _VariableValue = value;
            }
        }

        public WorklistItemActionObject() { }

        /// <summary>
        /// Performs Action on the item with SerialNumber on behalf of UserName; ProcessSync is
        /// forwarded to the helper as given.
        /// </summary>
        [Method("Execute", MethodType.Execute, "Execute", "Perform the Action by Serial Number", new String[] { "UserName","SerialNumber","Action","ProcessSync" },
              new String[] { "UserName", "SerialNumber", "Action", "ProcessSync"}, new String[] { "Result"})]
        public WorklistItemActionObject PerformActionBySerial()
        {
            // Read outside the try block, so a missing WorkflowServer entry throws to the caller
            // instead of being placed in Result.
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();
                s.SetConfiguration(connectionString, _serviceConfig["WorkflowServer Name"].ToString(), uint.Parse(_serviceConfig["WorkflowServer Port"].ToString()));
                ResponseDto responseDto = s.PerformActionBySerial(this.Action, this.SerialNumber,this.ProcessSync,this.UserName);
                // ReturnCode true is flattened to the fixed text "Success", discarding any message
                // the helper sent with it.
                if (responseDto.ReturnCode)
                {
                    this.Result = "Success";
                }
                else
                {
                    this.Result = responseDto.Message;
                }
            }
            catch (Exception e)
            {
                this.Result = e.Message;
            }
            return this;
        }

        /// <summary>
        /// Returns one row per action name the helper reports for the item. For example, actions
        /// Approve and Reject give two rows whose Action is set and whose Result, UserName and
        /// SerialNumber are null. An item with no actions gives an empty list.
        /// </summary>
        [Method("List", MethodType.Read, "List", "Get all the worklist item actions", new String[] { "UserName", "SerialNumber" },
              new String[] { "UserName", "SerialNumber" }, new String[] { "Action", "Result" })]
        public List<WorklistItemActionObject> GetAllWorkListItemActionsBySerial()
        {
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            List<WorklistItemActionObject> ret = new List<WorklistItemActionObject>();
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();
                s.SetConfiguration(connectionString, _serviceConfig["WorkflowServer Name"].ToString(), uint.Parse(_serviceConfig["WorkflowServer Port"].ToString()));
                WorklistItemActionResponse worklistItemActionResponse = s.OpenWorklistItemRetrieveActionsBySerial(this.SerialNumber, this.UserName);
               
                if (worklistItemActionResponse.responseDto.ReturnCode)
                {
                    // Each new row gets only Action; ServiceConfiguration and the request's
                    // UserName and SerialNumber are not copied into it.
                    foreach( string item in worklistItemActionResponse.actionDto)
                    {
                        WorklistItemActionObject worklistItemActionObject = new WorklistItemActionObject();
                        worklistItemActionObject.Action = item;
                        ret.Add(worklistItemActionObject);
                    }
                }
                else
                {
                    // Failure is reported as a one-row list holding this object, with Result set
                    // to the message, so callers tell failure apart from success by a non-null
                    // Result.
                    this.Result = worklistItemActionResponse.responseDto.Message;
                    ret.Add(this);
                }

            }
            catch (Exception e)
            {
                // Exceptions use the same one-row error shape, including a FormatException from a
                // non-numeric port in uint.Parse.
                this.Result = e.Message;
                ret.Add(this);
            }
            return ret;
        }
        /// <summary>
        /// Completes the step for SerialNumber and sends VariableName and VariableValue to the
        /// helper; unlike Execute and List, no UserName is passed.
        /// </summary>
        [Method("FinishK2Step", MethodType.List, "FinishStep", "Finish K2 Step by Serial Number", new String[] { "SerialNumber" },
              new String[] { "SerialNumber", "VariableName", "VariableValue" }, new String[] { "Result" })]
        public WorklistItemActionObject FinishK2Step()
        {
            String connectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            try
            {
                SmartK2Helper.SmartK2Helper s = new SmartK2Helper.SmartK2Helper();
                s.SetConfiguration(connectionString, _serviceConfig["WorkflowServer Name"].ToString(), uint.Parse(_serviceConfig["WorkflowServer Port"].ToString()));
                // If VariableName or VariableValue were not supplied they are null here, because
                // these fields have no initializer.
                ResponseDto responseDto = s.FinishK2Step(this.SerialNumber, this.VariableName, this.VariableValue);
                if (responseDto.ReturnCode)
                {
                    this.Result = "Success";
                }
                else
                {
                    this.Result = responseDto.Message;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a missing WorkflowServer Name key or a bad port, ends up
                // as the Result text.
                this.Result = e.Message;
            }
            return this;
        }
    }


}
