/*
 * Reads license information once through LicenseServiceClient and keeps it in a static dictionary.
 * The two public methods both load it on first use. A license counts as valid only when that
 * dictionary exists and holds at least one entry.
 */
using System.Collections.Generic;
using LicenseService;

namespace Obvabex.Services.SmartK2Helper
{
    public static class LicensingHelper
    {
        static string k2ServClass;
        static string licenseKeyName;
        static Dictionary<string, string> dynamicKeysDictionary;
        private static void SetupCache()
        {
            // A null result from the license service leaves the cache empty, so the next call asks
            // the service again.
            if (dynamicKeysDictionary != null)
                return;
            k2ServClass = "Obvabex.Services";
            licenseKeyName = "Obvabex.LicenseKey";
            dynamicKeysDictionary = LicenseServiceClient.GetLicenseInformation(k2ServClass, licenseKeyName);
        }
        public static bool IsValidLicenseAvailable()
        {
            SetupCache();
            return dynamicKeysDictionary != null && dynamicKeysDictionary.Count > 0;
        }
        public static Dictionary<string, string> ReadAdditonalLicenseInformation()
        {
            SetupCache();
            return dynamicKeysDictionary;
        }
    }
}
