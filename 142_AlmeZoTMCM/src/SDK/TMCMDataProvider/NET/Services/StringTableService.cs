/*
 * Builds id-to-display-name dictionaries from StringTable.xml under the install path, and joins
 * them with IDMappingService's id-to-name tables. The constructor computes the file path once from
 * system configuration. Each lookup loads the file, reads one table, and then clears the wrapper's
 * resources.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Service for RESTful API: string_table
    /// </summary>
    public class StringTableService
    {
        /// <summary>
        /// Member names are passed through ToString as the table name to look up, so renaming a
        /// member changes which table is read.
        /// </summary>
        public enum TableName
        {
            MITRE_Tactics = 0,

            MITRE_Techniques = 1,
        }

        private readonly AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper stringTableXmlWrapper;
        private readonly IDMappingService idMappingService;
        private readonly string stringTableFilePath;

        public StringTableService() 
        {
            stringTableXmlWrapper = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper();
            idMappingService = new IDMappingService();
            AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper systemConfigurationXmlWrapper = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
            systemConfigurationXmlWrapper.LoadFromFile("");

            // The path is built by plain concatenation, so the configured install path must
            // already end with a directory separator.
            stringTableFilePath = $@"{systemConfigurationXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath")}WebUI\WebApp\App_Data\StringTable.xml";
        }

        public Dictionary<string, string> GetIdDisplayNameByTableName(TableName tableName)
        {
            // The file is loaded and then cleared on every call, so the wrapper holds no table
            // data between calls.
            stringTableXmlWrapper.LoadFromFile(stringTableFilePath);
            Dictionary<string, string> result = stringTableXmlWrapper.GetIdDisplayNameByTableName(tableName.ToString());
            stringTableXmlWrapper.ClearResource();

            return result;
        }

        public Dictionary<string, string> GetIdMappingMappedIdName(IDMappingService.TableName idMappingTableName, TableName stringTableName)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            Dictionary<string, string> idNameDic = idMappingService.GetIdNameByTableName(idMappingTableName);
            Dictionary<string, string> idDisplayNameDic = GetIdDisplayNameByTableName(stringTableName);

            // If either dictionary is empty, the result is empty.
            if (idNameDic.Any() && idDisplayNameDic.Any())
            {
                foreach (var item in idNameDic)
                {
                    // Joins on the mapping's value. Example: idNameDic {"7":"X"} and
                    // idDisplayNameDic {"X":"Shown"} give {"7":"Shown"}; a value with no display
                    // entry is dropped.
                    if (idDisplayNameDic.ContainsKey(item.Value))
                    {
                        string displayName = idDisplayNameDic[item.Value];
                        result.Add(item.Key, displayName);
                    }
                }
            }

            return result;
        }
    }
}
