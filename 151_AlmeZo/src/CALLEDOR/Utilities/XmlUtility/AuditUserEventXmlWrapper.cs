/*
 * Reads an event XML file once, at construction, into two lookups: event ID to description, and
 * event name to ID for events that carry a non-empty EVENT_NAME. The getters only read these
 * dictionaries and return an empty string or -1 for unknown keys.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.XPath;
using Wintellect.PowerCollections;


namespace AlmeZo.CALLEDOR.Utilities.XmlUtility
{
    public class AuditUserEventXmlWrapper
    {
        private Dictionary<int, string> m_EventIDDescirption = new Dictionary<int,string>();
        private Dictionary<string, int> m_EventNameIDMapping = new Dictionary<string, int>();
        public AuditUserEventXmlWrapper(string filename)
        {
            ContructEventWrapper(filename);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. IDs come in the same order that
        /// GetAllEventDescription yields descriptions, so the two lists line up when both are
        /// passed in empty.
        /// </summary>
        public void GetEventIDs(ref List<int> typeList)
        {
            foreach (int nKey in m_EventIDDescirption.Keys)
            {
                typeList.Add(nKey);
            }
        }

        public void GetAllEventDescription(ref List<string> eventDescriptions)
        {
            foreach (string eDesc in m_EventIDDescirption.Values)
            {
                eventDescriptions.Add(eDesc);
            }
        }

        public string GetDescriptionByEventID(int iEventID)
        {
            if (m_EventIDDescirption.ContainsKey(iEventID))
            {
                return m_EventIDDescirption[iEventID];
            }

            return "";
        }

        public int GetEventIDByName(string strEventName)
        {
            if (m_EventNameIDMapping.ContainsKey(strEventName))
            {
                return m_EventNameIDMapping[strEventName];
            }

            return -1;
        }

        private void ContructEventWrapper(string filename)
        {
            // A null XmlResolver stops the load from fetching external resources such as a DTD.
            XmlDocument eventXml = new XmlDocument { XmlResolver = null };
            eventXml.Load(filename);
            XmlNodeList nodelist = eventXml.SelectNodes("TMCM/EVENT");
            foreach (XmlNode node in nodelist)
            {
                // A missing EVENT_ID or Description attribute, or a non-numeric ID, throws and
                // aborts construction. A repeated ID or name overwrites the earlier entry.
                int iEventId = int.Parse(node.Attributes["EVENT_ID"].Value.ToString());
                string strdesc = node.Attributes["Description"].Value;
                m_EventIDDescirption[iEventId] = strdesc;
                
                string strEventName = null;
                if (node.Attributes["EVENT_NAME"] != null && !String.IsNullOrEmpty(node.Attributes["EVENT_NAME"].Value.ToString()))
                {
                    strEventName = node.Attributes["EVENT_NAME"].Value;
                    m_EventNameIDMapping[strEventName] = iEventId;
                }
            }
        }
    }
}
