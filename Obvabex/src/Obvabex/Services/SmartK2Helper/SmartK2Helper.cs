/*
 * Wraps the workflow client and management APIs: it starts and updates process instances, moves
 * instances to an activity, opens worklist items to act on them, and lists worklist items.
 * SetConfiguration stores the host, port and configuration name, and every later call reads them,
 * so it must be called first because Host starts as null. Per-user calls open a Connection through
 * Connect, which impersonates the given user, while GotoActivity and the management listing open a
 * WorkflowManagementServer on Host and Port. Single-item operations all pass through
 * OpenWorklistItem, which turns any exception into a ResponseDto message. The data read and update
 * methods instead let their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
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
        uint Port = 5252;
        public SmartK2Helper()
        {

        }
        /// <summary>
        /// Later calls read these values but do not keep their own copies, so a change here affects
        /// every call made after it.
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
            try
            {
                // Any failure here, from opening the connection to starting the instance, leaves
                // processInstanceId unchanged and sets success to false.
                using (Connection connection = this.Connect(userIdentity))
                {
                    var processInstance = connection.CreateProcessInstance(processName);
                    processInstance.Folio = folio ?? string.Empty;
                    // Data fields are filled before the start call so the instance begins with
                    // them.
                    SetDataFields(processInstance.DataFields, dataFieldsJson);
                    connection.StartProcessInstance(processInstance, synchronous);
                    processInstanceId = processInstance.ID.ToString();
                    success = true;
                }
            }
            catch (Exception)
            {
                success = false;
            }
        }
        public bool GotoActivity(int processInstanceId, string activityName, bool activityNameIsSystem = true)
        {
            try
            {
                WorkflowManagementServer server = new WorkflowManagementServer(Host, Port);
                server.Open();
                if (!activityNameIsSystem)
                {
                    // The server moves by system name: find the activity that has this display name.
                    foreach (Activity activity in server.GetProcActivities(server.GetProcessInstances(processInstanceId)[0].ProcID))
                        if (activity.DisplayName == activityName)
                            activityName = activity.Name;
                }
                return server.GotoActivity(processInstanceId, activityName);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void ProcessInstanceDataRead(string processInstanceId, string userIdentity, ref string dataFieldsJson,
                                            ref string folio)
        {
            // Exceptions are not caught here: a non-numeric id makes int.Parse throw a
            // FormatException to the caller.
            using (Connection connection = this.Connect(userIdentity))
            {
                var processInstance = connection.OpenProcessInstance(int.Parse(processInstanceId));
                JObject fields = new JObject();
                foreach (DataField field in processInstance.DataFields)
                    fields[field.Name] = Convert.ToString(field.Value);
                dataFieldsJson = fields.ToString(Newtonsoft.Json.Formatting.None);
                folio = processInstance.Folio;
            }
        }
        /// <summary>
        /// Only the data fields named in the JSON change; an empty folio keeps the current one. Failures throw.
        /// </summary>
        public string ProcessInstanceDataUpdate(string processInstanceId, string userIdentity, string dataFieldsJson,
                                                string folio)
        {
            using (Connection connection = this.Connect(userIdentity))
            {
                var processInstance = connection.OpenProcessInstance(int.Parse(processInstanceId));
                if (!string.IsNullOrEmpty(folio))
                    processInstance.Folio = folio;
                SetDataFields(processInstance.DataFields, dataFieldsJson);
                // Update is the call that sends the changed folio and fields to the server.
                // "Success" is returned only if it does not throw.
                processInstance.Update();
                return "Success";
            }
        }

        public WorkListItemResponse GetWorkListItemBySerial(string userIdentity, string serialNumber,
                                                             bool allocate = true)
        {
            // Opens the item and, by default, allocates it to the user, then only reports the
            // item's details.
            return this.OpenWorklistItem(userIdentity, serialNumber, allocate, null);
        }
        public WorkListItemResponse TaskDelegate(string userIdentity, string targetUserIdentity,
                                                 string serialNumber)
        {
            return this.OpenWorklistItem(userIdentity, serialNumber, false, item =>
            {
                // The delegate gets every action that the item currently offers.
                Destination destination = new Destination { Name = targetUserIdentity, DestinationType = DestinationType.User };
                foreach (var itemAction in item.Actions)
                    destination.AllowedActions.Add(itemAction.Name);
                item.Delegate(new Destinations { destination });
            });
        }
        public WorkListItemResponse TaskRelease(string userIdentity, string serialNumber)
        {
            return this.OpenWorklistItem(userIdentity, serialNumber, false, item => item.Release());
        }
        
        public WorkListItemResponse TaskRedirect(string userIdentity, string targetUserIdentity,
                                                 string serialNumber)
        {
            return this.OpenWorklistItem(userIdentity, serialNumber, false, item => item.Redirect(targetUserIdentity));
        }
        /// <summary>
        /// No user is given, so the step is finished on the server's own account.
        /// </summary>
        public ResponseDto FinishK2Step(string serialNumber, string dataFieldName, string dataFieldValue)
        {
            // Setting the data field before Finish means the value is saved as the step completes.
            // A failure in either step is reported in the returned ResponseDto.
            return this.OpenWorklistItem(null, serialNumber, false, item =>
            {
                if (!string.IsNullOrEmpty(dataFieldName))
                    item.ProcessInstance.DataFields[dataFieldName].Value = dataFieldValue;
                item.Finish();
            }).responseDto;
        }

        public ResponseDto PerformActionBySerial(string action, string serialNumber,
            bool sync, string userIdentity)
        {
            return this.OpenWorklistItem(userIdentity, serialNumber, false, item =>
            {
                var itemAction = item.Actions[action];
                // The ArgumentException is caught by OpenWorklistItem and comes back as the
                // response message, not as a thrown error.
                if (itemAction == null)
                    throw new ArgumentException("Action '" + action + "' is not available on worklist item " + serialNumber + ".");
                itemAction.Execute(sync);
            }).responseDto;
        }
        public WorklistItemActionResponse OpenWorklistItemRetrieveActionsBySerial(string serialNumber,
                                                                                       string userIdentity
                                                                                        )
        {
            // The list exists before the item is opened, so actionDto is never null: it stays
            // empty if opening fails and may hold some names if listing fails partway.
            WorklistItemActionResponse response = new WorklistItemActionResponse { actionDto = new List<string>() };
            response.responseDto = this.OpenWorklistItem(userIdentity, serialNumber, false, item =>
            {
                foreach (var itemAction in item.Actions)
                    response.actionDto.Add(itemAction.Name);
            }).responseDto;
            return response;

        }
        public List<GetWorklistItemsResponse> GetUserWorkListItems(string userIdentity, string status,
                                                                          string activityName, string activityDisplayName,
                                                                          string processName,
                                                                          string processFullName,
                                                                          string folio,
                                                                          string eventInstanceName, string priority)
        {
            List<GetWorklistItemsResponse> items = new List<GetWorklistItemsResponse>();
            try
            {
                using (Connection connection = this.Connect(userIdentity))
                {
                    WorklistCriteria criteria = new WorklistCriteria();
                    // Only non-empty filters are added, and they are joined with AND as equality
                    // checks. Status is parsed without regard to case, so "open" matches the Open
                    // value, while an unknown name or a non-numeric priority throws and ends in
                    // the error entry.
                    AddFilter(criteria, WCField.WorklistItemStatus, string.IsNullOrEmpty(status) ? null : Enum.Parse(typeof(WorklistStatus), status, true));
                    AddFilter(criteria, WCField.ActivityName, activityName);
                    AddFilter(criteria, WCField.ProcessName, processName);
                    AddFilter(criteria, WCField.ProcessFullName, processFullName);
                    AddFilter(criteria, WCField.ProcessFolio, folio);
                    AddFilter(criteria, WCField.EventName, eventInstanceName);
                    AddFilter(criteria, WCField.EventPriority, string.IsNullOrEmpty(priority) ? null : (object)int.Parse(priority));
                    foreach (SourceCode.Workflow.Client.WorklistItem item in connection.OpenWorklist(criteria))
                        if (Matches(activityDisplayName, item.ActivityInstanceDestination.DisplayName))
                            items.Add(new GetWorklistItemsResponse
                            {
                                responseDto = new ResponseDto { ReturnCode = true }, workListItem = item, SerialNumber = item.SerialNumber,
                                Status = item.Status.ToString(), Data = item.Data, ActivityName = item.ActivityInstanceDestination.Name,
                                ActivityDisplayName = item.ActivityInstanceDestination.DisplayName, ProcessName = item.ProcessInstance.Name,
                                ProcessFullName = item.ProcessInstance.FullName, Folio = item.ProcessInstance.Folio, EventInstanceName = item.EventInstance.Name,
                                Priority = item.EventInstance.Priority.ToString(), AllocatedUser = item.AllocatedUser, Id = item.ID,
                                ActivityId = item.ActivityInstanceDestination.ActID, ActivityInstanceId = item.ActivityInstanceDestination.ActInstID,
                                ActivityInstanceDestinationId = item.ActivityInstanceDestination.ID, StartDate = item.EventInstance.StartDate.ToString("s"),
                                ProcessInstanceId = item.ProcessInstance.ID, ViewFlow = item.ProcessInstance.ViewFlow
                            });
                }
            }
            catch (Exception ex)
            {
                // On failure the list keeps any items already added and ends with one entry whose
                // ReturnCode is false and whose Message holds the error, so callers must check
                // each entry's responseDto.
                items.Add(new GetWorklistItemsResponse { responseDto = new ResponseDto { Message = ex.Message } });
            }
            return items;
        }
        public List<GetWorklistItemsResponse> GetManagementWorkListItems(string status, string activityName,
                                                                          string activityDisplayName, string processName,
                                                                          string processFullName,
                                                                          string folio,
                                                                          string eventInstanceName, string priority)
        {
            List<GetWorklistItemsResponse> items = new List<GetWorklistItemsResponse>();
            WorklistItemFilter filter = new WorklistItemFilter
            {
                ProcessNameFilter = processFullName, ActivityNameFilter = activityName, StatusFilter = status, FolioFilter = folio
            };
            try
            {
                WorkflowManagementServer server = new WorkflowManagementServer(Host, Port);
                server.Open();
                // The ViewFlow URL and the short process name come from the client API, on the server's own account.
                using (Connection connection = this.Connect(null))
                    foreach (var item in server.GetWorklistItems("", "", "", "", "", "", ""))
                    {
                        // The cheap string checks come first, so a process instance is opened only
                        // for items that pass them. Priority is compared as text, so a filter of
                        // "1" matches priority 1.
                        if (!filter.MatchesWorklistItem(item) || !Matches(activityDisplayName, item.ActivityDisplayName)
                            || !Matches(eventInstanceName, item.EventName) || !Matches(priority, item.Priority.ToString()))
                            continue;
                        var processInstance = connection.OpenProcessInstance(item.ProcInstID);
                        // The short process name is known only after opening the instance, so that
                        // filter is applied last.
                        if (Matches(processName, processInstance.Name))
                            items.Add(new GetWorklistItemsResponse
                            {
                                responseDto = new ResponseDto { ReturnCode = true }, SerialNumber = item.ProcInstID + "_" + item.ActInstDestID,
                                Status = item.Status.ToString(), ActivityName = item.ActivityName, ActivityDisplayName = item.ActivityDisplayName,
                                ProcessName = processInstance.Name, ProcessFullName = item.ProcName, Folio = item.Folio, EventInstanceName = item.EventName,
                                Priority = item.Priority.ToString(), AllocatedUser = item.Destination, Id = item.ID, ActivityId = item.ActID,
                                ActivityInstanceId = item.ActInstID, ActivityInstanceDestinationId = item.ActInstDestID,
                                StartDate = item.StartDate.ToString("s"), ProcessInstanceId = item.ProcInstID, ViewFlow = processInstance.ViewFlow
                            });
                    }
            }
            catch (Exception ex)
            {
                items.Add(new GetWorklistItemsResponse { responseDto = new ResponseDto { Message = ex.Message } });
            }
            return items;
        }
        /// <summary>
        /// The caller owns the returned connection and must dispose it, and every caller here does
        /// so with using. A null user keeps the connection on its own account with no
        /// impersonation.
        /// </summary>
        private Connection Connect(string userIdentity)
        {
            Connection connection = new Connection();
            connection.Open(Host, CurrentConfigurationName);
            if (userIdentity != null)
                connection.ImpersonateUser(userIdentity);
            return connection;
        }
        /// <summary>
        /// Opens the item as the user, reads its fields, then lets act do its work; any failure comes back in responseDto.
        /// </summary>
        private WorkListItemResponse OpenWorklistItem(string userIdentity, string serialNumber, bool allocate,
                                                      System.Action<SourceCode.Workflow.Client.WorklistItem> act)
        {
            // If an exception occurs partway, the response keeps the fields filled so far along
            // with the error message.
            WorkListItemResponse response = new WorkListItemResponse();
            try
            {
                using (Connection connection = this.Connect(userIdentity))
                {
                    var item = connection.OpenWorklistItem(serialNumber, "ASP", allocate);
                    response.workListItem = item;
                    response.SerialNumber = item.SerialNumber;
                    response.Status = item.Status.ToString();
                    response.Data = item.Data;
                    response.ActivityName = item.ActivityInstanceDestination.Name;
                    response.ActivityDisplayName = item.ActivityInstanceDestination.DisplayName;
                    response.ProcessFullName = item.ProcessInstance.FullName;
                    response.Folio = item.ProcessInstance.Folio;
                    response.EventInstanceName = item.EventInstance.Name;
                    response.Priority = item.EventInstance.Priority.ToString();
                    response.AllocatedUser = item.AllocatedUser;
                    response.Id = item.ID;
                    response.ActivityId = item.ActivityInstanceDestination.ActID;
                    response.ActivityInstanceId = item.ActivityInstanceDestination.ActInstID;
                    response.ActivityInstanceDestinationId = item.ActivityInstanceDestination.ID;
                    response.StartDate = item.EventInstance.StartDate.ToString("s");
                    response.ProcessInstanceId = item.ProcessInstance.ID;
                    response.ViewFlow = item.ProcessInstance.ViewFlow;
                    // The action runs while the connection is still open, since the item needs it
                    // to act.
                    if (act != null)
                        act(item);
                }
                // ReturnCode is set only after the action and the connection's disposal both
                // finish without an exception.
                response.responseDto = new ResponseDto { ReturnCode = true };
            }
            catch (Exception ex)
            {
                response.responseDto = new ResponseDto { Message = ex.Message };
            }
            return response;
        }
        private static void SetDataFields(DataFields dataFields, string dataFieldsJson)
        {
            // Null or blank JSON leaves the fields unchanged. Otherwise the text must be a JSON
            // object, and each top-level property sets the field of the same name to the value's
            // text, so {"Amount":5} sets Amount to "5".
            if (!string.IsNullOrWhiteSpace(dataFieldsJson))
                foreach (KeyValuePair<string, JToken> field in JObject.Parse(dataFieldsJson))
                    dataFields[field.Key].Value = field.Value.ToString();
        }
        private static void AddFilter(WorklistCriteria criteria, WCField field, object value)
        {
            // The value is compared as a string, so both null and "" add no criterion.
            if (!string.IsNullOrEmpty(Convert.ToString(value)))
                criteria.AddFilterField(WCLogical.And, field, WCCompare.Equal, value);
        }
        /// <summary>
        /// An empty filter matches every value; otherwise the values must be equal, ignoring case.
        /// </summary>
        private static bool Matches(string filter, string value)
        {
            // A null value never matches a non-empty filter.
            return string.IsNullOrEmpty(filter) || string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);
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
            /// An item passes only if all five filters match, and a null filter field matches
            /// anything.
            /// </summary>
            internal bool MatchesWorklistItem(SourceCode.Workflow.Management.WorklistItem thisItem)
            {
                return Matches(ProcessNameFilter, thisItem.ProcName) && Matches(ActivityNameFilter, thisItem.ActivityName)
                    && Matches(StatusFilter, thisItem.Status.ToString()) && Matches(AllocatedUserFilter, thisItem.Destination)
                    && Matches(FolioFilter, thisItem.Folio);
            }
        }
    }
}
