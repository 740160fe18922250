/*
 * Loads the shared resources a log search needs from files under an install path taken from system
 * configuration: UI metadata, an ID mapping and a string table in the member's code page. It
 * builds a translator and an extended metadata query from them, and a reader for the database
 * connection string. A subclass must call Initializer before it touches any protected field.
 * Initializer sets m_sysCfg first because GetInstallPath reads it.
 */
using log4net;
using AlmeZo.CALLEDOR.Utilities.Audit;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.AssetManager;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    public class LogSearchCommon
    {
        /// <summary>
        /// Parsed UI metadata. Subclasses use it to look up view types, entity keys, time keys,
        /// field types and sort keys.
        /// </summary>
        protected UIMetaQuery m_uiMeta;
        private UIMetaQueryEx m_uiMetaEx;
        /// <summary>
        /// Holds a UITranslator, set by Initializer. The cast on the next lines depends on that.
        /// </summary>
        protected IResultTranslator m_translator;
        protected StringTableXmlWrapper m_stringTable;
        protected string m_strUIMetaPath;
        protected string m_strStringTablePath;
        protected string m_strInstallPath;
        protected SystemConfigurationXmlWrapper m_sysCfg;
        /// <summary>
        /// Reads the connection string named "db_CMConnectionString". Subclasses pass it to every
        /// query document load, save and audit call.
        /// </summary>
        protected WebConnectionStrings m_connStrReader;
        protected void Initializer()
        {
            m_sysCfg = new SystemConfigurationXmlWrapper(true);
            // Must follow the line above, because GetInstallPath reads m_sysCfg and would fail
            // while it is still null.
            m_strInstallPath = GetInstallPath();
            // The install path is joined to the relative path with no separator in between. The
            // configured value must therefore end with a path separator for these three paths to
            // point inside the install folder.
            m_strUIMetaPath = m_strInstallPath + $@"WebUI\WebApp\App_Data\UIMeta.xml";
            string strIDMappingPath = m_strInstallPath + $@"WebUI\WebApp\App_Data\IDMapping.xml";
            m_strStringTablePath = m_strInstallPath + $@"WebUI\WebApp\App_Data\StringTable.xml";
            m_uiMeta = UIMetaQuery.LoadXml(m_strUIMetaPath);
            IDMappingWrapper idMapping = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(strIDMappingPath);
            // The string table is loaded in the code page of CALLEDOR_MembershipUser, so messages
            // come back in that language.
            m_stringTable = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(m_strStringTablePath, CALLEDOR_MembershipUser.CodePage);
            // The translator combines metadata, string table and ID mapping, so all three must be
            // loaded before this line.
            m_translator = new UITranslator(m_uiMeta, m_stringTable, idMapping);
            ((UITranslator)m_translator).SetXmlEncode(false);
            // Built last because it needs both the metadata and the finished translator.
            m_uiMetaEx = new UIMetaQueryEx(m_uiMeta, m_translator);
            m_connStrReader = new WebConnectionStrings("db_CMConnectionString");
        }
        /// <summary>
        /// Get installation path
        /// </summary>
        /// <returns>Install path</returns>
        protected string GetInstallPath()
        {
            string strDataBinPath = string.Empty;
            // Returns the configured value as it is, with no fallback or check, so an unset
            // parameter flows straight into the paths built by Initializer.
            strDataBinPath = m_sysCfg.GetValueByParameterName("m_strTMS_InstallPath");
            return strDataBinPath;
        }
    }
}
