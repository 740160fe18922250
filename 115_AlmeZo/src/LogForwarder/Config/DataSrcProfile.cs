/*
 * Maps one data source to its own INI profile and builds its per-event settings from the event
 * definitions. The constructor makes sure profiles\<name>.ini exists, copying default.ini when
 * needed, before the base INI wrapper receives it. GetAllEventSetting reads the section of each
 * event from the profile and, when a section has no keys yet, writes default keys first.
 * GetEventSettingDict runs that load and indexes the results by unique event id. Settings
 * accumulate in EventSettingList across calls, and nothing here clears them.
 */
namespace LogForwarder.Config
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;

    internal class DataSrcProfile : IniWrapper
    {
        /// <summary>
        /// Resolved once from the current directory when the type initializes, so a later change of
        /// the current directory does not affect it.
        /// </summary>
        private static readonly string sm_AppDataDir = Path.Combine(Directory.GetCurrentDirectory(), @"WebUI\WebApp\App_Data");
        private const string DATA_SOURCE_DEFAULT_PROFILE_NAME = "default.ini";
        private const string DATA_SOURCE_PROFILE_FILE_FORMAT = "{0}.ini";
        private const string DTAT_SOURCE_PROFILE_FOLDER_NAME = "profiles";
        private List<EventSettingItem> _eventSettingList;

        public static string AppDataDir
        {
            get { return sm_AppDataDir; }
        }

        public List<EventSettingItem> EventSettingList
        {
            get
            {
                return _eventSettingList;
            }

            set
            {
                _eventSettingList = value;
            }
        }

        /// <summary>
        /// LoadCreateProfile runs inside the base constructor call, where only static members can
        /// be used; the list starts empty and is filled only by GetAllEventSetting.
        /// </summary>
        public DataSrcProfile(string srcName)
            : base(LoadCreateProfile(srcName))
        {
            _eventSettingList = new List<EventSettingItem>();
        }

        /// <summary>
        /// Load the related profile of data source
        /// </summary>
        /// <param name="srcName">data source name</param>
        /// <returns>profile name</returns>
        private static string LoadCreateProfile(string srcName)
        {
            // Example: srcName "sales/db" gives WorkingDir\profiles\sales_db.ini on disk, and the
            // method returns profiles\sales_db.ini.
            string path = string.Format(@"{0}\{1}\", IniWrapper.WorkingDir, DTAT_SOURCE_PROFILE_FOLDER_NAME);
            string fileName = string.Format(DATA_SOURCE_PROFILE_FILE_FORMAT, srcName);

            // Change is to '_' before create file
            fileName = fileName.Replace('\\', '_');
            // Each slash becomes part of a single file name instead of a folder level; other
            // characters pass through unchanged.
            fileName = fileName.Replace('/', '_');

            string filePathName = path + fileName;
            if (!File.Exists(filePathName))
            {
                // File.Copy throws if default.ini is missing from the profiles folder; an existing
                // profile is never overwritten because the copy runs only when the profile is
                // absent.
                File.Copy(path + DATA_SOURCE_DEFAULT_PROFILE_NAME, filePathName);
            }

            // The returned path is relative to the working folder, and it is what the base
            // constructor receives.
            return string.Format(@"{0}\{1}", DTAT_SOURCE_PROFILE_FOLDER_NAME, fileName);
        }

        /// <summary>
        /// Find the event by section name
        /// </summary>
        /// <param name="sectionName">setting config file's section name</param>
        /// <returns>event setting item, if null, means can't find out</returns>
        public EventSettingItem FindEventSetting(string sectionName)
        {
            // Returns the first match by exact, case-sensitive section name, or null when none
            // matches.
            return _eventSettingList.Find(item => item.SectionName == sectionName);
        }

        /// <summary>
        /// Writes default keys into an empty profile section, hands the written keys and values
        /// back through the ref arrays and returns how many there are; an unknown InfoType writes
        /// nothing, returns 0 and leaves the arrays as they were passed in.
        /// </summary>
        private int AddNewSettings(EventInfoItem info, EventSettingItem setting, ref string[] keys, ref string[] values)
        {
            int keyCount = 0;

            Logger.Instance.DebugFormat("AddNewSettings : infoType({0})", info.InfoType);

            switch (info.InfoType)
            {
                case (int)EventInfoItem.InfoTypeEnum.Statistics:
                    {
                        // The third key name comes from the event's own Parameter and is written
                        // with an empty value; enable starts as "0".
                        keys = new string[] { CFG.EVENT_INFO_ID, CFG.CFG_KEY_EVENT_ENABLE, info.Parameter };
                        values = new string[] { info.EventId, "0", string.Empty };

                        keyCount = 3;
                        AppendNewSetting();
                        for (int i = 0; i < keyCount; i++)
                        {
                            Logger.Instance.DebugFormat("Write new settings ==> Section Name : {0}, key : {1}, value : {2}", 
                                       setting.SectionName, keys[i], values[i]);
                            this.SetValue(setting.SectionName, keys[i], values[i]);
                        }
                        break;
                    }
                case (int)EventInfoItem.InfoTypeEnum.EventIDIdentical:
                    {
                        // Four keys are built and all four are written, including the time
                        // parameter with its start value.
                        keys = new string[] { CFG.EVENT_INFO_ID, CFG.CFG_KEY_EVENT_ENABLE, info.Parameter, info.GetCFG(CFG.EVENT_INFO_TIME_PARAM) };
                        values = new string[] { info.EventId, "0", string.Empty, "2000-01-01T00:00:00.000Z" };

                        keyCount = 4;
                        if (info.InfoType == (int)EventInfoItem.InfoTypeEnum.EventIDIdentical)
                        {
                            // The third value becomes the event's param_value. Example: a
                            // param_value of "5" writes values id, "0", "5" and
                            // "2000-01-01T00:00:00.000Z".
                            values[2] = info.GetCFG(CFG.EVENT_INFO_PARAM_VALUE);
                        }

                        AppendNewSetting();
                        for (int i = 0; i < keyCount; i++)
                        {
                            Logger.Instance.DebugFormat("Write new settings ==> Section Name : {0}, key : {1}, value : {2}",
                                       setting.SectionName, keys[i], values[i]);
                            this.SetValue(setting.SectionName, keys[i], values[i]);
                        }
                        break;
                    }
                case (int)EventInfoItem.InfoTypeEnum.EventIDAndParamIdentical:              
                    {
                        // Both extra key names come from the event definition: the id parameter
                        // starts at "0" and the time parameter is left empty.
                        keys = new string[] { CFG.EVENT_INFO_ID, CFG.CFG_KEY_EVENT_ENABLE, info.GetCFG(CFG.EVENT_INFO_ID_PARAM), info.GetCFG(CFG.EVENT_INFO_TIME_PARAM) };
                        values = new string[] { info.EventId, "0", "0", string.Empty };

                        keyCount = 4;
                        AppendNewSetting();
                        for (int i = 0; i < keyCount; i++)
                        {
                            Logger.Instance.DebugFormat("Write new settings ==> Section Name : {0}, key : {1}, value : {2}",
                                      setting.SectionName, keys[i], values[i]);
                            this.SetValue(setting.SectionName, keys[i], values[i]);
                        }
                        break;
                    }
            }

            // The caller passes this count to AddCFG, so it must match the filled length of keys
            // and values.
            return keyCount;
        }

        /// <summary>
        /// Get all event settings
        /// </summary>
        /// <param name="infoList">info items</param>
        public void GetAllEventSetting(List<EventInfoItem> infoList)
        {
            // When the profile file is missing, nothing is added and the list stays as it was.
            if (ConfigFile.CheckFileExist())
            {
                Logger.Instance.DebugFormat("Config file = {0}", ConfigFile.FileName);
                foreach (EventInfoItem info in infoList)
                {
                    EventSettingItem setting = new EventSettingItem(info.SectionName);
                    string[] keys, vals;
                    int keyCount = ConfigFile.GetAllKeyValues(setting.SectionName, out keys, out vals);

                    Logger.Instance.DebugFormat("GetAllEventSetting ==> Section Name : {0}, count : {1}",
                        setting.SectionName, keyCount);   

                    // Zero keys marks a section that is not yet in the profile; an existing
                    // section keeps whatever keys it has, and no missing keys are added to it.
                    if (keyCount == 0)
                    {
                        // new add
                        Logger.Instance.DebugFormat("info data count = {0}", info.Count);
                        keyCount = AddNewSettings(info, setting, ref keys, ref vals);

                    }

                    // Every event gets a setting, even when AddNewSettings returns 0 for an
                    // unknown type.
                    setting.AddCFG(keyCount, ref keys, ref vals);
                    _eventSettingList.Add(setting);
                }
            }

        }

        /// <summary>
        /// Create a new dictionary object for event setting logics base on unique ID
        /// </summary>
        /// <param name="infoList">info items</param>
        /// <returns>new dictionary of event settings</returns>
        public Dictionary<string, EventSettingItem> GetEventSettingDict(List<EventInfoItem> infoList)
        {
            // Appends to the existing list, so a second call on the same instance adds a duplicate
            // of each setting.
            GetAllEventSetting(infoList);
            Dictionary<string, EventSettingItem> dict = new Dictionary<string, EventSettingItem>();
            try
            {
                string idKey;
                foreach (EventSettingItem i in _eventSettingList)
                {
                    idKey = EventBase.GetUniqueEventId(i);
                    // Settings without a unique id are logged and left out of the dictionary.
                    if (string.IsNullOrEmpty(idKey) == false)
                    {
                        // Add throws on a duplicate id, and the catch below then ends the loop, so
                        // only the entries added before it are returned.
                        dict.Add(idKey, i);
                    }
                    else
                    {
                        Logger.Instance.ErrorFormat("Unable to get unique Id for the eventSetting which groupId={0}, subgroupId={1}, eventId={2}",
                                                    i.GroupId, i.SubGroupId, i.EventId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged at debug level, so the caller gets a partial or empty
                // dictionary instead of an exception.
                Logger.Instance.DebugFormat("Failed to create event setting dictionary. Exception: {0}", ex.Message);
            }

            return dict;
        }

    }
}
