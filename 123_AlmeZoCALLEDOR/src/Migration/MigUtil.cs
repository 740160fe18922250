/*
 * Static helpers used by the migration steps. They resolve a method from a text command through
 * reflection, build the SQL connection string from registry values and a DataSource.xml file, and
 * run shell commands through cmd.exe. They also apply SaaS or on-premises settings, read the wp
 * folder name and ini values, and add IIS location entries to a web.config document.
 * GetConnectionString is the shared way into the database, and ApplyEnvSettingsByRunningMode calls
 * it and GetWPFolderName before it hands paths to MiscUtility. The two ExecuteCommand overloads
 * differ in their result: one returns the captured output and error text, the other only logs them
 * and returns the exit code.
 */
namespace AlmeZo.CALLEDOR.Migration
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;
    using log4net;
    using Microsoft.Win32;
    using AlmeZo.CALLEDOR.MigrationJobExecutor.Utils;
    using AlmeZo.CALLEDOR.SaaSUtility.Utilities;
    using AlmeZo.CALLEDOR.Utilities.WebUtilities;

    public class MigUtil
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(MigUtil));
        /// <summary>
        /// Number of attempts, not retries, for the step that hides notification methods. With 3,
        /// attempts 0 and 1 log a warning on SqlException and attempt 2 rethrows.
        /// </summary>
        private const int SQL_RETRY_TIMES = 3;

        /// <summary>
        /// Splits command into a namespace part and a class-plus-method part, then resolves both
        /// against assembly. With "|" as namespace delimiter and "." as function delimiter,
        /// "My.Jobs|Runner.Start" gives type "My.Jobs.Runner" and method "Start". The results come
        /// back through the ref parameters, and any other shape throws.
        /// </summary>
        public static void GetLocalAssemblyInfo(Assembly assembly, string command, string[] sNamespaceDelimiter, string[] sFunctionDelimiter, ref Type type, ref MethodInfo methodInfo)
        {
            string strAssembly = string.Empty;
            string strClass = string.Empty;
            string strFunction = string.Empty;

            // parse command, get assembly, class and function
            string[] strTmpAry1 = command.Split(sNamespaceDelimiter, StringSplitOptions.RemoveEmptyEntries);
            // Exactly two pieces are required. Empty pieces from leading, trailing or doubled
            // delimiters are dropped first, so "A||B" split on "|" still counts as two.
            if (strTmpAry1.Length != 2)
            {
                throw new ArgumentException("Invalid Arguments " + command);
            }

            strAssembly = strTmpAry1[0];
            string[] strTmpAry2 = strTmpAry1[1].Split(sFunctionDelimiter, StringSplitOptions.RemoveEmptyEntries);
            // The class part may not itself contain the function delimiter. With "." as delimiter,
            // "Outer.Inner.Run" gives three pieces and is rejected.
            if (strTmpAry2.Length != 2)
            {
                throw new ArgumentException("Invalid Arguments " + command);
            }

            strClass = strTmpAry2[0];
            strFunction = strTmpAry2[1];

            // The type lookup needs the full name, which is the namespace part and the class
            // joined with a dot.
            type = assembly.GetType(strAssembly + "." + strClass);
            if (type == null)
            {
                throw new Exception("Unable to find " + strAssembly + "." + strClass + " in assembly: " + assembly.FullName);
            }

            // GetMethod(string) searches public methods only, so a non-public method is reported
            // as not found.
            methodInfo = type.GetMethod(strFunction);
            if (methodInfo == null)
            {
                throw new Exception("Unable to find method " + strFunction + " in " + strClass);
            }
        }

        public static string GetConnectionString()
        {
            string strConn = string.Empty;

            string sqlServer = @"(local)\SQLEXPRESS";
            string strDbName = "db_ControlManager";
            bool isWinAccount = false;
            // The server name, authentication mode, home directory and database name all come from
            // this registry key, and the home directory is where DataSource.xml is looked up.
            RegistryKey hive = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS");
            sqlServer = (String)hive.GetValue("SQLServer");
            // Only the exact string "1" selects the integrated-security branch; any other value,
            // including a missing one, takes the SQL Server authentication branch.
            isWinAccount = (String)hive.GetValue("SQLWinAccount") == "1" ? true : false;

            string strPathDataSourceXml = (String)hive.GetValue("HomeDirectory");

            strDbName = (String)hive.GetValue("DBName");

            // FileShare.ReadWrite lets the file be read while another process holds it open for
            // writing.
            using (StreamReader sr = new StreamReader(new FileStream(Path.Combine(strPathDataSourceXml, "DataSource.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                XPathDocument doc = new XPathDocument(sr);
                XPathNodeIterator iter = doc.CreateNavigator().Select(@"/DataSource/Source"); // one node

                if (iter == null)
                {
                    //No Connection string available.
                    return strConn;
                }

                // Only the first Source node is used. Its ID attribute is the login, and its
                // Password attribute is decrypted before it is placed in the connection string.
                iter.MoveNext();
                string id = iter.Current.GetAttribute("ID", "");
                string pass = (new EncryptDecrypt()).NewDecryptStr(iter.Current.GetAttribute("Password", ""));

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                if (isWinAccount)
                {
                    // Windows authentication
                    builder.PersistSecurityInfo = false;
                    builder.IntegratedSecurity = true;
                    builder.UserID = id;
                    builder.Password = pass;
                    builder.InitialCatalog = strDbName;
                    builder.DataSource = sqlServer;
                    builder.Pooling = false;
                }
                else
                {
                    // Sql server authentication
                    builder.PersistSecurityInfo = false;
                    builder.UserID = id;
                    builder.Password = pass;
                    builder.InitialCatalog = strDbName;
                    builder.DataSource = sqlServer;
                    builder.Pooling = false;
                }
                // Three reconnect attempts are made 30 seconds apart, and ConnectTimeout is set to
                // their product, 3 × 30 = 90 seconds.
                builder.ConnectRetryCount = 3;
                builder.ConnectRetryInterval = 30;
                builder.ConnectTimeout = builder.ConnectRetryCount * builder.ConnectRetryInterval;

                strConn = builder.ConnectionString;
            }

            return strConn;
        }

        /// <summary>
        /// Runs strCommand through cmd.exe in strWorkingDir and returns the exit code along with
        /// the standard output and standard error lines, each collected in its own builder. The
        /// call blocks until the process exits and both streams are drained.
        /// </summary>
        public static Tuple<int, StringBuilder, StringBuilder> ExecuteCommand(
            string strCommand,
            string strWorkingDir,
            Dictionary<string, string> dictEnvVar = null)
        {
            m_log.DebugFormat("ExecuteCommand: ExecuteCommand() >>>");

            int iExitCode = 0;
            var sbOutput = new StringBuilder();
            var sbError = new StringBuilder();

            using (var process = new Process())
            {
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.Arguments = "/c" + strCommand;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.WorkingDirectory = strWorkingDir;

                // The extra variables are merged only into the child process's environment, and
                // the current process is left unchanged.
                if (dictEnvVar != null && dictEnvVar.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in dictEnvVar)
                    {
                        // For an existing variable, the new value is put in front with ";" between
                        // them. With PATH = C:\old and an entry PATH = C:\tools, the child sees
                        // C:\tools;C:\old.
                        if (process.StartInfo.EnvironmentVariables.ContainsKey(item.Key))
                        {
                            process.StartInfo.EnvironmentVariables[item.Key] = item.Value + ";" + process.StartInfo.EnvironmentVariables[item.Key];
                        }
                        else
                        {
                            process.StartInfo.EnvironmentVariables.Add(item.Key, item.Value);
                        }
                    }
                }
                
                // A null Data value marks the end of a stream, and each handle is set at that
                // point so the waits below know every line has been appended.
                using (var outputWaitHandle = new AutoResetEvent(false))
                using (var errorWaitHandle = new AutoResetEvent(false))
                {
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            sbOutput.AppendLine(e.Data);
                        }
                    };

                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            sbError.AppendLine(e.Data);
                        }
                    };

                    // Asynchronous reading starts right after Start, so neither pipe can fill up
                    // and stall the child while it runs.
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // WaitForExit alone can return before the last buffered lines are delivered.
                    // Waiting on both handles makes the builders complete before ExitCode is read
                    // and returned.
                    process.WaitForExit();
                    outputWaitHandle.WaitOne();
                    errorWaitHandle.WaitOne();

                    iExitCode = process.ExitCode;
                }

                m_log.DebugFormat("ExecuteCommand: Command error code: {0}", iExitCode);
                m_log.DebugFormat("ExecuteCommand: Command output: \n{0}", sbOutput.ToString());

                // Any stderr text is logged as an error, but only the exit code in the tuple tells
                // the caller whether the command failed.
                if (sbError.Length > 0)
                {
                    m_log.ErrorFormat("ExecuteCommand: Command error: \n{0}", sbError.ToString());
                }

                m_log.DebugFormat("ExecuteCommand: ExecuteCommand() <<<");
            }

            return Tuple.Create(iExitCode, sbOutput, sbError);
        }
 
        /// <summary>
        /// Applies settings for the running mode read from the system config. A mode value of "1"
        /// applies the SaaS changes to the home directory and the registry, and any other value
        /// restores the on-premises state. packageBuildNumber is written only in SaaS mode and only
        /// when it is not empty.
        /// </summary>
        public static void ApplyEnvSettingsByRunningMode(string packageBuildNumber)
        {
            m_log.DebugFormat("ApplyEnvSettingsByRunningMode: ApplyEnvSettingsByRunningMode() >>>");

            SystemConfigXmlUtil oSystemConfigXmlUtil = new SystemConfigXmlUtil();

            string m_EnableSaaSModeStr = string.Empty;
            string wpFolderName = GetWPFolderName();
            //對應 24559: Apex One as a Service/SaaS 6.5 - The Getting Started screen become an endless loop

            string DesPath = Global.GetCalledorHomeDirectory();
            // When no home directory is configured, the folder of the running assembly becomes the
            // base for every path below.
            if (string.IsNullOrEmpty(DesPath))
            {
                DesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            // The dashboard path depends on the current wp folder name, for example "wp1_6_6580"
            // when GetCurrentWPResult.ini says so, and "wp1" otherwise.
            string defaultDashboardPath = Path.Combine(DesPath, @"WebUI\WebApp\widget\repository\widgetPool", wpFolderName);

            oSystemConfigXmlUtil.GetValue("m_EnableSaaSMode", out m_EnableSaaSModeStr);
            bool m_EnableSaaSMode = (m_EnableSaaSModeStr == "1");
            string SupportProduct = "all";

            MiscUtility miscUtil = new MiscUtility();
            if (m_EnableSaaSMode)
            {
                // The connection string is built once and reused on every retry below.
                string strConn = MigUtil.GetConnectionString();

                //24294: [SaaS 6.0 - UI] A user can open the doc from previous version of Getting Started screen -
                //change \Help\althelp\user_help\_jsondoc\__cmd\mapping\en_US
                miscUtil.ChangeCALLEDORHelpMappingToSaas(DesPath);

                // Only SqlException is retried, and any other exception leaves the method at once.
                // A successful call breaks out of the loop, so the step runs at most
                // SQL_RETRY_TIMES times.
                for (int i = 0; i < SQL_RETRY_TIMES; i++)
                {
                    try
                    {
                        //25317 - [SaaS][UI] Hide SMTP and Syslog  come from db.
                        miscUtil.HideNotificationMethods(DesPath, strConn);
                        break;
                    }
                    catch (SqlException sqlException)
                    {
                        if (i < SQL_RETRY_TIMES - 1)
                        {
                            m_log.WarnFormat("EnableSaaSMode: Fail to hide notification methods. Retry one more time. SQL Exception={0}", sqlException.ToString());
                        }
                        else
                        {
                            // After the last attempt the exception propagates, and the remaining
                            // SaaS steps are skipped.
                            throw sqlException;
                        }
                    }
                }
            
                // Update Support Product $PACKAGES_REPLACEMENT$
                miscUtil.UpdateSupportProductAndWidgetCategoryToSaas(DesPath);

                //24291: [SaaSUI] On the Updates tab, disable scan engine, pattern file and ppenetration scanner engine
                // on CmWebApp.zip = update /WebUI/WebApp/Js/Res_MgmtForm/OnlineTabForm.js

                // 25423: [SaaS] Disable the links of Scan Engine update and Pattern update
                miscUtil.RemoveUpdateComponents(DesPath);
               
                // 26331: [SaaS MTs][UI] All language version default dashboard should be same as English version.
                miscUtil.ChangeDefaultDashboardToSaas(DesPath, defaultDashboardPath);

                //change Support Link to SaaS site
                string m_SupportLinkAddress = "https://support.vendor.example/product-support/apex-one-as-a-service";
                // The support link is replaced in the files under the home directory with the SaaS
                // address above.
                miscUtil.UpdateSupportLinkTo(DesPath, m_SupportLinkAddress);

                // Both registry values receive the same build number. The subkey is opened for
                // writing and created if it is missing.
                if (!string.IsNullOrEmpty(packageBuildNumber))
                {
                    //Save the current hotfix version into registry which will present to UI layer
                    const string rKeyPath = @"SOFTWARE\AlmeZo\TVCS\SaaSTool";
                    RegistryKey rKey = Registry.LocalMachine.OpenSubKey(rKeyPath, true);
                    if (rKey == null)
                    {
                        rKey = Registry.LocalMachine.CreateSubKey(rKeyPath, true);
                    }

                    m_log.DebugFormat("ApplyEnvSettingsByRunningMode: Opening {0}", rKeyPath);
                    rKey.SetValue("HotfixVersion", packageBuildNumber);
                    m_log.DebugFormat("ApplyEnvSettingsByRunningMode: Set {0} as the value {1}", "HotfixVersion", packageBuildNumber);
                    rKey.SetValue("SaaSSchemaBuild", packageBuildNumber);
                    m_log.DebugFormat("ApplyEnvSettingsByRunningMode: Set {0} as the value {1}", "SaaSSchemaBuild", packageBuildNumber);
                    rKey.Close();
                }
            }
            else
            {
                // In on-premises mode every product is allowed in the support list, and the SaaS
                // folder is removed with all of its content if it exists.
                SystemConfigXmlUtil oSystemConfig = new SystemConfigXmlUtil();
                oSystemConfig.SetValue("m_SupportProductList", SupportProduct);

                string strMtPath = Path.Combine(DesPath, "SaaS");
                m_log.DebugFormat("ApplyEnvSettingsByRunningMode: Try to delete {0}", strMtPath);
                if (Directory.Exists(strMtPath))
                {
                    //24559: Apex One as a Service/SaaS 6.5 - The Getting Started screen become an endless loop
                    Directory.Delete(strMtPath, true);
                    m_log.Debug("ApplyEnvSettingsByRunningMode: Finish to delete");
                }
            }

            m_log.DebugFormat("ApplyEnvSettingsByRunningMode: ApplyEnvSettingsByRunningMode() <<<");
        }

        /// <summary>
        /// 目前wp資料夾的名稱應該多了一個版號(ex:wp1_6_6580)，此方法用來取得目前使用的wp名稱
        /// </summary>
        /// <returns></returns>
        public static string GetWPFolderName()
        {
            m_log.DebugFormat("GetWPFolderName: GetWPFolderName() >>>");
            // Falls back to "wp1" when the ini file is absent or its first line does not start
            // with "wp=".
            var wpFolderName = "wp1";
            var sphereWdgPath = Path.Combine(Global.GetCalledorHomeDirectory(), @"WebUI\WebApp\widget\GetCurrentWPResult.ini");
            if (File.Exists(sphereWdgPath))
            {
                // Only the first line is examined. A line "wp=wp1_6_6580" yields "wp1_6_6580" once
                // the three-character prefix is dropped.
                var firstLine = File.ReadAllLines(sphereWdgPath)[0];
                if (firstLine.StartsWith("wp="))
                {
                    wpFolderName = firstLine.Substring(3, firstLine.Length - 3);
                }
            }

            m_log.DebugFormat("GetWPFolderName: GetWPFolderName() <<<");

            return wpFolderName;
        }

        /// <summary>
        /// Helper function for iniread.
        /// New function for Apex one as a service.
        /// Read Key=value appears behind the '=' only.
        /// Feature: 
        /// 1. If key=value apprears more than 1 in ini file, it will use the FIRST value.
        /// 2. If nothing is matched or anything goes wrong, it will return empty string.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static string IniReadValue(string path, string Key)
        {
            // The key is compared exactly, with case and surrounding spaces included, and a
            // missing file also gives an empty string.
            if (File.Exists(path))
            {
                using (StreamReader rd = new StreamReader(path))
                {
                    string line;
                    while ((line = rd.ReadLine()) != null)
                    {
                        // A line with more than one "=", such as "url=a=b", splits into three
                        // parts and is skipped, so values that contain "=" are never returned.
                        string[] KeyValue = line.Split('=');

                        if (KeyValue.Length == 2 && KeyValue[0] == Key)
                        {
                            return KeyValue[1];
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs command through cmd.exe with the command wrapped in quotes, writes each output line
        /// to the log tagged with the process id, and returns only the exit code.
        /// </summary>
        public static int ExecuteCommand(string command)
        {
            // With command dir C:\temp, the argument becomes /c "dir C:\temp".
            string parameter = string.Format(@"/c ""{0}""", command);
            m_log.DebugFormat("cmd.exe {0}", parameter);

            var proc = Process.Start(new ProcessStartInfo("cmd.exe", parameter)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                Verb = "runas"
            });

            // The id is kept in a local variable so both handlers can tag each logged line with
            // it.
            int processID = proc.Id;

            proc.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
            {
                m_log.DebugFormat("[{0}] STDOUT>>{1}", processID.ToString(), e.Data);
            };
            proc.BeginOutputReadLine();

            proc.ErrorDataReceived += (object sender, DataReceivedEventArgs e) =>
            {
                // Empty and end-of-stream lines on stderr are not logged, while every stdout event
                // is logged, including the final null one.
                if (!string.IsNullOrEmpty(e.Data))
                {
                    m_log.ErrorFormat("[{0}] STDERR>>error:{1}", processID.ToString(), e.Data);
                }
            };
            proc.BeginErrorReadLine();

            proc.WaitForExit();

            int exitCode = proc.ExitCode;
            m_log.DebugFormat("Exit {0}", parameter);
            m_log.DebugFormat("ExitCode: {0}", exitCode.ToString());
            proc.Close();

            return exitCode;
        }

        /// <summary>
        /// For each path in pathList that has no location element yet, adds one under the
        /// configuration root that makes IIS pass error responses through unchanged. The document
        /// is changed in memory only, so the caller must save it.
        /// </summary>
        public static void AddPassThroughHttpErrors_WebConfig(XmlDocument xDoc, List<string> pathList)
        {
            XmlNode configurationNode = xDoc.SelectSingleNode("//configuration");
            // Existing locations are collected once before the loop and compared by their path
            // attribute, and a location without that attribute never matches.
            XmlNodeList locationNodeList = xDoc.SelectNodes("//configuration/location");

            foreach (var path in pathList)
            {
                bool hasExistedLocation = false;
                for (int i = 0; i < locationNodeList.Count; i++)
                {
                    if (locationNodeList[i].Attributes["path"]?.Value == path)
                    {
                        hasExistedLocation = true;
                    }
                }

                if (!hasExistedLocation)
                {
                    // Builds location, then system.webServer, then httpErrors with
                    // existingResponse set to PassThrough, nested in that order.
                    XmlElement httpErrorEle = xDoc.CreateElement("httpErrors");
                    httpErrorEle.SetAttribute("existingResponse", "PassThrough");

                    XmlElement systemWebServerEle = xDoc.CreateElement("system.webServer");
                    systemWebServerEle.AppendChild(httpErrorEle);

                    XmlElement locationEle = xDoc.CreateElement("location");
                    locationEle.SetAttribute("path", path);
                    locationEle.AppendChild(systemWebServerEle);
                    m_log.DebugFormat("__{0}__: {1}: location={2}", typeof(MigUtil).Name, MethodBase.GetCurrentMethod().Name, locationEle.OuterXml);

                    configurationNode.AppendChild(locationEle);
                }
            }
        }
    }
}
