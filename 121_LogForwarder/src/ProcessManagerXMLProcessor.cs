/*
 * Adds, finds and removes the log forwarder's Process entry in a process manager XML file located
 * under CMRootPath. Every public method goes through getXmlDocument, which loads the file on first
 * use and then reuses that one in-memory document, so CMRootPath must be set before the first call
 * and later file names are ignored. Entries are child elements of the ProcessManager root and are
 * matched by their ID attribute. CreateXMLNode assigns the next free Order, and both CreateXMLNode
 * and RemoveXMLNode write the document back to the loaded path.
 */
using System;
using System.Xml;

namespace LogForwarder
{
    /// <summary>
    /// Config Manager XML Processor.
    /// </summary>
    class ProcessManagerXMLProcessor
    {
        /// <summary>
        /// XMLDocument
        /// </summary>
        XmlDocument m_xmlDoc;
        
        /// <summary>
        /// XML path.
        /// </summary>
        string m_xmlPath;
        
        /// <summary>
        /// CMRoot Path.
        /// </summary>
        string m_cmRootPath;
        
        /// <summary>
        /// Directory that getXMLFile joins with the file name; it is read only on the first
        /// document load, where a null value makes EndsWith throw.
        /// </summary>
        public string CMRootPath
        {
            get
            {
                return m_cmRootPath;
            }
            set
            {
                m_cmRootPath = value;
            }
        }

        #region Method

        /// <summary>
        /// Create XML node.
        /// </summary>
        /// <param name="info">New Node's information.</param>
        public void CreateXMLNode(string Filename, ProcessInfo info)
        {
            // Filename comes back as the full path of the loaded file, so the Save below writes to
            // that same file.
            XmlDocument xmldoc = getXmlDocument(ref Filename);

            // The XPath is relative to the document node, so this selects the root element only
            // when it is named ProcessManager; if nothing matches, parentNode is null and the
            // order lookup throws.
            XmlNode parentNode = xmldoc.SelectSingleNode(info.ParentNode);

            XmlElement newelem = xmldoc.CreateElement(info.SelfNode);

            // Order is computed before the new element is appended, so the element does not count
            // itself; the chosen value is also written back into info for the caller.
            info.Order = getAvailableOrder(parentNode.ChildNodes);

            newelem.SetAttribute(ProcessAttributes.Order, info.Order.ToString());
            newelem.SetAttribute(ProcessAttributes.ID, info.ID);
            newelem.SetAttribute(ProcessAttributes.Filename, info.Filename);
            newelem.SetAttribute(ProcessAttributes.WaitingTime, info.WaitingTime);
            newelem.SetAttribute(ProcessAttributes.Priority, info.Priority);
            parentNode.AppendChild(newelem);
            xmldoc.Save(Filename);
        }

        /// <summary>
        /// Remove log forwarder XML node.
        /// </summary>
        public void RemoveXMLNode(string Filename)
        {
            XmlDocument xmldoc = getXmlDocument(ref Filename);

            // Find parent node.
            XmlNode parentNode = xmldoc.SelectSingleNode(ProcessConstants.ParentNode);
            XmlNodeList nodelist = parentNode.ChildNodes;
            
            // Find node need remove.
            XmlNode nodeNeedRemove = null;
            // Only the first element carrying the log forwarder ID is removed, and the file is
            // saved even when no entry was found.
            if (IsXMLNodeExist(nodelist, ref nodeNeedRemove))
            {
                if (nodeNeedRemove != null)
                {
                    parentNode.RemoveChild(nodeNeedRemove);
                }
            }

            // Save xml document.
            xmldoc.Save(Filename);
        }

        /// <summary>
        /// Is log forwarder XML node exist.
        /// </summary>
        public bool IsXMLNodeExist(string Filename)
        {
            XmlDocument xmldoc = getXmlDocument(ref Filename);

            // Find parent node.
            XmlNode parentNode = xmldoc.SelectSingleNode(ProcessConstants.ParentNode);
            XmlNodeList nodelist = parentNode.ChildNodes;
            // Find node need remove.
            XmlNode removeNode = null;

            // The matched node is discarded here; only the yes/no result is returned.
            bool isExist = IsXMLNodeExist(nodelist,ref removeNode);

            return isExist;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Get Xml document.
        /// </summary>
        /// <returns></returns>
        private XmlDocument getXmlDocument(ref string Filename)
        {
            // The document is loaded once per instance: after the first call the passed Filename
            // is never read, only overwritten with the cached path.
            if (m_xmlDoc == null)
            {
                m_xmlDoc = new XmlDocument();
                // Get XML file path.
                string path = getXMLFile(Filename);

                m_xmlDoc.Load(path);
                m_xmlPath = path;
            }

            Filename = m_xmlPath;
            return m_xmlDoc;
        }

        /// <summary>
        /// Is XML node exist.
        /// </summary>
        /// <param name="nodelist"></param>
        /// <returns></returns>
        private bool IsXMLNodeExist(XmlNodeList nodeList,ref XmlNode removeNode)
        {
            bool success = false;

            // Non-element children such as comments or whitespace are skipped, and the loop stops
            // at the first element whose ID attribute equals ID_LOG_FORWARDER, leaving removeNode
            // untouched when none matches.
            foreach (XmlNode node in nodeList)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    // Get ID attribute.
                    XmlElement xmlelem = (XmlElement)node;
                    string attrID = xmlelem.GetAttribute(ProcessAttributes.ID);

                    // Log forwarder.
                    if (attrID == ProcessConstants.ID_LogForwarder)
                    {
                        success = true;
                        removeNode = node;
                        break;
                    }
                }
            }

            return success;
        }
        
        /// <summary>
        /// Get XML file.
        /// </summary>
        /// <returns></returns>
        private string getXMLFile(string Filename)
        {
            string path = string.Empty;
            // A backslash is added only when the root path lacks one, so both root and root\ yield
            // root\ProcessManager.xml.
            if (m_cmRootPath.EndsWith("\\"))
                path = m_cmRootPath + Filename;
            else
                path = m_cmRootPath + "\\" + Filename;

            return path;
        }

        /// <summary>
        /// Get available Order.
        /// </summary>
        /// <returns></returns>
        private int getAvailableOrder(XmlNodeList nodeList)
        {
            int availableOrder = 0;
            
            foreach (XmlNode node in nodeList)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    // Get Order attribute.
                    XmlElement xmlelem = (XmlElement)node;
                    string order = xmlelem.GetAttribute(ProcessAttributes.Order);
                    // A missing Order attribute yields an empty string, which Convert.ToInt32
                    // rejects with a FormatException.
                    int theOrder = Convert.ToInt32(order);
                    if (theOrder > availableOrder)
                    {
                        availableOrder = theOrder;
                    }

                }
            }

            // Returns one past the highest Order: existing orders 1, 3 and 2 give 4, and a parent
            // with no elements gives 1.
            availableOrder++;

            return availableOrder;
        }

        #endregion
    }
}
