// Stand-in for the K2 workflow management API (SourceCode.Workflow.Management) over the stand-in workflow server (Workflow.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Workflow.StandIn;

namespace SourceCode.Workflow.Management
{
    public enum WorklistItemStatus { Available, Open }

    public class WorkflowManagementServer
    {
        private string _server;
        private bool _open;

        /// <summary>
        /// The port is not kept, and Open only checks that a server name was given; the real
        /// management server opens a network connection to that host and port.
        /// </summary>
        public WorkflowManagementServer(string server, uint port)
        {
            _server = server;
        }

        public void Open()
        {
            if (string.IsNullOrEmpty(_server))
                throw new ArgumentException("No workflow server was given.");
            _open = true;
        }

        /// <summary>All users' items; an empty argument does not filter, dates compare with the item's start date.</summary>
        public WorklistItems GetWorklistItems(string destination, string processName, string activityName, string eventName,
                                              string folio, string fromDate, string toDate)
        {
            WorkflowStore store = Store();
            WorklistItems items = new WorklistItems();
            items.AddRange(store.State.Elements("instance").Elements("item").Select(i => new WorklistItem(store, i)).Where(i =>
                Any(destination, i.Destination) && Any(processName, i.ProcName) && Any(activityName, i.ActivityName) && Any(eventName, i.EventName)
                && Any(folio, i.Folio) && (string.IsNullOrEmpty(fromDate) || i.StartDate >= DateTime.Parse(fromDate))
                && (string.IsNullOrEmpty(toDate) || i.StartDate <= DateTime.Parse(toDate))));
            return items;
        }

        public ProcessInstances GetProcessInstances(int procInstId)
        {
            WorkflowStore store = Store();
            XElement instance = store.Instance(procInstId);
            ProcessInstances instances = new ProcessInstances();
            instances.Add(new ProcessInstance { ID = procInstId, ProcID = (int)store.Process((string)instance.Attribute("process")).Attribute("id") });
            return instances;
        }

        public Activities GetProcActivities(int procId)
        {
            Activities activities = new Activities();
            activities.AddRange(Store().Processes.Elements("process").Where(p => (int)p.Attribute("id") == procId).Elements("activity")
                .Select(a => new Activity { Name = (string)a.Attribute("name"), DisplayName = (string)a.Attribute("displayName") }));
            return activities;
        }

        /// <summary>Expires the instance's current items and starts the activity; false when the activity is unknown or the instance has ended.</summary>
        public bool GotoActivity(int procInstId, string activityName)
        {
            WorkflowStore store = Store();
            if (!store.Enter(store.Instance(procInstId), activityName))
                return false;
            store.Save();
            return true;
        }

        private WorkflowStore Store()
        {
            if (!_open)
                throw new InvalidOperationException("The connection is not open.");
            return WorkflowStore.Load();
        }

        private static bool Any(string filter, string value)
        {
            return string.IsNullOrEmpty(filter) || filter == value;
        }
    }

    public class WorklistItem
    {
        internal WorklistItem(WorkflowStore store, XElement item)
        {
            XElement instance = item.Parent, activity = store.Activity(instance, (string)item.Attribute("activity"));
            this.ID = (int)item.Attribute("id");
            this.ProcInstID = (int)instance.Attribute("id");
            this.ActInstDestID = this.ID;
            this.ActInstID = (int)item.Attribute("actInstId");
            this.ActID = (int)activity.Attribute("id");
            this.ProcName = (string)instance.Attribute("process");
            this.ActivityName = (string)activity.Attribute("name");
            this.ActivityDisplayName = (string)activity.Attribute("displayName");
            this.EventName = (string)activity.Attribute("event");
            this.Priority = (int?)activity.Attribute("priority") ?? 1;
            this.Folio = (string)instance.Attribute("folio");
            this.Destination = (string)item.Attribute("destination");
            this.Status = (WorklistItemStatus)Enum.Parse(typeof(WorklistItemStatus), (string)item.Attribute("status"));
            this.StartDate = (DateTime)item.Attribute("startDate");
        }

        public int ID { get; private set; }
        public int ProcInstID { get; private set; }
        public int ActInstDestID { get; private set; }
        public int ActInstID { get; private set; }
        public int ActID { get; private set; }
        public string ProcName { get; private set; }
        public string ActivityName { get; private set; }
        public string ActivityDisplayName { get; private set; }
        public string EventName { get; private set; }
        public int Priority { get; private set; }
        public string Folio { get; private set; }
        public string Destination { get; private set; }
        public WorklistItemStatus Status { get; private set; }
        public DateTime StartDate { get; private set; }
    }

    public class WorklistItems : List<WorklistItem>
    {
    }

    public class ProcessInstance
    {
        public int ID { get; internal set; }
        public int ProcID { get; internal set; }
    }

    public class ProcessInstances : List<ProcessInstance>
    {
    }

    public class Activity
    {
        public string Name { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public class Activities : List<Activity>
    {
    }
}
