/*
 * Base loader that creates an XmlDataDocument, gives its DataSet tables from an XSD, and loads the
 * XML so subclasses can read m_doc.DataSet.Tables.
 */
using System.Data;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public class Xml2DataTables : Table
    {
        protected XmlDataDocument m_doc; 
        private static string m_strCALLEDORInstallPath = string.Empty;

        #region ..tor
        public Xml2DataTables(string XsdPath, string XmlPath)
        {
            m_doc = new XmlDataDocument();
            // The schema is read before Load so that the XML elements map into the DataSet tables
            // it defines.
            m_doc.DataSet.ReadXmlSchema(XsdPath);
            m_doc.Load(XmlPath);
        }

        protected static string GetCALLEDORInstallPath()
        {
            // Cached across all instances; an empty result is looked up again on the next call.
            // Callers append relative paths directly, so the stored value must end in a separator.
            if (string.IsNullOrEmpty(m_strCALLEDORInstallPath))
            {
                SystemConfigurationXmlWrapper objSysConfig = new SystemConfigurationXmlWrapper();
                objSysConfig.LoadFromFile("");
                m_strCALLEDORInstallPath = objSysConfig.GetValueByParameterName("m_strTMS_InstallPath");
            }
            return m_strCALLEDORInstallPath;
        }

        #endregion

    }
}
