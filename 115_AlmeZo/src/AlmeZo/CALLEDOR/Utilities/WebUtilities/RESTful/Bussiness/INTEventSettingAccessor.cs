/*
 * Reads and writes per-event syslog settings kept in two INI files: an event-info file with each
 * event's group, sub-group, id and format flags, and a data-source profile with each event's
 * enable value. Each public call builds fresh readers for both files after pointing
 * IniWrapper.WorkingDir at the current folder. That folder is the default unless a test path has
 * been set. GetAllEventsAndGroupInfoByServerId joins the two files on a unique event id to build
 * SyslogEventInfo objects. UpdateEventsInfoByServerId goes the other way: it maps each incoming
 * event to its INI section and writes its enable flag there.
 */
using LogForwarder.Config;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    /// <summary>
    /// Holds no event data between calls; the only state kept is the optional test directory.
    /// </summary>
    public class INTEventSettingAccessor : ISyslogEventSetting
    {
        #region private member
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(INTEventSettingAccessor));
        /// <summary>
        /// Name given to DataSrcProfile to pick the profile file that holds the enable settings.
        /// </summary>
        private readonly string Fixed_DataSourceProfile_FileName = "DataSource_Localhost";
        /// <summary>
        /// An INI format flag must equal this exact string to count as supported, so "0", "true",
        /// empty or a missing key all mean unsupported.
        /// </summary>
        private readonly string EnableValue = "1";
        /// <summary>
        /// Empty means IniWrapper.DefaultWorkingDir is used; only SetINTFileWorkingDiractory
        /// changes it.
        /// </summary>
        private string WorkingDirectoryPathForUT = String.Empty;
        #endregion

        private EventInfoINI GetEventInfoINIFileHandler()
        {
            // IniWrapper.WorkingDir is a static setting shared by every INI reader, so it is
            // assigned right before the reader that depends on it is constructed.
            IniWrapper.WorkingDir = GetINTFileWorkingDiractory();
            EventInfoINI eventInfoIniFileHandler = new EventInfoINI();

            // A missing file gives null instead of an exception; both public methods check for
            // null and stop early.
            if (!eventInfoIniFileHandler.IsFileExist())
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to access events info because file {2} does not exist.", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, eventInfoIniFileHandler.ConfigFilePath);
                return null;
            }
            return eventInfoIniFileHandler;
        }

        private DataSrcProfile GetEventSettingINIFileHandler()
        {
            // Same folder assignment as for the event-info reader, repeated so this reader does
            // not depend on call order.
            IniWrapper.WorkingDir = GetINTFileWorkingDiractory();
            DataSrcProfile eventSettingIniFileHandler = new DataSrcProfile(Fixed_DataSourceProfile_FileName);

            if (!eventSettingIniFileHandler.IsFileExist())
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to access events setting because file {2} does not exist.", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, eventSettingIniFileHandler.ConfigFilePath);
                return null;
            }

            return eventSettingIniFileHandler;
        }


        #region for UT
        /// <summary>
        /// Chooses the folder the INI files are read from: the test override when one is set,
        /// otherwise IniWrapper.DefaultWorkingDir.
        /// </summary>
        public string GetINTFileWorkingDiractory()
        {
            if (string.IsNullOrEmpty(WorkingDirectoryPathForUT))
            {
                return IniWrapper.DefaultWorkingDir;
            }
            else
            {
                return WorkingDirectoryPathForUT; 
            }
        }

        /// <summary>
        /// Passing null or empty brings back the default directory on the next lookup.
        /// </summary>
        public void SetINTFileWorkingDiractory(string newPath)
        {
            WorkingDirectoryPathForUT = newPath;
        }
        #endregion

        /// <summary>
        /// Normalises an event id read from the INI file: null, empty or the literal text "null"
        /// all become null, so entries without an id of their own report a null EventId. Any other
        /// text passes through unchanged.
        /// </summary>
        private string ConvertEventId(string eventId)
        {
            if(string.IsNullOrEmpty(eventId))
            {
                return null;
            }
            else if(eventId.Equals("null"))
            {
                return null;
            }else
            {
                return eventId;
            }
        }

        /// <summary>
        /// Builds one SyslogEventInfo for each entry in the event-info file, taking its enable flag
        /// from the profile and its supported formats from the entry's own settings. If either file
        /// is missing, the result is an empty list.
        /// </summary>
        public List<SyslogEventInfo> GetAllEventsAndGroupInfoByServerId(String serviceId)
        {
            EventInfoINI eventInfoINTHandler = GetEventInfoINIFileHandler();
            if (eventInfoINTHandler == null)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to get syslog event info because eventInfoINTHandler is null", this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
                return new List<SyslogEventInfo>(0);
            }

            DataSrcProfile eventSettingINTHandler = GetEventSettingINIFileHandler();

            if(eventSettingINTHandler == null)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to get syslog event setting because eventSettingINTHandler is null", this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
                return new List<SyslogEventInfo>(0);
            }

            //Get all event info
            eventInfoINTHandler.GetAllEventInfo();
            //Get hash table for event enable value and notify value
            Dictionary<string, EventSettingItem> eventSettingDict = eventSettingINTHandler.GetEventSettingDict(eventInfoINTHandler.InfoList);
           
            List<SyslogEventInfo> allEventList = new List<SyslogEventInfo>();

            try
            {
                foreach (EventInfoItem eventInfo in eventInfoINTHandler.InfoList)
                {
                    SyslogEventInfo newEvent = new SyslogEventInfo();
                    // Enum.Parse accepts a member name or a numeric string. Text that is neither
                    // throws; the catch below ends the loop, and the events built so far are still
                    // returned.
                    newEvent.GroupId = (SyslogGroupId)Enum.Parse(typeof(SyslogGroupId), eventInfo.GroupId);
                    newEvent.SubGroupId = (SyslogSubGroupId)Enum.Parse(typeof(SyslogSubGroupId), eventInfo.SubGroupId);
                    newEvent.EventId = this.ConvertEventId(eventInfo.EventId);

                    EventSettingItem eventSetting = null;
                    // This id is the key that links an event-info entry to its setting in the
                    // profile dictionary.
                    string uniqueEventId = EventBase.GetUniqueEventId(eventInfo);
                    // An event with no matching profile entry keeps the default Enable value of a
                    // new SyslogEventInfo.
                    if (eventSettingDict.TryGetValue(uniqueEventId, out eventSetting))
                    {
                        newEvent.Enable = eventSetting.Enabled;
                    }
                    String enableCefLogFormat = eventInfo.GetCFG("support_CEF_format");
                    String enableCalledorLogFormat = eventInfo.GetCFG("support_CM_format");
                    // EnableValue is the receiver of Equals, so a missing key (null) counts as
                    // not supported.
                    if (EnableValue.Equals(enableCefLogFormat))
                    {
                        newEvent.SupportLogFormat.Add(SyslogFormat.CEF);
                    }
                    if (EnableValue.Equals(enableCalledorLogFormat))
                    {
                        newEvent.SupportLogFormat.Add(SyslogFormat.CALLEDOR);
                    }
                        
                    allEventList.Add(newEvent);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the partly filled list is still
                // returned below.
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to get syslog event setting. Exception: {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
            }

            return allEventList;
        }

        /// <summary>
        /// Writes each listed event's enable flag back into the profile INI, finding the section
        /// through the event-info file's id-to-section map. Returns false for an empty list, a
        /// missing file, an empty map or an exception. Events that are skipped or fail to write are
        /// only logged, so true does not mean every event was written.
        /// </summary>
        public Boolean UpdateEventsInfoByServerId(String serverId, List<SyslogEventInfo> newEventList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
            // An empty list is turned away before any INI file is opened.
            if (newEventList.Count == 0)
            {
                //should not goes here if parameters are validated
                m_Logger.Error("__" + this.GetType().Name + "__: " + MethodInfo.GetCurrentMethod().Name 
                    + ": Unable to update syslog event setting because newEventList is empty.");
                return false;
            }

            EventInfoINI eventInfoINTHandler = GetEventInfoINIFileHandler();
            if (eventInfoINTHandler == null)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to update syslog event setting because eventInfoINTHandler is null.", this.GetType().Name,  MethodInfo.GetCurrentMethod().Name);
                return false;
            }

            DataSrcProfile eventSettingINTHandler = GetEventSettingINIFileHandler();
            if (eventSettingINTHandler == null)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to update syslog event setting because eventSettingINTHandler is null.", this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
                return false;
            }
            
            // This map is the only way an incoming event finds its profile section; without
            // entries nothing could be written, so the method returns false.
            Dictionary<string, string> eventIdSectionNameMap = eventInfoINTHandler.GetEventIdSectionNameMap();
            if (eventIdSectionNameMap.Count == 0)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to update syslog event setting because of no eventId-sectionName info.", this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
                return false;
            }

            bool result = false;
            try
            {
                string uniId;
                string sectionName;
                foreach (SyslogEventInfo eventSetting in newEventList)
                {
                    // The key is built from the numeric values of the group and sub-group enums
                    // plus the event id. It must use the same form as the keys of the section map
                    // for the lookup below to match.
                    uniId = EventInfoINI.CombineGroupEventId(((int)(eventSetting.GroupId)).ToString(), ((int)(eventSetting.SubGroupId)).ToString(), eventSetting.EventId);
                    // An event with a null Enable, or whose key has no section, is not written; it
                    // is logged as unchanged and the loop goes on.
                    if (eventSetting.Enable != null && eventIdSectionNameMap.TryGetValue(uniId, out sectionName))
                    {
                        // When Enable holds a bool, Convert.ToInt32 writes true as "1" and false
                        // as "0" to the section's enable key.
                        if (eventSettingINTHandler.SetValue(sectionName, "enable", Convert.ToInt32(eventSetting.Enable).ToString()))
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Syslog event setting: Enable is updated to {2} for groupId={3}, subgroupId={4}, eventId={5}.",
                                this.GetType().Name, MethodInfo.GetCurrentMethod().Name, eventSetting.Enable, eventSetting.GroupId, eventSetting.SubGroupId, eventSetting.EventId);
                        }
                        else
                        {
                            m_Logger.ErrorFormat("__{0}__: {1}: Syslog event setting: Failed to update Enable to {2} for groupId={3}, subgroupId={4}, eventId={5}.",
                                this.GetType().Name, MethodInfo.GetCurrentMethod().Name, eventSetting.Enable, eventSetting.GroupId, eventSetting.SubGroupId, eventSetting.EventId);
                        }
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog event setting: Enable is not changed to {2} for groupId={3}, subgroupId={4}, eventId={5}.",
                            this.GetType().Name, MethodInfo.GetCurrentMethod().Name, eventSetting.Enable, eventSetting.GroupId, eventSetting.SubGroupId, eventSetting.EventId);
                    }
                }
                // Reached once the loop finishes, however many events were actually written.
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to update syslog event setting. Exception: {2}.", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
            return result;
        }
    }
}
