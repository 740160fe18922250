// Written from its callers (Utilities.HideWidgetCategory, WebUtility.GetCALLEDORConnectInfo): the
// SystemConfiguration.xml of a console home folder, read and changed by name.
using System.IO;
using System.Xml;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    public class SysConfig
    {
        private readonly string m_path;
        private readonly XmlDocument m_doc = new XmlDocument { XmlResolver = null };

        public SysConfig(string homeDirectory)
        {
            m_path = Path.Combine(homeDirectory, "SystemConfiguration.xml");
            m_doc.Load(m_path);
        }

        private XmlElement Find(string name)
        {
            foreach (XmlElement p in m_doc.SelectNodes("/Document/MSG/P"))
                if (p.GetAttribute("Name") == name)
                    return p;
            return null;
        }

        /// <summary>The Value of the P of that Name; null when there is none.</summary>
        public string GetValueByName(string name)
        {
            return Find(name)?.GetAttribute("Value");
        }

        /// <summary>Sets the value; a missing name is added to the first MSG only when force is true.</summary>
        public void UpdateValueByName(string name, string value, bool force)
        {
            XmlElement p = Find(name);
            if (p == null)
            {
                if (!force)
                    return;
                p = m_doc.CreateElement("P");
                p.SetAttribute("Name", name);
                m_doc.SelectSingleNode("/Document/MSG").AppendChild(p);
            }
            p.SetAttribute("Value", value);
        }

        public void Save()
        {
            m_doc.Save(m_path);
        }
    }
}
