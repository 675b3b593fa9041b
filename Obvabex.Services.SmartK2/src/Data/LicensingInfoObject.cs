/*
 * Exposes licensing details as a list service object of parameter/value rows. GetItems asks the
 * licensing helper for its key/value pairs. It turns each pair into a new instance with the key in
 * Parameter and the value in Value. The instance GetItems is called on only serves as the entry
 * point.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;
using Helper = Obvabex.Services.SmartK2Helper.LicensingHelper;

namespace Obvabex.Services.SmartK2.Data
{
    [ServiceObject("LicensingInfoObject", "LicensingInfo", "Licensing Info Object")]
    class LicensingInfoObject
    {
        private ServiceConfiguration _serviceConfig;

        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        private string _parameter;
        [Property("Parameter", SoType.Text, "Parameter", "Parameter")]
        public string Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }

        private string _value;
        [Property("Value", SoType.Text, "Value", "Value")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public LicensingInfoObject()
        { }

        /// <summary>
        /// There are no required or input properties, so every pair the helper yields is returned,
        /// in the helper's enumeration order. An empty result from the helper gives an empty list.
        /// </summary>
        [Method("GetInfo", SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "GetInfo", "Get Obvabex Licensing info",
        new string[] { },
        new string[] { },
        new string[]
        {
            "Parameter", "Value"
        })]

        public List<LicensingInfoObject> GetItems()
        {
            List<LicensingInfoObject> results = new List<LicensingInfoObject>();

            var dict = Helper.ReadAdditonalLicenseInformation();

            foreach (KeyValuePair<string, string> kvp in dict)
            {
                // Each row is a separate instance, so rows never share Parameter or Value with the
                // instance that produced them.
                LicensingInfoObject newInfo = new LicensingInfoObject {  Parameter = kvp.Key, Value = kvp.Value};
                results.Add(newInfo);
            }

            return results;
        }
    }

}
