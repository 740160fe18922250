/*
 * Applies one-off edits to the system configuration during a migration step, with each public
 * method an independent operation. Each method builds its own SystemConfigXmlUtil, reads or writes
 * named keys through GetValue and SetValue, and logs entry and exit at debug level. Every
 * exception is caught and logged, so a failing step never stops the caller. Four methods take menu
 * ids out of the semicolon-separated key m_MenuIdHideList, and two act only when m_EnableSaaSMode
 * is "1", one of them after querying the database. No instance state carries between calls; order
 * matters only through shared keys such as m_maxSOExceptionCount, which two methods write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Migration;

namespace AlmeZo.CALLEDOR.Migration70SP1
{
	/// <summary>
	/// Every method returns void and catches its own exceptions, so a caller learns of a failed
	/// step only from the log and not from a return value or an exception.
	/// </summary>
	public class MigrateSysConfig
	{
		/// <summary>
		/// Holds no setup; each method creates whatever it needs, so the methods can be called on
		/// any instance in any order.
		/// </summary>
		public MigrateSysConfig()
		{
		}

        /// <summary>
        /// Takes menu id 6500 out of m_MenuIdHideList and writes the list back; if the key cannot
        /// be read, it logs a warning and writes nothing.
        /// </summary>
        public  void UnhideMDRMenu()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string strValue = string.Empty;
                // GetValue reports through its bool result whether the key was found, and the list
                // is rebuilt and written only when it returns true.
                if (configUtil.GetValue("m_MenuIdHideList", out strValue))
                {
                    // RemoveEmptyEntries drops the empty pieces left by trailing or doubled
                    // semicolons, so "6500;;7080;" becomes [6500, 7080]; entries are matched as
                    // exact strings, so " 6500" with a space would not match.
                    List<string> configs = strValue.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (configs.Contains("6500"))
                    {
                        // List.Remove takes out only the first match, so "6500;7080;6500;" becomes
                        // [7080, 6500] and one 6500 is still written back.
                        configs.Remove("6500");
                    }

                    // After the join, a trailing semicolon is added to keep the stored form:
                    // [7080] gives "7080;", and an emptied list gives "" and then ";".
                    strValue = string.Join(";", configs);
                    if (!strValue.EndsWith(";"))
                    {
                        strValue = strValue + ";";
                    }
                    // A false result from SetValue is logged with the value that was attempted,
                    // and the method does not retry.
                    if (!configUtil.SetValue("m_MenuIdHideList", strValue))
                    {
                        m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_MenuIdHideList' as '{3}'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, strValue); 
                    }

                }
                else
                {
                    m_log.WarnFormat("[{0}]__{1}__: {2}: Cannot find system config 'm_MenuIdHideList'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

            }
            catch (Exception ex)
            {
                // The full exception text is logged, and the method then returns normally through
                // the finally block.
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                // Runs on success, on a logged failure and after a caught exception alike, so
                // every entry log line has a matching leave line.
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Writes a fixed server address into m_DDCloud_DefaultServerURL without reading the
        /// current value first.
        /// </summary>
        public void AddDDCloudSettings()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                if (!configUtil.SetValue("m_DDCloud_DefaultServerURL", "https://api.ddcloud.example"))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_DDCloud_DefaultServerURL' as 'https://api.ddcloud.example'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sets both inventory limits, m_iInventoryCustomFilterLimit and
        /// m_iInventoryCustomTagLimit, to "200".
        /// </summary>
        public void UpdateTagFilterMaxNumber()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                // The || stops at the first false result, so if the filter limit write fails, the
                // tag limit write is never attempted and one error line covers both keys.
                if (!configUtil.SetValue("m_iInventoryCustomFilterLimit", "200") ||
                    !configUtil.SetValue("m_iInventoryCustomTagLimit", "200"))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_iInventoryCustomFilterLimit' as '200' and 'm_iInventoryCustomTagLimit' as 200", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name); 
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Within m_strTMS_DefaultActiveSrc, replaces one specific update source entry, including
        /// its trailing semicolon, with another, and keeps every other entry.
        /// </summary>
        public void UpdateDefaultActiveSrc()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string strValue = string.Empty;
                // The bool from GetValue is ignored here, and the code goes on with whatever
                // strValue holds after the call.
                configUtil.GetValue("m_strTMS_DefaultActiveSrc", out strValue);

                // The match includes the trailing semicolon, so an entry stored without one is not
                // found. Replace changes every occurrence of the old entry in the string.
                if (strValue.IndexOf("https://cm70-p.activeupdate.example/activeupdate;") != -1)
                {
                    strValue = strValue.Replace("https://cm70-p.activeupdate.example/activeupdate;", "https://cm70-p.pre-opr-au.example/activeupdate;");
                    configUtil.SetValue("m_strTMS_DefaultActiveSrc", strValue);
                }
                else
                {
                    // This branch is also reached when the old entry was already replaced, so
                    // running the method a second time logs this error even though the value is
                    // already correct.
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_strTMS_DefaultActiveSrc' as 'https://cm70-p.pre-opr-au.example/activeupdate;'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }


            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Takes menu ids 6400, 6410, 6440 and 6420 out of m_MenuIdHideList and writes the list
        /// back in the same semicolon-terminated form used by the other unhide methods.
        /// </summary>
        public void UnhideVASOMenu()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string strValue = string.Empty;
                if (configUtil.GetValue("m_MenuIdHideList", out strValue))
                {
                    List<string> configs = strValue.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Each id is checked and removed on its own, so any subset may be present:
                    // "6400;6410;7000;" becomes "7000;", and a list holding none of the four is
                    // written back unchanged apart from normalisation.
                    if(configs.Contains("6400")) 
                    {
                        configs.Remove("6400");
                    }
                    if (configs.Contains("6410"))
                    {
                        configs.Remove("6410");
                    }
                    if (configs.Contains("6440"))
                    {
                        configs.Remove("6440");
                    }                    
                    if (configs.Contains("6420"))
                    {
                        configs.Remove("6420");
                    }
                    

                    // If all four ids were the only entries, the join gives "" and the value
                    // stored is ";".
                    strValue = string.Join(";", configs);
                    if (!strValue.EndsWith(";"))
                    {
                        strValue = strValue + ";";
                    }
                    if (!configUtil.SetValue("m_MenuIdHideList", strValue))
                    {
                        m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_MenuIdHideList' as '{3}'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, strValue); 
                    }

                }
                else
                {
                    m_log.WarnFormat("[{0}]__{1}__: {2}: Cannot find system config 'm_MenuIdHideList'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Copies the value of m_maxSOExcpetionCount (spelled as in the code) into
        /// m_maxSOExceptionCount, and leaves the first key in place. UpdateValues also writes
        /// m_maxSOExceptionCount, so whichever of the two runs last sets the stored value.
        /// </summary>
        public void Migrate_MaxSOExcpetionCount_2_MaxSOExceptionCount()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string configValue = string.Empty;
                // The bool from GetValue is ignored, and the emptiness check below decides whether
                // anything is written.
                configUtil.GetValue("m_maxSOExcpetionCount", out configValue);

                // When the old key is missing or empty, the && stops before SetValue, so nothing
                // is written and nothing is logged.
                if (!string.IsNullOrEmpty(configValue) &&
                    !configUtil.SetValue("m_maxSOExceptionCount", configValue))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_maxSOExceptionCount' as {3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, configValue);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Writes a fixed file name prefix into m_strADSyncFileNamePrefix without reading the
        /// current value.
        /// </summary>
        public void AddADSyncFileSettings()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                if (!configUtil.SetValue("m_strADSyncFileNamePrefix", "Apex_Central_ADSyncAgent"))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_strADSyncFileNamePrefix' as 'Apex_Central_ADSyncAgent'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name); 
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Takes menu id 6510 out of m_MenuIdHideList, with the same split, first-match removal and
        /// trailing-semicolon rules as UnhideMDRMenu.
        /// </summary>
        public void UnhideExternalAPIPageMenu()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string strValue = string.Empty;
                if (configUtil.GetValue("m_MenuIdHideList", out strValue))
                {
                    List<string> configs = strValue.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (configs.Contains("6510"))
                    {
                        configs.Remove("6510");
                    }
                    

                    // Example: "6510;7080;" splits to [6510, 7080], loses 6510, and is stored as
                    // "7080;".
                    strValue = string.Join(";", configs);
                    if (!strValue.EndsWith(";"))
                    {
                        strValue = strValue + ";";
                    }
                    if (!configUtil.SetValue("m_MenuIdHideList", strValue))
                    {
                        m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_MenuIdHideList' as '{3}'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, strValue);
                    }

                }
                else
                {
                    m_log.WarnFormat("[{0}]__{1}__: {2}: Cannot find system config 'm_MenuIdHideList'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Takes menu id 7080 out of m_MenuIdHideList, with the same read, split, rejoin and write
        /// steps as the other unhide methods.
        /// </summary>
        public void UnhideWhatsNewMenu()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string strValue = string.Empty;
                if (configUtil.GetValue("m_MenuIdHideList", out strValue))
                {
                    List<string> configs = strValue.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (configs.Contains("7080"))
                    {
                        configs.Remove("7080");
                    }


                    // Example: "6500;7080;" becomes [6500] and is stored as "6500;"; if 7080 was
                    // the only entry, ";" is stored.
                    strValue = string.Join(";", configs);
                    if (!strValue.EndsWith(";"))
                    {
                        strValue = strValue + ";";
                    }
                    if (!configUtil.SetValue("m_MenuIdHideList", strValue))
                    {
                        m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_MenuIdHideList' as '{3}'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, strValue);
                    }

                }
                else
                {
                    m_log.WarnFormat("[{0}]__{1}__: {2}: Cannot find system config 'm_MenuIdHideList'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// When m_EnableSaaSMode is "1", checks the database for "all products" product filters and
        /// turns on the matching download-all flags for manual and scheduled updates.
        /// </summary>
        public void EnableIntelligentDownloading()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {

                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string configValue = string.Empty;

                // A failed read only logs a warning, and execution continues; the check below then
                // finds an empty value and skips the rest.
                if (!configUtil.GetValue("m_EnableSaaSMode", out configValue))
                {
                    m_log.WarnFormat("[{0}]__{1}__: {2}: Fail to get running mode config from SystemConfiguration.xml", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

                // The comparison is exact, so "true", " 1" or "01" all count as not in SaaS mode
                // and nothing is changed.
                if(!string.IsNullOrEmpty(configValue) && configValue == "1")
                {
                    object objGrid7;
                    object objGrid8;

                    // The two queries differ only in IsSchedule: 0 drives the manual flag and 1
                    // drives the schedule flag. SELECT 1 yields a value only when at least one
                    // matching row exists.
                    string strSQLGrid7 = "SELECT 1 FROM dbo.tb_Updates_Selected_Filters WITH(NOLOCK) WHERE FilterType = 'Product' AND Value = 'ALL_PRODUCTS' AND IsSchedule = 0";
                    string strSQLGrid8= "SELECT 1 FROM dbo.tb_Updates_Selected_Filters WITH(NOLOCK) WHERE FilterType = 'Product' AND Value = 'ALL_PRODUCTS' AND IsSchedule = 1";

                    // The connection string comes from MigUtil, and the using blocks close the
                    // connection and dispose the command even if a query throws. Such an exception
                    // reaches the catch below and skips both flag writes.
                    using (SqlConnection conn = new SqlConnection(MigUtil.GetConnectionString()))
                    {
                        using (SqlCommand cmd = new SqlCommand(strSQLGrid7, conn))
                        {
                            // The connection is opened once and serves both queries in turn on the
                            // same command object.
                            conn.Open();
                            cmd.CommandType = System.Data.CommandType.Text;
                            // ExecuteScalar returns null when the query yields no row, so a
                            // non-null result means a matching filter row exists.
                            objGrid7 = cmd.ExecuteScalar();
                            
                            cmd.Parameters.Clear();
                            // The same command is reused with the second query text; it carries no
                            // parameters, so only the text changes.
                            cmd.CommandText = strSQLGrid8;
                            objGrid8 = cmd.ExecuteScalar(); 
                        }
                    }


                    // Each flag is written only when its row exists. A missing row leaves the flag
                    // as it was, and this code never sets it to "0".
                    if (objGrid7 != null && 
                        !configUtil.SetValue("m_bUpdate_ManualDownloadAllFilteredComponent", "1"))
                    {
                        m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_bUpdate_ManualDownloadAllFilteredComponent' as '1'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name); 
                    }

                    if (objGrid8 != null &&
                        !configUtil.SetValue("m_bUpdate_ScheduleDownloadAllFilteredComponent", "1"))
                    {
                        m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_bUpdate_ScheduleDownloadAllFilteredComponent' as '1'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }
                }             


            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Writes the migration setting file name and the current version value. Unlike the two
        /// limits in UpdateTagFilterMaxNumber, the second write is attempted even when the first
        /// fails.
        /// </summary>
        public void AddProcUpgradeSettings()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                if (!configUtil.SetValue("m_MigrationSettingFileName", "MigrationJobSetting70SP1.xml"))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_MigrationSettingFileName' as 'MigrationJobSetting70SP1.xml'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name); 
                }

                if (!configUtil.SetValue("m_RunCurrentVersion", "7.01"))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_RunCurrentVersion' as '7.01'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name); 
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sets m_iUseAUSmartDuplicate to "0", but only when m_EnableSaaSMode reads exactly "1"; in
        /// any other mode the key is left alone.
        /// </summary>
        public void DisableAUSmartDuplicateForSaaS()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {

                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string configValue = string.Empty;

                // A failed read is logged as a warning and not treated as fatal; the empty value
                // then fails the SaaS test and no write follows.
                if (!configUtil.GetValue("m_EnableSaaSMode", out configValue))
                {
                    m_log.WarnFormat("[{0}]__{1}__: {2}: Fail to get running mode config from SystemConfiguration.xml", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                   }

                // The && chain evaluates left to right, so SetValue runs only in SaaS mode, and
                // the error is logged only when that write returns false.
                if (!string.IsNullOrEmpty(configValue) && configValue == "1" &&
                    !configUtil.SetValue("m_iUseAUSmartDuplicate", "0"))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_iUseAUSmartDuplicate' as '0'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }             
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Writes m_strDateTimeFormat from a static field on MigrateJob70SP1_SysConfig, so any step
        /// that fills that field must run before this method.
        /// </summary>
        public void Migrate_DateTimeFormat()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                // The value is taken as the field holds it at this moment, with no check for null
                // or empty before it is passed to SetValue.
                string value = MigrationJobExecutor.MigrateJob70SP1.MigrateJob70SP1_SysConfig.m_strDateTimeFormat;
                // Logs the raw value at debug level so the format actually written can be checked
                // in the log.
                m_log.DebugFormat("m_strDateTimeFormat:{0}", value);

                if (!configUtil.SetValue("m_strDateTimeFormat", value))
                {
                    m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config 'm_strDateTimeFormat' as {3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, value);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Writes a fixed table of keys and values into the configuration one key at a time,
        /// logging each attempt and each failure.
        /// </summary>
        public void UpdateValues()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil configUtil = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                // Every value is a string and is passed to SetValue as is. This table also sets
                // m_maxSOExceptionCount to "25000", which competes with the value copied by
                // Migrate_MaxSOExcpetionCount_2_MaxSOExceptionCount, depending on which runs
                // later.
                Dictionary<string, string> attributes = new Dictionary<string, string>()
                { { "m_MDR_TimeoutInterval", "3" },
                { "m_MDR_Operation_TimeoutInterval" , "9" },
                { "m_MDR_bBypassRemoteCertValidation", "0" },
                { "m_MDR_iBatchResultSize" , "100" },
                { "m_MDR_bBypassClientCert", "0" },
                { "m_MDR_ConnectTICTimeout", "60" },
                { "m_MDR_DeployProductTimeout", "180" },
                { "m_strPolicyStatusMappingToPending", "-3" },
                { "m_iES_TaskTimeoutIntervalInDays", "2" },
                { "m_iES_TaskForceExecuteTimeIntervalInSec", "600" },
                { "m_strlegacyExternalAPIList", "agentresource,serverresource,suspiciousobjectresource" },
                { "m_iSTIXExtractMaxDepth", "50" },
                { "m_iOpenIOCExtractMaxDepth", "50" },
                { "m_maxSTIX_SingleFileSizeKB", "10240" },
                { "m_maxOpenIOC_SingleFileSizeKB", "1024" },
                { "m_maxYARA_SingleFileSizeKB", "1024" },
                { "m_maxSTIX_FileCount", "200" },
                { "m_maxYARA_FileCount", "200" },
                { "m_DDCloud_DownloadPackagePassword", "<DOWNLOAD_PACKAGE_PASSWORD>" },
                { "m_DDCloud_ProductGUID", "DDCLOUD0-PROD-GUID-0000-000000000000" },
                { "m_DDCloud_ProductID", "99999" },
                { "m_EnableDDANCheck", "0" },
                { "m_maxSOExceptionCount", "25000" },

            };

                if (attributes != null && attributes.Count > 0)
                {
                    foreach (var item in attributes)
                    {
                        // Any key containing "Password", in any letter case, has its value shown
                        // as "******" in both log lines. For example,
                        // m_DDCloud_DownloadPackagePassword is masked while its real value is
                        // still written.
                        string logValue = item.Key.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0 ? "******" : item.Value;
                        // Each key is logged before its write, so if SetValue throws, the last
                        // logged key shows where the loop stopped. The exception skips every key
                        // after it.
                        m_log.ErrorFormat("[{0}]__{1}__: {2}: Update system config '{3}' as '{4}'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, item.Key, logValue); 
                        // A false result is logged and the loop moves on to the next key, so a
                        // single failed key does not block the others.
                        if (!configUtil.SetValue(item.Key, item.Value))
                        {
                            m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to set system config '{3}' as '{4}'", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, item.Key, logValue); 
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            finally
            {
                m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

		#region Const
		/// <summary>
		/// Sent as the first placeholder of every log line, so all lines from this class carry the
		/// same tag.
		/// </summary>
		private const string PREFIX = "MigWebConfig70SP1";
		private const string REGISTRY_KEY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
		private const string TARGET_WEB_CONFIG_PATH = @"\WebUI\WebApp\web.config";
		#endregion

		#region Variables

		private string m_calledorHomeDirectory = String.Empty;

		/// <summary>
		/// Static, so every instance of the class writes through the same logger.
		/// </summary>
		private static log4net.ILog m_log = Logger.Instance;

		#endregion
	}
}
