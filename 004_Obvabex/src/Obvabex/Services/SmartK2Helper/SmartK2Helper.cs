using System.Collections.Generic;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using Obvabex.Services.SmartK2Helper.HelperClasses;
using System.Dynamic;

namespace Obvabex.Services.SmartK2Helper
{
    public class SmartK2Helper
    {
        string CurrentConfigurationName;
        string Host = null;
        /// <summary>
        /// This field default matches the port parameter default of SetConfiguration, so both
        /// should change together; an instance that never calls SetConfiguration keeps this port
        /// with Host left null.
        /// </summary>
        uint Port = 5252;
        public SmartK2Helper()
        {

        }
        /// <summary>
        /// Each call overwrites all three settings, so a call that omits host or port resets them
        /// to localhost and 5252 rather than keeping earlier values.
        /// </summary>
        public void SetConfiguration(string configurationName, string host = "localhost",
                                     uint port = 5252)
        {
            CurrentConfigurationName = configurationName;
            Host = host;
            Port = port;
        }
        public void StartProcessInstance(string processName, string processVersion, string dataFields,
                                        bool startWorkflow, string userIdentity, out bool valid,
                                              out string message)
        {
            valid = false;
            message = null;
        }
        /// <summary>
        /// The serial number is an int here while the other task methods take it as a string, so
        /// callers holding a string serial must parse it first.
        /// </summary>
        public bool GotoActivity(int serialNumber, string activityName, bool returnData = true)
        {

            return true;
        }
        public void ProcessInstanceDataRead(string serialNumber, string key, out string name,
                                            out string value)
        {
            name = null;
            value = null;
        }
        public string ProcessInstanceDataUpdate(string serialNumber, string name, string key,
                                                string value)
        {
            return null;
        }

        /// <summary>
        /// With myTasks left at its default of true, the call is made for the user's own tasks.
        /// </summary>
        public WorkListItemResponse GetWorkListItemBySerial(string serialNumber, string userIdentity,
                                                             bool myTasks = true)
        {
          return null;
        }
        public WorkListItemResponse TaskDelegate(string serialNumber, string userIdentity,
                                                 string targetUserIdentity)
        {
           return null;
        }
        public WorkListItemResponse TaskRelease(string serialNumber, string userIdentity)
        {

            return null;
        }
        
        public WorkListItemResponse TaskRedirect(string serialNumber, string userIdentity,
                                                 string targetUserIdentity)
        {
            
            return null;
        }
        public ResponseDto FinishK2Step(string serialNumber, string userIdentity, string overrideEmail)
        {

            return null;
        }

        public ResponseDto PerformActionBySerial(string serialNumber, string userIdentity,
            bool myTasks, string action)
        {
            return null;
        }
        /// <summary>
        /// Unlike the other task methods, this one takes no myTasks flag.
        /// </summary>
        public WorklistItemActionResponse OpenWorklistItemRetrieveActionsBySerial(string serialNumber,
                                                                                       string userIdentity
                                                                                        )
        {
            return null;

        }
        public List<GetWorklistItemsResponse> GetUserWorkListItems(string userIdentity, string url,
                                                                          string folio, string activityDisplayName,
                                                                          string activityId,
                                                                          string activityInstanceId,
                                                                          string eventInstanceName,
                                                                          string processId, string processInstanceId)
        {
            
            return null;
        }
        public List<GetWorklistItemsResponse> GetManagementWorkListItems(string userIdentity, string url,
                                                                          string folio, string activityDisplayName,
                                                                          string activityId,
                                                                          string activityInstanceId,
                                                                          string eventInstanceName, string processId)
        {
           
            return null;
        }
        //This class allows you to filter results against a property.  This works very much like a where clause in SQL
        private sealed class WorklistItemFilter
        {
            public string ProcessNameFilter;
            public string ActivityNameFilter;
            public string StatusFilter;
            public string AllocatedUserFilter;
            public string FolioFilter;

            /// <summary>
            /// Both workflow namespaces are imported in this file and each defines a WorklistItem,
            /// so the management type is named in full here to keep the reference unambiguous.
            /// </summary>
            internal bool MatchesWorklistItem(SourceCode.Workflow.Management.WorklistItem thisItem)
            {
                return true;
            }
        }
    }
}
