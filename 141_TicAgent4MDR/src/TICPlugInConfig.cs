/*
 * Loads and saves the plug-in settings kept in TICPlugInConfigForMDR.xml in the working directory.
 * TMCMPlugInConfigXML is the serialized shape. TICPlugInConfig deserializes it in its constructor
 * and parses the port and MDR status into typed fields. Save writes those two back and carries the
 * other fields through unchanged. All failures come out as TicException subtypes.
 */
using log4net;
using System;
using System.IO;
using System.Xml.Serialization;
using TicAgent4MDR.Languages;

namespace TicAgent4MDR
{
    [XmlRootAttribute("TMCMPlugInConfig")]
    public class TMCMPlugInConfigXML
    {
        /// <summary>
        /// These are kept as raw strings; only MDRServiceStatus and PortForTMCM35 are parsed, and
        /// the rest are written back exactly as they were read.
        /// </summary>
        public string DebugLogLevel = string.Empty;
        public string DebugLogFileMaxSize = string.Empty;
        public string MDRServiceStatus = string.Empty;
        public string PortForTMCM35 = string.Empty;
    }

    class TICPlugInConfig
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(TICPlugInConfig));
        private readonly TMCMPlugInConfigXML configXML;
        private static readonly string DEFAULT_XML_NAME = "TICPlugInConfigForMDR.xml";

        /// <summary>
        /// Starts at the 47050 default, but the constructor overwrites it with the value from the
        /// file.
        /// </summary>
        private ushort m_pluginPort = PLUGIN_PORT;
        public static readonly ushort PLUGIN_PORT = 47050;

        private eMDRServiceStatus m_MDRServiceStatus;

        public ushort PluginPort
        {
            get { return m_pluginPort; }
            set { m_pluginPort = value; }
        }

        public eMDRServiceStatus MDRServiceStatus
        {
            get { return m_MDRServiceStatus; }
            set { m_MDRServiceStatus = value; }
        }

        public TICPlugInConfig()
        {
            // A missing file is treated as an error rather than a cue to create default settings.
            if (!File.Exists(DEFAULT_XML_NAME))
            {
                throw new TicExceptionServerConfigIO(string.Format(LanguageString.TicExceptionConfigNotExist, DEFAULT_XML_NAME));
            }

            XmlSerializer serializer = new XmlSerializer(typeof(TMCMPlugInConfigXML));
            serializer.UnknownNode += new XmlNodeEventHandler(_serializer_UnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(_serializer_UnknownAttribute);

            try
            {
                FileStream fileStream = new FileStream(DEFAULT_XML_NAME, FileMode.Open);
                configXML = (TMCMPlugInConfigXML) serializer.Deserialize(fileStream);
                fileStream.Close();

                // Both values must parse or the load fails. Because && short-circuits, a bad port
                // skips the status parse. Enum.TryParse is case-sensitive here and also accepts
                // numeric strings.
                if (!(ushort.TryParse(configXML.PortForTMCM35, out m_pluginPort)                
                    && Enum.TryParse<eMDRServiceStatus>(configXML.MDRServiceStatus, out m_MDRServiceStatus)))
                {
                    throw new TicExceptionServerConfigParser(LanguageString.TicExpectionPluginConfigInvalid);
                }
                
            }
            catch (TicException)
            {
                // Rethrowing keeps the TicException thrown above from being rewrapped by the
                // general handler below.
                throw;
            }
            catch (Exception e)
            {
                throw new TicExceptionServerConfigParser(string.Format("Load XML file error: {0}", e.Message));
            }
        }

        /// <summary>
        /// Rewrites the whole file from the object loaded at construction, so DebugLogLevel and
        /// DebugLogFileMaxSize keep the values read then.
        /// </summary>
        public void Save()
        {
            try
            {
                configXML.PortForTMCM35 = m_pluginPort.ToString();
                configXML.MDRServiceStatus = m_MDRServiceStatus.ToString();

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix and namespace stop the serializer from adding the xsi and xsd
                // namespace declarations to the root element.
                ns.Add("", "");

                XmlSerializer serializer = new XmlSerializer(typeof(TMCMPlugInConfigXML));
                TextWriter textWriter = new StreamWriter(DEFAULT_XML_NAME);
                serializer.Serialize(textWriter, configXML, ns);
                textWriter.Close();
            }
            catch (TicException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TicExceptionServerConfigParser(string.Format("serialize error: {0}", e.Message));
            }
        }

        /// <summary>
        /// Unknown elements and attributes are logged and skipped. They do not fail the load, and
        /// Save does not write them back.
        /// </summary>
        private void _serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            LOGGER.ErrorFormat("uknown node: {0}, text: {1}", e.Name, e.Text);
        }

        private void _serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            System.Xml.XmlAttribute attr = e.Attr;
            LOGGER.ErrorFormat("unknow attribute: {0}={1},", attr.Name, attr.Value);
        }
    }
}
