/*
 * Wraps INI files under a shared working directory and layers typed loaders on top: events.ini for
 * event definitions, config.ini, LogForwarder.ini, and per-source profiles. IniWrapper builds the
 * file path once in its constructor from the static WorkingDir, then delegates reads and writes to
 * an IniFile and offers helpers that flatten all sections into caller-owned dictionaries.
 * EventInfoINI turns each events.ini section into an EventInfoItem; DataSrcProfile then takes that
 * list, reads the same-named sections from a source's profile and seeds default settings for any
 * section with no keys. Entries loaded into the item lists accumulate and are not cleared between
 * calls.
 */
namespace LogForwarder.Config
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using LogForwarder.Utilities;
    using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
    class IniWrapper
    {
        #region Properties
        /// <summary>
        /// Static and shared by every wrapper; initialized once from the process current directory
        /// when the type is first used.
        /// </summary>
        private static string strWorkingDir = Directory.GetCurrentDirectory();
        private string _strFileName;

        private static string _defaultWorkingDir = null;
        /// <summary>
        /// Builds the LogForwarder folder under App_Data from the install path read from the system
        /// configuration XML.
        /// </summary>
        public static string DefaultWorkingDir
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultWorkingDir))
                {
                    _defaultWorkingDir = GetTMCMRootPath();
                }

                return Path.Combine(GetTMCMRootPath(), @"WebUI\WebApp\App_Data\LogForwarder");
            }
        }

        /// <summary>
        /// Returns whatever m_strTMS_InstallPath holds in the system configuration XML loaded with
        /// an empty file name.
        /// </summary>
        private static string GetTMCMRootPath()
        {
            SystemConfigurationXmlWrapper tMcmSystemConfigurationXml = new SystemConfigurationXmlWrapper(true);
            tMcmSystemConfigurationXml.LoadFromFile(string.Empty);
            string strInstallFolder = tMcmSystemConfigurationXml.GetValueByParameterName("m_strTMS_InstallPath");

            return strInstallFolder;
        }

        protected IniFile ConfigFile;
        public static string WorkingDir
        {
            get { return IniWrapper.strWorkingDir; }
            set { IniWrapper.strWorkingDir = value; }
        }
        #endregion

        /// <summary>
        /// The full path is fixed here, so changing WorkingDir later affects only wrappers
        /// constructed afterwards.
        /// </summary>
        public IniWrapper(string strFileName)
        {
            _strFileName = strFileName;
            // Joins with a backslash, so strFileName may itself carry a relative subfolder, as
            // DataSrcProfile passes "profiles\name.ini".
            ConfigFile = new IniFile(strWorkingDir + @"\" + _strFileName);
        }

        ~IniWrapper()
        {
        }

        public string ConfigFilePath
        {
            get
            {
                return ConfigFile.FileName;
            }
        }
       
        public bool IsFileExist()
        {
            return ConfigFile.CheckFileExist();
        }
        
        /// <summary>
        /// Always returns true; value is exactly what IniReadValue gives back.
        /// </summary>
        public bool GetValue(string section, string key, ref string value)
        {
            bool bRet = false;
            value = ConfigFile.IniReadValue(section, key);
            bRet = true;

            return bRet;
        }
        
        /// <summary>
        /// On failure, value is set to 0 by TryParse and false is returned; for example "42" gives
        /// 42 and true, while "abc" or an empty string gives 0 and false.
        /// </summary>
        public bool GetIntValue(string section, string key, ref int value)
        {
            bool bRet = false;
            string theValue = ConfigFile.IniReadValue(section, key);
            bRet = int.TryParse(theValue, out value);

            return bRet;
        }

        public bool SetValue(string section, string key, string value)
        {
            bool bRet = false;
            bRet = ConfigFile.IniWriteValue(section, key, value);
            if (false == bRet)
            {
                Logger.Instance.ErrorFormat("[Write action failed] File : {0}, Section : {1}, Key : {2}, Value : {3}", 
                            ConfigFile.FileName, section, key, value);
            }

            return bRet;
        }

        /// <summary>
        /// Retrieves all of the key-value pairs of a section in a one-dimensional array, both keys and values
        /// </summary>
        /// <param name="section"></param>
        /// <param name="keys">an one-dimensional array of key values, could not be null if success</param>
        /// <param name="values">an one-dimensional array of values, could not be null if success</param>
        /// <returns>number of key-value pairs if success, -1 if fails</returns>
        public int GetAllKeyValue(string section, out string[] keys, out string[] values)
        {
            return ConfigFile.GetAllKeyValues(section, out keys, out values);
        }

        /// <summary>
        /// Retrieves the sections in config file
        /// </summary>
        /// <param name="sections"></param>
        /// <returns>number of sections if success, -1 if fails</returns>
        public int GetAllSectionNames(out string[] sections)
        {
            return ConfigFile.GetAllSectionNames(out sections);
        }

        /// <summary>
        /// Append new setting to a config file
        /// </summary>
        public void AppendNewSetting()
        {
            ConfigFile.AppendNewLine("");
            // Produces ";" followed by 50 '=' characters; a leading semicolon makes the line an
            // INI comment that visually separates appended settings.
            string tempSplitChar = string.Format(";{0}", new string('=', 50));
            ConfigFile.AppendNewLine(tempSplitChar);
        }

        /// <summary>
        /// Retrieve the all the content of the ini file and put into a Diction with format of "SessionName.Key=Value"
        /// </summary>
        public void GetAllKeyValueWithSession(ref Dictionary<string, string> dictRet)
        {
            // Adds to the existing contents of dictRet, which must be non-null; a missing file
            // leaves it unchanged and only logs an error.
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            if (ConfigFile.CheckFileExist())
            {
                string[] lpSections;
                int nSectionCount = ConfigFile.GetAllSectionNames(out lpSections);
                Logger.Instance.InfoFormat("Total {0} session(s).", nSectionCount);
                foreach (string itemSection in lpSections)
                {
                    string[] lpKeys, lpValues;
                    int nSessionCount = ConfigFile.GetAllKeyValues(itemSection, out lpKeys, out lpValues);
                    for (int i = 0; i < nSessionCount; i++)
                    {
                        // Both parts are lowercased, so section "Syslog" with key "Port" becomes
                        // "syslog.port", and lookups must use lowercase.
                        string sKey = string.Format("{0}.{1}", itemSection.ToLower(), lpKeys[i].ToLower());
                        // Assignment rather than Add, so a repeated section.key pair overwrites
                        // the earlier value instead of throwing.
                        dictRet[sKey] = lpValues[i];
                    }
                }
            }
            else
            {
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }

            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Retrieve the all the content of the ini file and put into a Diction with format of "Key=Value"
        /// Suppose the value of the Key is unique
        /// </summary>
        public void GetAllKeyValue(ref Dictionary<string, string> dictRet)
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            if (ConfigFile.CheckFileExist())
            {
                string[] lpSections;
                int nSectionCount = ConfigFile.GetAllSectionNames(out lpSections);
                Logger.Instance.InfoFormat("Total {0} session(s).", nSectionCount);
                foreach (string itemSection in lpSections)
                {
                    string[] lpKeys, lpValues;
                    int nSessionCount = ConfigFile.GetAllKeyValues(itemSection, out lpKeys, out lpValues);
                    for (int i = 0; i < nSessionCount; i++)
                    {
                        // Keys keep their case and carry no section name, so when two sections
                        // share a key, the section read later wins.
                        dictRet[lpKeys[i]] = lpValues[i];
                    }
                }
            }
            else
            {
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }

            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Maps each key to the section it was found in; as with GetAllKeyValue, a key present in
        /// several sections ends up pointing at the last one read.
        /// </summary>
        public void GetKeySectionNameMap(ref Dictionary<string, string> KeySectionMap)
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            if (ConfigFile.CheckFileExist())
            {
                string[] lpSections;
                int nSectionCount = ConfigFile.GetAllSectionNames(out lpSections);
                Logger.Instance.InfoFormat("Total {0} session(s).", nSectionCount);
                foreach (string itemSection in lpSections)
                {
                    string[] lpKeys, lpValues;
                    int nSessionCount = ConfigFile.GetAllKeyValues(itemSection, out lpKeys, out lpValues);
                    for (int i = 0; i < nSessionCount; i++)
                    {
                        KeySectionMap[lpKeys[i]] = itemSection;
                    }
                }
            }
            else
            {
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }

            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
    }

    /// <summary>
    /// Loads event definitions from events.ini under WorkingDir into InfoList, which starts empty
    /// in the constructor and is never replaced.
    /// </summary>
    class EventInfoINI : IniWrapper
    {
        #region Properties
        private List<EventInfoItem> _infoList;
        private const string EnableValue_1 = "1";
        public List<EventInfoItem> InfoList
        {
            get
            {
                return _infoList;
            }
        }
        #endregion

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(EventInfoINI));

        public EventInfoINI()
            : base("events.ini")
        {
            _infoList = new List<EventInfoItem>();
        }

        ~EventInfoINI()
        {
        }

        /// <summary>
        /// Appends one EventInfoItem per section to InfoList; calling it again appends the same
        /// sections again.
        /// </summary>
        public void GetAllEventInfo()
        {
            _log.DebugFormat("==> GetAllEventInfo");

            _log.DebugFormat("Config file = {0}", ConfigFile.FileName);
            if (ConfigFile.CheckFileExist())
            {
                string[] lpSections;
                int nSectionCount = ConfigFile.GetAllSectionNames(out lpSections);
                _log.InfoFormat("{0} events loaded.", nSectionCount);

                foreach (string item in lpSections)
                {
                    EventInfoItem infoItem = new EventInfoItem(item);
                    string[] lpKeys, lpValues;
                    int nKeyCount = ConfigFile.GetAllKeyValues(infoItem.SectionName, out lpKeys, out lpValues);
                    Logger.Instance.DebugFormat("Section Name = {0}, key count = {1}", infoItem.SectionName, nKeyCount);
                    for (int i = 0; i < nKeyCount; i++)
                    {
                        Logger.Instance.DebugFormat("Key Name = {0}, value = {1}", lpKeys[i], lpValues[i]);
                    }
                    // Passes the count along with the arrays, so the item consumes only the first
                    // nKeyCount pairs.
                    infoItem.AddCFG(nKeyCount, ref lpKeys, ref lpValues);
                    _infoList.Add(infoItem);
                }
            }
            else
            {
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }
        }

        /// <summary>
        /// Depends on GetAllEventInfo having filled InfoList first; because InfoList is never null,
        /// the result always holds both keys, possibly with empty lists.
        /// </summary>
        public Dictionary<string, List<string>> GetSupportedLogTypes()
        {
            Dictionary<string, List<string>> dctSupportedLogTypes = new Dictionary<string, List<string>>();
            if (_infoList != null)
            {
                List<string> supportedCEFLogTypes = new List<string>();
                List<string> supportedCMLogTypes = new List<string>();
                
                foreach (EventInfoItem item in _infoList)
                {
                    string strSupportedCEF = item.GetCFG("support_CEF_format");
                    string strSupportedCM = item.GetCFG("support_CM_format");
                    Logger.Instance.DebugFormat("section= {0} ; strSupportedCEF = {1} ; strSupportedCM = {2}",item.SectionName, strSupportedCEF, strSupportedCM);
                    // Only the exact string "1" counts as enabled; "true", " 1" or a missing
                    // setting leave the section out.
                    if (EnableValue_1.Equals(strSupportedCEF))
                    {
                        supportedCEFLogTypes.Add(item.SectionName);
                    }
                    
                    if (EnableValue_1.Equals(strSupportedCM))
                    {
                        supportedCMLogTypes.Add(item.SectionName);
                    }
                        
                }

                dctSupportedLogTypes.Add("support_CEF_format", supportedCEFLogTypes);
                dctSupportedLogTypes.Add("support_CM_format", supportedCMLogTypes);
            }

            return dctSupportedLogTypes;
        }

        /// <summary>
        /// Null parts are written as the text "null", so (null, "x", "7") yields "null.x.7" and the
        /// result is never null.
        /// </summary>
        public static string CombineGroupEventId(string groupId, string subGroupId, string eventId)
        {
            string ret = (groupId ?? "null") + "." + (subGroupId ?? "null") + "." + (eventId ?? "null");
            return ret;
        }

        /// <summary>
        /// Reloads events.ini before building the map; when several sections combine to the same
        /// id, the last one read wins.
        /// </summary>
        public Dictionary<string, string> GetEventIdSectionNameMap()
        {
            GetAllEventInfo();
            Dictionary<string, string> ret = new System.Collections.Generic.Dictionary<string, string>();
            
            string eventId;
            foreach (EventInfoItem info in this.InfoList)
            {
                eventId = CombineGroupEventId(info.GroupId, info.SubGroupId, info.EventId);

                //sample: eventId = "attack.attack_detected.5000080"
                ret[eventId] = info.SectionName;
            }
            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}: Diction.Count = {2}", this.GetType().Name,
                                        MethodBase.GetCurrentMethod().Name, ret.Count);
            return ret;
        }
    }

    class ConfigINI : IniWrapper
    {
        #region Properties
        /// <summary>
        /// Static, so this default applies process-wide rather than per ConfigINI instance.
        /// </summary>
        public static Boolean IsCEFFormatSupportted = true;
        #endregion

        public ConfigINI()
            : base("config.ini")
        {
        }

        ~ConfigINI()
        {
        }
    }

    /// <summary>
    /// Represents a profile that logForwarder source uses to store configurations. The differences between this class and 
    /// IniWrapper class are:
    /// 1.It loads/creates the ini file of the source from the default.ini
    /// 2.It manipulates the source.ini instead of LogForwarder.ini
    /// </summary>
    class DataSrcProfile : IniWrapper
    {
        #region Fields
        private const string DATA_SOURCE_DEFAULT_PROFILE_NAME = "default.ini";
        private const string DATA_SOURCE_PROFILE_FILE_FORMAT = "{0}.ini";
        private const string DTAT_SOURCE_PROFILE_FOLDER_NAME = "profiles";
        #endregion

        #region Properties
        private List<EventSettingItem> _eventSettingList;

        public static string AppDataDir
        {
            get { return DataSrcProfile.sm_AppDataDir; }
        }

        public List<EventSettingItem> EventSettingList
        {
            get { return _eventSettingList; }
            set { _eventSettingList = value; }
        }

        /// <summary>
        /// Resolved once from the current directory when the type is initialized, independently of
        /// WorkingDir.
        /// </summary>
        private static readonly string sm_AppDataDir = Path.Combine(
                                                            Directory.GetCurrentDirectory(), @"WebUI\WebApp\App_Data");

        #endregion
        /// <summary>
        /// LoadCreateProfile runs before the base constructor, so the profile file already exists
        /// when IniFile is built on it.
        /// </summary>
        public DataSrcProfile(string srcName)
            : base(LoadCreateProfile(srcName))
        {
            _eventSettingList = new List<EventSettingItem>();
        }

        /// <summary>
        /// Returns a path relative to WorkingDir, because the base constructor prefixes WorkingDir
        /// again.
        /// </summary>
        private static string LoadCreateProfile(string srcName)
        {
            string strProfileDir = string.Format(@"{0}\{1}\", IniWrapper.WorkingDir, DTAT_SOURCE_PROFILE_FOLDER_NAME);
            string strProfileFile = string.Format(DATA_SOURCE_PROFILE_FILE_FORMAT, srcName);
            // Slashes become underscores so a source name cannot point outside the profiles
            // folder; for example "host/app" becomes "profiles\host_app.ini".
            strProfileFile = strProfileFile.Replace('\\', '_');
            strProfileFile = strProfileFile.Replace('/', '_');
            string strProfileFileName = strProfileDir + strProfileFile;
            // An existing profile is kept as is; only a first use creates it as a copy of
            // default.ini.
            if (!File.Exists(strProfileFileName))
            {
                string strDefaultProfileFileName = strProfileDir + DATA_SOURCE_DEFAULT_PROFILE_NAME;
                // File.Copy throws if default.ini is missing from the profiles folder, which
                // aborts construction.
                File.Copy(strDefaultProfileFileName, strProfileFileName);
            }

            return string.Format(@"{0}\{1}", DTAT_SOURCE_PROFILE_FOLDER_NAME, strProfileFile);
        }

        public EventSettingItem FindEventSetting(string sectionName)
        {
            // Returns the first setting with that exact, case-sensitive section name, or null when
            // none matches.
            EventSettingItem retSetting = _eventSettingList.Find(delegate(EventSettingItem item) { return item.SectionName == sectionName; });
            return retSetting;
        }

        #region Helper function
        /// <summary>
        /// Create the default event setting items
        /// and write them to the configuration file
        /// </summary>
        private int AddNewSettings(EventInfoItem info, EventSettingItem setting, ref string[] keys, ref string[] values)
        {
            // Callers reach this only for a section that returned zero keys, so writing these
            // pairs seeds that section for later reads.
            int nCount = 0;
            Logger.Instance.DebugFormat("AddNewSettings : infoType({0})", info.InfoType);
            // An InfoType matching no case writes nothing, returns 0 and leaves keys and values as
            // passed in.
            switch (info.InfoType)
            {
                case (int)EventInfoItem.EventInfoType.FilterById:
                    // The third key is named by the info item's Parameter and starts empty; every
                    // type starts with enable set to "0".
                    keys    = new string[] { "event_id", "enable", info.Parameter};
                    values  = new string[] { info.EventId, "0", "" };//false;''
                    nCount = 3;

                    AppendNewSetting();
                    for (int i = 0; i < nCount; i++)
                    {
                        Logger.Instance.DebugFormat("Write new settings ==> Section Name : {0}, key : {1}, value : {2}",
                                              setting.SectionName, keys[i], values[i]);
                        SetValue(setting.SectionName, keys[i], values[i]);
                    }
                    break;
                case (int)EventInfoItem.EventInfoType.FilterByOccurrenceTime:
                    // The fourth key's name comes from the info's param_time entry and starts at a
                    // fixed timestamp in ISO 8601 UTC form.
                    keys    = new string[] { "event_id", "enable", info.Parameter, info.GetCFG("param_time")};
                    values  = new string[] { info.EventId, "0", "", "2000-01-01T00:00:00.000Z" };//false;0
                    nCount = 4;
                    // The third value is taken from the info item's param_value entry instead of
                    // staying empty.
                    values[2] = info.GetCFG("param_value");
                    if ((int)EventInfoItem.EventInfoType.FilterByOccurrenceTime == info.InfoType)
                    {
                        values[2] = info.GetCFG("param_value");
                    }
                    AppendNewSetting();
                    for (int i = 0; i < nCount; i++)
                    {
                        Logger.Instance.DebugFormat("Write new settings ==> Section Name : {0}, key : {1}, value : {2}",
                                              setting.SectionName, keys[i], values[i]);
                        SetValue(setting.SectionName, keys[i], values[i]);
                    }
                    break;
                case (int)EventInfoItem.EventInfoType.FilterByCycle:
                    // Here the third key is named by param_id with value "0", and the fourth,
                    // named by param_time, starts empty.
                    keys    = new string[] { "event_id", "enable", info.GetCFG("param_id"), info.GetCFG("param_time")};
                    values  = new string[] { info.EventId, "0", "0", "" };//false;id;''
                    nCount = 4;

                    AppendNewSetting();
                    for (int i = 0; i < nCount; i++)
                    {
                        Logger.Instance.DebugFormat("Write new settings ==> Section Name : {0}, key : {1}, value : {2}",
                                              setting.SectionName, keys[i], values[i]);
                        SetValue(setting.SectionName, keys[i], values[i]);
                    }
                    break;
            }
            // The count tells GetAllEventSetting how many of the new keys and values to load into
            // the setting.
            return nCount;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Read event setting items from configuration file
        /// </summary>
        public void GetAllEventSetting(List<EventInfoItem> infoList)
        {
            // Builds one EventSettingItem per info item, matched by section name; a missing
            // profile file leaves the list untouched.
            if (ConfigFile.CheckFileExist())
            {
                Logger.Instance.DebugFormat("Config file = {0}", ConfigFile.FileName);

                foreach (EventInfoItem info in infoList)
                {
                    EventSettingItem setting = new EventSettingItem(info.SectionName);
                    string[] lpKeys, lpValues;
                    int nKeyCount = ConfigFile.GetAllKeyValues(setting.SectionName, out lpKeys, out lpValues);
                    Logger.Instance.DebugFormat("GetAllEventSetting ==> Section Name : {0}, count : {1}",
                                                    setting.SectionName, nKeyCount);
                    // Only a count of exactly 0 triggers seeding; any other result is passed
                    // through to AddCFG unchanged.
                    if (0 == nKeyCount)
                    {
                        Logger.Instance.DebugFormat("info data count = {0}", info.Count);
                        nKeyCount = AddNewSettings(info, setting, ref lpKeys, ref lpValues);
                    }
                    
                    // Settings accumulate in _eventSettingList, so repeated calls add another item
                    // for each section.
                    setting.AddCFG(nKeyCount, ref lpKeys, ref lpValues);
                    _eventSettingList.Add(setting);
                }
            }
        }

        public Dictionary<string, EventSettingItem> GetEventSettingDict(List<EventInfoItem> infoList)
        {
            // Loads settings first, so this method alone both reads and seeds the profile.
            GetAllEventSetting(infoList);
            Dictionary<string, EventSettingItem> ret = new Dictionary<string, EventSettingItem>();
            try
            {
                string uniqueEventId;
                foreach (var eventSettingItem in _eventSettingList)
                {
                    uniqueEventId = EventSettingItem.GetUniqueEventId(eventSettingItem);
                    // Entries without a unique id are logged and skipped rather than added under
                    // an empty key.
                    if (!string.IsNullOrEmpty(uniqueEventId))
                        ret.Add(uniqueEventId, eventSettingItem);
                    else
                    {
                        Logger.Instance.ErrorFormat("Unable to get unique Id for the eventSetting which groupId={0}, subgroupId={1}, eventId={2}",
                            eventSettingItem.GroupId, eventSettingItem.SubGroupId, eventSettingItem.EventId);
                    }
                }
            }
            catch(Exception ex)
            {
                // Dictionary.Add throws on a duplicate id; the loop stops there and the partly
                // filled dictionary is still returned, with the failure logged only at debug
                // level.
                Logger.Instance.DebugFormat("Failed to create event setting dictionary. Exception: {0}", ex.Message);
            }
            return ret;
        }
        #endregion
    }

    class LogForwarderINI : IniWrapper
    {
        /// <summary>
        /// Wraps LogForwarder.ini in the shared working directory.
        /// </summary>
        public LogForwarderINI()
            : base("LogForwarder.ini")
        {
        }

        ~LogForwarderINI()
        {
        }
    }

}
