/*
 * Loads an XML file into one XmlDocument and later saves that same object back to the same path.
 * Callers take the document from GetXmlDocument, edit it directly or through section helpers, then
 * call one of the two WriteToFile overloads. A null file name leaves no document, and both writes
 * then do nothing.
 */
using System;

using System.Xml;
using System.IO;

namespace WebConfigModify
{
    class WebConfigModifier
    {
        private String m_strFileName;
        private XmlDocument m_xmlDoc;

        public XmlDocument GetXmlDocument()
        {
            return this.m_xmlDoc;
        }

        public WebConfigModifier(String strFileName)
        {
            if (strFileName != null)
            {
                this.m_xmlDoc = new XmlDocument();

                // satisfy fortify scan. close this against XPE attack
                this.m_xmlDoc.XmlResolver = null;

                this.m_strFileName = strFileName;
                // Loading happens in the constructor, so a missing or malformed file throws before
                // any edit can take place.
                this.m_xmlDoc.Load(strFileName);
            }
            else
            {
                this.m_xmlDoc = null;
            }
        }

        public void WriteToFile(XmlWriterSettings xmlWriterSettings)
        {
            if (this.m_xmlDoc != null)
            {
                try
                {
                    lock (this)
                    {
                        // With null settings nothing is written. Otherwise the indent and newline
                        // options are forced onto the caller's settings object.
                        if (xmlWriterSettings != null)
                        {
                            // write into XML file
                            xmlWriterSettings.Indent = true;
                            xmlWriterSettings.NewLineChars = Environment.NewLine;
                            xmlWriterSettings.NewLineHandling = NewLineHandling.None;

                            // The file at the loaded path is overwritten in place.
                            using (XmlWriter xmlWriter = XmlWriter.Create(this.m_strFileName , xmlWriterSettings))
                            {
                                this.m_xmlDoc.Save(xmlWriter);

                                xmlWriter.Flush();
                                xmlWriter.Close();
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        public void WriteToFile()
        {
            if (this.m_xmlDoc != null)
            {
                try
                {
                    lock (this)
                    {
                        // A null encoding makes XmlTextWriter write UTF-8. The file is overwritten
                        // with indented output.
                        XmlTextWriter writer = new XmlTextWriter(this.m_strFileName, null);
                        writer.Formatting = Formatting.Indented;
                        this.m_xmlDoc.WriteTo(writer);

                        writer.Flush();
                        writer.Close();
                    }
                }
                catch
                {
                    throw;
                }

            }
        }
    }
}
