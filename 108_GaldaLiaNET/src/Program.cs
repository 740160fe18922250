/*
 * Provisions a SQL Server database from a JSON parameter file. Main reads the server, database
 * name, account and password, finds the install directory in the 32-bit registry view, and
 * registers a temporary system ODBC data source that first points at master. Through that data
 * source the native DBSchema routine creates the database and then its schema from Schema.xml. The
 * data source is then rewritten to name the new database, and SQLExecutor.NET.exe runs twice: once
 * with a SQL file of default constraints and once with a stored-procedure list. CheckParameters
 * and GetCALLEDORInstallPath must run first because they set the static fields every later step
 * reads, and Main returns each step's SAAS_ERROR_CODE as the process exit code.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace GaldaLia.NET
{
    class Program
    {
        private static readonly ILog m_log = log4net.LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Error code returned by the program
        /// </summary>
        private enum SAAS_ERROR_CODE
        {
            /// <summary>
            /// Main returns these values as the process exit code, so a caller sees 0 on success
            /// and a negative number on failure.
            /// </summary>
            SUCCESS = 0,
            INVLAID_PARAMTER = -1,      // Invalid parameter or some necessary information is missing.
            NETWORK_ERROR = -2,         // Network is not available.
            DB_ERROR = -3,              // Database error
            UNKNOWN_ERROR = -99         // Unknow error
        };

        /// <summary>
        /// CALLEDOR path in the registry entry -- under the 32-bit view  
        /// </summary>
        const string CALLEDOR_REG_ROOT = @"SOFTWARE\AlmeZo\TVCS";
        /// <summary>
        /// Value name under CALLEDOR_REG_ROOT that holds the install directory; Schema.xml,
        /// SQLExecutor.NET.exe and the MSSQL script folder are all looked up under that directory.
        /// </summary>
        const string CALLEDOR_REG_KEY_INSTALL_PATH = "HomeDirectory";

        /// <summary>
        /// Entire ODBC.INI registry entry -- under the 32-bit view  
        /// </summary>
        const string ODBC_INI_REG_ROOT = @"SOFTWARE\ODBC\ODBC.INI";
        /// <summary>
        /// Entire ODBCINST.INI registry entry -- under the 32-bit view  
        /// </summary>
        const string ODBCINST_INI_REG_ROOT = @"SOFTWARE\ODBC\ODBCINST.INI";

        /// <summary>
        /// Subkey of ODBCINST.INI whose Driver value supplies the driver file path; the same text
        /// is also written as the data source's driver name under ODBC Data Sources.
        /// </summary>
        const string ODBC_DRIVER_REG_KEY = "ODBC Driver 13 for SQL Server";

        /// <summary>
        /// System data source name that CreateEPASTempDSN writes and rewrites and RemoveEPASTempDSN
        /// deletes; it is passed as the DSN argument to DBSchema.
        /// </summary>
        const string TEMP_ODBC_DSN_NAME = "CALLEDORTemp_DSN";

        const int SQL_STMT_MAX_LENGTH = 500000;

        /// <summary>
        /// Set by CheckParameters from the JSON file; Main reads its four fields only after that
        /// call succeeds.
        /// </summary>
        private static InputParam m_InputParam;
        /// <summary>
        /// Set by GetCALLEDORInstallPath; the schema file path, the executable path and the child's
        /// working directory are all built from it.
        /// </summary>
        private static string m_strInstallPath;

        /// <summary>
        /// Returns true only when the 32-bit registry key exists and the directory it names is on
        /// disk; if the key exists but lacks HomeDirectory, the fixed default path is used and must
        /// still exist.
        /// </summary>
        private static bool GetCALLEDORInstallPath()
        {
            bool bRet = false;
            // RegistryView.Registry32 reads the 32-bit view, which on 64-bit Windows is the
            // WOW6432Node branch, whatever the bitness of this process.
            RegistryKey hCALLEDORRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(CALLEDOR_REG_ROOT, false);
            if (hCALLEDORRootKey != null)
            {
                m_strInstallPath = (string)hCALLEDORRootKey.GetValue(CALLEDOR_REG_KEY_INSTALL_PATH, @"C:\Program Files (x86)\AlmeZo\Control Manager");
                if (Directory.Exists(m_strInstallPath))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Writes a system data source under the 32-bit HKLM ODBC keys: it reads the driver file
        /// path from ODBCINST.INI, maps the name to the driver under ODBC Data Sources, and stores
        /// server and database in a subkey. A second call with another database overwrites the
        /// values in place, because CreateSubKey opens an existing key. Any registry exception,
        /// such as lacking write access to HKLM, is logged and becomes false.
        /// </summary>
        private static bool CreateEPASTempDSN(string strDBServer, string strDBName)
        {
            m_log.DebugFormat("CreateEPASTempDSN: CreateEPASTempDSN() >>>");
            bool bRet = false;
            string strODBCDriverName = string.Empty;
            string strLastUserName = WindowsIdentity.GetCurrent().Name;
            try
            {
                RegistryKey hODBCDriversRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(string.Format(@"{0}\{1}", ODBCINST_INI_REG_ROOT, ODBC_DRIVER_REG_KEY), false);
                if (hODBCDriversRootKey == null)
                {
                    m_log.ErrorFormat("CreateEPASTempDSN: Fail to open registry '{0}'", string.Format(@"{0}\{1}", ODBCINST_INI_REG_ROOT, ODBC_DRIVER_REG_KEY));
                    return bRet;
                }
                // The empty default together with the check below rejects both a missing and an
                // empty Driver value.
                strODBCDriverName = hODBCDriversRootKey.GetValue("Driver", "").ToString();
                if (string.IsNullOrEmpty(strODBCDriverName))
                {
                    m_log.ErrorFormat("CreateEPASTempDSN: Fail to get ODBC driver");
                    return bRet;
                }

                RegistryKey hODBCDriversMapRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(string.Format(@"{0}\ODBC Data Sources", ODBC_INI_REG_ROOT), true);
                if (hODBCDriversMapRootKey == null)
                {
                    m_log.ErrorFormat("CreateEPASTempDSN: Fail to open registry '{0}'", string.Format(@"{0}\ODBC Data Sources", ODBC_INI_REG_ROOT));
                    return bRet;
                }
                // The value stored here is the driver key name, not the driver file path read
                // above; the file path goes into the data source subkey.
                hODBCDriversMapRootKey.SetValue(TEMP_ODBC_DSN_NAME, ODBC_DRIVER_REG_KEY, RegistryValueKind.String);

                // If OpenSubKey returns null here, the chained CreateSubKey throws
                // NullReferenceException, and the catch turns that into false.
                RegistryKey hDSNRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(ODBC_INI_REG_ROOT, true).CreateSubKey(TEMP_ODBC_DSN_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (hDSNRootKey == null)
                {
                    m_log.ErrorFormat("CreateEPASTempDSN: Fail to create temp DSN, '{0}'", TEMP_ODBC_DSN_NAME);
                    return bRet;
                }
                hDSNRootKey.SetValue("Database", strDBName, RegistryValueKind.String);
                hDSNRootKey.SetValue("Description", "This is for creating clean CALLEDOR DB", RegistryValueKind.String);
                hDSNRootKey.SetValue("Driver", strODBCDriverName, RegistryValueKind.String);
                hDSNRootKey.SetValue("LastUser", strLastUserName, RegistryValueKind.String);
                hDSNRootKey.SetValue("Server", strDBServer, RegistryValueKind.String);
                bRet = true;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("CreateEPASTempDSN: Exception={0}", e.ToString());
                bRet = false;
            }
            m_log.DebugFormat("CreateEPASTempDSN: CreateEPASTempDSN() <<<");
            return bRet;
        }

        /// <summary>
        /// Deletes the mapping value first and then the data source subkey. DeleteValue throws when
        /// the value is absent, so a call before any creation, or a repeated call, logs the
        /// exception, leaves the subkey in place and returns false.
        /// </summary>
        private static bool RemoveEPASTempDSN()
        {
            m_log.DebugFormat("RemoveEPASTempDSN: RemoveEPASTempDSN() >>>");
            bool bRet = false;
            try
            {
                RegistryKey hODBCDriversMapRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(string.Format(@"{0}\ODBC Data Sources", ODBC_INI_REG_ROOT), true);
                if (hODBCDriversMapRootKey == null)
                {
                    m_log.ErrorFormat("RemoveEPASTempDSN: Fail to open registry '{0}'", string.Format(@"{0}\ODBC Data Sources", ODBC_INI_REG_ROOT));
                    return bRet;
                }
                hODBCDriversMapRootKey.DeleteValue(TEMP_ODBC_DSN_NAME);

                RegistryKey hDSNRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(ODBC_INI_REG_ROOT, true);
                if (hDSNRootKey != null)
                {
                    hDSNRootKey.DeleteSubKey(TEMP_ODBC_DSN_NAME);
                }
                bRet = true;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("RemoveEPASTempDSN: Exception={0}", e.ToString());
                bRet = false;
            }
            m_log.DebugFormat("RemoveEPASTempDSN: RemoveEPASTempDSN() <<<");
            return bRet;
        }

        /// <summary>
        /// Every InputParam property is marked Required.Always, so malformed JSON or a missing or
        /// null field throws. The method then returns false and m_InputParam is not assigned from
        /// this text.
        /// </summary>
        private static bool CheckParameters(string strParam)
        {
            m_log.DebugFormat("CheckParameters: CheckParameters() >>>");
            bool bRet = false;
            try
            {
                m_InputParam = JsonConvert.DeserializeObject<InputParam>(strParam,
                    new JsonSerializerSettings());

                bRet = true;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("CheckParameters: Exception={0}", e.ToString());
                bRet = false;
            }
            m_log.DebugFormat("CheckParameters: CheckParameters() <<<");
            return bRet;
        }

        /// <summary>
        /// Calls DBSchema twice against the same DSN: mode 0 creates the database, then mode 1
        /// creates the schema objects inside it, so the second call depends on the first. A nonzero
        /// return gives DB_ERROR; an exception such as unreadable XML or a missing DBSchema element
        /// or Name attribute gives UNKNOWN_ERROR.
        /// </summary>
        private static SAAS_ERROR_CODE CreateTMCMDBSchema(string strSchemaFilePath,
                                                    string strDBName,
                                                    string strDSN,
                                                    string strUID,
                                                    string strPWD)
        {
            // The password is written as asterisks so it never reaches the log.
            m_log.DebugFormat("{0}: SchemaFilePath={1}, DBName={2}, DSN={3}, UID={4}, PWD=********", MethodBase.GetCurrentMethod().Name, strSchemaFilePath, strDBName, strDSN, strUID);

            SAAS_ERROR_CODE hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;

            try
            {
                string strSchemaName = string.Empty;

                // [1] Get DB schema name by xml file
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(strSchemaFilePath);
                // The Name attribute of the first DBSchema element anywhere in the document is
                // passed to DBSchema as its owner argument.
                strSchemaName = xmlDoc.SelectSingleNode("//DBSchema").Attributes["Name"].Value;
                m_log.DebugFormat("{0}: Schema Name = {1}", MethodBase.GetCurrentMethod().Name, strSchemaName);

                // [2] Create database by DB schema name / database name
                StringBuilder szStatusCode = new StringBuilder(1024);
                StringBuilder szStatusMsg = new StringBuilder(1024);
                // Mode 0 creates the database only. The native side fills the two 1024-character
                // builders with status text, which is logged only when the return is nonzero.
                int iRet = SetupUtility.DBSchema(SetupUtility.DB_TYPE_MSSQL, strDBName, strSchemaName, strDSN, strUID, strPWD, strSchemaFilePath, "", "", "", 0, szStatusCode, szStatusMsg, 20);
                if (iRet != 0)
                {
                    m_log.ErrorFormat("{0}: Fail to create database '{1}'. Return code of SetupUtility.DBSchema = {2}", MethodBase.GetCurrentMethod().Name, strDBName, iRet);
                    m_log.ErrorFormat("{0}: Status code = {1}, Error Message={2}", MethodBase.GetCurrentMethod().Name, szStatusCode.ToString(), szStatusMsg.ToString());
                    hrRet = SAAS_ERROR_CODE.DB_ERROR;
                    return hrRet;
                }

                // [3] Create DB schema
                szStatusCode = new StringBuilder(1024);
                // Fresh builders keep the status logged for the schema step apart from text left
                // by the database step.
                szStatusMsg = new StringBuilder(1024);
                // Mode 1 creates the schema objects in the database made by the call above.
                iRet = SetupUtility.DBSchema(SetupUtility.DB_TYPE_MSSQL, strDBName, strSchemaName, strDSN, strUID, strPWD, strSchemaFilePath, "", "", "", 1, szStatusCode, szStatusMsg, 20);
                if (iRet != 0)
                {
                    m_log.ErrorFormat("{0}: Fail to create DB schema in database '{1}'. Return code of SetupUtility.DBSchema = {2}", MethodBase.GetCurrentMethod().Name, strDBName, iRet);
                    m_log.ErrorFormat("{0}: Status code = {1}, Error Message={2}", MethodBase.GetCurrentMethod().Name, szStatusCode.ToString(), szStatusMsg.ToString());
                    hrRet = SAAS_ERROR_CODE.DB_ERROR;
                    return hrRet;
                }

                hrRet = SAAS_ERROR_CODE.SUCCESS;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("{0}: Exception={1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }
            return hrRet;
        }

        /// <summary>
        /// Runs SQLExecutor.NET.exe from the install directory with SPList.txt from the current
        /// directory and the install directory's MSSQL folder as the script folder. The current
        /// directory is read in this process and joined into absolute paths because the child runs
        /// with the install directory as its working directory. A nonzero exit code maps to
        /// UNKNOWN_ERROR.
        /// </summary>
        private static SAAS_ERROR_CODE CreateTMCMSPList(string strServer
                                    , string strDBName
                                    , string strUID
                                    , string strPWD)
        {
            m_log.DebugFormat("{0}: CreateTMCMSPList() >>>", MethodBase.GetCurrentMethod().Name);
            SAAS_ERROR_CODE hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
            try
            {
                string strCurrentDir = Directory.GetCurrentDirectory();
                string strInstallPath = m_strInstallPath;
                // Each user-supplied value sits inside double quotes, so it goes through
                // EscapeArgument; otherwise a password ending in a backslash would escape its
                // closing quote.
                string strCmd = string.Format(@"-ServerName=""{0}"" -DBName=""{1}"" -u=""{2}"" -p=""{3}"" -list=""{4}"" -dir=""{5}"" -d=""{6}""",
                        EscapeArgument(strServer),
                        EscapeArgument(strDBName),
                        EscapeArgument(strUID),
                        EscapeArgument(strPWD),
                        Path.Combine(strCurrentDir, "SPList.txt"),
                        Path.Combine(m_strInstallPath, "MSSQL"),
                        Path.Combine(strCurrentDir, "SQLExecutor.NET.log"));
                if(ExecuteCommand(
                    "SQLExecutor.NET.exe",
                    strCmd,
                    strInstallPath) != 0)
                {
                    hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
                }
                else
                {
                    hrRet = SAAS_ERROR_CODE.SUCCESS;
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("{0}: Exception={1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }
            m_log.DebugFormat("{0}: CreateTMCMSPList() <<<", MethodBase.GetCurrentMethod().Name);
            return hrRet;
        }

        /// <summary>
        /// Launches SQLExecutor.NET.exe the same way as CreateTMCMSPList, but passes one SQL file
        /// of default constraints through -f instead of a list and script folder. It logs to the
        /// same SQLExecutor.NET.log in the current directory.
        /// </summary>
        private static SAAS_ERROR_CODE CreateCALLEDOR50Constraints(string strServer
                                    , string strDBName
                                    , string strUID
                                    , string strPWD)
        {
            m_log.DebugFormat("{0}: CreateCALLEDOR50Constraints() >>>", MethodBase.GetCurrentMethod().Name);
            SAAS_ERROR_CODE hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
            try
            {
                string strCurrentDir = Directory.GetCurrentDirectory();
                string strInstallPath = m_strInstallPath;
                string strCmd = string.Format(@"-ServerName=""{0}"" -DBName=""{1}"" -u=""{2}"" -p=""{3}"" -f=""{4}"" -d=""{5}""",
                        EscapeArgument(strServer),
                        EscapeArgument(strDBName),
                        EscapeArgument(strUID),
                        EscapeArgument(strPWD),
                        Path.Combine(strCurrentDir, "stmt_AddDefaultConstraint_50.sql"),
                        Path.Combine(strCurrentDir, "SQLExecutor.NET.log"));
                if (ExecuteCommand(
                    "SQLExecutor.NET.exe",
                    strCmd,
                    strInstallPath) != 0)
                {
                    hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
                }
                else
                {
                    hrRet = SAAS_ERROR_CODE.SUCCESS;
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("{0}: Exception={1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }
            m_log.DebugFormat("{0}: CreateCALLEDOR50Constraints() <<<", MethodBase.GetCurrentMethod().Name);
            return hrRet;
        }

        /// <summary>
        /// Escapes a value for use inside a double-quoted command line argument
        /// </summary>
        private static string EscapeArgument(string strValue)
        {
            // Null or empty input gives an empty string, so the argument becomes an empty pair of
            // quotes.
            if (string.IsNullOrEmpty(strValue))
            {
                return string.Empty;
            }
            // Follows the Windows command-line parsing rules: each quote gets a backslash, and the
            // backslashes in front of it are doubled. For example, a\"b becomes a\\\"b, which
            // parses back to a\"b.
            string strEscaped = Regex.Replace(strValue, @"(\\*)""", @"$1$1\""");
            // Backslashes at the end are doubled so they stay literal before the closing quote the
            // caller adds; for example, C:\dir\ becomes C:\dir\\.
            return Regex.Replace(strEscaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Starts the program found in strWorkingDir with both output streams redirected, waits for
        /// it to exit and returns its exit code. A failed launch throws, and each caller catches
        /// that as UNKNOWN_ERROR.
        /// </summary>
        private static int ExecuteCommand(string strFileName, string strArguments, string strWorkingDir)
        {
            m_log.DebugFormat("ExecuteCommand: ExecuteCommand() >>>");

            int iRet = 0;
            ProcessStartInfo proccessStartInfo = new ProcessStartInfo(
                            Path.Combine(strWorkingDir, strFileName), strArguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = strWorkingDir,
            };

            Process process = System.Diagnostics.Process.Start(proccessStartInfo);
            // Standard error is drained asynchronously while standard output is read to the end.
            // Reading both synchronously one after the other could block forever once the child
            // fills the other pipe's buffer.
            Task<string> taskStdErr = process.StandardError.ReadToEndAsync();
            string strStdOut = process.StandardOutput.ReadToEnd();
            // ExitCode is only available after the process exits; taskStdErr.Result then collects
            // the error text already read.
            process.WaitForExit();
            string strStdErr = taskStdErr.Result;
            iRet = process.ExitCode;

            m_log.DebugFormat("ExecuteCommand: Command error code: {0}", iRet);
            // Output is always logged at debug level; error text is logged at error level only
            // when it is non-empty.
            m_log.DebugFormat("ExecuteCommand: Command output: \n{0}", strStdOut);
            if (!String.IsNullOrEmpty(strStdErr))
            {
                m_log.ErrorFormat("ExecuteCommand: Command error: \n{0}", strStdErr);
            }
            m_log.DebugFormat("ExecuteCommand: ExecuteCommand() <<<");

            return iRet;
        }

        /// <summary>
        /// Exit codes: -1 when the argument is missing, the file does not exist or its JSON fails
        /// CheckParameters; -99 when the install path is not found or an exception reaches this
        /// level; -3 for data source or constraint failures; otherwise the failing step's own code.
        /// </summary>
        static int Main(string[] args)
        {
            m_log.InfoFormat("=============================================== Log Start ===========================================================");

            SAAS_ERROR_CODE hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;

            try
            {
                // parse input parameters

                if (args.Length < 1 || !File.Exists(args[0]) || !CheckParameters(File.ReadAllText(args[0], System.Text.Encoding.UTF8)))
                {
                    hrRet = SAAS_ERROR_CODE.INVLAID_PARAMTER;
                    return (int)hrRet;
                }

                if(!GetCALLEDORInstallPath())
                {
                    hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
                    return (int)hrRet;
                }

                // The data source first points at master because the target database does not
                // exist until CreateTMCMDBSchema makes it.
                if(!CreateEPASTempDSN(m_InputParam.dbserver, "master"))
                {
                    m_log.ErrorFormat("Fail to create temporary DSN '{0}' with database 'master' in server '{1}'"
                        , TEMP_ODBC_DSN_NAME
                        , m_InputParam.dbserver);
                    hrRet = SAAS_ERROR_CODE.DB_ERROR;
                    return (int)hrRet;
                }
                hrRet = CreateTMCMDBSchema(Path.Combine(m_strInstallPath, "Schema.xml")
                                        , m_InputParam.dbname
                                        , TEMP_ODBC_DSN_NAME
                                        , m_InputParam.dbaccount
                                        , m_InputParam.dbpassword);
                if (hrRet != SAAS_ERROR_CODE.SUCCESS)
                {
                    RemoveEPASTempDSN();
                    return (int)hrRet;
                }

                // Rewrites the same data source so it names the newly created database; a failure
                // here removes the data source before returning.
                if (!CreateEPASTempDSN(m_InputParam.dbserver, m_InputParam.dbname))
                {
                    m_log.ErrorFormat("Fail to update temporary DSN '{0}' with database '{1}' in server '{2}'"
                        , TEMP_ODBC_DSN_NAME
                        , m_InputParam.dbname
                        , m_InputParam.dbserver);
                    RemoveEPASTempDSN();
                    hrRet = SAAS_ERROR_CODE.DB_ERROR;
                    return (int)hrRet;
                }

                // Constraints are applied before the stored-procedure list; each failing step from
                // here on removes the data source before returning.
                hrRet = CreateCALLEDOR50Constraints(m_InputParam.dbserver
                                            , m_InputParam.dbname
                                            , m_InputParam.dbaccount
                                            , m_InputParam.dbpassword);
                if (hrRet != SAAS_ERROR_CODE.SUCCESS)
                {
                    m_log.ErrorFormat("Fail to create CALLEDOR's DB constraints.");
                    RemoveEPASTempDSN();
                    // Any failure of the constraint step is reported as DB_ERROR, replacing the
                    // UNKNOWN_ERROR the step itself returns.
                    hrRet = SAAS_ERROR_CODE.DB_ERROR;
                    return (int)hrRet;
                }

                hrRet = CreateTMCMSPList(m_InputParam.dbserver
                                            , m_InputParam.dbname
                                            , m_InputParam.dbaccount
                                            , m_InputParam.dbpassword);
                // The stored-procedure step's own code is returned unchanged after the data source
                // is removed.
                if (hrRet != SAAS_ERROR_CODE.SUCCESS)
                {
                    RemoveEPASTempDSN();
                    return (int)hrRet;
                }


                hrRet = SAAS_ERROR_CODE.SUCCESS;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception={0}", e.ToString());
                hrRet = SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }

            return (int)hrRet;
        }
    }
}
