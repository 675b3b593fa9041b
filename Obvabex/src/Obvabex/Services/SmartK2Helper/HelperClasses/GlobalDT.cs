/*
 * Plain data holders for worklist results. Each pairs a ResponseDto with its payload: a list of
 * action strings in one, and in the other a workflow-client WorklistItem alongside separate text
 * and integer fields.
 */
using System;
using SourceCode.Workflow.Client;
using System.Collections.Generic;

namespace Obvabex.Services.SmartK2Helper.HelperClasses
{
    //Get Worklist item action response
    public class WorklistItemActionResponse
    {
        public ResponseDto responseDto { get; set; }
        /// <summary>
        /// Action names are kept as plain strings, and the list is null until assigned.
        /// </summary>
        public List<string> actionDto { get; set; }
        

    }
    //Get Worklist item response
    public class WorkListItemResponse
    {
        public ResponseDto responseDto { get; set; }
        /// <summary>
        /// The client's item object sits beside the flat fields below, and both stay null unless
        /// set.
        /// </summary>
        public WorklistItem workListItem { get; set; }
        public String SerialNumber { get; set; }
        public String Status { get; set; }
        public String Data { get; set; }
        public String ActivityName { get; set; }
        public String ActivityDisplayName { get; set; }
        public String ProcessFullName { get; set; }
        public String Folio { get; set; }
        public String EventInstanceName { get; set; }
        public String Priority { get; set; }
        public String AllocatedUser { get; set; }

        /// <summary>
        /// Integer ids default to zero, so an unset id reads the same as zero.
        /// </summary>
        public int Id { get; set; }
        public int ActivityId { get; set; }
        public int ActivityInstanceId { get; set; }
        public int ActivityInstanceDestinationId { get; set; }
        /// <summary>
        /// The start date is held as text, so any parsing is left to callers.
        /// </summary>
        public String StartDate { get; set; }
        public int ProcessInstanceId { get; set; }
        public String ViewFlow { get; set; }

    }
        
}
