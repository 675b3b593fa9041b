/*
 * Lists one user's worklist items from a workflow server as a service object. GetItems reads
 * UserName and optional filters from this instance's properties. It configures a helper from the
 * host's WorkflowServer connection string and the server name and port in ServiceConfiguration,
 * then fetches matching items. It filters them by ProcessInstanceID locally and turns each
 * remaining item into a new instance. Unlike the management list, an item with a false ReturnCode
 * does not stop the call; it becomes a row carrying the helper's message.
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
    [ServiceObject("UserWorklistObject", "UserWorklist", "User Worklist Items Object")]
    class UserWorklistObject
    {
        /// <summary>
        /// GetItems reads both WorkflowServer entries from this without a null check, so it must be
        /// populated first.
        /// </summary>
        private ServiceConfiguration _serviceConfig;
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        private int _Id;
        /// <summary>
        /// Number properties map to int. An ID of 0 on a row can therefore be the item's real value
        /// or a row where nothing was copied.
        /// </summary>
        [Property("ID", SoType.Number, "ID", "ID")]
        public int ID
        {
            get { return _Id; }
            set { _Id = value; }
        }

        private int _processInstanceId;
        /// <summary>
        /// This also serves as an optional filter. A value of 0 or below, including the unset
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

        private string _data;
        /// <summary>
        /// This holds the item's raw data text. Link is derived only from this value, so changing
        /// how Data is filled also changes Link.
        /// </summary>
        [Property("Data", SoType.Text, "Data", "Data")]
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private string _startDate;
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

        private string _UserName;
        /// <summary>
        /// This is input only. It selects whose worklist is read and is required by GetItems, but
        /// it is never copied into result rows, so returned rows have a null UserName.
        /// </summary>
        [Property("UserName", SoType.Text, "UserName", "UserName")]
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        private string _link;
        [Property("Link", SoType.Text, "Link", "Link")]
        public string Link
        {
            get { return _link; }
            set { _link = value; }
        }

        private string _Result;
        /// <summary>
        /// This is set only in the failure branch of GetItems; successful rows leave it null.
        /// </summary>
        [Property("Result", SoType.Text, "Result", "Result")]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        private string _viewflow;
        [Property("ViewFlow", SoType.Text, "ViewFlow", "ViewFlow")]
        public string ViewFlow
        {
            get { return _viewflow; }
            set { _viewflow = value; }
        }

        public UserWorklistObject()
        { }

        /// <summary>
        /// UserName is the one required property. The other text inputs go to the helper, and
        /// ProcessInstanceID is applied locally. Every declared property except UserName is
        /// returned.
        /// </summary>
        [Method("GetItems", SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "GetItems", "Get worklist items",
        new string[] { "UserName" },
        new string[] { "UserName", "Status", "ActivityName", "ActivityDisplayName", "ProcessName", "ProcessFullName", "Folio", "EventInstanceName", "Priority", "ProcessInstanceID" },
        new string[]
        {
            "Status", "ActivityName", "ActivityDisplayName", "ProcessName", "ProcessFullName", "Folio", "EventInstanceName", "Priority",  "AllocatedUser", "Data", "ID", "Link",
            "SerialNumber", "ActivityID", "ActivityInstanceID" ,"ActivityInstanceDestinationID", "StartDate", "ProcessInstanceID", "ViewFlow", "Result"
        })]

        public List<UserWorklistObject> GetItems()
        {
            // This comes from the hosting process's configuration file. A missing WorkflowServer
            // entry makes the indexer yield null, and reading ConnectionString then throws.
            var _helperConnectionString = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            string _workflowServer = this.ServiceConfiguration["WorkflowServer Name"].ToString();
            // uint.Parse throws on text such as "-1" or "abc"; "5252" becomes 5252.
            uint _workflowPort = uint.Parse(this.ServiceConfiguration["WorkflowServer Port"].ToString());
            List<UserWorklistObject> retval = new List<UserWorklistObject>();

            Helper K2Helper = new Helper();
            K2Helper.SetConfiguration(_helperConnectionString, _workflowServer, _workflowPort);
            // UserName leads the positional arguments. It is followed by the same eight filters,
            // in the same order, that the management list passes.
            var workItems = K2Helper.GetUserWorkListItems(UserName, Status, ActivityName, ActivityDisplayName, ProcessName, ProcessFullName, Folio, EventInstanceName, Priority);

            foreach (var workItem in workItems)
            {
                // Example: ProcessInstanceID 0 keeps all items. ProcessInstanceID 42 keeps only
                // items whose ProcessInstanceId is 42, and the others produce no row.
                if (!(ProcessInstanceID > 0) || ProcessInstanceID == workItem.ProcessInstanceId ) { 
                // A new instance is made per row, so any field not copied below keeps its default.
                UserWorklistObject newitem = new UserWorklistObject();
                // If ReturnCode is false, no fields are copied. The row is still added below, with
                // null text, zero IDs, a null Link and the failure message in Result.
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
                        newitem.AllocatedUser = workItem.AllocatedUser;
                        newitem.Data = workItem.Data;
                        newitem.ID = workItem.Id;
                        newitem.ActivityID = workItem.ActivityId;
                        newitem.ActivityInstanceID = workItem.ActivityInstanceId;
                        newitem.ActivityInstanceDestinationID = workItem.ActivityInstanceDestinationId;
                        newitem.ProcessInstanceID = workItem.ProcessInstanceId;
                        // StartDate is copied as text; no date parsing happens here.
                        newitem.StartDate = workItem.StartDate;
                        // Wraps Data, XML-escaped, in hyperlink markup. For example, Data "a&b" gives
                        // "<hyperlink><link>a&amp;b</link></hyperlink>". String concatenation treats
                        // null as empty, so the markup is always produced.
                        newitem.Link = "<hyperlink><link>" + System.Security.SecurityElement.Escape(workItem.Data) + "</link></hyperlink>";
                        newitem.SerialNumber = workItem.SerialNumber;
                        newitem.ViewFlow = workItem.ViewFlow;
                    }
                    else
                    {
                        // A caller can spot a failed row by its non-null Result. The loop then
                        // goes on to the next item instead of stopping.
                        newitem.Result = workItem.responseDto.Message;
                    }
                    // Rows keep the helper's order, with successful and failed items mixed
                    // together.
                    retval.Add(newitem);
                }
            }
            // An empty list means no item passed the ProcessInstanceID filter or the helper
            // returned none; failed items alone never empty it.
            return retval;

        }
    }

}
