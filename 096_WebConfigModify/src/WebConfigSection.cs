/*
 * Base contract for section helpers, plus two of the helpers. Each helper keeps a reference to the
 * caller's XmlDocument and edits it in place. WebAppSection adds or updates add elements by their
 * key attribute. GlobalizationSection sets one attribute on the globalization element, creating
 * that element under system.web if needed. A missing parent section throws, while errors during
 * the edit itself return false.
 */
using System;
using System.Xml;

namespace WebConfigModify
{
    public abstract class WebConfigSection
    {
        /// <summary>
        /// GetValue reads from a node the caller supplies, while SetValue writes into the helper's
        /// stored document.
        /// </summary>
        public abstract String GetValue(ref XmlNode xmlNode , String strKey);
        public abstract Boolean SetValue(String strKey , String strValue);
    }
    public class WebAppSection : WebConfigSection
    {
        private XmlDocument m_xmlDoc;
        private String m_SectionName = "appSettings";

        public WebAppSection(ref XmlDocument xmlDoc)
        {
            this.m_xmlDoc = xmlDoc;
        }

        public override String GetValue(ref XmlNode xmlNode , String strKey)
        {
            // Because the XPath starts with //, the search covers the whole document that xmlNode
            // belongs to, not only the subtree under xmlNode.
            XmlElement xmlEle = (XmlElement)xmlNode.SelectSingleNode("//add[@key='" + strKey + "']");
            String strValue = null;
            if (xmlEle != null) {
                strValue = xmlEle.GetAttribute("value");
            }
            return strValue;
        }

        public override Boolean SetValue(String strKey , String strValue)
        {
            XmlNode appSettingsNode = this.m_xmlDoc.SelectSingleNode("//" + this.m_SectionName);
            if (appSettingsNode == null) {
                throw new InvalidOperationException("appSettings section are not found");
            }
            try {
                //Modify existing keys
                XmlElement pAddKeyElem 
                                = (XmlElement)(appSettingsNode.SelectSingleNode("//add[@key='" + strKey + "']"));

                // The lookup above also starts with //, so any add element with this key anywhere
                // in the document is updated. A new add element with key and value attributes is
                // appended to appSettings only when none exists.
                if (pAddKeyElem != null) {
                    pAddKeyElem.SetAttribute("value", strValue);
                }
                else {    //Key not found, add new one:
                    XmlElement pAddElem = this.m_xmlDoc.CreateElement("add");
                    pAddElem.SetAttribute("key", strKey);
                    pAddElem.SetAttribute("value", strValue);

                    appSettingsNode.AppendChild(pAddElem);
                }
                return true;

            }catch {
                return false;
            }
           
        }

    }

    public class GlobalizationSection : WebConfigSection
    {
        private XmlDocument m_xmlDoc;
        private String m_SectionName = "globalization";
        private String m_Path = "system.web";

        public GlobalizationSection(ref XmlDocument xmlDoc)
        {
            this.m_xmlDoc = xmlDoc;
        }

        public override String GetValue(ref XmlNode xmlNode, String strKey)
        {
            String strValue = null;
            if (xmlNode != null)
            {
                    XmlNode attrNode = xmlNode.Attributes.GetNamedItem(strKey);
                    if (attrNode != null)
                    {
                        strValue = attrNode.Value;
                    }
            }
            return strValue;
        }
        
        public override Boolean SetValue(String strKey, String strValue)
        {
            // Searches for globalization anywhere in the document. If it is absent, it is created
            // under the first system.web element, and when system.web is also missing the method
            // throws instead of returning false.
            XmlNode systemWebNode = this.m_xmlDoc.SelectSingleNode("//" + this.m_SectionName);
            if (systemWebNode == null)
            {
                XmlNode webNode = this.m_xmlDoc.SelectSingleNode("//" + this.m_Path);
                if (webNode == null)
                {
                    throw new InvalidOperationException("System.Web section are not found");
                }
                else
                {
                    systemWebNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, this.m_SectionName, null);
                    webNode.AppendChild(systemWebNode);
                }
                
            }
            try
            {
                XmlNode pNamedKey = systemWebNode.Attributes.GetNamedItem(strKey);
                //pNamedKey is in the XmlAttributeCollection, we get the NamedItem to change it.
                if (pNamedKey != null)
                {
                    pNamedKey.Value = strValue;
                }
                else
                {     //Key not found, add new one:


                    // Errors in creating or assigning the attribute, such as an invalid attribute
                    // name, are caught below and reported as false.
                    pNamedKey = this.m_xmlDoc.CreateNode(XmlNodeType.Attribute, strKey, null);
                    pNamedKey.Value = strValue;
                }

                systemWebNode.Attributes.SetNamedItem(pNamedKey);

                return true;

            }
            catch
            {
                return false;
            }
        }
    }
}
