/*
 * Restores a server installation from a backup archive fetched over HTTP, driven by a single call
 * to StartRestore. It stops the services, downloads the archive, extracts it to a temporary
 * folder, and copies the extracted tree over the parent of the install folder. It then imports the
 * registry file from the backup, re-encrypts web.config sections, truncates two database tables,
 * and rewrites the database connection through DBConfig.exe. Finally it restarts the services and
 * removes the temporary files. Each step reports failure by returning false, and StartRestore
 * stops at the first step that fails.
 */
namespace RenvaLia
{
    using log4net;
    using log4net.Config;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Text.RegularExpressions;
    using AlmeZo.CALLEDOR.SaaSUtility.Utilities;

    public class RestoreUtility
    {
        private ILog m_log = LogManager.GetLogger(typeof(RestoreUtility));
        /// <summary>
        /// Deserialized settings that supply the download URL, the local archive path and the
        /// extraction folder, all read by the restore steps.
        /// </summary>
        private RestoreSettings m_Settings;
        private CALLEDORRegistry m_Reg;
        /// <summary>
        /// Parent folder of the install path, used as the copy destination for the extracted backup
        /// tree.
        /// </summary>
        private string m_strTrendPath;
        private string m_strTMCMInstallPath;

        public RestoreUtility(Object settings)
        {
            // The argument must be a JObject: any other type gives null here, and the next call
            // then throws before the null check can run.
            JObject encodedSettings = settings as JObject;
            m_Settings = encodedSettings.ToObject<RestoreSettings>();

            if (m_Settings == null)
            {
                throw new Exception("Fail to parse restore settings.");
            }

            m_Reg = new CALLEDORRegistry();

            m_strTMCMInstallPath = m_Reg.GetCALLEDORInstallPath();

            // Resolves the parent of the install folder, for example "C:\Apps\Install" becomes
            // "C:\Apps"; GetFullPath collapses the ".." segment.
            m_strTrendPath = Path.GetFullPath(Path.Combine(m_strTMCMInstallPath, ".."));
        }

        public bool StartRestore()
        {
            m_log.DebugFormat("StartRestore: StartRestore() >>>");

            // The method result: set to false only when an exception reaches the outer catch; a
            // step that fails returns false directly.
            bool bRetVal = true;
            // Tracks whether the services are down, so the finally block restarts them after any
            // early return or exception past this point.
            bool bServicesStopped = false;

            try
            {
                // Step.1. Stop TMCM, BRAVIBEX, and IIS services.
                m_log.DebugFormat("StartRestore: Start to stop TMCM, BRAVIBEX, and IIS services.");
                // StopServices returns false only if an exception is thrown, because it does not
                // check command exit codes. On that path the flag is still false, so nothing is
                // restarted.
                if (StopServices() != true)
                {
                    m_log.ErrorFormat("StartRestore: Fail to stop services.");
                    return false;
                }
                bServicesStopped = true;

                // Step 2. Download the backup zip file from azure storage.
                m_log.DebugFormat("StartRestore: Start to download backup zip file from Azure storage.");
                if (DownloadBackupZipFileFromAzureStorage() != true)
                {
                    m_log.ErrorFormat("StartRestore: Fail to download TMCM backup zip file from '{0}'", m_Settings.DownloadUrl);
                    return false;
                }

                // Step 3. Extract the backu zip file.
                m_log.DebugFormat("StartRestore: Start to extract backup zip file '{0}' to '{1}'", m_Settings.BackupZipFile, m_Settings.BackupTempDir);
                if (ExtractBackupZipFile() != true)
                {
                    m_log.ErrorFormat("StartRestore: Fail to extract backup zip file '{0}', to '{1}'", m_Settings.BackupZipFile, m_Settings.BackupTempDir);
                    return false;
                }

                // Step 4. Delete the TMCM 9.0 GAx86 builtin report template folder if exists.
                m_log.DebugFormat("StartRestore: Start to remove build in report template folder.");
                // Errors here are logged inside the method and never stop the restore. It runs
                // before the copy in step 5, so the backup tree is copied after the folder is
                // removed.
                RemoveBuildInReportTemplateDir();

                // Step 5. Copy backup files to TMCM install folder.
                m_log.DebugFormat("StartRestore: Start to restore TMCM files");
                if (RestoreTMCMFiles() != true)
                {
                    m_log.ErrorFormat("StartRestore: Fail to restore TMCM files.");
                    return false;
                }

                // Step 6. Restore TMCM registry
                m_log.DebugFormat("StartRestore: Start to restore TMCM registry");
                if (RestoreTMCMRegistry() != true)
                {
                    m_log.ErrorFormat("StartRestore: Fail to restore TMCM registry.");
                    return false;
                }

                // Step 7. Encrypt web.config(connectionStrings and system.web/identity sections)
                m_log.DebugFormat("StartRestore: Start to encrypt web.config");
                if (EncryptWebConfig() != true)
                {
                    m_log.ErrorFormat("StartRestore: Fail to encrypt web.config");
                    return false;
                }

                // Step 8. Remove azure blob download information from DB table, tb_SystemPatternList and tb_SystemEngineList.
                m_log.DebugFormat("StartRestore: Start to truncate AU download information.");
                // One DBConfig instance supplies the retry count, the connection string for the
                // truncation and the values passed to DBConfig.exe in step 9.
                DBConfig backupDBConfig = new DBConfig();
                // With SQL_RETRY_TIMES of 3, attempts 0 and 1 log the error and loop again, and
                // attempt 2 rethrows into the outer catch, which returns false. A count of 0 skips
                // the truncation entirely.
                for (int i = 0; i < backupDBConfig.SQL_RETRY_TIMES; i++)
                {
                    try
                    {
                        DeleteAUDownloadInfo(backupDBConfig);
                        break;
                    }
                    catch (System.Data.SqlClient.SqlException eSql)
                    {
                        if (i < (backupDBConfig.SQL_RETRY_TIMES - 1))
                        {
                            m_log.ErrorFormat("StartRestore: Fail to truncate AU download information. Retry one more time. SQL exception={0}", eSql.ToString());
                        }
                        else
                        {
                            throw eSql;
                        }
                    }
                }

                // Step 9. Restore DB connection to DBConfig.cfg
                m_log.DebugFormat("StartRestore: Start to restore TMCM DB connection.");
                MiscUtility aMisc = new MiscUtility();
                // Every value except the fixed Mode flag goes through EscapeCommandArgument, so
                // quotes or trailing backslashes in a value cannot end its quoted argument early.
                string strCmdLine = string.Format("DBConfig.exe -DBName=\"{0}\" -DBAccount=\"{1}\" -DBPassword=\"{2}\" -Mode=\"{3}\" -DBHost=\"{4}\"",
                                                  EscapeCommandArgument(backupDBConfig.DBName),
                                                  EscapeCommandArgument(backupDBConfig.Account),
                                                  EscapeCommandArgument(backupDBConfig.Password),
                                                  backupDBConfig.IsWinAuth ? "WA" : "SQL",
                                                  EscapeCommandArgument(backupDBConfig.Server));

                string strDirectory = Path.Combine(m_strTMCMInstallPath, "DBConfig");
                // A nonzero exit code counts as failure; the finally block still restarts the
                // services.
                if (aMisc.ExecuteCommand(strCmdLine, strDirectory) != 0)
                {
                    m_log.ErrorFormat("StartRestore: Fail to restore DB connection.");
                    return false;
                }

                // Step 10. Start services back.
                m_log.DebugFormat("StartRestore: Start to start TMCM, BRAVIBEX, and IIS services.");
                StartServices();
                // Cleared right after the restart so the finally block does not start the services
                // a second time, even if cleanup below throws.
                bServicesStopped = false;

                // Step 11. Clean up temporary restore files.
                m_log.DebugFormat("StartRestore: Start to clean up backup files.");
                // Cleanup runs only on the success path. After a failure the archive and folder
                // stay in place, and the next run's extraction deletes the old folder first.
                if (File.Exists(m_Settings.BackupZipFile))
                {
                    File.Delete(m_Settings.BackupZipFile);
                }

                if (Directory.Exists(m_Settings.BackupTempDir))
                {
                    Directory.Delete(m_Settings.BackupTempDir, true);
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("StartRestore: Exception = {0}", e.ToString());
                bRetVal = false;
            }
            finally
            {
                if (bServicesStopped)
                {
                    // Reached after an early return or exception from step 2 onward. Its own
                    // result is ignored, because StartServices logs its errors itself.
                    StartServices();
                }
            }

            m_log.DebugFormat("StartRestore: StartRestore() <<<");
            return bRetVal;
        }

        /// <summary>
        /// Makes a value safe to place between double quotes on a command line that uses the usual
        /// backslash rules. Null or empty values are returned unchanged.
        /// </summary>
        private static string EscapeCommandArgument(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return strValue;
            }

            // Escape embedded quotes and the backslashes preceding them, then double trailing backslashes.
            string strEscaped = Regex.Replace(strValue, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled so they do not escape the closing quote added by
            // the caller. For example, dir\ becomes dir\\.
            return Regex.Replace(strEscaped, @"(\\+)$", "$1$1");
        }

        /// <summary>
        /// Runs the stop commands in a fixed order from the application folder. Exit codes are not
        /// inspected, so a service that is already stopped does not cause a false result.
        /// </summary>
        private bool StopServices()
        {
            m_log.DebugFormat("StopServices: StopServices() >>>");

            bool bRetVal = true;

            try
            {
                MiscUtility aMisc = new MiscUtility();
                string strCmdLine = string.Empty;
                string strDirectory = AppContext.BaseDirectory;

                // Step 1. Stop TMCM service.
                m_log.DebugFormat("StopServices: Start to stop TMCM service.");
                strCmdLine = "net stop TMCM";
                aMisc.ExecuteCommand(strCmdLine, strDirectory);

                // Step 2. Stop BRAVIBEX service.
                m_log.DebugFormat("StopServices: Start to stop BRAVIBEX service.");
                strCmdLine = "net stop \"AlmeZo Infrastructure\"";
                aMisc.ExecuteCommand(strCmdLine, strDirectory);

                // Step 3. Stop IIS service.
                m_log.DebugFormat("StopServices: Start to stop IIS service.");
                strCmdLine = "iisreset /STOP";
                aMisc.ExecuteCommand(strCmdLine, strDirectory);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("StopServices: Exception = {0}", e.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("StopServices: StopServices() <<<");
            return bRetVal;
        }

        /// <summary>
        /// Starts the services in the same order StopServices stops them. As there, only an
        /// exception produces false.
        /// </summary>
        private bool StartServices()
        {
            m_log.DebugFormat("StartServices: StartServices() >>>");

            bool bRetVal = true;

            try
            {
                MiscUtility aMisc = new MiscUtility();
                string strCmdLine = string.Empty;
                string strDirectory = AppContext.BaseDirectory;

                // Step 1. Start TMCM service.
                m_log.DebugFormat("StartServices: Start to start TMCM service.");
                strCmdLine = "net start TMCM";
                aMisc.ExecuteCommand(strCmdLine, strDirectory);

                // Step 2. Start BRAVIBEX service.
                m_log.DebugFormat("StartServices: Start to start BRAVIBEX service.");
                strCmdLine = "net start \"AlmeZo Infrastructure\"";
                aMisc.ExecuteCommand(strCmdLine, strDirectory);

                // Step 3. Start IIS service.
                m_log.DebugFormat("StartServices: Start to start IIS service.");
                strCmdLine = "iisreset /START";
                aMisc.ExecuteCommand(strCmdLine, strDirectory);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("StartServices: Exception = {0}", e.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("StartServices: StartServices() <<<");
            return bRetVal;
        }

        /// <summary>
        /// Writes the response body from DownloadUrl to the BackupZipFile path in one blocking
        /// call. Any network or file error is logged and returned as false.
        /// </summary>
        private bool DownloadBackupZipFileFromAzureStorage()
        {
            m_log.DebugFormat("DownloadBackupZipFileFromAzureStorage: DownloadBackupZipFileFromAzureStorage() >>>");

            bool bRetVal = true;

            try
            {
                using (WebClient httpClient = new WebClient())
                {
                    httpClient.DownloadFile(m_Settings.DownloadUrl, m_Settings.BackupZipFile);
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("DownloadBackupZipFileFromAzureStorage: Exception={0}", e.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("DownloadBackupZipFileFromAzureStorage: DownloadBackupZipFileFromAzureStorage() <<<");
            return bRetVal;
        }

        private bool ExtractBackupZipFile()
        {
            m_log.DebugFormat("DecompressBackupZipFile: DecompressBackupZipFile() >>>");

            bool bRetVal = true;

            try
            {
                // Delete backup temporary directory.
                if (Directory.Exists(m_Settings.BackupTempDir))
                {
                    Directory.Delete(m_Settings.BackupTempDir, true);
                }

                // Decompress backup zip file into backup temporary directory.
                ZipFile.ExtractToDirectory(m_Settings.BackupZipFile, m_Settings.BackupTempDir);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("DecompressBackupZipFile: Exception={0}", e.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("DecompressBackupZipFile: DecompressBackupZipFile() <<<");
            return bRetVal;
        }

        /// <summary>
        /// Lays the whole extracted tree over the install folder's parent, so paths inside the
        /// archive are relative to that parent, not to the install folder itself.
        /// </summary>
        private bool RestoreTMCMFiles()
        {
            m_log.DebugFormat("RestoreTMCMFiles: RestoreTMCMFiles() >>>");

            bool bRetVal = true;

            try
            {
                // Restore files. This method will overwrite existing files and directories under the parent of the install directory.
                DirectoryCopy(m_Settings.BackupTempDir, m_strTrendPath);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("RestoreTMCMFiles: Exception={0}", e.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("RestoreTMCMFiles: RestoreTMCMFiles() <<<");
            return bRetVal;
        }

        /// <summary>
        /// Copies recursively and merges with what is already there: files of the same name are
        /// overwritten, and files present only in the destination are kept.
        /// </summary>
        private void DirectoryCopy(string strSourceDir, string strDestDir)
        {
            // Get the sub folders and files in source dir.
            DirectoryInfo directory = new DirectoryInfo(strSourceDir);

            if (!directory.Exists)
            {
                // A missing source folder raises this exception, which RestoreTMCMFiles turns into
                // a false result.
                throw new DirectoryNotFoundException(string.Format("The directory '{0}' does not exist.", strSourceDir));
            }

            // Create the dest dir if it does not exist.
            if (!Directory.Exists(strDestDir))
            {
                Directory.CreateDirectory(strDestDir);
            }

            // Copy files to dest dir using full path.
            foreach (FileInfo file in directory.GetFiles())
            {
                string destFile = Path.Combine(strDestDir, file.Name);
                // The overwrite flag is true, so existing files under the destination are replaced
                // without prompting.
                file.CopyTo(destFile, true);
            }

            // Copy Sub-Directory, this method will be call recursively.
            foreach (DirectoryInfo subdir in directory.GetDirectories())
            {
                string subDestDir = Path.Combine(strDestDir, subdir.Name);
                DirectoryCopy(subdir.FullName, subDestDir);
            }
        }

        private bool RestoreTMCMRegistry()
        {
            m_log.DebugFormat("RestoreTMCMRegistry: RestoreTMCMRegistry() >>>");

            bool bRetVal = true;

            try
            {
                MiscUtility aMisc = new MiscUtility();

                // The registry export is read from the extraction folder, not from the copied
                // tree.
                string strFileName = Path.Combine(m_Settings.BackupTempDir, "CALLEDOR.reg");
                // The /S switch makes regedit import silently, without a confirmation dialog; the
                // path is quoted so spaces in the folder name are handled.
                string strCmdLine = string.Format("regedit.exe /S \"{0}\"", strFileName);
                string strDirectory = AppContext.BaseDirectory;
                if (aMisc.ExecuteCommand(strCmdLine, strDirectory) != 0)
                {
                    bRetVal = false;
                }

                // Step 5 also copied CALLEDOR.reg from the top of the backup tree into the install
                // folder's parent, so that copy is deleted here. The delete runs even when the
                // import returned a nonzero code.
                if (File.Exists(Path.Combine(m_strTrendPath, "CALLEDOR.reg")))
                {
                    File.Delete(Path.Combine(m_strTrendPath, "CALLEDOR.reg"));
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("RestoreTMCMRegistry: Exception={0}", e.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("RestoreTMCMRegistry: RestoreTMCMRegistry() <<<");
            return bRetVal;
        }

        /// <summary>
        /// Encrypts two sections of web.config under the web application folder through
        /// MiscUtility, one after the other. The first section that fails stops the method with
        /// false, and the second is not attempted.
        /// </summary>
        private bool EncryptWebConfig()
        {
            m_log.DebugFormat("EncryptWebConfig: EncryptWebConfig() >>>");

            bool bRetVal = true;

            try
            {
                MiscUtility aMisc = new MiscUtility();
                // The web application folder lies inside the install path, unlike the copy target,
                // which is its parent.
                string strWebAppDir = Path.Combine(m_strTMCMInstallPath, @"WebUI\WebApp");

                // Step 1. encrypt connectionStrings section.
                m_log.DebugFormat("EncryptWebConfig: Start to encrypt 'connectionStrings' section.");
                if (!aMisc.EncryptWebConfigSection("connectionStrings", strWebAppDir))
                {
                    m_log.ErrorFormat("EncryptWebConfig: Fail to encrypt 'connectionStrings' section.");
                    return false;
                }

                // Step 2. encrypt system.web/identity section.
                m_log.DebugFormat("EncryptWebConfig: Start to encrypt 'system.web/identity' section.");
                if (!aMisc.EncryptWebConfigSection("system.web/identity", strWebAppDir))
                {
                    m_log.ErrorFormat("EncryptWebConfig: Fail to encrypt 'system.web/identity' section.");
                    return false;
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("EncryptWebConfig: Exception={0}", e.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("EncryptWebConfig: EncryptWebConfig() <<<");
            return bRetVal;
        }

        private void RemoveBuildInReportTemplateDir()
        {
            m_log.DebugFormat("RemoveBuildInReportTemplateDir: RemoveBuildInReportTemplateDir() >>>");

            try
            {
                // path: TMCM\\Control Manager\\WebUI\\exports\\Templates\\BuiltIn
                if (Directory.Exists(Path.Combine(m_strTMCMInstallPath, @"Control Manager\WebUI\exports\Templates\BuiltIn")))
                {
                    Directory.Delete(Path.Combine(m_strTMCMInstallPath, @"Control Manager\WebUI\exports\Templates\BuiltIn"), true);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so this step never fails the restore.
                m_log.ErrorFormat("RemoveBuildInReportTemplateDir: Exception={0}", e.ToString());
            }

            m_log.DebugFormat("RemoveBuildInReportTemplateDir: RemoveBuildInReportTemplateDir() <<<");
        }

        /// <summary>
        /// Exceptions are not caught here. A SqlException propagates to the retry loop in
        /// StartRestore, and the using blocks close the connection first, so each retry opens a
        /// fresh one.
        /// </summary>
        private void DeleteAUDownloadInfo(DBConfig backupDBConfig)
        {
            m_log.DebugFormat("DeleteAUDownloadInfo: DeleteAUDownloadInfo() >>>");

            // Both TRUNCATE statements go to the server as one batch in a single command.
            string strSQL = @"TRUNCATE TABLE dbo.tb_SystemPatternList;
                              TRUNCATE TABLE dbo.tb_SystemEngineList;";

            // Create a new database connection to execute SQL.
            using (System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(backupDBConfig.GetTMCMDBConnStr()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(strSQL, cn))
                {
                    cn.Open();
                    cmd.CommandType = System.Data.CommandType.Text;
                    // The timeout comes from DBConfig, so a long truncation is bounded by that
                    // setting and not by the ADO.NET default of 30 seconds.
                    cmd.CommandTimeout = backupDBConfig.SQL_EXEC_TIMEOUT_IN_SEC;
                    cmd.ExecuteNonQuery();
                }
            }

            m_log.DebugFormat("DeleteAUDownloadInfo: DeleteAUDownloadInfo() <<<");
        }
    }
}
