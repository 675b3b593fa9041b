// Stand-in for the K2 SmartObject service SDK: the members this project's brokers call, and the part of the
// SmartObject server that runs attribute-decorated service objects (Execute).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Transactions;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK
{
    public abstract class ServiceAssemblyBase : IEnlistmentNotification
    {
        private readonly Service _service = new Service();
        private readonly ServicePackage _servicePackage = new ServicePackage();

        public Service Service { get { return _service; } }
        public ServicePackage ServicePackage { get { return _servicePackage; } }

        public virtual string GetConfigSection()
        {
            var sb = new StringBuilder("<serviceconfig>");
            foreach (var item in Service.ServiceConfiguration.Items)
                sb.AppendFormat("<setting name=\"{0}\" required=\"{1}\">{2}</setting>", Esc(item.Name), item.Required, Esc(Convert.ToString(item.Value)));
            return sb.Append("</serviceconfig>").ToString();
        }

        public virtual string DescribeSchema()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("<service name=\"{0}\">", Esc(Service.Name));
            foreach (var so in Service.ServiceObjects)
            {
                sb.AppendFormat("<serviceobject name=\"{0}\" type=\"{1}\">", Esc(so.Name), Esc(so.Type.FullName));
                foreach (var m in so.Methods)
                    sb.AppendFormat("<method name=\"{0}\" type=\"{1}\"/>", Esc(m.Name), m.Type);
                sb.Append("</serviceobject>");
            }
            return sb.Append("</service>").ToString();
        }

        /// <summary>
        /// The host's part: runs the first method of each service object in the package on a new instance of its
        /// type and turns what it returns into rows of the method's return properties.
        /// </summary>
        public virtual void Execute()
        {
            try
            {
                // Only the first method of each service object runs here, and each pass overwrites
                // ResultTable, so only the last object's rows remain. The real SmartObject server
                // runs the method that a call names.
                foreach (var so in Service.ServiceObjects)
                    ServicePackage.ResultTable = Run(so, so.Methods[0]);
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        private DataTable Run(ServiceObject so, Method method)
        {
            foreach (var required in method.RequiredProperties)
                if (string.IsNullOrEmpty(Convert.ToString(so.Properties[required].Value)))
                    throw new ArgumentException("Required property '" + required + "' has no value.");

            // The .NET property behind each service object property, looked up once for the inputs and every row.
            var members = so.Type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(p => p.GetCustomAttributes(typeof(PropertyAttribute), false).Cast<PropertyAttribute>().Select(a => new { a.Name, Property = p }))
                .ToDictionary(m => m.Name, m => m.Property);
            object target = Activator.CreateInstance(so.Type, true);
            var configProperty = so.Type.GetProperty("ServiceConfiguration");
            if (configProperty != null)
                configProperty.SetValue(target, Service.ServiceConfiguration);
            foreach (var name in method.InputProperties)
            {
                var property = so.Properties[name];
                if (property.Value != null)
                    members[name].SetValue(target, ConvertValue(property.Value, members[name].PropertyType));
            }

            var info = so.Type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(mi => mi.GetCustomAttributes(typeof(MethodAttribute), false).Cast<MethodAttribute>().Any(a => a.Name == method.Name));
            var args = info.GetParameters().Select(p =>
            {
                var attr = (ParameterAttribute)p.GetCustomAttributes(typeof(ParameterAttribute), false).FirstOrDefault();
                var parameter = attr == null ? null : method.MethodParameters.FirstOrDefault(mp => mp.Name == attr.Name);
                if (parameter != null && parameter.Value != null)
                    return ConvertValue(parameter.Value, p.ParameterType);
                if (parameter != null && parameter.IsRequired)
                    throw new ArgumentException("Required parameter '" + parameter.Name + "' has no value.");
                return p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            }).ToArray();
            object result = info.Invoke(target, args);

            var table = new DataTable(so.Name);
            foreach (var name in method.ReturnProperties)
                table.Columns.Add(name, typeof(object));
            IEnumerable rows = result is IEnumerable && !(result is string) ? (IEnumerable)result : new[] { result };
            foreach (var row in rows)
            {
                if (row == null)
                    continue;
                var values = method.ReturnProperties.Select(name => members[name].GetValue(row) ?? DBNull.Value).ToArray();
                table.Rows.Add(values);
            }
            return table;
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Esc(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? string.Empty);
        }

        public virtual void Extend()
        {
        }

        #region IEnlistmentNotification

        public virtual void Commit(Enlistment enlistment)
        {
            enlistment.Done();
        }

        public virtual void InDoubt(Enlistment enlistment)
        {
            enlistment.Done();
        }

        public virtual void Prepare(PreparingEnlistment preparingEnlistment)
        {
            preparingEnlistment.Prepared();
        }

        public virtual void Rollback(Enlistment enlistment)
        {
            enlistment.Done();
        }

        #endregion
    }

    public class Service
    {
        public Service()
        {
            MetaData = new MetaData();
            ServiceObjects = new ServiceObjectCollection();
            ServiceConfiguration = new ServiceConfiguration(this);
        }

        public string Name { get; set; }
        public MetaData MetaData { get; private set; }
        public ServiceConfiguration ServiceConfiguration { get; private set; }
        public ServiceObjectCollection ServiceObjects { get; private set; }
    }

    public class ServiceObjectCollection : List<ServiceObject>
    {
        public ServiceObject this[string name]
        {
            get { return this.FirstOrDefault(so => so.Name == name || so.MetaData.DisplayName == name); }
        }

        public ServiceObject Create(ServiceObject serviceObject)
        {
            Add(serviceObject);
            return serviceObject;
        }
    }

    public class ServicePackage
    {
        public ServicePackage()
        {
            ServiceMessages = new ServiceMessageCollection();
        }

        public ServiceMessageCollection ServiceMessages { get; private set; }
        public bool IsSuccessful { get; set; }
        public DataTable ResultTable { get; set; }
    }

    public class ServiceMessage
    {
        public string Message { get; set; }
        public MessageSeverity Severity { get; set; }
    }

    public class ServiceMessageCollection : List<ServiceMessage>
    {
        public void Add(string message, MessageSeverity severity)
        {
            Add(new ServiceMessage { Message = message, Severity = severity });
        }
    }
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Authentication
{
    public enum AuthenticationMode
    {
        Impersonate,
        Service,
        Static,
        SSO,
        OAuth
    }
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
    public enum SoType { Text, Memo, Number, Decimal, YesNo, DateTime, Date, Time, File, Image, Guid, Autonumber, AutoGuid, HyperLink, MultiValue, Xml }

    public enum MethodType { Create, Read, Update, Delete, List, Execute }

    public enum MessageSeverity { Error, Warning, Information }
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceObjectAttribute : Attribute
    {
        public ServiceObjectAttribute(string name, string displayName, string description)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
        public PropertyAttribute(string name, SoType type, string displayName, string description)
        {
            Name = name;
            Type = type;
            DisplayName = displayName;
            Description = description;
        }

        public string Name { get; private set; }
        public SoType Type { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MethodAttribute : Attribute
    {
        public MethodAttribute(string name, MethodType type, string displayName, string description,
            string[] requiredProperties, string[] inputProperties, string[] returnProperties)
        {
            Name = name;
            Type = type;
            DisplayName = displayName;
            Description = description;
            RequiredProperties = requiredProperties;
            InputProperties = inputProperties;
            ReturnProperties = returnProperties;
        }

        public string Name { get; private set; }
        public MethodType Type { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public string[] RequiredProperties { get; private set; }
        public string[] InputProperties { get; private set; }
        public string[] ReturnProperties { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string name, SoType type, string displayName, string description, bool isRequired)
        {
            Name = name;
            Type = type;
            DisplayName = displayName;
            Description = description;
            IsRequired = isRequired;
        }

        public string Name { get; private set; }
        public SoType Type { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public bool IsRequired { get; private set; }
    }
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    using SourceCode.SmartObjects.Services.ServiceSDK.Authentication;

    public class MetaData
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    public class ServiceAuthentication
    {
        public AuthenticationMode AuthenticationMode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ConfigurationItem
    {
        public string Name { get; set; }
        public bool Required { get; set; }
        public object Value { get; set; }
    }

    public class ServiceConfiguration
    {
        private readonly List<ConfigurationItem> _items = new List<ConfigurationItem>();

        public ServiceConfiguration(Service parent)
        {
            Parent = parent;
            ServiceAuthentication = new ServiceAuthentication();
        }

        public Service Parent { get; private set; }
        public ServiceAuthentication ServiceAuthentication { get; private set; }
        public IList<ConfigurationItem> Items { get { return _items; } }

        public void Add(string name, bool required, object defaultValue)
        {
            var item = _items.FirstOrDefault(i => i.Name == name);
            if (item == null)
                _items.Add(new ConfigurationItem { Name = name, Required = required, Value = defaultValue });
            else
                item.Required = required;
        }

        public object this[string name]
        {
            get
            {
                var item = _items.FirstOrDefault(i => i.Name == name);
                return item == null ? null : item.Value;
            }
            set
            {
                var item = _items.FirstOrDefault(i => i.Name == name);
                if (item == null)
                    _items.Add(new ConfigurationItem { Name = name, Value = value });
                else
                    item.Value = value;
            }
        }
    }

    public class Property
    {
        public string Name { get; set; }
        public SoType SoType { get; set; }
        public string DisplayName { get; set; }
        public object Value { get; set; }
    }

    public class PropertyCollection : List<Property>
    {
        public Property this[string name]
        {
            get
            {
                var property = this.FirstOrDefault(p => p.Name == name);
                if (property == null)
                    throw new ArgumentException("Unknown property '" + name + "'.");
                return property;
            }
        }
    }

    public class MethodParameter
    {
        public string Name { get; set; }
        public SoType SoType { get; set; }
        public bool IsRequired { get; set; }
        public object Value { get; set; }
    }

    public class Method
    {
        public Method()
        {
            MethodParameters = new List<MethodParameter>();
        }

        public string Name { get; set; }
        public MethodType Type { get; set; }
        public string DisplayName { get; set; }
        public string[] RequiredProperties { get; set; }
        public string[] InputProperties { get; set; }
        public string[] ReturnProperties { get; set; }
        public List<MethodParameter> MethodParameters { get; private set; }
    }

    public class ServiceObject
    {
        public ServiceObject(Type type)
        {
            Type = type;
            MetaData = new MetaData();
            Properties = new PropertyCollection();
            Methods = new List<Method>();
            var attr = (ServiceObjectAttribute)type.GetCustomAttributes(typeof(ServiceObjectAttribute), false).First();
            Name = attr.Name;
            MetaData.DisplayName = attr.DisplayName;
            MetaData.Description = attr.Description;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var p in type.GetProperties(all))
                foreach (PropertyAttribute pa in p.GetCustomAttributes(typeof(PropertyAttribute), false))
                    Properties.Add(new Property { Name = pa.Name, SoType = pa.Type, DisplayName = pa.DisplayName });
            foreach (var m in type.GetMethods(all))
                foreach (MethodAttribute ma in m.GetCustomAttributes(typeof(MethodAttribute), false))
                {
                    var method = new Method
                    {
                        Name = ma.Name, Type = ma.Type, DisplayName = ma.DisplayName,
                        RequiredProperties = ma.RequiredProperties, InputProperties = ma.InputProperties, ReturnProperties = ma.ReturnProperties
                    };
                    foreach (var parameter in m.GetParameters())
                        foreach (ParameterAttribute pa in parameter.GetCustomAttributes(typeof(ParameterAttribute), false))
                            method.MethodParameters.Add(new MethodParameter { Name = pa.Name, SoType = pa.Type, IsRequired = pa.IsRequired });
                    Methods.Add(method);
                }
        }

        public string Name { get; set; }
        public Type Type { get; private set; }
        public MetaData MetaData { get; private set; }
        public PropertyCollection Properties { get; private set; }
        public List<Method> Methods { get; private set; }
    }
}
