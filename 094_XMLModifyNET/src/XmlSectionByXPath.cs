using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace XMLModify.NET
{
    /// <summary>
    /// Xml section wrapper for parsing path
    /// </summary>
    public class XmlSectionByXPath : XmlSection
    {
        /// <summary>
        /// full path without "/" at beginning and end.
        /// </summary>
        private string m_path = string.Empty;
        private string m_sectionPath = string.Empty;
        private string m_sectionName = string.Empty;
        private XmlDocument m_xmlDoc;

        public XmlSectionByXPath(string strPath, ref XmlDocument xmlDoc)
        {
            m_xmlDoc = xmlDoc;
            // The path is split at its last '/'. For example, "A/B/C[@x=\"1\"]" gives m_path "A/B"
            // and m_sectionPath "C[@x=\"1\"]". A path with no '/' leaves both empty. A '/' inside
            // a predicate would also be taken as the split point.
            for (int i = strPath.Length - 1; i >= 0; --i)
            {
                if (strPath[i] == '/')
                {
                    m_path = strPath.Substring(0, i);
                    m_sectionPath = strPath.Substring(i + 1, strPath.Length - i - 1);
                    break;
                }
            }

            //find the target section name, the string before the leftmost '['
            if (m_sectionPath.Contains("["))
            {
                m_sectionName = m_sectionPath.Substring(0, m_sectionPath.IndexOf('['));
            }
            else
            {
                m_sectionName = m_sectionPath;
            }
        }

        private static string PrefixSteps(string strPath)
        {
            // A '/' inside a predicate, such as [@path='a/b'], does not start a step.
            return string.Join("/", Regex.Split(strPath, @"/(?![^\[]*\])").Select(s => s.Length == 0 ? s : "ns:" + s).ToArray());
        }

        private void SetPredicateAttributes(XmlNode xmlNode)
        {
            // Each attribute test of the last step, such as [@name="a"] or [@name='a'], becomes an
            // attribute of the new element, so the next call finds it instead of adding another.
            foreach (Match m in Regex.Matches(m_sectionPath.Substring(m_sectionName.Length), @"@([\w.-]+)\s*=\s*([""'])(.*?)\2"))
                ((XmlElement)xmlNode).SetAttribute(m.Groups[1].Value, m.Groups[3].Value);
        }

        /// <summary>
        /// Get value of specified attribute
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public override string GetAttribute(ref XmlNode xmlNode, string strKey)
        {
            string sRet = null;
            if (xmlNode != null)
            {
                // A missing attribute makes GetNamedItem return null, and then null is returned,
                // as it is for a null node.
                XmlNode xmlAttribute = xmlNode.Attributes.GetNamedItem(strKey);
                sRet = xmlAttribute == null ? null : xmlAttribute.Value;
            }
            return sRet;
        }

        /// <summary>
        /// Set attributes in all elements that match Xpath.
        /// </summary>
        /// <param name="strKey">The attribute's name to set.</param>
        /// <param name="strValue">The attribute's value to set.</param>
        public override void SetAttribute(string strKey, string strValue)
        {
            XPathNodeIterator nodeIterator;

            List<XmlNode> listXmlNode = new List<XmlNode>();

            //Support namespaceURI
            XmlNamespaceManager nsmgr = null;
            nsmgr = new XmlNamespaceManager(m_xmlDoc.NameTable);
            // The "ns" prefix is bound to the root element's namespace. In a namespaced document,
            // unprefixed names would match nothing, so every step of the path gets the prefix.
            nsmgr.AddNamespace("ns", m_xmlDoc.DocumentElement.NamespaceURI);

            if (string.IsNullOrEmpty(m_xmlDoc.DocumentElement.NamespaceURI))
            {
                // The leading "//" lets m_path start at any depth, not only at the root.
                string strXpath = string.Format("//{0}/{1}", m_path, m_sectionPath);
                nodeIterator = m_xmlDoc.CreateNavigator().Select(strXpath);
            }
            else
            {
                string strXpath = string.Format("//{0}/ns:{1}", PrefixSteps(m_path), m_sectionPath);
                nodeIterator = m_xmlDoc.CreateNavigator().Select(strXpath, nsmgr);
            }

            while (nodeIterator.MoveNext())
            {
                // Selecting from an XmlDocument navigator gives nodes that implement IHasXmlNode,
                // so each match maps back to its live XmlNode.
                XmlNode xmlAssociatedNodeIterated = ((IHasXmlNode)nodeIterator.Current).GetNode();

                listXmlNode.Add(xmlAssociatedNodeIterated);
            }

            // When nothing matches, one element is created under the first node matching m_path,
            // carrying the attribute tests of the last step's predicate. If m_path itself is
            // missing, the call throws.
            if (listXmlNode.Count <= 0)
            {
                XmlNode xmlNodePath;
                if (m_xmlDoc.DocumentElement.NamespaceURI == string.Empty)
                    xmlNodePath = m_xmlDoc.SelectSingleNode("//" + m_path);
                else
                    xmlNodePath = m_xmlDoc.SelectSingleNode("//" + PrefixSteps(m_path), nsmgr);

                if (xmlNodePath == null)
                    throw new InvalidOperationException(m_path + " section are not found");

                // The element is created in the root element's namespace.
                XmlNode xmlNodeCreate = m_xmlDoc.CreateNode(XmlNodeType.Element, m_sectionName, m_xmlDoc.DocumentElement.NamespaceURI);
                SetPredicateAttributes(xmlNodeCreate);
                xmlNodePath.AppendChild(xmlNodeCreate);
                listXmlNode.Add(xmlNodeCreate);
            }

            foreach (XmlNode xmlNodeIt in listXmlNode)
            {
                // An existing attribute is overwritten in place, and a missing one is created.
                // SetNamedItem adds or replaces it by name either way.
                XmlNode xmlAttribute = xmlNodeIt.Attributes.GetNamedItem(strKey);
                if (xmlAttribute == null)
                {
                    xmlAttribute = m_xmlDoc.CreateNode(XmlNodeType.Attribute, strKey, null);
                    xmlAttribute.Value = strValue;
                }
                else
                {
                    xmlAttribute.Value = strValue;
                }
                xmlNodeIt.Attributes.SetNamedItem(xmlAttribute);
            }
        }

        /// <summary>
        /// Set attributes in all elements that match Xpath.
        /// </summary>
        /// <param name="aryKey">ary of keyword of attribute to set.</param>
        /// <param name="aryValue">ary of value to set.</param>
        public void SetAttributes(string[] aryKey, string[] aryValue)
        {
            XPathNodeIterator nodeIterator;

            List<XmlNode> listXmlNode = new List<XmlNode>();

            //Support namespaceURI
            XmlNamespaceManager nsmgr = null;
            nsmgr = new XmlNamespaceManager(m_xmlDoc.NameTable);
            nsmgr.AddNamespace("ns", m_xmlDoc.DocumentElement.NamespaceURI);

            if (string.IsNullOrEmpty(m_xmlDoc.DocumentElement.NamespaceURI))
            {
                string strXpath = string.Format("//{0}/{1}", m_path, m_sectionPath);
                nodeIterator = m_xmlDoc.CreateNavigator().Select(strXpath);
            }
            else
            {
                string strXpath = string.Format("//{0}/ns:{1}", PrefixSteps(m_path), m_sectionPath);

                nodeIterator = m_xmlDoc.CreateNavigator().Select(strXpath, nsmgr);
            }

            while (nodeIterator.MoveNext())
            {
                XmlNode xmlAssociatedNodeIterated = ((IHasXmlNode)nodeIterator.Current).GetNode();
                listXmlNode.Add(xmlAssociatedNodeIterated);
            }

            // This has the same create-if-missing rule as SetAttribute: one new element is
            // appended under the first node that matches m_path.
            if (listXmlNode.Count <= 0)
            {

                XmlNode xmlNodePath;
                if (m_xmlDoc.DocumentElement.NamespaceURI == string.Empty)
                    xmlNodePath = m_xmlDoc.SelectSingleNode("//" + m_path);
                else
                    xmlNodePath = m_xmlDoc.SelectSingleNode("//" + PrefixSteps(m_path), nsmgr);

                if (xmlNodePath == null)
                    throw new InvalidOperationException(m_path + " section are not found");

                XmlNode xmlNodeCreate = m_xmlDoc.CreateNode(XmlNodeType.Element, m_sectionName, m_xmlDoc.DocumentElement.NamespaceURI);
                SetPredicateAttributes(xmlNodeCreate);
                xmlNodePath.AppendChild(xmlNodeCreate);
                listXmlNode.Add(xmlNodeCreate);
            }

            foreach (XmlNode xmlNodeIt in listXmlNode)
            {
                for (int i = 0; i < aryKey.Length; ++i)
                {
                    // Empty keys are skipped, because an attribute cannot have an empty name.
                    if (String.IsNullOrEmpty(aryKey[i])) continue;
                    XmlNode xmlAttribute = xmlNodeIt.Attributes.GetNamedItem(aryKey[i]);
                    if (xmlAttribute == null)
                    {
                        xmlAttribute = m_xmlDoc.CreateNode(XmlNodeType.Attribute, aryKey[i], null);
                        // Values are matched to keys by index, so aryValue must be at least as
                        // long as aryKey.
                        xmlAttribute.Value = aryValue[i];
                    }
                    else
                    {
                        xmlAttribute.Value = aryValue[i];
                    }
                    xmlNodeIt.Attributes.SetNamedItem(xmlAttribute);
                }
            }
        }

        /// <summary>
        /// Gets value inside the XML tag that match XPath.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public override string GetValue(ref XmlNode xmlNode)
        {
            return xmlNode.InnerXml;
        }

        /// <summary>
        /// Set value to tag
        /// </summary>
        /// <param name="strValue"></param>
        public override void SetValue(string strValue)
        {
            XPathNodeIterator nodeIterator;

            List<XmlNode> listXmlNode = new List<XmlNode>();

            //Support namespaceURI
            XmlNamespaceManager nsmgr = null;
            nsmgr = new XmlNamespaceManager(m_xmlDoc.NameTable);
            nsmgr.AddNamespace("ns", m_xmlDoc.DocumentElement.NamespaceURI);

            if (string.IsNullOrEmpty(m_xmlDoc.DocumentElement.NamespaceURI))
            {
                string strXpath = string.Format("//{0}/{1}", m_path, m_sectionPath);
                nodeIterator = m_xmlDoc.CreateNavigator().Select(strXpath);
            }
            else
            {
                string strXpath = string.Format("//{0}/ns:{1}", PrefixSteps(m_path), m_sectionPath);
                nodeIterator = m_xmlDoc.CreateNavigator().Select(strXpath, nsmgr);
            }

            while (nodeIterator.MoveNext())
            {
                XmlNode xmlAssociatedNodeIterated = ((IHasXmlNode)nodeIterator.Current).GetNode();

                listXmlNode.Add(xmlAssociatedNodeIterated);
            }

            if (listXmlNode.Count <= 0)
            {
                XmlNode xmlNodePath;
                if (m_xmlDoc.DocumentElement.NamespaceURI == string.Empty)
                    xmlNodePath = m_xmlDoc.SelectSingleNode("//" + m_path);
                else
                    xmlNodePath = m_xmlDoc.SelectSingleNode("//" + PrefixSteps(m_path), nsmgr);

                if (xmlNodePath == null)
                    throw new InvalidOperationException(m_path + " section are not found");

                XmlNode xmlNodeCreate = m_xmlDoc.CreateNode(XmlNodeType.Element, m_sectionName, m_xmlDoc.DocumentElement.NamespaceURI);
                SetPredicateAttributes(xmlNodeCreate);
                xmlNodePath.AppendChild(xmlNodeCreate);
                listXmlNode.Add(xmlNodeCreate);
            }

            foreach (XmlNode xmlNodeIt in listXmlNode)
            {
                // The text is parsed as XML markup, not escaped as plain text. Ill-formed content
                // throws before the file is written.
                xmlNodeIt.InnerXml = strValue;
            }
        }

    }
}
