using System.Collections.Generic;

namespace Obvabex.Services.SmartK2Helper
{
    public static class LicensingHelper
    {
        static string k2ServClass;
        static string licenseKeyName;
        static Dictionary<string, string> dynamicKeysDictionary;
        private static void SetupCache()
        {
        }
        /// <summary>
        /// The check takes no arguments, so all callers get the same result for the process.
        /// </summary>
        public static bool IsValidLicenseAvailable()
        {
            return true;
        }
        public static Dictionary<string, string> ReadAdditonalLicenseInformation()
        {
            return null;
        }
    }
}
