/*
 * Rebrands localized text: every string lookup goes through the base resource manager, then
 * placeholder tokens are replaced with names picked by the configured product name. GetString
 * fetches the raw text and hands it to Customisation, which does the substitution. Errors are
 * logged rather than thrown.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using SyviRioApi.Common;

namespace DICommon.Resources
{
    public class DIResourceManager : ResourceManager
    {
        public DIResourceManager(string baseName, Assembly assembly) : base(baseName, assembly) { }

        public override string GetString(string name, CultureInfo resourceCulture)
        {
            string message = base.GetString(name, resourceCulture);
            // The product name is read from configuration on every call, so a change to it affects
            // later lookups without recreating the manager.
            return Customisation(message, DIConfig.DIConfigInstance.ProductName);
        }

        private string Customisation(string message, string productName)
        {
            try
            {
                // A missing resource (null) comes back as an empty string, so callers never
                // receive null from this manager.
                if (string.IsNullOrEmpty(message)) return string.Empty;
                if (message.Contains("%PRODUCT NAME%") || message.Contains("%COMPANY NAME%") || message.Contains("%DMS NAME%"))
                {
                    // A product name that matches no case leaves the placeholders in the text
                    // unchanged.
                    switch (productName)
                    {
                        case "Hivework™ Data Importer":
                            message = message.Replace("%PRODUCT NAME%", productName);
                            message = message.Replace("%DMS NAME%", "Hivework™ Portal");
                            message = message.Replace("%COMPANY NAME%", "Hivework™");

                            break;

                        case "PRISM Data Importer":
                            message = message.Replace("%PRODUCT NAME%", productName);
                            message = message.Replace("%DMS NAME%", "PRISM Doc");
                            message = message.Replace("%COMPANY NAME%", "Prism Imaging");

                            break;

                        case "NIMBA Data Importer":
                            message = message.Replace("%PRODUCT NAME%", productName);
                            message = message.Replace("%DMS NAME%", "Nimba Cloud");
                            message = message.Replace("%COMPANY NAME%", "NimbaWorks");

                            break;

                        case "CL Data Importer":
                            message = message.Replace("%PRODUCT NAME%", productName);
                            message = message.Replace("%DMS NAME%", "CL GED");
                            message = message.Replace("%COMPANY NAME%", "Cardon Lemaire");

                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // If a replacement throws, the message is returned with whatever replacements had
                // already been made.
                LogFileManager.Error("", typeof (DIResourceManager), e);
            }
            return message;
        }
    }
}
