/*
 * Writes system configuration values during migration. It sets AD auto-add and AD sync flags,
 * derived from the machine's domain membership and from a database table, and it sets two fixed
 * server addresses. Each method creates its own SystemConfigXmlUtil and catches every exception,
 * logging it instead of stopping the migration, so a failed step leaves the earlier setting in
 * place. The methods share no state and can run in any order.
 */
using log4net;
using log4net.Core;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using AlmeZo.CALLEDOR.MigrationJobExecutor.Utils;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Migration
{
    public class MigrateSysConfig
    {
        private static ILog m_log = Logger.Instance;

        /// <summary>
        /// 如果機器有在 AD 環境裡，將 m_strAutoAddADSetting 設為 1。
        /// </summary>
        public void TurnOnAutoAddADsetting()
        {
            m_log.DebugFormat("TurnOnAutoAddADsetting: TurnOnAutoAddADsetting() >>>");
            try
            {
                // A non-empty DNS domain name for this machine is taken as domain membership. An
                // empty name leaves the setting unchanged rather than writing "0".
                string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                m_log.DebugFormat("TurnOnAutoAddADsetting: Domain = {0}", domainName);

                if (!String.IsNullOrEmpty(domainName))
                {
                    SystemConfigXmlUtil oSystemConfig = new SystemConfigXmlUtil();
                    oSystemConfig.SetValue("m_strAutoAddADSetting", "1");
                }
                else
                {
                    m_log.InfoFormat("TurnOnAutoAddADsetting: The computer doesn't join any domain.");
                }
            }
            catch (Exception e)
            {
                // Failures are logged only at debug level and are not rethrown.
                m_log.DebugFormat("TurnOnAutoAddADsetting: Exception={0}", e.ToString());
            }
            m_log.DebugFormat("TurnOnAutoAddADsetting: TurnOnAutoAddADsetting() <<<");
        }

        public void ConfigEnableADSync()
        {
            try
            {
                // Reads the enable flag of the row with ServerType 1, and NOLOCK keeps the read
                // from waiting on writers.
                var sqlCommand = "SELECT IsEnable FROM tb_ADServiceSetting WITH(NOLOCK) WHERE ServerType = 1";
                using (SqlConnection sqlConnection = new SqlConnection(MigUtil.GetConnectionString()))
                using (SqlCommand command = new SqlCommand(sqlCommand, sqlConnection))
                using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                using (DataTable dataTable = new DataTable())
                {
                    var enableADSync = "0";
                    sqlConnection.Open();
                    dataAdapter.Fill(dataTable);
                    // Only the first row counts, and with no rows the flag stays "0". A null
                    // IsEnable fails the bool cast and lands in the catch, so nothing is written.
                    if (dataTable.Rows.Count > 0 && (bool)dataTable.Rows[0]["IsEnable"] == true)
                    {
                        enableADSync = "1";
                    }
                    SystemConfigXmlUtil oSystemConfig = new SystemConfigXmlUtil();
                    oSystemConfig.SetValue("m_EnableADSync", enableADSync);
                    // The sync state is reset to -1 every time the flag is written, whatever the
                    // flag's value.
                    oSystemConfig.SetValue("m_AdUserSyncState", "-1");
                    m_log.InfoFormat("Set SystemConfig.m_EnableADSync = {0}", enableADSync);
                }
            }
            catch (Exception err)
            {
                m_log.ErrorFormat("Failed to set SystemConfig.m_EnableADSync. {0}", err.ToString());
            }
        }

        public void UpdatePrServerInfo()
        {
            try
            {
                SystemConfigXmlUtil oSystemConfig = new SystemConfigXmlUtil();
                // Overwrites any existing value with the fixed update address; errors go only to
                // the log.
                oSystemConfig.SetValue("m_strPrBpServer", "https://licenseupdate.vendor.example/ollu/license_update.aspx");
            }
            catch (Exception err)
            {
                m_log.ErrorFormat("Failed to set SystemConfig.m_strPrBpServer. {0}", err.ToString());
            }
        }

        public void UpdateBIFServerInfo()
        {
            try
            {
                SystemConfigXmlUtil oSystemConfig = new SystemConfigXmlUtil();
                // Follows the same pattern as UpdatePrServerInfo, this time for the connect
                // address.
                oSystemConfig.SetValue("m_BIFConnectURL", "https://licenseupdate.vendor.example/FB/BifConnect.ashx");
            }
            catch (Exception err)
            {
                m_log.ErrorFormat("Failed to set SystemConfig.m_BIFConnectURL. {0}", err.ToString());
            }
        }
    }
}
