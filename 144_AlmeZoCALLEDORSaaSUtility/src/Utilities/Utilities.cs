/*
 * Builds SQL Server connection settings and runs the file, XML, JSON, database and command-line
 * edits that switch an installation to its SaaS setup. DBConfig takes its values either from
 * constructor arguments or from a registry key plus a DataSource.xml file whose password it
 * decrypts, and turns them into a connection string. MiscUtility runs shell commands through
 * cmd.exe and captures their output; its other methods build on that to run aspnet_regiis and PHP
 * scripts. Those methods also overwrite web and widget config files, edit MenuList.xml and
 * ActiveUpdateInfo.xml, and turn off notification channels in JSON files and database tables. The
 * MiscUtility methods take the install home directory as a parameter, and HideNotificationMethods
 * needs a connection string such as the one GetTMCMDBConnStr returns.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels;
using log4net;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    /// <summary>
    /// Holds the server, database, account and password used to reach the management database, with
    /// a fixed retry count and timeout.
    /// </summary>
    public class DBConfig
    {
        private string m_strDSN;
        private string m_strAccount;
        private string m_strPassword;
        private string m_strServer;
        private string m_strDBName;
        private bool m_bIsWinAuth;

        /// <summary>
        /// Passed to SqlConnectionStringBuilder.ConnectRetryCount and also exposed through
        /// SQL_RETRY_TIMES.
        /// </summary>
        private int m_RetryTimes = 3;
        /// <summary>
        /// Exposed only through SQL_EXEC_TIMEOUT_IN_SEC and not put into the connection string;
        /// HideNotificationMethods sets its own command timeout of 120 seconds.
        /// </summary>
        private int m_TimeoutInSec = 120;

        /// <summary>
        /// Stores the given values as they are, with no checks, for callers that already know the
        /// connection details.
        /// </summary>
        public DBConfig(string strDSN, string strServer, string strDBName, string strAccount, string strPassword, bool bIsWinAuth)
        {
            m_strDSN = strDSN;
            m_strServer = strServer;
            m_strDBName = strDBName;
            m_strAccount = strAccount;
            m_strPassword = strPassword;
            m_bIsWinAuth = bIsWinAuth;
        }

        /// <summary>
        /// Fills every field from the local machine registry and the install's DataSource.xml;
        /// nothing here catches failures from reading them, so those exceptions reach the caller.
        /// </summary>
        public DBConfig()
        {
            GetTMCMDBConfig();
        }

        /// <summary>
        /// Both branches set the same builder values, except that the Windows-auth branch also
        /// turns on IntegratedSecurity; the account and password are written in both cases.
        /// </summary>
        public string GetTMCMDBConnStr()
        {
            //In a word, the pooling should be False in connection string
            string strConnString = string.Empty;
            SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder();
            if (m_bIsWinAuth)
            {
                connBuilder.PersistSecurityInfo = false;
                connBuilder.IntegratedSecurity = true;
                connBuilder.UserID = m_strAccount;
                connBuilder.Password = m_strPassword;
                connBuilder.InitialCatalog = m_strDBName;
                connBuilder.DataSource = m_strServer;
                connBuilder.Pooling = false;
                connBuilder.ConnectRetryCount = this.m_RetryTimes;
            }
            else
            {
                connBuilder.PersistSecurityInfo = false;
                connBuilder.UserID = m_strAccount;
                connBuilder.Password = m_strPassword;
                connBuilder.InitialCatalog = m_strDBName;
                connBuilder.DataSource = m_strServer;
                connBuilder.Pooling = false;
                connBuilder.ConnectRetryCount = this.m_RetryTimes;
            }

            // The result is produced by the builder, so values containing separators such as ';'
            // are quoted for you rather than breaking the string.
            strConnString = connBuilder.ConnectionString;
            return strConnString;
        }

        private void GetTMCMDBConfig()
        {
            string strConnString = string.Empty;

            // These defaults are overwritten by the registry reads just below, so they never reach
            // the fields.
            string strSQLServer = @"(local)\SQLEXPRESS";
            string strDBname = @"db_ControlManager";
            bool bWinAuth = false;

            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS");
            strSQLServer = (string)(rKey.GetValue("SQLServer"));
            // Only the exact string "1" means Windows authentication; "0", any other text or a
            // missing value gives false.
            bWinAuth = ((string)(rKey.GetValue("SQLWinAccount")) == "1");

            string strInstallDir = (string)(rKey.GetValue("HomeDirectory"));
            strDBname = (string)(rKey.GetValue("DBName"));

            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            using (StreamReader srFile = new StreamReader(new FileStream(Path.Combine(strInstallDir, "DataSource.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                XPathDocument xPathDoc = new XPathDocument(srFile);
                XPathNavigator xPathNavi = xPathDoc.CreateNavigator();
                XPathNodeIterator xpIterator = xPathNavi.Select(@"/DataSource/Source");
                if (xpIterator == null)
                {
                    return;
                }

                // Only the first /DataSource/Source element is read; GetAttribute returns an empty
                // string for any attribute that is absent.
                xpIterator.MoveNext();
                string strDBID = xpIterator.Current.GetAttribute("ID", "");
                // The stored Password attribute is encrypted, and NewDecryptStr turns it back into
                // the plain value that goes into the connection string.
                string strDBPassword = new EncryptDecrypt().NewDecryptStr(xpIterator.Current.GetAttribute("Password", ""));
                string strDSN = xpIterator.Current.GetAttribute(@"Name", "");

                // The fields are assigned only at this point, so leaving early at the null check
                // above leaves them unset (null strings, false).
                m_strServer = strSQLServer;
                m_strDBName = strDBname;
                m_strAccount = strDBID;
                m_strPassword = strDBPassword;
                m_strDSN = strDSN;
                m_bIsWinAuth = bWinAuth;
            }
        }

        public string DSN
        {
           get { return this.m_strDSN; }
        }
        public string Server
        {
            get { return this.m_strServer; }
        }

        public string DBName
        {
            get { return this.m_strDBName; }
        }

        public string Account
        {
            get { return m_strAccount; }
        }

        public string Password
        {
            get { return m_strPassword; }
        }

        public bool IsWinAuth
        {
            get { return this.m_bIsWinAuth; }
        }

        /// <summary>
        /// Fixed at 3 by the field initializer; no code here changes it.
        /// </summary>
        public int SQL_RETRY_TIMES
        {
            get { return m_RetryTimes; }
        }

        public int SQL_EXEC_TIMEOUT_IN_SEC
        {
            get { return m_TimeoutInSec; }
        }
    }

    /// <summary>
    /// Runs shell commands and applies the SaaS-specific changes to config files, XML files,
    /// event-notification JSON and database tables under a given install directory.
    /// </summary>
    public class MiscUtility
    {
        private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MiscUtility));

        /// <summary>
        /// Runs strCommand through "cmd.exe /c" in strWorkingDir and blocks until the process exits
        /// and both of its output streams are drained. It logs stdout at debug level and stderr at
        /// error level, then returns the process exit code. Throws if the process cannot be
        /// started.
        /// </summary>
        public int ExecuteCommand(string strCommand, string strWorkingDir, Dictionary<string,string> dictEnvVar = null)
        {
            m_log.DebugFormat("ExecuteCommand: ExecuteCommand() >>>");
            
            int exitCode = 0;

            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.Arguments = "/c" + strCommand;
                proc.StartInfo.CreateNoWindow = true;
                // UseShellExecute must be false for stream redirection and for the
                // EnvironmentVariables changes below to take effect.
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.WorkingDirectory = strWorkingDir;

                // A variable that already exists gets the new value put in front, separated by
                // ';'. For example, PATH "C:\Windows" with value "D:\PHP\" becomes
                // "D:\PHP\;C:\Windows". A missing variable is simply added with the given value.
                if (dictEnvVar != null && dictEnvVar.Count > 0)
                {
                    foreach(var kvp in dictEnvVar)
                    {
                        if (proc.StartInfo.EnvironmentVariables.ContainsKey(kvp.Key) == true)
                        {
                            proc.StartInfo.EnvironmentVariables[kvp.Key] = kvp.Value + ";" + proc.StartInfo.EnvironmentVariables[kvp.Key];
                        }
                        else
                        {
                            proc.StartInfo.EnvironmentVariables.Add(kvp.Key, kvp.Value);
                        }
                    }
                }

                var outputData = new StringBuilder();
                var errorData = new StringBuilder();

                // A null Data value marks the end of a stream, and each handler then signals its
                // handle. Waiting on both handles after WaitForExit ensures every line has been
                // appended before the builders are read.
                using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                {
                    proc.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            outputData.AppendLine(e.Data);
                        }
                    };
                    proc.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            errorData.AppendLine(e.Data);
                        }
                    };

                    proc.Start();

                    // The asynchronous reads can only begin after Start. Reading both pipes at
                    // once keeps the child from stalling when one pipe's buffer fills while the
                    // other is being waited on.
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();

                    proc.WaitForExit();
                    outputWaitHandle.WaitOne();
                    errorWaitHandle.WaitOne();

                    exitCode = proc.ExitCode;
                }

                m_log.DebugFormat("ExecuteCommand: Command error code: {0}", exitCode);
                m_log.DebugFormat("ExecuteCommand: Command output: \n{0}", outputData.ToString());
                // Output on stderr is only logged; it does not change the returned exit code.
                if (errorData.Length > 0)
                {
                    m_log.ErrorFormat("ExecuteCommand: Command error: \n{0}", errorData.ToString());
                }

                m_log.DebugFormat("ExecuteCommand: ExecuteCommand() <<<");
            } // using (Process proc = new Process())

            return exitCode;  
        }

        /// <summary>
        /// Encrypts one config section with "aspnet_regiis -pef", passing the section path and the
        /// directory that holds the config file. Returns false rather than throwing when the exit
        /// code is non-zero or any exception occurs.
        /// </summary>
        public bool EncryptWebConfigSection(string strConfigSectionPath, string strConfigDirPath)
        {
            m_log.DebugFormat("EncryptWebConfigSection: EncryptWebConfigSection() >>>");

            bool bRet = true;

            try
            {
                string strCommand = string.Format("aspnet_regiis.exe -pef \"{0}\" \"{1}\"", strConfigSectionPath, strConfigDirPath);
                // This is the directory of the running CLR, where aspnet_regiis.exe lives; cmd.exe
                // looks in the working directory first, so the bare file name resolves there.
                string strWorkingDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                int nErr = ExecuteCommand(strCommand, strWorkingDir);

                if( nErr != 0 )
                {
                    m_log.ErrorFormat("EncryptWebConfigSection: Fail to encrypt section '{0}' of '{1}'", strConfigSectionPath, strConfigDirPath);
                    bRet = false;
                }
            }
            catch(Exception ex)
            {
                m_log.ErrorFormat("EncryptWebConfigSection: Exception={0}", ex.ToString());
                bRet = false;
            }

            m_log.DebugFormat("EncryptWebConfigSection: EncryptWebConfigSection() <<<");

            return bRet;
        }

        /// <summary>
        /// Mirrors EncryptWebConfigSection, using "-pdf" to decrypt the section; it reports failure
        /// the same way, through its return value.
        /// </summary>
        public bool DecryptWebConfigSection(string strConfigSectionPath, string strConfigDirPath)
        {
            m_log.DebugFormat("DecryptWebConfigSection: DecryptWebConfigSection() >>>");

            bool bRet = true;

            try
            {

                string strCommand = string.Format("aspnet_regiis.exe -pdf \"{0}\" \"{1}\"", strConfigSectionPath, strConfigDirPath);
                string strWorkingDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                int nErr = ExecuteCommand(strCommand, strWorkingDir);
                if (nErr != 0 )
                {
                    m_log.ErrorFormat("DecryptWebConfigSection: Fail to decrypt section '{0}' of '{1}'", strConfigSectionPath, strConfigDirPath);
                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("DecryptWebConfigSection: Exception={0}", ex.ToString());
                bRet = false;
            }

            m_log.DebugFormat("DecryptWebConfigSection: DecryptWebConfigSection() <<<");

            return bRet;
        }

        /// <summary>
        /// Replaces the three dashboard config files under widgetFolderPrefix with their _saas
        /// variants, then runs adjust_tab.php with the PHP folder as working directory. A missing
        /// source file is logged and skipped, but a non-zero exit code from PHP throws.
        /// </summary>
        public void ChangeDefaultDashboardToSaas(string calledorHomeDirectory, string widgetFolderPrefix)
        {
            m_log.DebugFormat("MiscUtility: ChangeDefaultDashboardToSaas()>>>");

            string strTargetConfigFile = Path.Combine(widgetFolderPrefix, @"inc\config.php");
            string strSourceConfigTrue = Path.Combine(widgetFolderPrefix, @"inc\config.php.true");
            string strSourceConfigFalse = Path.Combine(widgetFolderPrefix, @"inc\config.php.false");

            string widgetConfigFile = Path.Combine(widgetFolderPrefix, @"inc\config_saas.php");
            string widgerConfigFileTrue = Path.Combine(widgetFolderPrefix, @"inc\config_saas.php.true");
            string widgerConfigFileFalse = Path.Combine(widgetFolderPrefix, @"inc\config_saas.php.false");

            if (!File.Exists(widgetConfigFile))
            {
                m_log.ErrorFormat("Cannot find config file, {0}.", widgetConfigFile);
            }
            else
            {
                // The third argument overwrites an existing target; the .true and .false copies
                // below work the same way.
                File.Copy(widgetConfigFile, strTargetConfigFile, true);
            }

            if (!File.Exists(widgerConfigFileTrue))
            {
                m_log.ErrorFormat("Cannot find config file, {0}.", widgerConfigFileTrue);
            }
            else
            {
                File.Copy(widgerConfigFileTrue, strSourceConfigTrue, true);
            }

            if (!File.Exists(widgerConfigFileFalse))
            {
                m_log.ErrorFormat("Cannot find config file, {0}.", widgerConfigFileFalse);
            }
            else
            {
                File.Copy(widgerConfigFileFalse, strSourceConfigFalse, true);
            }

            string strWidgetAdjusterPath =  Path.Combine(calledorHomeDirectory, @"WebUI\WebApp\widget\adjust_tab.php");
            string strBinDir = Path.Combine(calledorHomeDirectory, @"PHP");
            // With a script path of C:\X\adjust_tab.php, this yields the command text "php
            // "C:\X\adjust_tab.php"", with the whole command wrapped in an outer pair of quotes
            // for cmd /c.
            string strCommand = string.Format(@"""php ""{0}""""", strWidgetAdjusterPath);

            int nRet = ExecuteCommand(strCommand, strBinDir);
            if(nRet != 0)
            {
                throw new Exception("MigrateWidget Failed.");
            }

            m_log.DebugFormat("MiscUtility: ChangeDefaultDashboardToSaas()<<<");
        }

        /// <summary>
        /// Swaps the help-mapping script for its SaaS variant. Throws before touching the target
        /// when the SaaS file is missing; otherwise it deletes the existing target and copies the
        /// SaaS file into its place.
        /// </summary>
        public void ChangeCALLEDORHelpMappingToSaas(string calledorHomeDirectory)
        {
            m_log.DebugFormat("ChangeCALLEDORHelpMapping: ChangeCALLEDORHelpMapping()>>>");

            string strTargetHelpMappingFile = Path.Combine(calledorHomeDirectory, @"WebUI\WebApp\common\ln_common.js");
            string strSourceHelpMappingFile = Path.Combine(calledorHomeDirectory, @"WebUI\WebApp\common\ln_common_saas.js");

            if (!File.Exists(strSourceHelpMappingFile))
            {
                throw new Exception(string.Format("Cannot find config file, {0}.", strSourceHelpMappingFile));
            }
            else
            {
                if (File.Exists(strTargetHelpMappingFile))
                    File.Delete(strTargetHelpMappingFile);
                File.Copy(strSourceHelpMappingFile, strTargetHelpMappingFile, true);
            }

            m_log.DebugFormat("ChangeCALLEDORHelpMapping: ChangeCALLEDORHelpMapping()<<<");
        }

        /// <summary>
        /// Product IDs kept in SaaS. Only the part before the first '.' is used when matching
        /// widget categories, while the full strings are written to the config.
        /// </summary>
        private static string[] m_SaaSSupportProductIDList = new string[] {"15.4", "15.6", "31001.4"};
        /// <summary>
        /// Maps a product ID to the widget category name passed to the PHP turn-off script. Keys
        /// are compared by their part before the first '.'.
        /// </summary>
        private static Dictionary<string, string> WIDGET_PRODUCTID_WIDGET_CATEGORY_MAP = new Dictionary<string, string>{ 
            {"31001", "TMSM"},
            {"31007", "TMSMW"},
            {"31008", "DDAN"},
            {"31006", "VP"},
            {"31004", "DSM"},
            {"31009", "modTMLS"},
            {"154", "DDEI"},
            {"156", "DDI"},
            {"31010", "TMCSS"},
            {"31002", "MA"},
            {"31005", "MDM"},
            {"15.6", "DLP"},
            {"15.4", "OSCE"},
            {"31003", "AC"},
            {"31014", "TMSL"},
        };

        /// <summary>
        /// Turns off the widget category of every product whose base ID is not in the SaaS list,
        /// then saves that list as m_SupportProductList. Exit codes from the PHP runs are not
        /// checked.
        /// </summary>
        public void UpdateSupportProductAndWidgetCategoryToSaas(string calledorHomeDirectory)
        {
            m_log.DebugFormat("HideWidgetCategory: HideWidgetCategory() >>>");

            string strTargetHelpMappingFile = Path.Combine(calledorHomeDirectory, @"WebUI\WebApp\widget\repository\widgetPool\interface_request.php");
            string strBinDir = Path.Combine(calledorHomeDirectory, @"PHP\");
            // Keeps the text before the first '.', so "15.4" and "15.6" both become "15" and
            // "31001.4" becomes "31001".
            List<string> configedProductList = m_SaaSSupportProductIDList.Select(item => item.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries)[0]).ToList();

            foreach (var productWidget in WIDGET_PRODUCTID_WIDGET_CATEGORY_MAP)
            {
                //If the product is not be supported in SaaS, the related widget category should be removed from WidgetContentList
                if (!configedProductList.Contains(productWidget.Key.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries)[0]))
                {
                    // The script is passed the category name and the number 99.
                    string strCommand = string.Format(@"php.exe ""{0}"" turnOffWidgetOfCategoryByVersion.php {1} 99", strTargetHelpMappingFile, productWidget.Value);
                    MiscUtility miscUtil = new MiscUtility();
                    // The PHP folder is put in front of PATH so php.exe is found. It also becomes
                    // PHPRC, which tells PHP where to look for its configuration.
                    miscUtil.ExecuteCommand(strCommand, strBinDir, new Dictionary<string, string> {
                            { "PATH", strBinDir },
                            { "PHPRC", strBinDir }}
                        );
                }
            }

            SysConfig sysconf = new SysConfig(calledorHomeDirectory);

            //Add product id list to config
            sysconf.UpdateValueByName("m_SupportProductList", string.Join(";", m_SaaSSupportProductIDList) + ";", true);  //force modify "true"
            sysconf.Save();

            m_log.DebugFormat("HideWidgetCategory: HideWidgetCategory() <<<");
        }

        /// <summary>
        /// Sets the url attribute of every Service element whose id is "7050" in MenuList.xml to
        /// supportLink, then saves the file in place. If nothing matches, the file is still
        /// rewritten unchanged.
        /// </summary>
        public void UpdateSupportLinkTo(string calledorHomeDirectory, string supportLink)
        {
            m_log.DebugFormat("UpdateSupportLinkTo >>>");

            XmlDocument xmldoc = new XmlDocument();
            var menupath = Path.Combine(calledorHomeDirectory, @"MenuList.xml");
            xmldoc.Load(menupath);
            // The matches are copied into a list first, so the loop works on a fixed set of nodes
            // while attributes change.
            foreach (XmlNode node in (from n in xmldoc.DocumentElement.SelectNodes("//CALLEDOR/Root/Service").Cast<XmlNode>() where n.Attributes["id"].Value.ToString() == "7050" select n).ToList())
            {
                node.Attributes["url"].Value = supportLink;
            }

            xmldoc.Save(menupath);
            m_log.DebugFormat("UpdateSupportLinkTo <<<");
        }

        /// <summary>
        /// Deletes from ActiveUpdateInfo.xml every Component element whose Value attribute matches
        /// an entry in listRemoveComps, then saves the file in place.
        /// </summary>
        public void RemoveUpdateComponents(string calledorHomeDirectory)
        {
            m_log.DebugFormat("RemoveUpdateComponents: RemoveUpdateComponents() >>>");
            var listRemoveComps = new List<string> { "0x2DA" };
            XmlDocument xmldoc = new XmlDocument();
            var menupath = Path.Combine(calledorHomeDirectory, @"ActiveUpdateInfo.xml");
            xmldoc.Load(menupath);
            // ToList fixes the set of matches before any removal, so deleting nodes does not
            // disturb the iteration over the selected node list.
            foreach (XmlNode node in (from n in xmldoc.DocumentElement.SelectNodes("//ActiveUpdateInfo/Component").Cast<XmlNode>() where listRemoveComps.Contains(n.Attributes["Value"].Value.ToString()) select n).ToList())
            {
                node.ParentNode.RemoveChild(node);
            }
            xmldoc.Save(menupath);
            m_log.DebugFormat("RemoveUpdateComponents: RemoveUpdateComponents() <<<");
        }

        /// <summary>
        /// Disables and hides the NT event log, syslog, trigger and SNMP channels in every event
        /// JSON file. It then turns the same four channels off in the database with one batch of
        /// UPDATE statements. Exceptions propagate, and database changes are not made if a JSON
        /// step throws first.
        /// </summary>
        public void HideNotificationMethods(string calledorHomeDirectory, string connstr)
        {
            m_log.DebugFormat("HideNotificationMethods: HideNotificationMethods() >>>");
            //JSON datas
            var directories = Directory.GetDirectories(Path.Combine(calledorHomeDirectory, @"WebUI\WebApp\App_Data\EventNotification")).ToList();
            foreach (var folder in directories)
            {
                var files = Directory.GetFiles(folder, "*.json").ToList();
                foreach (var eventFile in files)
                {
                    var eventDetail = JsonConvert.DeserializeObject<EventDetail>(System.IO.File.ReadAllText(eventFile));
                    eventDetail.NotifySettings.NTEventLog.Enabled = false;
                    eventDetail.NotifySettings.NTEventLog.Hide = true;
                    eventDetail.NotifySettings.SysLog.Enabled = false;
                    eventDetail.NotifySettings.SysLog.Hide = true;
                    eventDetail.NotifySettings.Trigger.Enabled = false;
                    eventDetail.NotifySettings.Trigger.Hide = true;
                    eventDetail.NotifySettings.SNMP.Enabled = false;
                    eventDetail.NotifySettings.SNMP.Hide = true;
                    // Each file is rewritten in full from the deserialized object, using indented
                    // formatting.
                    File.WriteAllText(eventFile, JsonConvert.SerializeObject(eventDetail, Newtonsoft.Json.Formatting.Indented));
                }
            }

            //DB configuration
            string strSQL = @"UPDATE dbo.tb_SendNTEventLogNotification SET EnableNotification=0;
                                                          UPDATE dbo.tb_SendSNMPTrapNotification SET EnableNotification=0;
                                                          UPDATE dbo.tb_SendSysLogNotification SET EnableNotification=0;
                                                          UPDATE dbo.tb_LaunchAProgramNotification SET EnableNotification=0;";
            // The four statements run as one command with no explicit transaction, and the
            // 120-second timeout covers the whole batch.
            using (SqlConnection conn = new SqlConnection(connstr))
            using (SqlCommand comm = new SqlCommand(strSQL, conn))
            {
                conn.Open();
                comm.CommandType = System.Data.CommandType.Text;
                comm.CommandTimeout = 120;
                comm.ExecuteNonQuery();
            }

            m_log.DebugFormat("HideNotificationMethods: HideNotificationMethods() <<<");
        }
    }
}
