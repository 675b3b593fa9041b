// Stand-in for the K2 workflow client API (SourceCode.Workflow.Client) over the stand-in workflow server (Workflow.cs).
// Synchronous and asynchronous calls both finish their work before they return.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Workflow.StandIn;

namespace SourceCode.Workflow.Client
{
    public enum WorklistStatus { Available, Open, Allocated }

    public enum DestinationType { User }

    public enum WCField { ProcessFullName, ProcessName, ProcessFolio, ActivityName, EventName, EventPriority, WorklistItemStatus }

    public enum WCCompare { Equal }

    public enum WCLogical { And }

    public class Connection : IDisposable
    {
        private string _server;
        private string _user;

        /// <summary>Records the server; there is no server process to reach.</summary>
        public void Open(string server, string connectionString)
        {
            // The connectionString argument is never read, so no credentials are checked in this
            // stub; the real K2 Connection.Open uses that string to authenticate against the
            // server.
            if (string.IsNullOrEmpty(server))
                throw new ArgumentException("No workflow server was given.");
            _server = server;
        }

        public void ImpersonateUser(string userName)
        {
            Store();
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("No user name was given to impersonate.");
            _user = userName;
        }

        public ProcessInstance CreateProcessInstance(string processName)
        {
            XElement process = Store().Process(processName);
            if (process == null)
                throw new ArgumentException("Process '" + processName + "' was not found.");
            return new ProcessInstance(process, null);
        }

        public void StartProcessInstance(ProcessInstance processInstance, bool sync)
        {
            WorkflowStore store = Store();
            if (processInstance.ID != 0)
                throw new InvalidOperationException("Process instance " + processInstance.ID + " is already started.");
            XElement instance = new XElement("instance", new XAttribute("id", store.NextId("lastInstance")), new XAttribute("process", processInstance.FullName),
                new XAttribute("originator", _user ?? string.Empty), new XAttribute("status", "Active"), new XAttribute("startDate", DateTime.Now));
            store.State.Add(instance);
            store.WriteData(instance, processInstance);
            store.Enter(instance, (string)store.Process(processInstance.FullName).Element("activity").Attribute("name"));
            store.Save();
            processInstance.ID = (int)instance.Attribute("id");
        }

        public ProcessInstance OpenProcessInstance(int procInstId)
        {
            WorkflowStore store = Store();
            XElement instance = store.Instance(procInstId);
            return new ProcessInstance(store.Process((string)instance.Attribute("process")), instance);
        }

        public WorklistItem OpenWorklistItem(string serialNumber, string platform, bool alloc)
        {
            WorkflowStore store = Store();
            XElement item = store.Item(serialNumber, _user, alloc);
            if (alloc && _user != null)
            {
                store.Allocate(item, _user);
                store.Save();
            }
            return new WorklistItem(store, item, _user);
        }

        /// <summary>The acting user's items: those sent or delegated to the user.</summary>
        public Worklist OpenWorklist(WorklistCriteria criteria)
        {
            WorkflowStore store = Store();
            Worklist worklist = new Worklist();
            worklist.AddRange(store.State.Elements("instance").Elements("item")
                .Where(i => (string)i.Attribute("destination") == _user || i.Elements("delegate").Any(d => (string)d.Attribute("user") == _user))
                .Select(i => new WorklistItem(store, i, _user)).Where(criteria.Matches));
            return worklist;
        }

        public void Close()
        {
            _server = null;
            _user = null;
        }

        public void Dispose()
        {
            Close();
        }

        private WorkflowStore Store()
        {
            if (_server == null)
                throw new InvalidOperationException("The connection is not open.");
            return WorkflowStore.Load();
        }
    }

    public class ProcessInstance
    {
        private string _viewFlow;

        internal ProcessInstance(XElement process, XElement instance)
        {
            this.FullName = (string)process.Attribute("fullName");
            this.Name = (string)process.Attribute("name");
            this._viewFlow = (string)process.Parent.Attribute("viewFlow") ?? string.Empty;
            this.DataFields = new DataFields();
            if (instance == null)
            {
                this.Folio = string.Empty;
                this.DataFields.AddRange(process.Elements("dataField").Select(f => new DataField { Name = (string)f.Attribute("name"), Value = (string)f.Attribute("default") }));
                return;
            }
            this.ID = (int)instance.Attribute("id");
            this.Folio = (string)instance.Attribute("folio");
            this.DataFields.AddRange(instance.Elements("field").Select(f => new DataField { Name = (string)f.Attribute("name"), Value = f.Value }));
        }

        public int ID { get; internal set; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string Folio { get; set; }
        public DataFields DataFields { get; private set; }

        public string ViewFlow
        {
            get { return _viewFlow.Replace("{ProcessInstanceID}", this.ID.ToString()); }
        }

        public void Update()
        {
            WorkflowStore store = WorkflowStore.Load();
            store.WriteData(store.Instance(this.ID), this);
            store.Save();
        }
    }

    public class DataFields : List<DataField>
    {
        public DataField this[string name]
        {
            get
            {
                DataField field = Find(f => f.Name == name);
                if (field == null)
                    throw new ArgumentException("Data field '" + name + "' does not exist.");
                return field;
            }
        }
    }

    public class DataField
    {
        public string Name { get; internal set; }
        public object Value { get; set; }
    }

    public class WorklistItem
    {
        private string _user;

        internal WorklistItem(WorkflowStore store, XElement item, string user)
        {
            XElement activity = store.Activity(item.Parent, (string)item.Attribute("activity"));
            XElement delegated = item.Elements("delegate").FirstOrDefault(d => (string)d.Attribute("user") == user);
            _user = user;
            this.ID = (int)item.Attribute("id");
            this.SerialNumber = WorkflowStore.Serial(item);
            this.AllocatedUser = (string)item.Attribute("allocatedUser") ?? string.Empty;
            this.Status = this.AllocatedUser == string.Empty ? WorklistStatus.Available : (user == null || this.AllocatedUser == user ? WorklistStatus.Open : WorklistStatus.Allocated);
            this.Data = ((string)activity.Attribute("data") ?? string.Empty).Replace("{SerialNumber}", this.SerialNumber);
            this.ProcessInstance = new ProcessInstance(store.Process((string)item.Parent.Attribute("process")), item.Parent);
            this.ActivityInstanceDestination = new ActivityInstanceDestination
            {
                ID = this.ID, ActID = (int)activity.Attribute("id"), ActInstID = (int)item.Attribute("actInstId"),
                Name = (string)activity.Attribute("name"), DisplayName = (string)activity.Attribute("displayName")
            };
            this.EventInstance = new EventInstance { Name = (string)activity.Attribute("event"), Priority = (int?)activity.Attribute("priority") ?? 1, StartDate = (DateTime)item.Attribute("startDate") };
            this.Actions = new Actions();
            string[] allowed = delegated == null || (string)item.Attribute("destination") == user ? null : ((string)delegated.Attribute("actions")).Split(',');
            this.Actions.AddRange(activity.Elements("action").Select(a => new Action(this, (string)a.Attribute("name"), (string)a.Attribute("next")))
                .Where(a => allowed == null || allowed.Contains(a.Name)));
            this.NextActivity = (string)activity.Attribute("next");
        }

        public int ID { get; private set; }
        public string SerialNumber { get; private set; }
        public WorklistStatus Status { get; private set; }
        public string AllocatedUser { get; private set; }
        public string Data { get; private set; }
        public ProcessInstance ProcessInstance { get; private set; }
        public ActivityInstanceDestination ActivityInstanceDestination { get; private set; }
        public EventInstance EventInstance { get; private set; }
        public Actions Actions { get; private set; }
        internal string NextActivity { get; private set; }

        public void Release()
        {
            Change((store, item) =>
            {
                if (string.IsNullOrEmpty((string)item.Attribute("allocatedUser")))
                    throw new InvalidOperationException("Worklist item " + this.SerialNumber + " is not allocated.");
                store.Allocate(item, null);
            });
        }

        public void Redirect(string userName)
        {
            Change((store, item) =>
            {
                item.SetAttributeValue("destination", Required(userName));
                item.Elements("delegate").Remove();
                store.Allocate(item, null);
            });
        }

        public void Delegate(Destinations destinations)
        {
            Change((store, item) => item.Add(destinations.Select(d => new XElement("delegate",
                new XAttribute("user", Required(d.Name)), new XAttribute("actions", string.Join(",", d.AllowedActions))))));
        }

        /// <summary>Ends the step without an action: the process follows the activity's default line.</summary>
        public void Finish()
        {
            Change((store, item) => store.Complete(item, this.ProcessInstance, this.NextActivity));
        }

        internal void Change(System.Action<WorkflowStore, XElement> change)
        {
            WorkflowStore store = WorkflowStore.Load();
            change(store, store.Item(this.SerialNumber, _user, true));
            store.Save();
        }

        private static string Required(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("No destination user was given.");
            return userName;
        }
    }

    public class ActivityInstanceDestination
    {
        public int ID { get; internal set; }
        public int ActID { get; internal set; }
        public int ActInstID { get; internal set; }
        public string Name { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public class EventInstance
    {
        public string Name { get; internal set; }
        public int Priority { get; internal set; }
        public DateTime StartDate { get; internal set; }
    }

    public class Action
    {
        private WorklistItem _item;
        private string _next;

        internal Action(WorklistItem item, string name, string next)
        {
            _item = item;
            _next = next;
            this.Name = name;
        }

        public string Name { get; private set; }

        public void Execute(bool sync)
        {
            _item.Change((store, item) => store.Complete(item, _item.ProcessInstance, _next));
        }
    }

    public class Actions : List<Action>
    {
        /// <summary>Null when the item has no action of that name.</summary>
        public Action this[string name]
        {
            get { return Find(a => a.Name == name); }
        }
    }

    public class Destination
    {
        public Destination()
        {
            this.AllowedActions = new List<string>();
        }

        public string Name { get; set; }
        public DestinationType DestinationType { get; set; }
        public List<string> AllowedActions { get; private set; }
    }

    public class Destinations : List<Destination>
    {
    }

    public class Worklist : List<WorklistItem>
    {
    }

    public class WorklistCriteria
    {
        private List<KeyValuePair<WCField, object>> _filters = new List<KeyValuePair<WCField, object>>();

        /// <summary>
        /// The logical and compare arguments are dropped, so every filter here is a
        /// case-insensitive equality joined by And; the real K2 WorklistCriteria applies the
        /// WCLogical and WCCompare values it is given.
        /// </summary>
        public void AddFilterField(WCLogical logical, WCField field, WCCompare compare, object value)
        {
            _filters.Add(new KeyValuePair<WCField, object>(field, value));
        }

        internal bool Matches(WorklistItem item)
        {
            return _filters.All(f => string.Equals(Value(item, f.Key), Convert.ToString(f.Value), StringComparison.OrdinalIgnoreCase));
        }

        private static string Value(WorklistItem item, WCField field)
        {
            switch (field)
            {
                case WCField.ProcessFullName: return item.ProcessInstance.FullName;
                case WCField.ProcessName: return item.ProcessInstance.Name;
                case WCField.ProcessFolio: return item.ProcessInstance.Folio;
                case WCField.ActivityName: return item.ActivityInstanceDestination.Name;
                case WCField.EventName: return item.EventInstance.Name;
                case WCField.EventPriority: return item.EventInstance.Priority.ToString();
                default: return item.Status.ToString();
            }
        }
    }
}
