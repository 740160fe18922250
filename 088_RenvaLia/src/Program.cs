/*
 * Command-line entry point that reads one JSON argument, validates it, and runs either a settings
 * backup or a restore. It returns a SAAS_ERROR_CODE value as the process exit code.
 * CheckParameters fills the static m_InputParam, which Main then reads to choose BackupUtility or
 * RestoreUtility and, in its finally block, to choose where the debug log is copied. Settings stay
 * an untyped object here and are parsed again into their typed form by the chosen utility.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Reflection;
using AlmeZo.CALLEDOR.SaaSUtility;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities;
using SAAS_ERROR_CODE = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE;

namespace RenvaLia
{
    class Program
    {
        static readonly ILog m_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by CheckParameters and read by Main. It stays null if the argument fails to
        /// deserialize, which the finally block checks.
        /// </summary>
        private static InputParam m_InputParam = null;

        private const string CALLEDOR_REG_ROOT = @"SOFTWARE\AlmeZo\TVCS";
        private const string CALLEDOR_REG_KEY_INSTALL_PATH = "HomeDirectory";
        private const string CALLEDOR_REG_KEY_WEB_ADDRESS = "WebAddress";

        private const string TEMP_ODBC_DSN_NAME = "EPAS_CALLEDORTemp_Database";

        private const string ODBC_INI_REG_ROOT = @"SOFTWARE\ODBC\ODBC.INI";
        private const string ODBCINST_INI_REG_ROOT = @"SOFTWARE\ODBC\ODBCINST.INI";
        private const string ODBC_DRIVER_REG_KEY = @"ODBC Driver 13 for SQL Server";


        private const string SYSTEM_CONFIG_KEY_HOST_NAME = @"m_strWebServer_HostName";

        private const int SQL_RETRY_TIMES = 3;

        private const string DEBUG_LOG_FILE_NAME = "RenvaLia.log";

        /// <summary>
        /// Mode strings are compared with these member names through ToString, so the JSON mode
        /// must be exactly 'backup' or 'restore', case included.
        /// </summary>
        private enum EXECUTION_MODE
        {
            backup = 0,
            restore = 1
        }

        /// <summary>
        /// Returns true only for a known mode whose required settings are all non-empty.
        /// Deserialization enforces the presence of mode and settings and, per settings class, its
        /// Required.Always keys; the IsNullOrEmpty checks also reject empty strings. Any exception,
        /// including those, is logged and becomes false.
        /// </summary>
        static bool CheckParameters(string strParam)
        {
            m_log.DebugFormat("CheckParameters: CheckParameters() >>>");
            // Only the argument's length is logged, not its text, which can hold the storage key.
            m_log.DebugFormat("CheckParameters: Input parameters received ({0} characters).", strParam == null ? 0 : strParam.Length);
            var ret = true;

            try
            {
                // Get common settings.
                m_InputParam = JsonConvert.DeserializeObject<InputParam>(strParam, new JsonSerializerSettings() { });
                // Check input parameters.
                if (string.IsNullOrEmpty(m_InputParam.Mode) || (m_InputParam.Mode != EXECUTION_MODE.backup.ToString() && m_InputParam.Mode != EXECUTION_MODE.restore.ToString()))
                {
                    throw new Exception("CheckParameters: the tool only supports 'backup' and 'restore' mode.");
                }

                // A JSON object under settings deserializes into a JObject because the property
                // type is object. It is then checked against the settings class for the chosen
                // mode.
                var jobject = m_InputParam.Settings as JObject;
                if (m_InputParam.Mode == EXECUTION_MODE.backup.ToString())
                {
                    var backupSettings = jobject.ToObject<BackupSettings>();
                    if (backupSettings == null || string.IsNullOrEmpty(backupSettings.Account) || string.IsNullOrEmpty(backupSettings.Key) || string.IsNullOrEmpty(backupSettings.ContainerName) || string.IsNullOrEmpty(backupSettings.ZipFileName) || string.IsNullOrEmpty(backupSettings.BackupListFile) || string.IsNullOrEmpty(backupSettings.BackupTempDir))
                    {
                        throw new Exception("Invalid settings for backup mode. Please check the settings.");
                    }
                }
                else if (m_InputParam.Mode == EXECUTION_MODE.restore.ToString())
                {
                    var restoreSettings = jobject.ToObject<RestoreSettings>();
                    if (restoreSettings == null || string.IsNullOrEmpty(restoreSettings.DownloadUrl) || string.IsNullOrEmpty(restoreSettings.BackupZipFile) || string.IsNullOrEmpty(restoreSettings.BackupTempDir))
                    {
                        throw new Exception("Invalid settings for restore mode. Please check the settings.");
                    }
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("CheckParameters: Exception={0}", e.ToString());
                ret = false;
            }

            m_log.DebugFormat("CheckParameters: CheckParameters() <<<");
            return ret;
        }

        /// <summary>
        /// Expects the whole JSON document as args[0] and ignores further arguments. The exit code
        /// is the integer value of the final SAAS_ERROR_CODE.
        /// </summary>
        static int Main(string[] args)
        {
            m_log.InfoFormat("======================================== Log Start ==========================================");

            var ret = SAAS_ERROR_CODE.OK;

            try
            {
                // Set security protocol
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Check input patameter first
                if (args.Length < 1 || !CheckParameters(args[0]))
                {
                    m_log.ErrorFormat("Need to spcifiy EPAS settings.");
                    ret = SAAS_ERROR_CODE.ERROR_INVALID_INPUT_PARAMS;
                }
                // Check execution mode
                else if (m_InputParam.Mode == EXECUTION_MODE.backup.ToString())
                {
                    m_log.DebugFormat("Start to backup CALLEDOR settings.");
                    var backupUtility = new BackupUtility(m_InputParam.Settings);
                    if (!backupUtility.StartBackup())
                    {
                        m_log.ErrorFormat("Fail to backup CALLEDOR settings.");
                        ret = SAAS_ERROR_CODE.ERROR_GENERIC;
                    }
                }
                else if (m_InputParam.Mode == EXECUTION_MODE.restore.ToString())
                {
                    m_log.DebugFormat("Start to restore CALLEDOR settings.");
                    var restoreUtility = new RestoreUtility(m_InputParam.Settings);
                    if(!restoreUtility.StartRestore())
                    {
                        m_log.ErrorFormat("Fail to restore CALLEDOR settings.");
                        ret = SAAS_ERROR_CODE.ERROR_GENERIC;
                    }
                }
            }
            catch (SqlException e)
            {
                m_log.ErrorFormat("SQL Exception={0}", e.ToString());
                ret = SAAS_ERROR_CODE.ERROR_DB_OPERATE_FAIL;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception={0}", e.ToString());
                ret = SAAS_ERROR_CODE.ERROR_GENERIC;
            }
            finally
            {
                try
                {
                    // Get CALLEDOR debug log file.
                    var reg = new CALLEDORRegistry();
                    var debugLogFile = Path.Combine(reg.GetCALLEDORInstallPath(), "SaaS", DEBUG_LOG_FILE_NAME);
                    // Copies the tool's log to a fixed file on C:\ chosen by mode. With no parsed
                    // input, or a mode other than the two known ones, nothing is copied.
                    if(File.Exists(debugLogFile) && m_InputParam != null && !string.IsNullOrEmpty(m_InputParam.Mode))
                    {
                        if (m_InputParam.Mode == EXECUTION_MODE.backup.ToString())
                        {
                            File.Copy(debugLogFile, @"C:\Backup_setting.log", true);

                        }
                        else if (m_InputParam.Mode == EXECUTION_MODE.restore.ToString())
                        {
                            File.Copy(debugLogFile, @"C:\Restore_setting.log", true);
                        }
                    }
                }
                catch(Exception e)
                {
                    m_log.ErrorFormat("Fail to copy the debug log file to destination. Exception={0}", e.ToString());
                    // A failed copy overrides the result, so even a successful backup then returns
                    // the generic error code.
                    ret = SAAS_ERROR_CODE.ERROR_GENERIC;
                }
            }

            m_log.InfoFormat("Return code = {0} ({1})", (int)ret, ret.ToString());

            return (int)ret;
        }
    }
}
