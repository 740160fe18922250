using System.Xml;
using System.Xml.XPath;

namespace XMLModify.NET
{
    /// <summary>
    /// Parse of XML manipulation.
    /// </summary>
    internal class XMLModifier
    {
        private string m_strFileName;
        private XmlDocument m_xmlDoc;

        /// <summary>
        /// Construction:Give all info of XML files
        /// </summary>
        /// <param name="strFileName"></param>
        public XMLModifier(string strFileName)
        {
            // A null file name leaves the document null. Callers that go on to use it will then
            // fail with a null reference.
            if (strFileName != null)
            {
                m_xmlDoc = new XmlDocument();
                m_strFileName = strFileName;
                // With no resolver, external DTDs and entities are not fetched while the file
                // loads.
                m_xmlDoc.XmlResolver = null;
                m_xmlDoc.Load(strFileName);
            }
            else
            {
                m_strFileName = null;
                m_xmlDoc = null;
            }
        }

        /// <summary>
        /// Return Xml data type structure if user wants to called xml structure directly
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetXmlDocument()
        {
            return m_xmlDoc;
        }

        /// <summary>
        /// Write NewDocument to file
        /// </summary>
        public void WriteToFile()
        {
            if (m_xmlDoc != null)
            {
                lock (new object())
                {
                    // The same path that was loaded is overwritten. A null encoding writes UTF-8
                    // with no encoding declaration added. Content is reformatted with indentation.
                    XmlTextWriter writer = new XmlTextWriter(m_strFileName, null);
                    writer.Formatting = Formatting.Indented;
                    m_xmlDoc.WriteTo(writer);

                    writer.Flush();
                    writer.Close();
                }
            }
        }
    }


}
