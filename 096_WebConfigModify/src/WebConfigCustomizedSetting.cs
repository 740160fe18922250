/*
 * Section helpers driven by command-line arguments. WebConfigByXPath takes a slash-separated path
 * and treats its last step as an element name and the rest as the parent path. It then finds or
 * creates that element in the shared XmlDocument and writes attributes onto it. Its array overload
 * makes every given pair part of the match, while SetValue_OnlyCheckElement matches on the element
 * path alone. Assemblies rewrites the assembly attribute of the first child of an assemblies
 * element whose markup contains a given text. All edits stay in memory until the caller saves the
 * document.
 */
using System;
using System.Xml;

namespace WebConfigModify
{
    public class WebConfigByXPath : WebConfigSection
    {
        private XmlDocument m_xmlDoc;
        private String m_Path = "system.web";
        private String m_SectionName = String.Empty;

        /// <summary>
        /// Splits at the last '/': "configuration/system.web/httpHandlers/add" gives m_Path
        /// "configuration/system.web/httpHandlers" and m_SectionName "add". With no slash, both
        /// fields keep their initial values and the input is not used.
        /// </summary>
        public WebConfigByXPath(String strPath , ref XmlDocument xmlDoc)
        {
            this.m_xmlDoc = xmlDoc;
            for (int i = strPath.Length - 1; i >= 0; i--) {
                if (strPath[i] == '/') {
                    m_SectionName = strPath.Substring(i + 1, strPath.Length - i - 1);
                    m_Path = strPath.Substring(0, i);
                    return;
                }
            }
        }
        
        public override String GetValue(ref XmlNode xmlNode, String strKey)
        {
            String strValue = null;
            if (xmlNode != null)
            {
                // Looks up the attribute by its exact name; a missing attribute or a null node
                // yields null.
                XmlNode attrNode = xmlNode.Attributes.GetNamedItem(strKey);
                if (attrNode != null) {
                    strValue = attrNode.Value;
                }
            }
            return strValue;
        }

        public override Boolean SetValue(String strKey, String strValue)
        {
            XmlNode systemWebNode;
            // The match requires the attribute to already hold strValue, as in
            // //system.web/httpHandlers/add[@verb='*']. An element holding a different value is
            // not found, so a new element is created rather than the old one updated.
            String strXPath = String.Format("//{0}/{1}[@{2}='{3}']", m_Path, this.m_SectionName, strKey, strValue);
            systemWebNode = this.m_xmlDoc.SelectSingleNode(strXPath);

            if (systemWebNode == null) {
                // New elements go under the first node anywhere in the document that matches
                // m_Path.
                XmlNode webNode = this.m_xmlDoc.SelectSingleNode("//" + this.m_Path);
                if (webNode == null) {
                    throw new InvalidOperationException("System.Web section are not found");
                }
                else {
                    systemWebNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, this.m_SectionName, null);
                    webNode.AppendChild(systemWebNode);
                }

            }
            try {
                XmlNode pNamedKey = systemWebNode.Attributes.GetNamedItem(strKey);
                //pNamedKey is in the XmlAttributeCollection, we get the NamedItem to change it.
                if (pNamedKey != null) {
                    pNamedKey.Value = strValue;
                }
                else {     //Key not found, add new one:

                    // The attribute is created detached and attached only by SetNamedItem below,
                    // which replaces any existing attribute of the same name.
                    pNamedKey = this.m_xmlDoc.CreateNode(XmlNodeType.Attribute, strKey, null);
                    pNamedKey.Value = strValue;
                }

                systemWebNode.Attributes.SetNamedItem(pNamedKey);

                return true;

            }
            catch {
                return false;
            }
        }

        public Boolean SetValue(String[] aryKey, String[] aryValue)
        {
            XmlNode systemWebNode;
            String strXPath = String.Empty;
            strXPath = String.Format("//{0}/{1}", m_Path, this.m_SectionName);
            for (int i = 0; i < aryKey.Length; i++) {
                if (aryKey [i] !=  null && aryKey [i].Length != 0) {
                    // Each non-empty key adds one predicate. Pairs verb=* and
                    // path=TestConnect.aspx give
                    // //system.web/httpHandlers/add[@verb='*'][@path='TestConnect.aspx'], and only
                    // an element carrying all of them matches.
                    strXPath = String.Format("{0}[@{1}='{2}']", strXPath, aryKey [i], aryValue [i]);
                }
            }
            systemWebNode = this.m_xmlDoc.SelectSingleNode(strXPath);

            if (systemWebNode == null) {
                XmlNode webNode = this.m_xmlDoc.SelectSingleNode("//" + this.m_Path);
                if (webNode == null) {
                    throw new InvalidOperationException("System.Web section are not found");
                }
                else {
                    systemWebNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, this.m_SectionName, null);
                    webNode.AppendChild(systemWebNode);
                }

            }
            try {
                // A found element already holds these values, so this loop leaves it unchanged.
                // The loop matters for a newly created element, which receives every pair.
                for (int i = 0;i < aryKey.Length; i++) {
                    if (aryKey [i] != null && aryKey [i].Length != 0) {
                        XmlNode pNamedKey = systemWebNode.Attributes.GetNamedItem(aryKey [i]);
                        //pNamedKey is in the XmlAttributeCollection, we get the NamedItem to change it.
                        if (pNamedKey != null) {
                            pNamedKey.Value = aryValue [i];
                        }
                        else {     //Key not found, add new one:

                            pNamedKey = this.m_xmlDoc.CreateNode(XmlNodeType.Attribute, aryKey [i], null);
                            pNamedKey.Value = aryValue [i];
                        }

                        systemWebNode.Attributes.SetNamedItem(pNamedKey);
                    }
                    
                }
                
                return true;

            }
            catch {
                return false;
            }
        }

        public Boolean SetValue_OnlyCheckElement(String[] aryKey, String[] aryValue)
        {
            XmlNode systemWebNode;
            String strXPath = String.Empty;
            strXPath = String.Format("//{0}/{1}", m_Path, this.m_SectionName);
            // Unlike the array SetValue, no attribute predicates are added, so the first element
            // at this path is reused whatever its attributes are.
            systemWebNode = this.m_xmlDoc.SelectSingleNode(strXPath);

            if (systemWebNode == null) {
                XmlNode webNode = this.m_xmlDoc.SelectSingleNode("//" + this.m_Path);
                if (webNode == null) {
                    throw new InvalidOperationException("System.Web section are not found");
                }
                else {
                    systemWebNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, this.m_SectionName, null);
                    webNode.AppendChild(systemWebNode);
                }

            }
            try {
                for (int i = 0; i < aryKey.Length; i++) {
                    if (aryKey [i] != null && aryKey [i].Length != 0) {
                        // Existing attributes are overwritten and missing ones are added.
                        // Attributes not named in aryKey are kept.
                        XmlNode pNamedKey = systemWebNode.Attributes.GetNamedItem(aryKey [i]);
                        //pNamedKey is in the XmlAttributeCollection, we get the NamedItem to change it.
                        if (pNamedKey != null) {
                            pNamedKey.Value = aryValue [i];
                        }
                        else {     //Key not found, add new one:

                            pNamedKey = this.m_xmlDoc.CreateNode(XmlNodeType.Attribute, aryKey [i], null);
                            pNamedKey.Value = aryValue [i];
                        }

                        systemWebNode.Attributes.SetNamedItem(pNamedKey);
                    }
                    
                }

                return true;

            }
            catch {
                return false;
            }
        }
    }

    public class Assemblies : WebConfigSection
    {
        private XmlDocument m_xmlDoc;
        private String m_SectionName = "assemblies";

        public Assemblies(ref XmlDocument xmlDoc)
        {
            this.m_xmlDoc = xmlDoc;
        }

        public override String GetValue(ref XmlNode xmlNode, String strKey)
        {
            String strValue = "";
            return strValue;
        }

        public override Boolean SetValue(String strKey, String strValue)
        {
            // Uses the first assemblies element anywhere in the document. If none exists, the
            // throw happens outside the try, so the caller sees the exception instead of false.
            XmlNode AssembliesNode = this.m_xmlDoc.SelectSingleNode("//" + this.m_SectionName);
            if (AssembliesNode == null) {
                throw new InvalidOperationException("Assemblies section are not found");
            }
            try {
                for (int i = 0; i < AssembliesNode.ChildNodes.Count; i++) {
                    XmlNode oldNode = AssembliesNode.ChildNodes.Item(i);
                    // Matching is a plain substring test on the child's whole markup, so strKey
                    // can match text in any attribute. Only the first matching child is changed,
                    // and the loop then stops.
                    if (oldNode.OuterXml.Contains(strKey)) {
                        XmlNode pNamedKey = oldNode.Attributes.GetNamedItem("assembly");
                        //pNamedKey is in the XmlAttributeCollection, we get the NamedItem to change it.
                        if (pNamedKey != null) {
                            pNamedKey.Value = strValue;
                        }
                        else {
                            // This throw is inside the try, so a matching child without an
                            // assembly attribute makes the method return false. A matching child
                            // that has no attributes at all, such as a comment, ends the same way.
                            throw new InvalidOperationException("assembly attribute is not found");
                        }
                        break;
                    }
                }
                // True is also returned when no child matched and nothing changed.
                return true;

            }
            catch {
                return false;
            }
        }
    }

}
