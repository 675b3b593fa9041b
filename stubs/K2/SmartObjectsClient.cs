// Stand-in for the K2 SmartObject client API (SourceCode.SmartObjects.Client): SmartObjects defined in smartobjects.xml
// in the folder named by K2_STANDIN_HOME (default: current directory), rows kept in smartobjects.rows.xml there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Client
{
    public class SmartObjectClientServer
    {
        private static readonly object RowsLock = new object();

        public Connection Connection { get; private set; }

        public void CreateConnection()
        {
            this.Connection = new Connection();
        }

        public SmartObject GetSmartObject(string name)
        {
            var so = new SmartObject { Name = name };
            foreach (var p in Definition(name).Elements("property"))
                so.Properties.Add(new SmartProperty { Name = (string)p.Attribute("name") });
            foreach (var m in Definition(name).Elements("method").Where(m => (string)m.Attribute("type") == "list"))
                so.ListMethods.Add(new SmartListMethod { Name = (string)m.Attribute("name") });
            return so;
        }

        public SmartObject ExecuteScalar(SmartObject so)
        {
            // Only create and read methods run here, and any other type, such as update or delete,
            // throws. The K2 client runs every scalar method type through ExecuteScalar, including
            // update, delete and execute methods.
            var type = MethodType(so, "create", "read");
            var key = (string)Definition(so.Name).Elements("property").FirstOrDefault(p => (string)p.Attribute("type") == "autonumber")?.Attribute("name");
            lock (RowsLock)
            {
                var rows = LoadRows();
                var mine = rows.Root.Elements("row").Where(r => (string)r.Attribute("smartobject") == so.Name).ToList();
                if (type == "create")
                {
                    if (key != null)
                        so.Properties[key].Value = (mine.Select(r => long.Parse(Value(r, key) ?? "0")).DefaultIfEmpty(0).Max() + 1).ToString();
                    rows.Root.Add(new XElement("row", new XAttribute("smartobject", so.Name),
                        so.Properties.Where(p => p.Value != null).Select(p => new XElement("property", new XAttribute("name", p.Name), p.Value))));
                    rows.Save(RowsPath());
                    return so;
                }
                if (key == null || string.IsNullOrEmpty(so.Properties[key].Value))
                    throw new Exception("Read method '" + so.MethodToExecute + "' needs a value for the key property.");
                var row = mine.FirstOrDefault(r => Value(r, key) == so.Properties[key].Value);
                if (row == null)
                    throw new Exception("SmartObject '" + so.Name + "' has no row with " + key + " = " + so.Properties[key].Value + ".");
                foreach (var p in so.Properties)
                    p.Value = Value(row, p.Name);
                return so;
            }
        }

        public SmartObjectList ExecuteList(SmartObject so)
        {
            MethodType(so, "list");
            var filters = so.Properties.Where(p => !string.IsNullOrEmpty(p.Value)).ToList();
            var list = new SmartObjectList();
            lock (RowsLock)
            {
                foreach (var row in LoadRows().Root.Elements("row").Where(r => (string)r.Attribute("smartobject") == so.Name))
                {
                    if (filters.Any(f => Value(row, f.Name) != f.Value))
                        continue;
                    var item = GetSmartObject(so.Name);
                    foreach (var p in item.Properties)
                        p.Value = Value(row, p.Name);
                    list.SmartObjectsList.Add(item);
                }
            }
            return list;
        }

        #region Store

        private string MethodType(SmartObject so, params string[] allowed)
        {
            if (this.Connection == null || !this.Connection.IsConnected)
                throw new Exception("The connection to the SmartObject server is not open.");
            var method = Definition(so.Name).Elements("method").FirstOrDefault(m => (string)m.Attribute("name") == so.MethodToExecute);
            if (method == null)
                throw new Exception("Method '" + so.MethodToExecute + "' does not exist on SmartObject '" + so.Name + "'.");
            var type = (string)method.Attribute("type");
            if (!allowed.Contains(type))
                throw new Exception("Method '" + so.MethodToExecute + "' of SmartObject '" + so.Name + "' is a " + type + " method.");
            return type;
        }

        private static string Home()
        {
            var home = Environment.GetEnvironmentVariable("K2_STANDIN_HOME");
            return string.IsNullOrEmpty(home) ? Directory.GetCurrentDirectory() : home;
        }

        private static XElement Definition(string name)
        {
            var path = Path.Combine(Home(), "smartobjects.xml");
            var so = File.Exists(path) ? XDocument.Load(path).Root.Elements("smartobject").FirstOrDefault(e => (string)e.Attribute("name") == name) : null;
            if (so == null)
                throw new Exception("SmartObject '" + name + "' does not exist.");
            return so;
        }

        private static string RowsPath()
        {
            return Path.Combine(Home(), "smartobjects.rows.xml");
        }

        private static XDocument LoadRows()
        {
            return File.Exists(RowsPath()) ? XDocument.Load(RowsPath()) : new XDocument(new XElement("rows"));
        }

        private static string Value(XElement row, string name)
        {
            return (string)row.Elements("property").FirstOrDefault(p => (string)p.Attribute("name") == name);
        }

        #endregion
    }

    public class Connection
    {
        public bool IsConnected { get; private set; }

        /// <summary>
        /// This stub opens the connection for any non-empty string and only sets a flag. The K2
        /// client uses the connection string to connect to the K2 host server, and fails when that
        /// server cannot be reached or the user cannot be authenticated.
        /// </summary>
        public void Open(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentException("The connection string is empty.");
            this.IsConnected = true;
        }

        public void Close()
        {
            this.IsConnected = false;
        }
    }

    public class SmartObject
    {
        public SmartObject()
        {
            this.Properties = new SmartPropertyCollection();
            this.ListMethods = new List<SmartListMethod>();
        }

        public string Name { get; set; }
        public string MethodToExecute { get; set; }
        public SmartPropertyCollection Properties { get; private set; }
        public List<SmartListMethod> ListMethods { get; private set; }
    }

    public class SmartListMethod
    {
        public string Name { get; set; }
    }

    public class SmartPropertyCollection : IEnumerable<SmartProperty>
    {
        private readonly List<SmartProperty> _items = new List<SmartProperty>();

        public SmartProperty this[string name]
        {
            get
            {
                var property = _items.FirstOrDefault(p => p.Name == name);
                if (property == null)
                    throw new Exception("Property '" + name + "' does not exist.");
                return property;
            }
        }

        internal void Add(SmartProperty property)
        {
            _items.Add(property);
        }

        public IEnumerator<SmartProperty> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SmartProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SmartObjectList
    {
        public SmartObjectList()
        {
            this.SmartObjectsList = new List<SmartObject>();
        }

        public List<SmartObject> SmartObjectsList { get; private set; }
    }
}
