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
        public void StartProcessInstance(string processName, string dataFieldsJson, string folio,
                                        bool synchronous, string userIdentity, ref bool success,
                                              ref string processInstanceId)
        {
        }
        public bool GotoActivity(int processInstanceId, string activityName, bool activityNameIsSystem = true)
        {

            return true;
        }
        public void ProcessInstanceDataRead(string processInstanceId, string userIdentity, ref string dataFieldsJson,
                                            ref string folio)
        {
        }
        public string ProcessInstanceDataUpdate(string processInstanceId, string userIdentity, string dataFieldsJson,
                                                string folio)
        {
            return null;
        }

        public WorkListItemResponse GetWorkListItemBySerial(string userIdentity, string serialNumber,
                                                             bool allocate = true)
        {
          return null;
        }
        public WorkListItemResponse TaskDelegate(string userIdentity, string targetUserIdentity,
                                                 string serialNumber)
        {
           return null;
        }
        public WorkListItemResponse TaskRelease(string userIdentity, string serialNumber)
        {

            return null;
        }
        
        public WorkListItemResponse TaskRedirect(string userIdentity, string targetUserIdentity,
                                                 string serialNumber)
        {
            
            return null;
        }
        public ResponseDto FinishK2Step(string serialNumber, string dataFieldName, string dataFieldValue)
        {

            return null;
        }

        public ResponseDto PerformActionBySerial(string action, string serialNumber,
            bool sync, string userIdentity)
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
        public List<GetWorklistItemsResponse> GetUserWorkListItems(string userIdentity, string status,
                                                                          string activityName, string activityDisplayName,
                                                                          string processName,
                                                                          string processFullName,
                                                                          string folio,
                                                                          string eventInstanceName, string priority)
        {
            
            return null;
        }
        public List<GetWorklistItemsResponse> GetManagementWorkListItems(string status, string activityName,
                                                                          string activityDisplayName, string processName,
                                                                          string processFullName,
                                                                          string folio,
                                                                          string eventInstanceName, string priority)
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
