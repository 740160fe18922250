using System;
using System.Globalization;
using System.Resources;
using System.Security.Policy;

namespace NormeDex.ResourceEx
{
    /// <summary>
    /// The LocalizedValue class contains static methods that return localized resources depending on a specified
    /// CultureInfo. The resources contains text for messages, UI, tips, help, links, attributes, and so on.
    /// </summary>
    public static class LocalizedValue
    {
        /// <summary>
        /// Get localized message or path from the file-based resources specified by cultureInfoName.
        /// </summary>
        /// <param name="localeSensitiveResource">The key in the .resx file.</param>
        /// <param name="cultureInfoName">The culture information name, e.g. "en-US".</param>
        /// <param name="Parameters">Specified separator ";" separated format arguments as strings
        ///                          and is used with the String.Format(String, Object) method.</param>
        /// <returns></returns>
        public static string GetString(string localeSensitiveResource, string cultureInfoName, string Parameters = "")
        {
            // #776731 - To get the time format string using the resource settings
            if (localeSensitiveResource == "g_DatetimeFormat" || localeSensitiveResource == "g_LongDatetimeFormat")
            {
                // These two keys never reach the resource files; they are read from the XML config
                // and ignore culture and Parameters.
                return GetDatetimeFormat(localeSensitiveResource == "g_LongDatetimeFormat");
            }
            else
            {
                // Throws CultureNotFoundException for an unknown name and ArgumentNullException
                // for null, before any lookup.
                CultureInfo targetCultureInfo = new CultureInfo(cultureInfoName);
                // Split always returns at least one element, so an empty Parameters gives { "" }
                // and the format branch below always runs.
                string[] _pars = Parameters.Split(';');
                // The path is relative to the current working directory, not the application
                // folder, and a new manager is built on every call.
                ResourceManager rm = ResourceManager.CreateFileBasedResourceManager("NormeDex.ResourceEx.MSReportTemplates", ".\\Resource", null);

                if (_pars.Length > 0)
                {
                    string str = rm.GetString(localeSensitiveResource, targetCultureInfo);
                    // Example: "Page {0} of {1}" with "3;10" gives "Page 3 of 10"; a placeholder
                    // index beyond the argument count throws FormatException.
                    return string.Format(str, _pars);
                }

                return rm.GetString(localeSensitiveResource, targetCultureInfo);
            }
        }


        /// <summary>
        /// Get localized message or path from local resources.
        /// </summary>
        /// <param name="localeSensitiveResource">The key in the .resx file.</param>
        /// <returns></returns>
        public static string GetString(string localeSensitiveResource)
        {
            // #776731 - To get the time format string using the resource settings
            if (localeSensitiveResource == "g_DatetimeFormat" || localeSensitiveResource == "g_LongDatetimeFormat")
            {
                return GetDatetimeFormat(localeSensitiveResource == "g_LongDatetimeFormat");
            }
            else
            {
                // Uses the "NormeDex" base name with the current UI culture, unlike the overload
                // above.
                ResourceManager rm = ResourceManager.CreateFileBasedResourceManager("NormeDex", ".\\Resource", null);
                return rm.GetString(localeSensitiveResource);
            }
        }


        /// <summary>
        /// Get the datetime format.
        /// isLongFormat is true return long format, otherwise return short format.
        /// Long format e.g. "yyyy/M/d hh:mm:ss tt"
        /// Short format e.g. "yyyy/M/d"
        /// </summary>
        /// <param name="isLongFormat"></param>
        /// <returns></returns>
        public static string GetDatetimeFormat(bool isLongFormat = false)
        {
            string datetimeFormat = string.Empty;

            // Relative path, so the config is found only when the working directory holds it;
            // otherwise the result is an empty string.
            string configPath = ".\\NormeDex.ResourceEx.config";

            XMLAdapter XMLAdapter = new XMLAdapter();

            // The file is read and deserialized again on every call; nothing is cached.
            XMLAdapter.LoadConfig(configPath);
            return isLongFormat ? XMLAdapter.GetLongDatetimeFormat() : XMLAdapter.GetShortDatetimeFormat();
        }
    }
}
