// Stand-in for the K2 workflow server behind SourceCode.Workflow.Client and SourceCode.Workflow.Management: process
// definitions from processes.xml, instances, worklist items, data fields and folios in workflow.state.xml, both in the
// folder named by K2_STANDIN_HOME (default: current directory), read at each call so separate runs share the state.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.Workflow.StandIn
{
    internal sealed class WorkflowStore
    {
        private string _statePath;

        public XElement Processes { get; private set; }
        public XElement State { get; private set; }

        public static WorkflowStore Load()
        {
            string home = Environment.GetEnvironmentVariable("K2_STANDIN_HOME");
            home = string.IsNullOrEmpty(home) ? Directory.GetCurrentDirectory() : home;
            WorkflowStore store = new WorkflowStore { _statePath = Path.Combine(home, "workflow.state.xml") };
            store.Processes = XDocument.Load(Path.Combine(home, "processes.xml")).Root;
            store.State = File.Exists(store._statePath) ? XDocument.Load(store._statePath).Root : new XElement("state");
            return store;
        }

        public void Save()
        {
            this.State.Save(_statePath);
        }

        public int NextId(string counter)
        {
            int id = ((int?)this.State.Attribute(counter) ?? 0) + 1;
            this.State.SetAttributeValue(counter, id);
            return id;
        }

        public XElement Process(string fullName)
        {
            return this.Processes.Elements("process").FirstOrDefault(p => (string)p.Attribute("fullName") == fullName);
        }

        public XElement Activity(XElement instance, string name)
        {
            return Process((string)instance.Attribute("process")).Elements("activity").FirstOrDefault(a => (string)a.Attribute("name") == name);
        }

        public XElement Instance(int id)
        {
            XElement instance = this.State.Elements("instance").FirstOrDefault(i => (int)i.Attribute("id") == id);
            if (instance == null)
                throw new ArgumentException("Process instance " + id + " was not found.");
            return instance;
        }

        public static string Serial(XElement item)
        {
            return item.Parent.Attribute("id").Value + "_" + item.Attribute("id").Value;
        }

        /// <summary>The item with this serial number; a null user is the server's service account, which may open any item.</summary>
        public XElement Item(string serialNumber, string user, bool act)
        {
            XElement item = this.State.Elements("instance").Elements("item").FirstOrDefault(i => Serial(i) == serialNumber);
            if (item == null)
                throw new ArgumentException("Worklist item '" + serialNumber + "' was not found.");
            if (user != null && (string)item.Attribute("destination") != user && !item.Elements("delegate").Any(d => (string)d.Attribute("user") == user))
                throw new UnauthorizedAccessException("User '" + user + "' has no rights on worklist item " + serialNumber + ".");
            string allocated = (string)item.Attribute("allocatedUser");
            if (act && user != null && !string.IsNullOrEmpty(allocated) && allocated != user)
                throw new InvalidOperationException("Worklist item " + serialNumber + " is allocated to " + allocated + ".");
            return item;
        }

        public void Allocate(XElement item, string user)
        {
            item.SetAttributeValue("status", user == null ? "Available" : "Open");
            item.SetAttributeValue("allocatedUser", user);
        }

        /// <summary>Expires the instance's items and puts a new item for the activity's destination user.</summary>
        public bool Enter(XElement instance, string activityName)
        {
            XElement activity = Activity(instance, activityName);
            if (activity == null || (string)instance.Attribute("status") != "Active")
                return false;
            instance.Elements("item").Remove();
            instance.Add(new XElement("item", new XAttribute("id", NextId("lastItem")), new XAttribute("actInstId", NextId("lastActivityInstance")),
                new XAttribute("activity", activityName), new XAttribute("destination", (string)activity.Attribute("destination")),
                new XAttribute("status", "Available"), new XAttribute("startDate", DateTime.Now)));
            return true;
        }

        public void WriteData(XElement instance, Client.ProcessInstance processInstance)
        {
            if ((string)instance.Attribute("status") != "Active")
                throw new InvalidOperationException("Process instance " + processInstance.ID + " is completed.");
            instance.SetAttributeValue("folio", processInstance.Folio);
            instance.Elements("field").Remove();
            instance.Add(processInstance.DataFields.Select(f => new XElement("field", new XAttribute("name", f.Name), Convert.ToString(f.Value))));
        }

        /// <summary>Ends the item's step with the instance's data and follows the line to the next activity, or completes the instance.</summary>
        public void Complete(XElement item, Client.ProcessInstance processInstance, string next)
        {
            XElement instance = item.Parent;
            WriteData(instance, processInstance);
            item.Remove();
            if (string.IsNullOrEmpty(next))
                instance.SetAttributeValue("status", "Completed");
            else if (!Enter(instance, next))
                throw new InvalidOperationException("Activity '" + next + "' was not found.");
        }
    }
}
