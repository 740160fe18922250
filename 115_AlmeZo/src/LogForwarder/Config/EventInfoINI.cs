/*
 * Loads event definitions from events.ini into EventInfoItem objects, one per section, and builds
 * lookups from them. GetAllEventInfo fills InfoList. GetSupportedLogTypes sorts the loaded
 * sections by the output format they support. GetEventIdSectionNameMap loads the events and then
 * maps group, subgroup and event id to a section name. Each load appends to the list, so every
 * call of GetAllEventInfo or GetEventIdSectionNameMap adds another copy of each section.
 */
namespace LogForwarder.Config
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using log4net;

    internal class EventInfoINI : IniWrapper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(EventInfoINI));

        private List<EventInfoItem> _infoList;

        private const string EnableValue_1 = "1";

        public List<EventInfoItem> InfoList
        {
            get
            {
                return _infoList;
            }
        }

        public EventInfoINI()
            : base("events.ini")
        {
            // The list starts empty and stays empty until GetAllEventInfo runs.
            _infoList = new List<EventInfoItem>();
        }

        ~EventInfoINI()
        {
        }

        /// <summary>
        /// Get all event info
        /// </summary>
        public void GetAllEventInfo()
        {
            _log.DebugFormat("==> {0}", "GetAllEventInfo");
            _log.DebugFormat("Config file = {0}", ConfigFile.FileName);
            if (ConfigFile.CheckFileExist())
            {
                string[] sections;
                // read all section
                int sectionCount = ConfigFile.GetAllSectionNames(out sections);
                _log.InfoFormat("{0} events loaded.", sectionCount);
                // read all key/value in each section
                foreach (string section in sections)
                {
                    EventInfoItem info = new EventInfoItem(section);
                    string[] keys, vals;
                    int keyCount = ConfigFile.GetAllKeyValues(info.SectionName, out keys, out vals);
                    Logger.Instance.DebugFormat("Section Name = {0}, key count = {1}", info.SectionName, keyCount);
                    for (int i = 0; i < keyCount; i++)
                    {
                        Logger.Instance.DebugFormat("Key Name = {0}, value = {1}", keys[i], vals[i]);
                    }

                    // Keys and values are copied into the item in file order, and the item is
                    // added even when its section has no keys.
                    info.AddCFG(keyCount, ref keys, ref vals);
                    _infoList.Add(info);
                }
            }
            else
            {
                // A missing file is logged and leaves the list unchanged.
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }
        }

        /// <summary>
        /// Get Supported log types
        /// </summary>
        /// <returns> Dictionary with supported CEF and CM log types</returns>
        public Dictionary<string, List<string>> GetSupportedLogTypes()
        {
            // With no loaded events, both lists are still present but empty.
            var dictLogEntryType = new Dictionary<string, List<string>>();

            if (_infoList != null)
            {
                List<string> typeCEF = new List<string>();
                List<string> typeNATIVE = new List<string>();

                foreach (EventInfoItem info in _infoList)
                {
                    string strSupportedCEF = info.GetCFG(CFG.EVENT_INFO_SUPPORTED_CEF_FORMAT);
                    string strSupportedCM = info.GetCFG(CFG.EVENT_INFO_SUPPORTED_CM_FORMAT);
                    Logger.Instance.DebugFormat("section= {0} ; strSupportedCEF = {1} ; strSupportedCM = {2}", info.SectionName, strSupportedCEF, strSupportedCM);
                    // Only a returned value equal to the exact string "1" counts; any other value
                    // leaves the section out of that list.
                    if ("1".Equals(strSupportedCEF)) // supported CEF
                    {
                        typeCEF.Add(info.SectionName);
                    }

                    if ("1".Equals(strSupportedCM)) // supported CM
                    {
                        typeNATIVE.Add(info.SectionName);
                    }
                }

                // These keys have the same text as CFG.EVENT_INFO_SUPPORTED_CEF_FORMAT and
                // CFG.EVENT_INFO_SUPPORTED_CM_FORMAT.
                dictLogEntryType.Add("support_CEF_format", typeCEF);
                dictLogEntryType.Add("support_CM_format", typeNATIVE);
            }

            return dictLogEntryType;
        }

        /// <summary>
        /// Combine a groupId, subGroupId, eventId into uniqueEventId
        /// </summary>
        /// <returns>Use a delimiter[.] to combine strings in the format of groupId,subGroupId,eventId</returns>
        public static string CombineGroupEventId(string groupId, string subGroupId, string eventId)
        {
            // Example: ("1", "3", null) gives "1.3.null". A null part and the literal text "null"
            // produce the same key, and a part that contains a dot can give the same key as a
            // different split.
            return ((groupId == null) ? "null" : groupId) + "." +
                    ((subGroupId == null) ? "null" : subGroupId) + "." +
                    ((eventId == null) ? "null" : eventId);
        }

        /// <summary>
        /// Create a dictionary of pairs like CombineGroupEventId(m.groupId, m.subGroupId, m.eventId) = "section name"
        /// </summary>
        /// <returns>return the dictionary</returns>
        public Dictionary<string, string> GetEventIdSectionNameMap()
        {
            GetAllEventInfo();
            var dict = new Dictionary<string, string>();
            string idKey;
            foreach (EventInfoItem i in this.InfoList)
            {
                idKey = CombineGroupEventId(i.GroupId, i.SubGroupId, i.EventId);
                // The indexer overwrites, so when two sections share an id the later section wins
                // instead of the call throwing.
                dict[idKey] = i.SectionName;
            }

            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}: Diction.Count = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, dict.Count);
            return dict;
        }
    }
}
