using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public class AgentlessUtility
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(AgentlessUtility));

        /// <summary>
        /// These table names pick which section of IDMapping.xml is searched. Changing one changes
        /// which products the matching checks accept.
        /// </summary>
        private static string m_strAgentlessProductTableName = "AgentlessProductID";
        private static string m_strAgentlessEndpointProductTableName = "AgentlessEndpointProductID";
        private static string m_strIDMappingPath = string.Empty;

        /// <summary>
        /// Get the full path of IDMapping.xml.
        /// </summary>
        /// <returns>IDMapping.xml's full path</returns>
        private static string GetIDMappingPath()
        {
            // The path is resolved on first use only and cached for the process. A configured
            // install path that is empty or missing yields an empty cache, so the configuration
            // file is read again on the next call.
            if (string.IsNullOrEmpty(m_strIDMappingPath))
            {
                SystemConfigurationXmlWrapper objSystemConfigurationXmlWrapper = new SystemConfigurationXmlWrapper();
                // The empty string is passed as the file name. Which configuration file gets
                // loaded is decided inside the wrapper.
                objSystemConfigurationXmlWrapper.LoadFromFile("");

                // The configured install path is joined by plain concatenation, so it must already
                // end with a backslash. For example, "C:\X\" gives "C:\X\WebUI\WebApp\App_Data\".
                m_strIDMappingPath = objSystemConfigurationXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath") + "WebUI\\WebApp\\App_Data\\";
            }

            return m_strIDMappingPath;
        }

        /// <summary>
        /// Check the product if is agentless product or not by id.
        /// </summary>
        /// <param name="iProductID">The product id</param>
        /// <returns>If the product is agentless product, return true; else return false.</returns>
        public static bool IsAgentlessProduct(int iProductID)
        {
            bool bIsAgentlessProduct = false;
            IDMappingWrapper objIDMappingWrapper = null;
            // The resource is fetched twice, once for the type test and once for the cast. A
            // result of another type, or null, leaves the wrapper null, and the method then
            // answers false without throwing.
            if (XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") is IDMappingWrapper)
            {
                objIDMappingWrapper = XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") as IDMappingWrapper;
            }
            // Get product name by its id in the IDMappingTable.
            if (objIDMappingWrapper != null && !string.IsNullOrEmpty(objIDMappingWrapper.GetNamebyIDFromIDMappingTable(iProductID, "SLF_PRODUCT_TVCS", m_strAgentlessProductTableName)))
            {
                bIsAgentlessProduct = true;
            }
            return bIsAgentlessProduct;
        }
       
        /// <summary>
        /// Check the product if is agentless product or not by its name.
        /// </summary>
        /// <param name="strProductName">The product name</param>
        /// <returns>If the product is agentless product, return true; else return false.</returns>
        public static bool IsAgentlessProduct(string strProductName)
        {
            bool bIsAgentlessProduct = false;

            IDMappingWrapper objIDMappingWrapper = null;
            if (XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") is IDMappingWrapper)
            {
                objIDMappingWrapper = XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") as IDMappingWrapper;
            }
            // Get product id by its name in the IDMappingTable.
            if (objIDMappingWrapper != null && !string.IsNullOrEmpty(objIDMappingWrapper.GetStringIDbyNameFromIDMappingTable(strProductName, "SLF_PRODUCT_TVCS", m_strAgentlessProductTableName)))
            {
                bIsAgentlessProduct = true;
            }
            return bIsAgentlessProduct;
        }

        /// <summary>
        /// Check the product if is agentless endpoint product or not by id.
        /// </summary>
        /// <param name="iProductID">The product id</param>
        /// <returns>If the product is agentless endpoint product, return true; else return false.</returns>
        public static bool IsAgentlessEndpointProduct(int iProductID)
        {
            bool bIsAgentlessEndpointProduct = false;
            IDMappingWrapper objIDMappingWrapper = null;
            if (XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") is IDMappingWrapper)
            {
                objIDMappingWrapper = XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") as IDMappingWrapper;
            }
            // Get product name by its id in the IDMappingTable.
            if (objIDMappingWrapper != null && !string.IsNullOrEmpty(objIDMappingWrapper.GetNamebyIDFromIDMappingTable(iProductID, "SLF_PRODUCT_TVCS", m_strAgentlessEndpointProductTableName)))
            {
                bIsAgentlessEndpointProduct = true;
            }
            return bIsAgentlessEndpointProduct;
        }

        /// <summary>
        /// Check the product if is agentless endpoint product or not by its name.
        /// </summary>
        /// <param name="strProductName">The product name</param>
        /// <returns>If the product is agentless endpoint product, return true; else return false.</returns>
        public static bool IsAgentlessEndpointProduct(string strProductName)
        {
            bool bIsAgentlessEndpointProduct = false;

            IDMappingWrapper objIDMappingWrapper = null;
            if (XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") is IDMappingWrapper)
            {
                objIDMappingWrapper = XmlResourceManager.GetIDMappingResource(GetIDMappingPath() + "IDMapping.xml") as IDMappingWrapper;
            }
            // Get product id by its name in the IDMappingTable.
            if (objIDMappingWrapper != null && !string.IsNullOrEmpty(objIDMappingWrapper.GetStringIDbyNameFromIDMappingTable(strProductName, "SLF_PRODUCT_TVCS", m_strAgentlessEndpointProductTableName)))
            {
                bIsAgentlessEndpointProduct = true;
            }
            return bIsAgentlessEndpointProduct;
        }
    }
}
