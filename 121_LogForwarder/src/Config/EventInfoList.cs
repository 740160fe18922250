/*
 * Event settings are held per configuration section as name/value pairs in a NameValueCollection
 * inside EventBase, which exposes string, integer and boolean getters over them. The two
 * subclasses read fixed keys through those getters, so values must be loaded with AddCFG or SetCFG
 * before their properties mean anything.
 */
using System;
using System.Collections.Specialized;
using LogForwarder.Config;

namespace LogForwarder.Config
{
    internal class EventSettingItem : EventBase
    {
        public EventSettingItem(string sectionName) : base(sectionName){ }
        ~EventSettingItem(){ }
        /// <summary>
        /// True only when "enable" parses to exactly 1; a missing or non-numeric value reads as 0,
        /// so false.
        /// </summary>
        public bool Enabled { get { return 1 == GetIntCFG("enable"); } }
    }

    internal class EventInfoItem : EventBase 
    {
        // From DataSrcProfile.AddNewSettings: the query types that keep an id, a time, or an id and a time.
        public enum EventInfoType { FilterById = 3, FilterByCycle = 4, FilterByOccurrenceTime = 5 }
        public EventInfoItem(string sectionName) : base(sectionName) { }
        ~EventInfoItem() { }
        public int InfoType { get { return GetIntCFG("type"); } }
        /// <summary>
        /// True only when "type" is 5, the FilterByOccurrenceTime value.
        /// </summary>
        public bool ReadOnly { get { return InfoType == 5; } }
    }
    internal class EventBase
    {
        string              _sectionName;
        NameValueCollection _cfgList;
        public  string      SectionName { get { return _sectionName; } }
        
        public string EventId   { get { return GetCFG("event_id"); } }
        public string GroupId   { get { return GetCFG("GroupId"); } }
        public string SubGroupId{ get { return GetCFG("SubGroupId"); } }
        /// <summary>
        /// Returns the section name, not the event_id value, or an empty string for null.
        /// </summary>
        public static  string GetUniqueEventId(EventBase eventObj)
        { if(eventObj == null) return string.Empty; String id = eventObj.SectionName; return id;}

        public string Parameter { get { return GetCFG("param"); } }
        public int Count { get { return _cfgList.Count; } }   

        public EventBase(string sectionName) 
        {
            _sectionName = sectionName;
            _cfgList = new NameValueCollection();
        }
        ~EventBase(){}

        /// <summary>
        /// Set replaces every value under the name, while AddCFG appends, so adding "a" then "b"
        /// makes GetCFG return "a,b".
        /// </summary>
        public void SetCFG(string name, string value) 
        { _cfgList.Set(name, value); }

        public void AddCFG(string name, string value)
        { _cfgList.Add(name, value); }

        /// <summary>
        /// count must not exceed either array's length, or indexing throws.
        /// </summary>
        public void AddCFG(int count, ref string [] names, ref string [] values)
        { for (int i=0; i<count; i++){ _cfgList.Add(names[i], values[i]);} }

        public string GetCFG(string name) { return _cfgList.Get(name);}
        /// <summary>
        /// TryParse leaves num at 0 on failure, so "12x" reads as 0.
        /// </summary>
        public int GetIntCFG(string name) { int num = 0; string val = _cfgList.Get(name); if (val != null) int.TryParse(val, out num); return num; }
        public bool GetBoolCFG(string name) { bool flag = false; string val = _cfgList.Get(name); if (val != null) bool.TryParse(val, out flag); return flag; }
    }
}
