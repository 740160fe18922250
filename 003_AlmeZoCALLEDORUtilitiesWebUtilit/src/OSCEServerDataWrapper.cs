/*
 * Replaces the contents of the tb_ADComputerOfOSCE table with the client records that an
 * OSCEServerWrapper has collected. UpdateDatabase opens the table through BaseDatabaseWrapper,
 * clears it and saves, then builds a row for each record that has a non-empty GUID, stamps each
 * row with settingID, and saves again. The records are the dictionaries built by
 * OSCEServerWrapper.ParseClient, so GetClients must run on the wrapper first, or ClientRecords is
 * empty and only the clearing takes effect.
 */
using System.DirectoryServices;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using log4net;

using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class OSCEServerDataWrapper
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(OSCEServerDataWrapper));
        // Static function replace original class
        public static void UpdateDatabase(IAutoConn conn, int settingID, OSCEServerWrapper osceData)
        {
            BaseDatabaseWrapper OSCEdb = new BaseDatabaseWrapper(conn, "tb_ADComputerOfOSCE", ADSettingType.AD_OSCESERVER, false, " Where 1 =1");

            // All other entries from other settings as well as this setting should be removed.
            OSCEdb.ClearTable();

            // Update to Db.
            OSCEdb.UpdateToDatabase(settingID);
            m_logger.Debug("__OSCE__: Start to update OSCE computer list to database.");
            // Update ADComputerOfOSCE table
            // Record of ADComputerOfOSCE table : OUGUID,COMPUERNAME, DOMAIN, NODEPATH, ENGINE, PATTERN, PATTERNLUT, PROGRAMVERSION, SETTINGID, IP,NODETYPE)
            foreach (Dictionary<string, object> value in osceData.ClientRecords.Values)
            {
                m_logger.Debug(string.Format("FIELD_GUID : [{0}]", value[OSCEComputerDBField.FIELD_GUID]));
                // Records without a GUID get no row. ParseClient only stores records whose GUID
                // field is non-empty, so this check normally passes.
                if (value[OSCEComputerDBField.FIELD_GUID] != null &&
                    value[OSCEComputerDBField.FIELD_GUID].ToString().Length != 0)
                {
                    DataRow dr = OSCEdb.NewRow();
                    dr[OSCEComputerDBField.FIELD_GUID] = value[OSCEComputerDBField.FIELD_GUID];
                    dr[OSCEComputerDBField.FIELD_ENGINE] = value[OSCEComputerDBField.FIELD_ENGINE];
                    dr[OSCEComputerDBField.FIELD_PATTERN] = value[OSCEComputerDBField.FIELD_PATTERN];
                    dr[OSCEComputerDBField.FIELD_PATTERNLUT] = value[OSCEComputerDBField.FIELD_PATTERNLUT];
                    dr[OSCEComputerDBField.FIELD_PROGRAMVERSION] = value[OSCEComputerDBField.FIELD_PROGRAMVERSION];
                    dr[OSCEComputerDBField.FIELD_VDI] = value[OSCEComputerDBField.FIELD_VDI];
                    // The row takes settingID rather than any value from the record, so every row
                    // written in one call carries the same setting.
                    dr[OSCEComputerDBField.FIELD_SETTINGID] = settingID;
                    m_logger.InfoFormat("__OSCE__: GUID({0}), Engine({1}), Pattern({2}), PatternLUT({3}), ProgramVersion({4}), VDI({5})",
                        dr[OSCEComputerDBField.FIELD_GUID],
                        dr[OSCEComputerDBField.FIELD_ENGINE],
                        dr[OSCEComputerDBField.FIELD_PATTERN],
                        dr[OSCEComputerDBField.FIELD_PATTERNLUT],
                        dr[OSCEComputerDBField.FIELD_PROGRAMVERSION],
                        dr[OSCEComputerDBField.FIELD_VDI]);
                }
            }
            // This second save follows the rows built in the loop. The first save ran directly
            // after ClearTable.
            OSCEdb.UpdateToDatabase(settingID);
            m_logger.Debug("__OSCE__: End to update OSCE computer list to database.");
        }
    }
}
