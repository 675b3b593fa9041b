/*
 * Carries one worklist item's details as plain settable properties, so callers get the item's
 * serial number, status, activity, process, folio, event, priority, allocated user, ids, start
 * date and view-flow link without touching the workflow API. Each item also carries a ResponseDto
 * that tells whether it was read or why reading failed. The raw client WorklistItem can be
 * attached as well. Instances are filled with object initializers, and both constructors leave
 * every property at its default.
 */
using SourceCode.Workflow.Client;
namespace Obvabex.Services.SmartK2Helper.HelperClasses
{
    public class GetWorklistItemsResponse
    {
        ResponseDto _responseDto;
        WorklistItem _workListItem;
        string _serialNumber;
        string _status;
        string _data;
        string _activityName;
        string _activityDisplayName;
        string _processName;
        string _processFullName;
        string _folio;
        string _eventInstanceName;
        string _priority;
        int _id;
        string _link;
        string _allocatedUser;
        int _activityId;
        int _activityInstanceId;
        int _activityInstanceDestinationId;
        string _startDate;
        int _processInstanceId;
        string _viewFlow;

        public GetWorklistItemsResponse()
        {
        }

        public GetWorklistItemsResponse(bool DevelopmentGetLocalK2Server)
        {
        }

        public ResponseDto responseDto { get; set; }

        public WorklistItem workListItem { get; set; }

        public string SerialNumber { get; set; }

        public string Status { get; set; }
        
        public string Data { get; set; }
        
        public string ActivityName { get; set; }
        
        public string ActivityDisplayName { get; set; }
        
        public string ProcessName { get; set; }
        
        public string ProcessFullName { get; set; }
        
        public string Folio { get; set; }
        
        public string EventInstanceName { get; set; }
        
        public string Priority { get; set; }
        
        public string AllocatedUser { get; set; }
        
        public int Id { get; set; }
        
        public string Link { get; set; }
        
        public int ActivityId { get; set; }
        
        public int ActivityInstanceId { get; set; }
        
        public int ActivityInstanceDestinationId { get; set; }
        
        public string StartDate { get; set; }

        public int ProcessInstanceId { get; set; }
        
        public string ViewFlow { get; set; }
    }
}
