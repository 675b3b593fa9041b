/*
 * Lists management worklist items from a workflow server as a service object. GetItems takes its
 * filter values from this instance's own properties. It builds a helper from the host's
 * WorkflowServer connection string plus the server name and port held in ServiceConfiguration,
 * then asks it for matching items. The ProcessInstanceID filter is applied afterwards in this
 * class. Each surviving item is copied into a fresh instance that becomes one returned row, and a
 * single item with a false ReturnCode aborts the whole call.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Configuration;
using Helper = Obvabex.Services.SmartK2Helper.SmartK2Helper;

namespace Obvabex.Services.SmartK2.Data
{
    [ServiceObject("ManagementWorklistObject", "ManagementWorklist", "Management Worklist Items Object")]
    class ManagementWorklistObject
    {
        /// <summary>
        /// GetItems reads both WorkflowServer entries from this without a null check, so it must be
        /// populated before GetItems runs.
        /// </summary>
        private ServiceConfiguration _serviceConfig;
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        private int _Id;
        /// <summary>
        /// Number properties map to int, so an unset value reads as 0.
        /// </summary>
        [Property("ID", SoType.Number, "ID", "ID")]
        public int ID
        {
            get { return _Id; }
            set { _Id = value; }
        }

        private int _processInstanceId;
        /// <summary>
        /// This also serves as an optional filter. Any value of 0 or below, including the unset
        /// default, keeps every item; a positive value keeps only items from that process instance.
        /// </summary>
        [Property("ProcessInstanceID", SoType.Number, "ProcessInstanceID", "ProcessInstanceID")]
        public int ProcessInstanceID
        {
            get { return _processInstanceId; }
            set { _processInstanceId = value; }
        }

        private int _activityInstanceDestinationId;
        [Property("ActivityInstanceDestinationID", SoType.Number, "ActivityInstanceDestinationID", "ActivityInstanceDestinationID")]
        public int ActivityInstanceDestinationID
        {
            get { return _activityInstanceDestinationId; }
            set { _activityInstanceDestinationId = value; }
        }

        private int _activityId;
        [Property("ActivityID", SoType.Number, "ActivityID", "ActivityID")]
        public int ActivityID
        {
            get { return _activityId; }
            set { _activityId = value; }
        }

        private int _activityInstanceId;
        [Property("ActivityInstanceID", SoType.Number, "ActivityInstanceID", "ActivityInstanceID")]
        public int ActivityInstanceID
        {
            get { return _activityInstanceId; }
            set { _activityInstanceId = value; }
        }

        private string _startDate;
        /// <summary>
        /// StartDate and Priority are plain text and are copied from the helper's item as given,
        /// with no parsing.
        /// </summary>
        [Property("StartDate", SoType.Text, "StartDate", "StartDate")]
        public string StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        private string _allocatedUser;
        [Property("AllocatedUser", SoType.Text, "AllocatedUser", "AllocatedUser")]
        public string AllocatedUser
        {
            get { return _allocatedUser; }
            set { _allocatedUser = value; }
        }

        private string _priority;
        [Property("Priority", SoType.Text, "Priority", "Priority")]
        public string Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        private string _eventInstanceName;
        [Property("EventInstanceName", SoType.Text, "EventInstanceName", "EventInstanceName")]
        public string EventInstanceName
        {
            get { return _eventInstanceName; }
            set { _eventInstanceName = value; }
        }

        private string _folio;
        [Property("Folio", SoType.Text, "Folio", "Folio")]
        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }


        private string _status;
        [Property("Status", SoType.Text, "Status", "Status")]
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private string _activityName;
        [Property("ActivityName", SoType.Text, "ActivityName", "ActivityName")]
        public string ActivityName
        {
            get { return _activityName; }
            set { _activityName = value; }
        }

        private string _activityDisplayName;
        [Property("ActivityDisplayName", SoType.Text, "ActivityDisplayName", "ActivityDisplayName")]
        public string ActivityDisplayName
        {
            get { return _activityDisplayName; }

            set { _activityDisplayName = value; }
        }

        private string _processFullName;
        [Property("ProcessFullName", SoType.Text, "ProcessFullName", "ProcessFullName")]
        public string ProcessFullName
        {
            get { return _processFullName; }
            set { _processFullName = value; }
        }

        private string _processName;
        [Property("ProcessName", SoType.Text, "ProcessName", "ProcessName")]
        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }

        private string _serialNumber;
        [Property("SerialNumber", SoType.Text, "SerialNumber", "SerialNumber")]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        private string _viewflow;
        [Property("ViewFlow", SoType.Text, "ViewFlow", "ViewFlow")]
        public string ViewFlow
        {
            get { return _viewflow; }
            set { _viewflow = value; }
        }

        public ManagementWorklistObject()
        { }

        /// <summary>
        /// Nothing is required. The eight text inputs go to the helper as filters, and
        /// ProcessInstanceID is applied locally. Every declared property is in the return list.
        /// </summary>
        [Method("GetItems", SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "GetItems", "Get Management worklist items",
        new string[] { },
        new string[] { "Status", "ActivityName", "ActivityDisplayName", "ProcessName", "ProcessFullName", "Folio", "EventInstanceName", "Priority", "ProcessInstanceID" },
        new string[]
        {
            "Status", "ActivityName", "ActivityDisplayName", "ProcessName", "ProcessFullName", "Folio", "EventInstanceName", "Priority",
            "ID","SerialNumber", "ActivityID", "ActivityInstanceID" ,"ActivityInstanceDestinationID", "StartDate", "ProcessInstanceID", "AllocatedUser",
            "ViewFlow"
        })]

        public List<ManagementWorklistObject> GetItems()
        {
            // This comes from the hosting process's configuration file. A missing WorkflowServer
            // entry makes the indexer yield null, and reading ConnectionString then throws.
            var _helperConnectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            // The key text must match what DataConnector.SetupConfiguration registers, or the
            // lookup fails.
            string _workflowServer = this.ServiceConfiguration["WorkflowServer Name"].ToString();
            // uint.Parse throws on text such as "-1" or "abc"; "5252" becomes 5252.
            uint _workflowPort = uint.Parse(this.ServiceConfiguration["WorkflowServer Port"].ToString());
            List<ManagementWorklistObject> retval = new List<ManagementWorklistObject>();

            // A helper is created on every call and given the connection details before it is
            // queried.
            Helper K2Helper = new Helper();
            K2Helper.SetConfiguration(_helperConnectionString, _workflowServer, _workflowPort);
            // The eight filters are passed by position, so reordering them sends a value to the
            // wrong parameter.
            var workItems = K2Helper.GetManagementWorkListItems(Status, ActivityName, ActivityDisplayName, ProcessName, ProcessFullName, Folio, EventInstanceName, Priority);

            foreach (var workItem in workItems)
            {
                // Example: ProcessInstanceID 0 keeps all items. ProcessInstanceID 42 keeps only
                // items whose ProcessInstanceId is 42, and the rest produce no row.
                if (!(ProcessInstanceID > 0) || ProcessInstanceID == workItem.ProcessInstanceId ) { 
                // Each row is a new instance, so it shows the item's values rather than the filter
                // inputs set on this instance.
                ManagementWorklistObject newitem = new ManagementWorklistObject();
                // If ReturnCode is false, the helper's failure message is thrown to the caller.
                if (workItem.responseDto.ReturnCode)
                {
                        newitem.Status = workItem.Status;
                        newitem.ActivityName = workItem.ActivityName;
                        newitem.ActivityDisplayName = workItem.ActivityDisplayName; 
                        newitem.ProcessName = workItem.ProcessName;
                        newitem.ProcessFullName = workItem.ProcessFullName;
                        newitem.Folio = workItem.Folio;
                        newitem.EventInstanceName = workItem.EventInstanceName;
                        newitem.Priority = workItem.Priority;
                        newitem.ID= workItem.Id;
                        newitem.ActivityID  = workItem.ActivityId;
                        newitem.SerialNumber = workItem.SerialNumber;
                        newitem.ActivityInstanceID = workItem.ActivityInstanceId;
                        newitem.ActivityInstanceDestinationID= workItem.ActivityInstanceDestinationId;
                        newitem.StartDate = workItem.StartDate;
                        newitem.ProcessInstanceID = workItem.ProcessInstanceId;
                        newitem.AllocatedUser = workItem.AllocatedUser;
                        // ViewFlow is passed through as text with no escaping, unlike Link in the
                        // user worklist.
                        newitem.ViewFlow = workItem.ViewFlow;
                    }
                    else
                    {
                        // Only the helper's message goes into the base Exception. Rows already
                        // built are discarded, because retval is never returned on this path.
                        throw new Exception(workItem.responseDto.Message);
                    }
                    // The row count equals the number of items that passed the process filter.
                    retval.Add(newitem);
                }
            }
            // An empty list results when the helper returns nothing or no item matches the
            // ProcessInstanceID filter.
            return retval;

        }
    }

}
