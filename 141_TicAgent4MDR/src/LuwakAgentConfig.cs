/*
 * Reads and writes the agent's XML configuration file as an XMLLuwakAgentConfig through
 * XmlSerializer. LoadAgentConfig replaces the held object, and SaveAgentConfig writes whatever
 * object is currently held. Failures surface as TIC configuration exceptions, while unknown XML
 * content is only logged.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace TicAgent4MDR
{
    class LuwakAgentConfig
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null until LoadAgentConfig succeeds. A failed load leaves the previous value in
        /// place, because the assignment happens only after Deserialize returns.
        /// </summary>
        private XMLLuwakAgentConfig luwakAgentConfig = null;

        // Properties
        public XMLLuwakAgentConfig XMLLuwakAgentConf { get { return luwakAgentConfig; } }

        public LuwakAgentConfig()
        {
        }

        public void LoadAgentConfig(string path)
        {
            // A missing file raises the IO exception before any parsing starts.
            if (!File.Exists(path))
            {
                throw new TicExceptionAgentConfigIO(string.Format("File({0}) not exist!", path));
            }

            XmlSerializer serializer = new XmlSerializer(typeof(XMLLuwakAgentConfig));
            // These handlers make unexpected elements and attributes non-fatal: they are logged
            // and skipped, and the known fields still load.
            serializer.UnknownNode += new XmlNodeEventHandler(_serializer_UnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(_serializer_UnknownAttribute);

            try
            {
                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                luwakAgentConfig = (XMLLuwakAgentConfig)serializer.Deserialize(fileStream);
                fileStream.Close();
            }
            catch (TicException)
            {
                // TicException types pass through unchanged. Any other error, including malformed
                // XML, becomes TicExceptionAgentConfigParser carrying the original message.
                throw;
            }
            catch (Exception e)
            {
                throw new TicExceptionAgentConfigParser(string.Format("Load XML file error: {0}", e.Message));
            }

        }

        private void _serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            LOGGER.ErrorFormat("uknown node: {0}, text: {1}", e.Name, e.Text);
        }

        private void _serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            XmlAttribute attr = e.Attr;
            LOGGER.ErrorFormat("unknow attribute: {0}={1}", attr.Name, attr.Value);
        }

        public void SaveAgentConfig(string path)
        {
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // xsi and xsd declarations to the root element.
                ns.Add("", "");
                XmlSerializer serializer = new XmlSerializer(typeof(XMLLuwakAgentConfig));
                // StreamWriter creates the file at path, or overwrites it if it already exists.
                TextWriter textWriter = new StreamWriter(path);
                serializer.Serialize(textWriter, luwakAgentConfig, ns);
                textWriter.Close();
            }
            catch (TicException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TicExceptionAgentConfigParser(string.Format("serialize error: {0}", e.Message));
            }
        }
    }
}
