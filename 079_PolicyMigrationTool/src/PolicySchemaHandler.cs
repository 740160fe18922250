/*
 * Builds, for each product, the list of policy schemas declared by the installed widget
 * components, then uses them to turn a version 1 settings JSON into a managed_settings JSON.
 * LoadAllProductPolicySchema must run first, since it creates and fills m_joPolicySchemas, which
 * GenerateManagedSetting reads. Loading asks an external PHP script which widget pool folder is
 * current, then scans each component folder there for component.xml, which supplies the product
 * ID, and for policy_schema.js, which supplies the schema. Generation pairs every schema with
 * every v1 component entry of the same wcomponent_name, copies the schema's settings with their
 * defaults, and for four component names overwrites chosen values with flat v1 fields.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities;

namespace PolicyMigrationTool
{
    class PolicySchemaHandler
    {
        /// <summary>
        /// Relative to the install path; the trailing backslash lets the pool folder name be added
        /// by plain concatenation.
        /// </summary>
        private const String m_strWidgetpoolPath = "WebUI\\WebApp\\widget\\repository\\widgetPool\\";
        private const String m_strWidgetComponentSubPath = "widgetComponent\\";
        /// <summary>
        /// Keyed by product ID, and each value is a JArray holding the policy_schema tokens of that
        /// product's components in directory enumeration order. It stays null until
        /// LoadAllProductPolicySchema has run.
        /// </summary>
        private JObject m_joPolicySchemas;

        public PolicySchemaHandler()
        {

        }

        /// <summary>
        /// Returns -1 when the component folder does not exist and 0 otherwise; folders whose files
        /// are missing or fail to parse are skipped without changing the result. Each call starts
        /// from a new empty JObject, which is assigned before the existence check, so even the -1
        /// path leaves an empty schema set rather than null.
        /// </summary>
        public int LoadAllProductPolicySchema()
        {
            String strInstallPath = CommonRegistry.GetCalledorInstallPath();
            // For example, with install path C:\App and a pool name of wp2, this gives
            // C:\App\WebUI\WebApp\widget\repository\widgetPool\wp2\widgetComponent\.
            String strWidgetPath = Path.Combine(strInstallPath, m_strWidgetpoolPath) + GetCurrentWPPath(strInstallPath) + "\\" + m_strWidgetComponentSubPath;

            m_joPolicySchemas = new JObject();
            Logger.Instance.DebugFormat("Widget component path. ({0}).", strWidgetPath);
            if (!Directory.Exists(strWidgetPath))
            {
                Logger.Instance.ErrorFormat("Widget component path is not exists. ({0}).", strWidgetPath);
                return -1;
            }
            DirectoryInfo di = new DirectoryInfo(strWidgetPath);
            foreach (DirectoryInfo widgetComponentFolder in di.GetDirectories())
            {                
                Logger.Instance.DebugFormat("Process widget component folder : {0}", widgetComponentFolder.Name);
                String strPath = Path.Combine(widgetComponentFolder.FullName, "component.xml");
                // A folder without component.xml is skipped, and one whose policy_schema.js is
                // missing or has no policy_schema property gives a null token and is skipped as
                // well.
                if (File.Exists(strPath))
                {
                    String product = GetProductFromComponentInfoFile(strPath);
                    JToken token = LoadPolicySchema(product, widgetComponentFolder.FullName);
                    if ((object)token != null)
                    {
                        // The first schema for a product creates that product's array and later
                        // ones are appended, so several components can add to the same product.
                        if (m_joPolicySchemas[product] == null)
                        {
                            JArray jatemp = new JArray();
                            m_joPolicySchemas[product] = jatemp;
                        }
                        ((JArray)m_joPolicySchemas[product]).Add(token);
                        Logger.Instance.DebugFormat("Single policy schema : {0}", token.ToString());
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the empty string when the product has no loaded schema, when strSettings is not
        /// valid JSON, or when it has no "data" array; Main reads an empty result as "no managed
        /// settings". Otherwise it returns compact JSON shaped as {"managed_settings":[...]}, whose
        /// array may be empty when no component name matches.
        /// </summary>
        public String GenerateManagedSetting(String strProductID, String strSettings)
        {
            if ((object)m_joPolicySchemas[strProductID] == null)
            {
                return String.Empty;
            }

            JObject jaCurrentPolicySettings = null;
            try
            {
                jaCurrentPolicySettings = JsonConvert.DeserializeObject<JObject>(strSettings);
            }
            catch (JsonReaderException)
            {
                return String.Empty;
            }

            if (jaCurrentPolicySettings == null || jaCurrentPolicySettings["data"] == null || jaCurrentPolicySettings["data"].Type != JTokenType.Array)
            {
                return String.Empty;
            }

            JArray jaWCUsSchema = (JArray)m_joPolicySchemas[strProductID];
            JArray jaV1Settings = (JArray)jaCurrentPolicySettings["data"];
            JArray jaManagedSetting = new JArray();
            JObject joManagedSettings = new JObject();

            // Every schema is checked against every v1 entry, so a component listed twice in the
            // v1 data gives two managed entries. Output order follows the schema list first, then
            // the v1 list. Both arrays are expected to hold only objects that carry
            // wcomponent_name.
            foreach (JObject singleWCUSchema in jaWCUsSchema)
            {
                foreach (JObject singleV1WCUSetting in jaV1Settings)
                {
                    // Check wcomponent_name equal between schema and v1 setting or not
                    if (singleWCUSchema["wcomponent_name"].ToString() == singleV1WCUSetting["wcomponent_name"].ToString())
                    {
                        JObject singleWCUManagedSetting = singleWCUGenerateWCUManagedSetting(singleWCUSchema, singleV1WCUSetting);
                        if (singleWCUManagedSetting != null)
                        {
                            jaManagedSetting.Add(singleWCUManagedSetting);
                        }
                    }
                }
            }

            joManagedSettings["managed_settings"] = jaManagedSetting;
            Logger.Instance.DebugFormat("managed_settings : {0}", joManagedSettings.ToString());
            // Formatting.None gives single-line JSON for storage in the profile, while the debug
            // log above uses the indented ToString form.
            return joManagedSettings.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Returns the text of category_product_id under the first /wcomponent/categories/category
        /// element. Only a parse failure (XmlException) is turned into an empty string; callers
        /// check that the file exists before calling.
        /// </summary>
        private String GetProductFromComponentInfoFile(String strWComponentFileName)
        {
            XmlDocument xmlSchema = null;

            try
            {
                xmlSchema = new XmlDocument();
                xmlSchema.Load(strWComponentFileName);
            }
            catch (XmlException)
            {
                Logger.Instance.ErrorFormat("Can't load widget component configuration file.{0}", strWComponentFileName);
                return String.Empty;
            }


            // SelectSingleNode returns the first match in document order, so a component that
            // lists several categories is filed under its first one only.
            XmlNode xnCategoryID = xmlSchema.CreateNavigator().SelectSingleNode("/wcomponent/categories/category").UnderlyingObject as XmlNode;

            return xnCategoryID.SelectSingleNode("category_product_id").InnerXml;
        }

        /// <summary>
        /// Returns the "policy_schema" property of the file's top-level object, or null when the
        /// file is missing, cannot be parsed, is empty, or has no such property.
        /// </summary>
        private JToken LoadPolicySchema(String productID, String strWComponentPath)
        {
            JObject fullSchema = null;
            String strSchemaFile = Path.Combine(strWComponentPath, "policy_schema.js");
            try
            {
                using (StreamReader sr = File.OpenText(strSchemaFile))
                {
                    // An empty file or a bare JSON null deserializes to null, and the check below
                    // catches that case.
                    fullSchema = (JObject)new JsonSerializer().Deserialize(sr, typeof(JObject));
                    if (fullSchema == null)
                    {
                        Logger.Instance.ErrorFormat("Can't deserialize policy schema from file.{0}", strSchemaFile);
                        return null;
                    }
                    return fullSchema["policy_schema"];
                }
            }
            catch (JsonReaderException)
            {
                Logger.Instance.ErrorFormat("JsonReaderException. Can't deserialize policy schema from file.{0}", strSchemaFile);
                return null;
            }
            catch (FileNotFoundException)
            {
                // A missing schema file is logged at debug level rather than as an error, and the
                // component is then skipped by the caller.
                Logger.Instance.DebugFormat("Policy schema file can't be found.{0}", strSchemaFile);
                return null;
            }
        }

        /// <summary>
        /// Builds one managed entry for a component, taking its name and version from the schema
        /// and creating one setting for each entry in the schema's settings array. Here
        /// jaV1Settings holds the schema's settings, and the v1 component entry is used only by
        /// SetValueBySettings. A schema setting with no matching v1 field keeps the schema's
        /// default value.
        /// </summary>
        private JObject singleWCUGenerateWCUManagedSetting(JObject singleWCUSchema, JObject singleV1WCUSetting)
        {
            JObject singleWCUManagedSetting = new JObject();
            JArray jaSettings = new JArray();
            JArray jaV1Settings = (JArray)singleWCUSchema["settings"];

            // Create single WCU setting with name and version
            singleWCUManagedSetting["wcomponent_name"] = singleWCUSchema["wcomponent_name"].ToString();
            singleWCUManagedSetting["wcomponent_version"] = singleWCUSchema["wcomponent_version"].ToString();

            foreach (JObject singleV1Setting in jaV1Settings)
            {
                // Create item setting, item setting schema only contain these 6 basic properties.
                JObject joSetting = new JObject();
                joSetting["name"] = singleV1Setting["name"].ToString();
                if (singleV1Setting["setting_mode"] == null)
                {
                    // If V1 doesn't define setting_mode, we use customized
                    joSetting["setting_mode"] = 1;
                }
                else
                {
                    joSetting["setting_mode"] = singleV1Setting["setting_mode"];
                }
                // If the schema setting has no default_inheritance_permission, the property is
                // stored as JSON null.
                joSetting["inheritance_permission"] = singleV1Setting["default_inheritance_permission"];
                // value and base_value both start from the schema setting's value, and
                // SetValueBySettings writes only through value.
                joSetting["value"] = singleV1Setting["value"];
                joSetting["base_value"] = singleV1Setting["value"];                

                // The name is read back from the entry built above, which holds the schema's
                // wcomponent_name, so the overrides below match on the schema's name.
                SetValueBySettings(singleWCUManagedSetting["wcomponent_name"].ToString(), ref joSetting, singleV1WCUSetting);

                jaSettings.Add(joSetting);
            }

            // Set jaSettings to item settings
            singleWCUManagedSetting["settings"] = jaSettings;

            return singleWCUManagedSetting;
        }

        /// <summary>
        /// Overwrites parts of joSetting["value"] with flat fields of the v1 component entry,
        /// chosen by component name and setting name. A branch runs only when its v1 field exists
        /// and the setting name matches exactly, and it returns after writing, so at most one
        /// override applies to each setting. Unknown component or setting names leave the schema
        /// defaults as they are. Every write indexes into joSetting["value"], so that value must be
        /// a JSON object in the schema.
        /// </summary>
        private void SetValueBySettings(String strWCUName, ref JObject joSetting, JObject singleV1WCUSetting)
        {
            // OSCE - product's WCC, Manual Scan
            if (strWCUName == "comOSCEMSS")
            {
                // ExtList
                if (singleV1WCUSetting["ExtList"] != null && joSetting["name"].ToString() == "osce-manualscan-extlist")
                {
                    // ToString stores the v1 field as a string whatever its JSON type: a string
                    // comes through without quotes, and the number 5 becomes "5".
                    joSetting["value"]["ExtList"] = singleV1WCUSetting["ExtList"].ToString();
                    return;
                }

                // ExcludedFolder, v1 was seperated by '|'
                if (singleV1WCUSetting["ExcludedFolder"] != null && joSetting["name"].ToString() == "osce-manualscan-excludedfolders")
                {
                    // For example, a v1 ExcludedFolder of "C:\a|D:\b" becomes ["C:\a","D:\b"]
                    // under value.ExcludedFolder, with isEmpty set to 0.
                    SetExcludedData(singleV1WCUSetting["ExcludedFolder"].ToString(), '|', "ExcludedFolder", ref joSetting);
                    return;
                }

                // ExcludedFile, v1 save was seperated by '|'
                if (singleV1WCUSetting["ExcludedFile"] != null && joSetting["name"].ToString() == "osce-manualscan-excludedfiles")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedFile"].ToString(), '|', "ExcludedFile", ref joSetting);
                    return;
                }

                // ExcludedExt, v1 save was seperated by ','
                if (singleV1WCUSetting["ExcludedExt"] != null && joSetting["name"].ToString() == "osce-manualscan-excludedexts")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedExt"].ToString(), ',', "ExcludedExt", ref joSetting);
                    return;
                }
            }
            // OSCE - product's WCC, Real time Scan
            else if (strWCUName == "comOSCERTSS")
            {
                // ExtList
                if (singleV1WCUSetting["ExtList"] != null && joSetting["name"].ToString() == "osce-realtimescan-extlist")
                {
                    // This component, Scan Now and Scheduled Scan repeat the manual scan mapping,
                    // with setting names carrying their own prefix.
                    joSetting["value"]["ExtList"] = singleV1WCUSetting["ExtList"].ToString();
                    return;
                }

                // ExcludedFolder, v1 was seperated by '|'
                if (singleV1WCUSetting["ExcludedFolder"] != null && joSetting["name"].ToString() == "osce-realtimescan-excludedfolders")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedFolder"].ToString(), '|', "ExcludedFolder", ref joSetting);
                    return;
                }

                // ExcludedFile, v1 save was seperated by '|'
                if (singleV1WCUSetting["ExcludedFile"] != null && joSetting["name"].ToString() == "osce-realtimescan-excludedfiles")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedFile"].ToString(), '|', "ExcludedFile", ref joSetting);
                    return;
                }

                // ExcludedExt, v1 save was seperated by ','
                if (singleV1WCUSetting["ExcludedExt"] != null && joSetting["name"].ToString() == "osce-realtimescan-excludedexts")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedExt"].ToString(), ',', "ExcludedExt", ref joSetting);
                    return;
                }
            }
            // OSCE - product's WCC, Scan Now
            else if (strWCUName == "comOSCESNS")
            {
                // ExtList
                if (singleV1WCUSetting["ExtList"] != null && joSetting["name"].ToString() == "osce-scannow-extlist")
                {
                    joSetting["value"]["ExtList"] = singleV1WCUSetting["ExtList"].ToString();
                    return;
                }

                // ExcludedFolder, v1 was seperated by '|'
                if (singleV1WCUSetting["ExcludedFolder"] != null && joSetting["name"].ToString() == "osce-scannow-excludedfolders")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedFolder"].ToString(), '|', "ExcludedFolder", ref joSetting);
                    return;
                }

                // ExcludedFile, v1 save was seperated by '|'
                if (singleV1WCUSetting["ExcludedFile"] != null && joSetting["name"].ToString() == "osce-scannow-excludedfiles")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedFile"].ToString(), '|', "ExcludedFile", ref joSetting);
                    return;
                }

                // ExcludedExt, v1 save was seperated by ','
                if (singleV1WCUSetting["ExcludedExt"] != null && joSetting["name"].ToString() == "osce-scannow-excludedexts")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedExt"].ToString(), ',', "ExcludedExt", ref joSetting);
                    return;
                }
            }
            // OSCE - product's WCC, Scheduled Scan
            else if (strWCUName == "comOSCESSS")
            {
                // ScheduledScanTime
                if (singleV1WCUSetting["Frequency"] != null &&
                    singleV1WCUSetting["DayOfWeek"] != null &&
                    singleV1WCUSetting["DayOfMonth"] != null &&
                    singleV1WCUSetting["WeekOrdinalOfMonth"] != null &&
                    singleV1WCUSetting["WeekdayOfMonth"] != null &&
                    singleV1WCUSetting["Hour"] != null &&
                    singleV1WCUSetting["Minute"] != null &&
                    joSetting["name"].ToString() == "osce-scheduledscan-scheduledtime")
                {
                    // All seven schedule fields must be present before any is copied, so a partial
                    // v1 schedule leaves the whole schema default in place. Each field is stored
                    // as a string.
                    joSetting["value"]["Frequency"] = singleV1WCUSetting["Frequency"].ToString();
                    joSetting["value"]["DayOfWeek"] = singleV1WCUSetting["DayOfWeek"].ToString();
                    joSetting["value"]["DayOfMonth"] = singleV1WCUSetting["DayOfMonth"].ToString();
                    joSetting["value"]["WeekOrdinalOfMonth"] = singleV1WCUSetting["WeekOrdinalOfMonth"].ToString();
                    joSetting["value"]["WeekdayOfMonth"] = singleV1WCUSetting["WeekdayOfMonth"].ToString();
                    joSetting["value"]["Hour"] = singleV1WCUSetting["Hour"].ToString();
                    joSetting["value"]["Minute"] = singleV1WCUSetting["Minute"].ToString();
                    return;
                }

                // ExtList
                if (singleV1WCUSetting["ExtList"] != null && joSetting["name"].ToString() == "osce-scheduledscan-extlist")
                {
                    joSetting["value"]["ExtList"] = singleV1WCUSetting["ExtList"].ToString();
                    return;
                }

                // ExcludedFolder, v1 was seperated by '|'
                if (singleV1WCUSetting["ExcludedFolder"] != null && joSetting["name"].ToString() == "osce-scheduledscan-excludedfolders")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedFolder"].ToString(), '|', "ExcludedFolder", ref joSetting);
                    return;
                }

                // ExcludedFile, v1 save was seperated by '|'
                if (singleV1WCUSetting["ExcludedFile"] != null && joSetting["name"].ToString() == "osce-scheduledscan-excludedfiles")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedFile"].ToString(), '|', "ExcludedFile", ref joSetting);
                    return;
                }

                // ExcludedExt, v1 save was seperated by ','
                if (singleV1WCUSetting["ExcludedExt"] != null && joSetting["name"].ToString() == "osce-scheduledscan-excludedexts")
                {
                    SetExcludedData(singleV1WCUSetting["ExcludedExt"].ToString(), ',', "ExcludedExt", ref joSetting);
                    return;
                }
            }
        }

        /// <summary>
        /// An empty source gives no entries and takes the isEmpty = 1 branch, and "a||b" keeps
        /// the empty middle entry.
        /// </summary>
        private JArray SetExcludedData(String strSource, char splitChar, String strName, ref JObject joSetting)
        {
            // Example: "exe,dll" split on ',' gives ["exe","dll"]; "exe, dll" keeps the leading
            // space in " dll", because entries are not trimmed.
            String[] excludedSetting = strSource.Length == 0 ? new String[0] : strSource.Split(new[] { splitChar });
            JArray jaTempExcluded = new JArray();
            foreach (String tmp in excludedSetting)
            {
                jaTempExcluded.Add(tmp);
            }

            if (jaTempExcluded.Count > 0)
            {
                // The new array replaces whatever default the schema held under strName.
                joSetting["value"][strName] = jaTempExcluded;
                joSetting["value"]["isEmpty"] = 0;
            }
            else
            {
                // Here strName is not written, so any schema default stored under that key stays
                // next to isEmpty = 1.
                joSetting["value"]["isEmpty"] = 1;
            }

            return jaTempExcluded;
        }

        /// <summary>
        /// Runs the install's php.exe on GetCurrentWP.php and reads its standard output to find the
        /// current widget pool folder name. Output that starts with "wp=" gives the text between
        /// the first '=' and the next '=' (or the end), so "wp=wp2" gives "wp2". Any other output,
        /// including none at all, falls back to "wp1".
        /// </summary>
        private String GetCurrentWPPath(String strInstallPath)
        {
            String applPara = strInstallPath + "\\PHP\\php.exe";
            // The script path is wrapped in quotes so that an install path with spaces is passed
            // as one argument.
            String workFilePara = "\"" + strInstallPath + "\\WebUI\\WebApp\\widget\\GetCurrentWP.php\"";
            Process foo = new Process();
            foo.StartInfo.FileName = applPara;
            foo.StartInfo.Arguments = workFilePara;
            foo.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Redirecting standard output requires UseShellExecute to be false.
            foo.StartInfo.UseShellExecute = false;
            foo.StartInfo.RedirectStandardOutput = true;
            foo.Start();
            // Stdout is read to the end before waiting, so output larger than the pipe buffer
            // cannot block the child before it exits.
            String strPHPReturn = foo.StandardOutput.ReadToEnd();
            foo.WaitForExit();
            String strCurrentWPPath = "wp1";
            if (strPHPReturn.StartsWith("wp="))
            {
                String[] arrReturn = strPHPReturn.Split('=');
                if (arrReturn.Length >= 2)
                {
                    strCurrentWPPath = arrReturn[1];
                }
            }

            return strCurrentWPPath;
        }
    }
}
