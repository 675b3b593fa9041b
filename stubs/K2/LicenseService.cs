// Stand-in for the licence service of the product's maker. It holds no licence and validates no key:
// every licence read is empty and every key check is refused.
using System.Collections.Generic;

namespace LicenseService
{
    public static class LicenseServiceClient
    {
        /// <summary>The key/value pairs of the licence held for a service class; none are held here.</summary>
        public static Dictionary<string, string> GetLicenseInformation(string serviceClass, string licenseKeyName)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>Asks the service to validate a licence key; the stand-in refuses every key.</summary>
        public static bool ValidateLicenseKey(string serviceClass, string licenseKey)
        {
            return false;
        }
    }
}
