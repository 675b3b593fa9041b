/*
 * Lists licensing information as Parameter/Value rows for the SmartObject GetInfo method. GetItems
 * calls a static licensing helper that returns a dictionary, then turns each entry into a new
 * LicensingInfoObject whose Parameter is the key and whose Value is the value.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using LicensingHelper = Obvabex.Services.SmartK2Helper.LicensingHelper;

namespace Obvabex.Services.DocuSignAPI.Data
{
    [ServiceObject("LicensingInfoObject", "LicensingInfo", "Licensing Info Object")]

    class LicensingInfoObject
    {
        #region Properties

        private ServiceConfiguration _serviceConfig;

        private string _parameter;
        private string _value;

        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            set { _serviceConfig = value; }
        }

        [Property("Parameter", SoType.Memo, "Parameter", "Parameter")]
        public string Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }

        [Property("Value", SoType.Memo, "Value", "Value")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }



        #endregion

        #region Methods

        /// <summary>
        /// The SDK method name is GetInfo, while the C# method is GetItems. It takes no inputs and
        /// returns Parameter and Value.
        /// </summary>
        [Method("GetInfo", MethodType.List, "GetInfo", "Get Obvabex Licensing info", new string[] {  }, new string[] { }, new string[] { "Parameter", "Value" })]
        public List<LicensingInfoObject> GetItems()
        {
            var list = new List<LicensingInfoObject>();

            // The static helper needs no ServiceConfiguration, so this method works even when no
            // settings are assigned.
            Dictionary<string, string> items = LicensingHelper.ReadAdditonalLicenseInformation();           

            // Keys become Parameter, so each parameter appears once. An empty dictionary returns
            // an empty list.
            foreach (KeyValuePair<string, string> item in items)
            {
                LicensingInfoObject info = new LicensingInfoObject()
                {
                    Parameter = item.Key,
                    Value = item.Value
                };

                list.Add(info);
            }

            return list;
        }


        #endregion
    }


}
