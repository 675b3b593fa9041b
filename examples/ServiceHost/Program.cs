// The K2 SmartObject server's part for the examples: loads a service broker, configures a service instance from a
// settings file, describes its schema and executes one method of a service object.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Authentication;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace ServiceHost
{
    public class BrokerHost
    {
        /// <summary>
        /// Snapshot of the service objects taken by DescribeSchema; Execute looks objects up here
        /// because it clears the broker's own ServiceObjects list, so lookups still work on later
        /// calls, and before DescribeSchema the list is empty and every Execute throws.
        /// </summary>
        private List<ServiceObject> _described = new List<ServiceObject>();

        public BrokerHost(string brokerPath)
        {
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(brokerPath));
            // Takes the first concrete ServiceAssemblyBase subclass in GetTypes order; if the
            // assembly has none, First throws InvalidOperationException.
            Type type = assembly.GetTypes().First(t => typeof(ServiceAssemblyBase).IsAssignableFrom(t) && !t.IsAbstract);
            // Passing true lets a non-public parameterless constructor be used.
            Broker = (ServiceAssemblyBase)Activator.CreateInstance(type, true);
        }

        public ServiceAssemblyBase Broker { get; private set; }

        public IEnumerable<string> Messages
        {
            // Each message becomes "Severity: Message"; Fail prints these after a failed describe
            // or execute.
            get { return Broker.ServicePackage.ServiceMessages.Select(m => m.Severity + ": " + m.Message); }
        }

        /// <summary>Lines "Key=Value": service configuration keys, AuthenticationMode and UserName.</summary>
        public void ApplySettings(string settingsPath)
        {
            foreach (string line in File.ReadAllLines(settingsPath))
            {
                // Splits only at the first '=', so "Filter = a=b " gives key "Filter" and value
                // "a=b"; blank lines have no '=' and are skipped.
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq < 0)
                    continue;
                ApplySetting(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
        }

        public void ApplySetting(string key, string value)
        {
            ServiceConfiguration config = Broker.Service.ServiceConfiguration;
            // Key names are matched case-sensitively, while the AuthenticationMode value is parsed
            // ignoring case and throws on an unknown name; every other key goes into the
            // configuration indexer.
            if (key == "AuthenticationMode")
                config.ServiceAuthentication.AuthenticationMode = (AuthenticationMode)Enum.Parse(typeof(AuthenticationMode), value, true);
            else if (key == "UserName")
                config.ServiceAuthentication.UserName = value;
            else
                config[key] = value;
        }

        public bool DescribeSchema()
        {
            Broker.DescribeSchema();
            // ToList copies the objects so the snapshot stays filled when Execute later clears the
            // broker's list.
            _described = Broker.Service.ServiceObjects.ToList();
            return Broker.ServicePackage.IsSuccessful;
        }

        /// <summary>Runs "Object.Method" with "Property=Value" inputs and parameters; null when the call failed.</summary>
        public DataTable Execute(string objectMethod, IDictionary<string, string> values)
        {
            // Without a dot, IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int dot = objectMethod.IndexOf('.');
            string objectName = objectMethod.Substring(0, dot), methodName = objectMethod.Substring(dot + 1);
            // An object matches by either its system name or its display name.
            ServiceObject described = _described.FirstOrDefault(so => so.Name == objectName || so.MetaData.DisplayName == objectName);
            if (described == null)
                throw new ArgumentException("Unknown service object '" + objectName + "'.");
            // A fresh ServiceObject of the described type carries the call, so the described
            // snapshot is never filled with values.
            ServiceObject call = new ServiceObject(described.Type);
            Method method = call.Methods.FirstOrDefault(m => m.Name == methodName || m.DisplayName == methodName);
            if (method == null)
                throw new ArgumentException("Unknown method '" + methodName + "' of " + objectName + ".");
            // Pruning to the one chosen method leaves the broker a single method to run.
            call.Methods.RemoveAll(m => m != method);
            foreach (KeyValuePair<string, string> value in values)
            {
                // A key naming a method parameter sets that parameter; only otherwise is it used
                // as a property name.
                MethodParameter parameter = method.MethodParameters.FirstOrDefault(p => p.Name == value.Key);
                if (parameter != null)
                    parameter.Value = value.Value;
                else
                    call.Properties[value.Key].Value = value.Value;
            }
            // The broker's objects are replaced by just this call, and old messages are cleared so
            // Messages reports only this execution.
            Broker.Service.ServiceObjects.Clear();
            Broker.Service.ServiceObjects.Create(call);
            Broker.ServicePackage.ServiceMessages.Clear();
            Broker.Execute();
            return Broker.ServicePackage.IsSuccessful ? Broker.ServicePackage.ResultTable : null;
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            // Exit code 2 means bad usage, 1 a failed describe or execute, 0 success.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: ServiceHost <broker.dll> <settings file> [ServiceObject.Method [Property=Value ...]]");
                return 2;
            }
            BrokerHost host = new BrokerHost(args[0]);
            // The config section is requested before the settings file writes its values into the
            // configuration.
            host.Broker.GetConfigSection();
            host.ApplySettings(args[1]);
            if (!host.DescribeSchema())
                return Fail(host);
            // With no method argument, only the described objects and their method names are
            // listed.
            if (args.Length < 3)
            {
                Console.WriteLine("Service: " + host.Broker.Service.Name);
                foreach (ServiceObject so in host.Broker.Service.ServiceObjects)
                    Console.WriteLine("  " + so.MetaData.DisplayName + " (" + so.Name + "): " + string.Join(", ", so.Methods.Select(m => m.Name)));
                return 0;
            }

            // "Name" without '=' gets an empty value; a repeated name makes ToDictionary throw
            // ArgumentException.
            Dictionary<string, string> values = args.Skip(3).Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            DataTable table = host.Execute(args[2], values);
            if (table == null)
                return Fail(host);
            foreach (DataRow row in table.Rows)
                Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "=" + row[c])));
            Console.WriteLine(table.Rows.Count + " row(s)");
            return 0;
        }

        static int Fail(BrokerHost host)
        {
            foreach (string message in host.Messages)
                Console.WriteLine(message);
            return 1;
        }
    }
}
