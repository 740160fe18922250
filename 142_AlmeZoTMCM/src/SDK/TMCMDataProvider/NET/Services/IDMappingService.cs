/*
 * Looks up id-to-name mappings, one named table at a time, from an XML file under the product
 * install path.
 */
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    public class IDMappingService
    {
        private readonly IDMappingWrapper idMappingWrapper;
        private readonly string idMappingFilePath;

        public enum TableName
        {
            MITRE_Tactics,
            MITRE_Techniques
        }

        public IDMappingService()
        {
            this.idMappingWrapper = new IDMappingWrapper();
            var systemConfigurationXmlWrapper = new SystemConfigurationXmlWrapper();

            systemConfigurationXmlWrapper.LoadFromFile();
            // Plain concatenation, so the configured install path must end with a path separator.
            this.idMappingFilePath = systemConfigurationXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath") + "WebUI\\WebApp\\App_Data\\IDMapping.xml";
        }


        /// <summary>
        /// Get IdName mapping based on table name
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetIdNameByTableName(TableName tableName)
        {
            // The file is loaded on every call and released afterwards, so each lookup reads the
            // current file. The table is chosen by the enum member's name, e.g.
            // TableName.MITRE_Tactics looks up "MITRE_Tactics".
            idMappingWrapper.LoadFromFile(this.idMappingFilePath);
            var idNameMap = idMappingWrapper.GetIdNameByTableName(tableName.ToString());

            idMappingWrapper.ClearResource();
            return idNameMap;
        }        
    }
}
