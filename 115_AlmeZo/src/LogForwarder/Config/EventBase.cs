using System.Collections.Specialized;
using System.Linq;

namespace LogForwarder.Config
{
    /// <summary>
    /// base class of event config, giving some properties
    /// </summary>
    internal class EventBase
    {
        #region property members
        private string _sectionName;
        /// <summary>
        /// attribute, section name of the event, it is an unique id of each event.
        /// </summary>
        public string SectionName
        {
            get { return _sectionName; }
        }

        /// <summary>
        /// attribute, event id of the event, read from ini file.
        /// </summary>
        public string EventId
        {
            get { return GetCFG(KernelConstant.EVENT_DETAIL_EVENT_ID); }
        }


        /// <summary>
        /// attribute, group id of the event, read from ini file.
        /// </summary>
        public string GroupId
        {
            get 
            { 
                return GetCFG(KernelConstant.EVENT_DETAIL_GROUP_ID); 
            }
        }

        /// <summary>
        /// attribute, subgroup id of the event, read from ini file.
        /// </summary>
        public string SubGroupId
        {
            get
            {
                return GetCFG(KernelConstant.EVENT_DETAIL_SUBGROUP_ID);
            }
        }

        /// <summary>
        /// attribute, section name of the event, it is an unique id of each event.
        /// </summary>
        public static string GetUniqueEventId(EventBase eventObj)
        {
            if (null == eventObj)
            {
                return string.Empty;
            }
            return eventObj.SectionName;
        }
        

        /// <summary>
        /// attribute, parameter of the event, read from ini file.
        /// </summary>
        public string Parameter
        {
            get { return GetCFG(KernelConstant.EVENT_DETAIL_PARAM); }
        }

        /// <summary>
        /// attribute, count of config item of the event
        /// </summary>
        public int Count
        {
            get { return this._cfgList.Count; }
        }
        #endregion

        /// <summary>
        /// A NameValueCollection, which is case-insensitive by default and can hold several values
        /// under one name.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection _cfgList;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sectionName">A section name to this such kind of event</param>
        public EventBase(string sectionName)
        {
            _sectionName = sectionName;
            _cfgList = new System.Collections.Specialized.NameValueCollection();
        }

        ~EventBase()
        {
        }

        /// <summary>
        /// set user-defined key and value into collection
        /// </summary>
        /// <param name="name">key</param>
        /// <param name="value">value</param>
        public void SetCFG(string name, string value)
        {
            // Set replaces all existing values for the name, whereas Add appends another one.
            _cfgList.Set(name, value);
        }

        /// <summary>
        /// add user-defined key and value into collection
        /// </summary>
        /// <param name="name">key</param>
        /// <param name="value">value</param>
        public void AddCFG(string name, string value)
        {
            // With a repeated name, Add makes GetCFG return the values joined by commas, e.g.
            // "1,2", and GetIntCFG then reads 0 because that text does not parse.
            _cfgList.Add(name, value);
        }

        /// <summary>
        /// add user-defined key list and value list into collection
        /// </summary>
        /// <param name="count">number of items</param>
        /// <param name="names">keys</param>
        /// <param name="values">values</param>
        public void AddCFG(int count, ref string[] names, ref string[] values)
        {
            // count must not exceed the length of either array, otherwise this throws
            // IndexOutOfRangeException.
            for (int index = 0; index < count; index++)
            {
                _cfgList.Add(names[index], values[index]);
            }
        }

        /// <summary>
        /// get configuration 
        /// </summary>
        /// <param name="name">key</param>
        /// <returns>value of configuration </returns>
        public string GetCFG(string name)
        {
            return _cfgList.Get(name);
        }

        /// <summary>
        /// get configuration of int type
        /// </summary>
        /// <param name="name">key</param>
        /// <returns>value of configuration</returns>
        public int GetIntCFG(string name)
        {
            // A missing or unparsable value yields 0, which callers cannot tell apart from a
            // stored 0.
            int value = 0;
            string valueString = _cfgList.Get(name);
            if (null != valueString)
            {
                int.TryParse(valueString, out value);
            }
            return value;
        }

        /// <summary>
        /// get configuration of boolean type
        /// </summary>
        /// <param name="name">key of configuration</param>
        /// <returns>value of configuration</returns>
        public bool GetBoolCFG(string name)
        {
            bool value = false;
            string valueString = _cfgList.Get(name);
            if (null != valueString)
            {
                // bool.TryParse accepts only "true" or "false" (any case), so a stored "1" reads
                // as false here, unlike the "1"-based checks elsewhere.
                bool.TryParse(valueString, out value);
            }
            return value;
        }
    }
}
