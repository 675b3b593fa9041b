/*
 * Exposes one workflow worklist item as a SmartObject service object, with each public property as
 * a SmartObject property and four service methods: Open, Delegate, Release and Redirect. Each
 * method reads the "WorkflowServer" connection string from application configuration and the
 * server name and port from the service instance configuration. It then builds a new helper, calls
 * it with input properties already set on this instance (UserName, SerialNumber, and sometimes
 * ToUserName), and writes the outcome back onto the same instance. Helper failures and caught
 * exceptions are reported as text in Result rather than thrown, and the instance itself is
 * returned so the runtime can read the mapped return properties.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Obvabex.Services.SmartK2.Data;
using Obvabex.Services.SmartK2.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Configuration;
using Obvabex.Services.SmartK2Helper;
using Obvabex.Services.SmartK2Helper.HelperClasses;

namespace Obvabex.Services.SmartK2.Data
{
    /// <summary>
    /// The first argument is the system name that the SmartObject method and property mappings
    /// refer to, so renaming it breaks existing bindings.
    /// </summary>
    [ServiceObject("WorklistItemObject", "WorklistItem", "Worklist Item Object")]
    class WorklistItemObject
    {
        #region Fields

        /// <summary>
        /// Backing field for ServiceConfiguration, which is read by every method. It must be
        /// assigned before any method runs, because each method indexes it for "WorkflowServer
        /// Name" and "WorkflowServer Port".
        /// </summary>
        ServiceConfiguration _serviceConfig;

        /// <summary>
        /// UserName, ToUserName and SerialNumber act only as inputs in the methods shown. Result is
        /// the only output that Delegate, Release and Redirect produce.
        /// </summary>
        string _serialNumber, _UserName, _ToUserName, _Result;

        /// <summary>
        /// Filled only by a successful Open. After a failed Open these fields keep their previous
        /// values, which is null on a new instance.
        /// </summary>
        string _status, _data, _activityName, _activityDisplayName, _processFullName, _folio, _eventInstanceName, _priority, _allocatedUser;

        /// <summary>
        /// These integer IDs stay 0 on a new instance unless Open succeeds, so 0 cannot be told
        /// apart from an ID that was never loaded.
        /// </summary>
        Int32 _Id, _activityId, _activityInstanceId, _activityInstanceDestinationId;

        string _startDate;


        /// <summary>
        /// EventID is declared as a property but is never assigned by Open.
        /// </summary>
        Int32 _processInstanceId, _eventID;

        /// <summary>
        /// Holds the ViewFlow text copied from the helper response in Open.
        /// </summary>
        string _viewflow;

        #endregion

        #region Service Configuration

        /// <summary>
        /// This property is used for accessing the service configuration as defined under the Service Instance.
        /// Example: This is how to access the value of a field named 'Address' on the Service Instance from your code:
        /// 
        ///     string address = (string)ServiceConfiguration["Address"];
        /// 
        /// </summary>

        public ServiceConfiguration ServiceConfiguration
        {
            // Returns null if the runtime never assigned the configuration, and every method would
            // then fail when it indexes it.
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        #endregion

        #region Properties

        [Property("ID", SoType.Number, "ID", "ID")]
        public Int32 ID
        {
            get { return _Id; }
            set { _Id = value; }
        }

        [Property("ProcessInstanceID", SoType.Number, "ProcessInstanceID", "ProcessInstanceID")]
        public Int32 ProcessInstanceID
        {
            get { return _processInstanceId; }
            set { _processInstanceId = value; }
        }

        [Property("ActivityInstanceDestinationID", SoType.Number, "ActivityInstanceDestinationID", "ActivityInstanceDestinationID")]
        public Int32 ActivityInstanceDestinationID
        {
            get { return _activityInstanceDestinationId; }
            set { _activityInstanceDestinationId = value; }
        }

        [Property("ActivityID", SoType.Number, "ActivityID", "ActivityID")]
        public Int32 ActivityID
        {
            get { return _activityId; }
            set { _activityId = value; }
        }

        [Property("ActivityInstanceID", SoType.Number, "ActivityInstanceID", "ActivityInstanceID")]
        public Int32 ActivityInstanceID
        {
            get { return _activityInstanceId; }
            set { _activityInstanceId = value; }
        }

        [Property("Data", SoType.Text, "Data", "Data")]
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Kept as text: Open copies whatever string the helper returns and does no date parsing.
        /// </summary>
        [Property("StartDate", SoType.Text, "StartDate", "StartDate")]
        public string StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        [Property("AllocatedUser", SoType.Text, "AllocatedUser", "AllocatedUser")]
        public string AllocatedUser
        {
            get { return _allocatedUser; }
            set { _allocatedUser = value; }
        }

        [Property("Priority", SoType.Text, "Priority", "Priority")]
        public string Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// No method in this class writes EventID, and Open does not list it among its return
        /// properties.
        /// </summary>
        [Property("EventID", SoType.Number, "EventID", "EventID")]
        public Int32 EventID
        {
            get { return _eventID; }
            set { _eventID = value; }
        }

        [Property("EventInstanceName", SoType.Text, "EventInstanceName", "EventInstanceName")]
        public string EventInstanceName
        {
            get { return _eventInstanceName; }
            set { _eventInstanceName = value; }
        }

        [Property("Folio", SoType.Text, "Folio", "Folio")]
        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        [Property("Status", SoType.Text, "Status", "Status")]
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        [Property("ActivityName", SoType.Text, "ActivityName", "ActivityName")]
        public string ActivityName
        {
            get { return _activityName; }
            set { _activityName = value; }
        }

        [Property("ActivityDisplayName", SoType.Text, "ActivityDisplayName", "ActivityDisplayName")]
        public string ActivityDisplayName
        {
            get { return _activityDisplayName; }
            set { _activityDisplayName = value; }
        }

        [Property("ProcessFullName", SoType.Text, "ProcessFullName", "ProcessFullName")]
        public string ProcessFullName
        {
            get { return _processFullName; }
            set { _processFullName = value; }
        }

        /// <summary>
        /// Input to every method: it identifies which worklist item Open, Delegate, Release or
        /// Redirect acts on.
        /// </summary>
        [Property("SerialNumber", SoType.Text, "SerialNumber", "SerialNumber")]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        /// <summary>
        /// UserName is the acting user passed to each helper call, for example the user opening the
        /// item or the user releasing it.
        /// </summary>
        [Property("UserName", SoType.Text, "UserName", "UserName")]
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        /// <summary>
        /// Only Delegate and Redirect read ToUserName, as the user who receives the task.
        /// </summary>
        [Property("ToUserName", SoType.Text, "ToUserName", "ToUserName")]
        public string ToUserName
        {
            get { return _ToUserName; }
            set { _ToUserName = value; }
        }

        /// <summary>
        /// After Delegate, Release or Redirect this holds "Success", the helper's error message, or
        /// an exception message. A successful Open never sets it, so it stays empty unless the same
        /// instance had already failed.
        /// </summary>
        [Property("Result", SoType.Text, "Result", "Result")]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        [Property("ViewFlow", SoType.Text, "ViewFlow", "ViewFlow")]
        public string ViewFlow
        {
            get { return _viewflow; }
            set { _viewflow = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Open Work List item to act upon
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="SerialNumber"></param>
        /// <param name="Allocate"></param>
        /// <returns></returns>
        /// Obtener información de la siguiente actividad.
        [Method("Open", MethodType.Read, "Open", "Open work list item by Serial", new[] { "UserName", "SerialNumber" }, new[] { "UserName", "SerialNumber" }, new[] { "Status", "ActivityName", "ActivityDisplayName", "ProcessFullName", "Folio", "EventInstanceName", "Priority", "AllocatedUser", "Data", "ID", "SerialNumber", "ActivityID", "ActivityInstanceID", "ActivityInstanceDestinationID" ,  "StartDate",  "ProcessInstanceID", "ViewFlow", "Result" })]
        public WorklistItemObject Open([Parameter("Allocate", SoType.YesNo, "Allocate", "Allocate", false)]
        bool Allocate = true)
        {
            // This lookup sits outside the try block. If no "WorkflowServer" entry exists, the
            // indexer yields null, the .ConnectionString access throws, and the exception escapes
            // to the caller instead of landing in Result.
            string connectionstr = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;

            try
            {
                SmartK2Helper.SmartK2Helper helper = new SmartK2Helper.SmartK2Helper();

                // Unlike the other three methods, Open reads the server name and port inside the
                // try block. A port such as "abc" therefore raises a FormatException, and a
                // negative or oversized value raises an OverflowException, which appears as text
                // in Result.
                helper.SetConfiguration(connectionstr, ServiceConfiguration["WorkflowServer Name"].ToString(), uint.Parse(ServiceConfiguration["WorkflowServer Port"].ToString()));
                // Allocate is passed straight through to the helper, and UserName and SerialNumber
                // come from the instance properties rather than method parameters.
                WorkListItemResponse response = helper.GetWorkListItemBySerial(UserName, SerialNumber, Allocate);

                // Only ReturnCode decides success. On failure none of the item properties are
                // touched, and only Result carries the helper's message.
                if (response.responseDto.ReturnCode == true)
                {
                    Status = response.Status;
                    ActivityName = response.ActivityName;
                    ActivityDisplayName = response.ActivityDisplayName;
                    ProcessFullName = response.ProcessFullName;
                    Folio = response.Folio;
                    EventInstanceName = response.EventInstanceName;
                    Priority = response.Priority;
                    AllocatedUser = response.AllocatedUser;
                    Data = response.Data;
                    // The response exposes its own Id, which is copied into the SmartObject ID
                    // property and is separate from SerialNumber.
                    ID = response.Id;
                    ActivityID = response.ActivityId;
                    ActivityInstanceID = response.ActivityInstanceId;
                    ActivityInstanceDestinationID = response.ActivityInstanceDestinationId;
                    ProcessInstanceID = response.ProcessInstanceId;
                    StartDate = response.StartDate;
                    ViewFlow = response.ViewFlow;
                }
                else
                {
                    // The helper's failure message is copied as-is; no code or prefix is added to
                    // tell it apart from an exception message in Result.
                    Result = response.responseDto.Message;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the helper or from reading the service configuration ends
                // here. Its message becomes Result, and the instance is still returned as a normal
                // result.
                Result = ex.Message;
            }

            // Returning this lets the runtime read the return properties listed in the Method
            // attribute straight from the fields just set.
            return this;
        }

        /// <summary>
        /// Delegate Task to User
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        /// Direccionar tarea a un usuario específico
        [Method("Delegate", MethodType.Read, "Delegate", "Delegate Task", new[] { "UserName", "ToUserName", "SerialNumber" }, new[] { "UserName", "ToUserName", "SerialNumber" }, new[] { "Result" })]
        public WorklistItemObject Delegate()
        {
            // Configuration is read before the try block. A missing connection string or service
            // key, or a port that uint.Parse rejects, throws to the caller instead of being stored
            // in Result.
            string connectionstr = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            string wfservername = ServiceConfiguration["WorkflowServer Name"].ToString();
            // The port must parse as an unsigned 32-bit integer. For example, "5252" is accepted,
            // while "-1" or "abc" throws.
            uint wfPort = uint.Parse(ServiceConfiguration["WorkflowServer Port"].ToString());

            try
            {
                SmartK2Helper.SmartK2Helper helper = new SmartK2Helper.SmartK2Helper();

                helper.SetConfiguration(connectionstr, wfservername, wfPort);

                // Hands the task from UserName to ToUserName for the item identified by
                // SerialNumber. The helper reports the outcome through responseDto rather than by
                // throwing.
                WorkListItemResponse response = helper.TaskDelegate (UserName, ToUserName, SerialNumber);

                //Validacion exitosa
                if (response.responseDto.ReturnCode == true)
                {
                    // "Success" is a fixed literal, so callers can compare Result against it to
                    // detect success.
                    Result = "Success";
                }
                else
                {
                    Result = response.responseDto.Message;
                }
            }
            catch (Exception ex)
            {
                // Only failures inside the try block reach this point, which means the helper
                // constructor, SetConfiguration or TaskDelegate.
                Result = ex.Message;
            }

            return this;
        }

        /// <summary>
        /// Release the Task
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        [Method("Release", MethodType.Read, "Release", "Release Task by Serial Number", new[] { "UserName", "SerialNumber" }, new[] { "UserName", "SerialNumber" }, new[] { "Result" })]
        public WorklistItemObject Release()
        {
            // As in Delegate, configuration lookup and port parsing happen outside the try block
            // and are not turned into a Result message.
            string connectionstr = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            string wfservername = ServiceConfiguration["WorkflowServer Name"].ToString();
            uint wfPort = uint.Parse(ServiceConfiguration["WorkflowServer Port"].ToString());

            try
            {
                SmartK2Helper.SmartK2Helper helper = new SmartK2Helper.SmartK2Helper();

                helper.SetConfiguration(connectionstr, wfservername, wfPort);

                // Release takes no target user: only UserName and SerialNumber are sent, and any
                // ToUserName set on the instance is ignored.
                WorkListItemResponse response = helper.TaskRelease (UserName, SerialNumber);

                //Validacion exitosa
                if (response.responseDto.ReturnCode == true)
                {
                    // Same fixed "Success" literal as in Delegate and Redirect, so all three
                    // report success the same way.
                    Result = "Success";
                }
                else
                {
                    Result = response.responseDto.Message;
                }
            }
            catch (Exception ex)
            {
                Result = ex.Message;
            }

            return this;
        }

        /// <summary>
        /// Redirect Task API
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        [Method("Redirect", MethodType.Read, "Redirect", "Redirect Task", new[] { "UserName", "ToUserName", "SerialNumber" }, new[] { "UserName", "ToUserName", "SerialNumber" }, new[] { "Result" })]
        public WorklistItemObject Redirect()
        {
            // Same configuration reads as in Delegate. Errors here propagate out of the method
            // instead of setting Result.
            string connectionstr = ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;
            string wfservername = ServiceConfiguration["WorkflowServer Name"].ToString();
            uint wfPort = uint.Parse(ServiceConfiguration["WorkflowServer Port"].ToString());

            try
            {
                SmartK2Helper.SmartK2Helper helper = new SmartK2Helper.SmartK2Helper();

                helper.SetConfiguration(connectionstr, wfservername, wfPort);

                // Takes the same inputs as Delegate but calls TaskRedirect. The difference between
                // the two operations lies entirely in the helper.
                WorkListItemResponse response = helper.TaskRedirect (UserName, ToUserName, SerialNumber);

                //Validacion exitosa
                if (response.responseDto.ReturnCode == true)
                {
                    Result = "Success";
                }
                else
                {
                    // On failure Result holds the helper message unchanged, so it can be any text
                    // other than "Success".
                    Result = response.responseDto.Message;
                }
            }
            catch (Exception ex)
            {
                Result = ex.Message;
            }

            // Returns this same instance, whose only meaningful output for this method is Result.
            return this;
        }
        #endregion

    }


}
