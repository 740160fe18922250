/*
 * Copies one account's widget settings to other accounts, driven by the sections of an INI file:
 * to every member of named roles, to listed users, and to newly created accounts. Main stops the
 * w3svc web service, checks the version in the registry and reads the SQL Server connection data.
 * It then copies the live SQLite widget database into a debug folder, and all SQLite edits happen
 * on that working copy. Sections are validated against two static lookup tables (SQL user name to
 * GUID, SQLite email to id), new accounts are created, then each section's source rows are copied
 * into its targets. CommitChange swaps the edited copy into the live path, tree-node scopes are
 * written to SQL Server in one transaction, and IIS is restarted; most failures call Rollback,
 * which ends the process with exit code -1.
 */
using System;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Threading;
using System.Xml.XPath;
using System.Data;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using AlmeZo.TMCM.Utilities.WebUtilities;
using AlmeZo.TMCM.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using System.Data.SQLite;
using System.Web.Security;
using System.Data.SqlClient;
using log4net.Config;

namespace WidgetSettingReplicator
{
    /**
        * @class Program
        * @brief Replicates the widget settings of a source account to target accounts, roles and new accounts
        */
    internal class Program
    {

        public static string m_strLogMessage = string.Empty;

        // For replicating widget settings
        public static string m_strSQLServer = @"(local)\SQLEXPRESS";
        /// <summary>
        /// Filled from the ID attribute of the first Source element in DataSource.xml by
        /// GetDataSourceInfo; PrepareConnection copies it and m_strPassword into every connection
        /// string it builds.
        /// </summary>
        public static string m_strUserID;
        public static string m_strPassword;
        /// <summary>
        /// Empty until GetDataSourceInfo reads HomeDirectory from the registry. Every live SQLite
        /// path is built as this value plus m_strSQLiteFilePath plus a file name, so
        /// BackUpAndValidateSQLite and CommitChange depend on GetDataSourceInfo having run first.
        /// </summary>
        public static string m_strHomeDirectory = "";
        /// <summary>
        /// Initial value only; GetDataSourceInfo overwrites it from the DBName registry value
        /// unless an earlier read in that method throws first.
        /// </summary>
        public static string m_strDBName = "db_ControlManager";
        /// <summary>
        /// Set from the SQLWinAccount registry value: exactly "1" gives true and anything else
        /// gives false. PrepareConnection switches on it to add integrated security.
        /// </summary>
        public static bool m_bWindowsAuthentication = false;

        /// <summary>
        /// One Group per INI section, in section order. InitSettings appends a section only after
        /// GroupValidation and SourceUserValidation accept it. Main and NewUsersValidation iterate
        /// the list, and it stays null until InitSettings finds the configuration file.
        /// </summary>
        public static List<Group> m_lstGroups = null;
        /// <summary>
        /// Keys are trimmed user names from v_UsersInRoles with the two built-in roles excluded;
        /// values are their UserGuid. Lookups are case-sensitive, as with any default string
        /// Dictionary. InitSettings fills it once, and Main fills it again after NewUsersCreation
        /// so that newly created accounts appear.
        /// </summary>
        public static Dictionary<string, string> m_dictTMCM_Account = new Dictionary<string, string>();       // AD/SQL
        /// <summary>
        /// Keys are trimmed email values from the users table of the working copy; values are the
        /// row id. The code looks AD accounts up here by their UserGuid and plain accounts by their
        /// user name, so both forms occur as keys.
        /// </summary>
        public static Dictionary<string, string> m_dictSQLite_Account = new Dictionary<string, string>();     // AD/SQL
        public static Dictionary<string, string> m_dictWidgetIDWithScope = null;                              // WidgetID:SelectedProductScope (by "WidgetID:Scope;") get from _SuperUsers GUID
        /// <summary>
        /// Read by UpdateTbSelectedTreeNodes, which writes one entry per key with the value's
        /// m_strTargetAccountGUID and m_strSelectedProductScope. While it is null, that method
        /// writes nothing.
        /// </summary>
        public static Dictionary<string, TargetAccount> m_dictTargetAccount = null;                           // UserGuid:TargetAccount.(Scope+GUID)

        /// <summary>
        /// Rebuilt from tb_Account on every TargetRoleValidation call, so it only reflects the most
        /// recent role check.
        /// </summary>
        public static List<string> lst_RoleNames = new List<string>();                                        //record the user roles

        /// <summary>
        /// Replaced with a new empty list at the start of each ReplicateToRoles or ReplicateToUsers
        /// call and then handed to Replication. Entries are user names for plain accounts and
        /// UserGuid values for AD accounts, the same forms used as emails in SQLite.
        /// </summary>
        public static List<string> listTargetUser = new List<string>();                                       // the target user


        /// <summary>
        /// Assigned in Main right after XmlConfigurator.Configure. Every method writes through it,
        /// so none of them may run before Main sets it.
        /// </summary>
        public static log4net.ILog logger;           //record the log info
        public const int nReturnErrorMinus500 = -500;


        // settings from configuration
        public const string m_strSectionPrefix = "Group";
        /// <summary>
        /// Entry names InitSettings reads from every INI section. Each value is trimmed before any
        /// validation sees it.
        /// </summary>
        public const string m_strSourceUserNameKey = "SourceUserName";
        public const string m_strTargetUsersKey = "TargetUsers";
        public const string m_strNewAccountUsersKey = "NewUserNames";
        public const string m_strNewUserPasswordKey = "NewUserPassword";
        public const string m_strTargetRoleNamesKey = "TargetRoleNames";
        /// <summary>
        /// Relative to m_strHomeDirectory. It starts with a backslash, so a home directory stored
        /// without a trailing separator still joins into a valid path.
        /// </summary>
        public const string m_strSQLiteFilePath = "\\WebUI\\WebApp\\widget\\repository\\db\\sqlite\\";
        public const string m_strSQLiteFileName = "tmwf.db";
        /// <summary>
        /// Name of the working copy in the debug folder. BackUpAndValidateSQLite copies the live
        /// database here, GetSqliteUserAccountDict and Replication read and edit this file, and
        /// CommitChange moves it into the live path, leaving the original under this same name.
        /// </summary>
        public const string m_strSQLiteBackUpFileName = "tmwf-bak.db";
        /// <summary>
        /// A bare file name, so File.Exists and the INI reader resolve it against the process's
        /// current directory rather than the executable's folder.
        /// </summary>
        public const string m_strConfigurationFileName = "WidgetAccountReplicationSettings.ini";
        /// <summary>
        /// Wait limit for both stopping and starting w3svc. WaitForStatus throws once the limit
        /// passes; StopIISservice turns that into an abort, while StartIISservice only reports it.
        /// </summary>
        public static int iIISTimeOutMillisecond = 10000; // 10 seconds
                                                          // registry key name
        public const string strTMCMVersionKey = "Version";
        public const string strTMCMSPVersionKey = "ServicePackVersion";
        /// <summary>
        /// Machine-scope environment variable that getOSArchitecture reads to choose between the
        /// two registry roots below.
        /// </summary>
        public const string ENV_ProcessorArcitecture = "PROCESSOR_ARCHITECTURE";
        public const string X86_StringPattern = "x86";
        
        /// <summary>
        /// getOSArchitecture selects the first key on a 32-bit OS and the Wow6432Node key on a
        /// 64-bit OS, where Windows redirects 32-bit software's HKLM\SOFTWARE keys.
        /// </summary>
        public static string strTMCMRootKeyx86 = @"SOFTWARE\AlmeZo\TVCS";
        public static string strTMCMRootKeyx64 = @"SOFTWARE\Wow6432Node\AlmeZo\TVCS";

        /// <summary>
        /// A relative path, so the working copy lands under the directory the tool is started from.
        /// The folder must already exist, because File.Copy does not create directories; without it
        /// the copy throws and the run aborts.
        /// </summary>
        public const string m_strDebugFolderPath = @"./WidgetAccountReplicator_Debug/";
        public const string m_strDebugLogFileName = @"Debug.log";

        /// <summary>
        /// Maps each section's source user name to the accounts NewUsersValidation built for it.
        /// Sections that share a source name share one list, and NewUsersCreation creates the
        /// accounts key by key.
        /// </summary>
        public static Dictionary<string, List<TMCM_MembershipUser>> m_dict_NewUsers = null;     

        /// <summary>
        /// Shared abort path for most failures. The live SQLite file is only replaced in
        /// CommitChange, so deleting the working copy discards the SQLite edits made so far. IIS is
        /// then restarted and Environment.Exit(-1) ends the process, so Rollback never returns and
        /// no statement after a Rollback call runs.
        /// </summary>
        public static void Rollback()
        {
            Program.logger.DebugFormat("{0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            if (File.Exists(m_strDebugFolderPath + m_strSQLiteBackUpFileName))
            {
                try
                {
                    File.Delete(m_strDebugFolderPath + m_strSQLiteBackUpFileName);
                }
                catch (Exception ex)
                {
                    // A failed delete is only reported; the method still restarts IIS and exits
                    // with -1.
                    Console.WriteLine("Unable to back up the SQLite database. The backup file is currently locked or user privileges are insufficient. " +
                        "Verify write access to the backup file in the /Debug folder and try again. " +
                        "Process aborted.");
                    logger.Debug(string.Format("ERROR:Delete back up database file failed, {0}", ex.Message));
                }
            }
            // Main stopped w3svc first, so the web service is brought back before the process
            // ends. A start failure is only logged inside StartIISservice, so the exit still
            // happens.
            StartIISservice();
            Program.logger.DebugFormat("{0}: Leave <<<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
            Environment.Exit(-1);
        }
        
        /// <summary>
        /// Reads PROCESSOR_ARCHITECTURE at machine scope and compares its first three characters
        /// with "x86", ignoring case. Trace: "AMD64" differs and returns x64; "x86" or "X86"
        /// matches and returns x86; a missing or empty variable also returns x86. Any value that
        /// does not start with x86 counts as x64.
        /// </summary>
        private static ProcessorArchitecture getOSArchitecture()
        {
            string envVariable = Environment.GetEnvironmentVariable(ENV_ProcessorArcitecture, EnvironmentVariableTarget.Machine);
            if (!string.IsNullOrEmpty(envVariable)
                && 0 != string.Compare(envVariable, 0, X86_StringPattern, 0, 3, true)
                )
            {
                return ProcessorArchitecture.x64;
            }

            return ProcessorArchitecture.x86;
        }

        /// <summary>
        /// Opens the HKLM key chosen by OS bitness and returns the named value as text. A missing
        /// key makes OpenSubKey return null, and a missing value makes GetValue return null; either
        /// way the chained call throws NullReferenceException. It therefore never returns null, and
        /// its callers catch the exception to abort or to log.
        /// </summary>
        public static string GetTmcmRegValue(string strKeyName)
        {
            RegistryKey localKey = Registry.LocalMachine;

            // 64-bit OS, 32-bit application
            string strRootKey = getOSArchitecture() == ProcessorArchitecture.x86 ? strTMCMRootKeyx86 : strTMCMRootKeyx64;

            RegistryKey key = localKey.OpenSubKey(strRootKey);
            return key.GetValue(strKeyName).ToString();            
        }        

        /**
         * @brief get Control Manager version
       * @fn Program::CheckTMCMVersion()
         * @return void
         * @exception 
         */
        private static void CheckTMCMVersion()
        {
            try
            {
                string strTMCMMainVersion = null;
                string strTMCMSPVersion = null;
                strTMCMMainVersion = GetTmcmRegValue(strTMCMVersionKey);
                strTMCMSPVersion = GetTmcmRegValue(strTMCMSPVersionKey);
                if (strTMCMMainVersion == null || strTMCMSPVersion == null)
                {
                    // version registry values not exist
                    Console.WriteLine("Unable to extract the registry information. An internal error has occurred. Contact AlmeZo Support. Process aborted.");
                    logger.Debug(string.Format("ERROR:Failed to extract registry information. abort action. strTMCMMainVersion or strTMCMSPVersion is null"));
                    Rollback();
                }

                // for 6.0, check sp version
                if ("6.0" == strTMCMMainVersion)
                {
                    // The outer test is a plain string comparison, so only the exact text "6.0"
                    // takes this branch. "6" or "6.00" fall through to the numeric branch and,
                    // being below 7.0, abort there.
                    if (strTMCMMainVersion == "6.0" && strTMCMSPVersion != "3")
                    {
                        Console.WriteLine("Unable to continue. An incompatible version of Control Manager has been detected. Ensure that you have Control Manager 6.0 SP3 installed and try again. Process aborted.");
                        logger.Debug(string.Format("ERROR:AlmeZo Control Manager version is not compatible. Abort action. CurrentVersion:{0}, ServicePack:{1}",
                                strTMCMMainVersion, strTMCMSPVersion));
                        Rollback();
                    }                
                }
                // >= 7.0
                else
                {
                    if (Convert.ToDouble(strTMCMMainVersion) < 7.0)
                    {
                        Console.WriteLine("Unable to continue. An incompatible version of Control Manager has been detected. Ensure that you have Control Manager 6.0 SP3 installed and try again. Process aborted.");
                        logger.Debug(string.Format("ERROR:AlmeZo Control Manager version is not compatible. Abort action. CurrentVersion:{0}, ServicePack:{1}",
                                strTMCMMainVersion, strTMCMSPVersion));
                        Rollback();
                    }                    
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to extract the registry information. An internal error has occurred. Contact AlmeZo Support. Process aborted.");
                logger.Debug(string.Format("ERROR:Failed to extract registry information. abort action. {0}", ex.ToString()));
                Rollback();
            }         
        }

        /**
         * @brief Stop IIS service
       * @fn Program::StopIISservice()
         * @return void
         * @exception Exception
         */
        private static void StopIISservice()
        {
            logger.Debug(string.Format(">>>>>>>>>>>>> Enter {0}", MethodBase.GetCurrentMethod()));

            Console.WriteLine("Stop IIS service...");
            logger.Debug("Stop IIS service...");
            // w3svc is the IIS web publishing service. Main calls this first because the
            // ReplicateTo* methods must run while IIS is not holding the SQLite database.
            ServiceController objService = new ServiceController("w3svc");

            try
            {
                // Only a Running service is stopped. Any other state, including paused or pending
                // states, is reported as already stopped and the run goes on without waiting.
                if (objService.Status == ServiceControllerStatus.Running)
                {
                    TimeSpan intTimeOutMillSec = TimeSpan.FromMilliseconds(iIISTimeOutMillisecond);
                    objService.MachineName = ".";
                    objService.Stop();
                    // Waits at most iIISTimeOutMillisecond, which is 10000 ms. On timeout
                    // WaitForStatus throws; the catch prints a message and Rollback ends the
                    // process.
                    objService.WaitForStatus(ServiceControllerStatus.Stopped, intTimeOutMillSec);

                    Console.WriteLine("Stop IIS service successfully.");
                    logger.Debug("Stop IIS service successfully.");
                }
                else
                {
                    Console.WriteLine("Stop IIS service successfully.");
                    logger.Debug("IIS service has stopped already.");
                }
                
            }catch(Exception ex)
            {
                Console.WriteLine("Unable to stop the IIS service. Another process is preventing the tool from stopping the IIS service. " +
                    "Verify that no other processes are using the IIS service and try again. " +
                    "Process aborted.");
                logger.Debug(string.Format("{0}:Error during stop IIS server,{1}", MethodBase.GetCurrentMethod(), ex.ToString()));
                Program.Rollback();
            }
            logger.Debug(string.Format("<<<<<<<<<<<<<<< Leave {0}", MethodBase.GetCurrentMethod()));
        }
        /**
         * @brief Start IIS service
       * @fn Program::StartIISservice()
         * @return void
         * @exception Exception
         */
        private static void StartIISservice()
        {
            logger.Debug(string.Format(">>>>>>>>>>>>> Enter {0}", MethodBase.GetCurrentMethod()));

            Console.WriteLine("Start IIS service...");
            ServiceController objService = new ServiceController("w3svc");
            try
            {
                TimeSpan intTimeOutMillSec = TimeSpan.FromMilliseconds(iIISTimeOutMillisecond);
                objService.MachineName = ".";
                // Start is called without checking the current status. ServiceController.Start on
                // a service that is already running throws InvalidOperationException, which the
                // catch below only logs, so callers never see a failure from this method.
                objService.Start();
                objService.WaitForStatus(ServiceControllerStatus.Running, intTimeOutMillSec);
                Console.WriteLine("Start IIS service successfully.");
                logger.Debug("Start IIS service successfully.");
            }catch(Exception ex)
            {
                Console.WriteLine("Unable to start the IIS service. Another process is preventing the tool from starting the IIS service. " +
                    "Verify that no other processes are blocking the IIS service and try again.");
                logger.Debug(string.Format("{0}:Error during start IIS server,{1}", MethodBase.GetCurrentMethod(), ex.ToString()));
            }
            logger.Debug(string.Format("<<<<<<<<<<<<<<< Leave {0}", MethodBase.GetCurrentMethod()));
        }

        /**
         * @brief Get the user account dict from TMCM database
       * @fn Program::GetUserAccountDict()
         * @return void
         * @exception Exception
         */
        public static void GetUserAccountDict()
        {   
            logger.Debug(string.Format(">>>>>>>>>>>>> Enter {0}", MethodBase.GetCurrentMethod()));
            // A new dictionary replaces the old one, so the second call in Main, made after
            // NewUsersCreation, reflects the accounts present in SQL Server at that moment.
            m_dictTMCM_Account = new Dictionary<string, string>();
            try
            {
                SqlConnectionStringBuilder connBuilder = null;

                PrepareConnection(ref connBuilder);

                using (SqlConnection conn = new SqlConnection(connBuilder.ConnectionString))
                {
                    DataTable dtTargetGUID = new DataTable();

                    conn.Open();

                    // v_UsersInRoles returns one row per user and role, so a user in several roles
                    // appears several times and ContainsKey keeps the first GUID seen. A user
                    // whose only roles are _SuperUsers or _DefaultUsers gets no key at all and
                    // later fails every existence check, as a source and as a target.
                    using (SqlCommand cmd = new SqlCommand("SELECT UserName, UserGuid FROM v_UsersInRoles WHERE RoleName <> '_SuperUsers' AND RoleName <> '_DefaultUsers'", conn))
                    {
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        adapter.Fill(dtTargetGUID);
                    }

                    foreach (DataRow row in dtTargetGUID.Rows)
                    {
                        if (!m_dictTMCM_Account.ContainsKey(row["UserName"].ToString().Trim()))
                        {
                            m_dictTMCM_Account.Add(row["UserName"].ToString().Trim(), row["UserGuid"].ToString().Trim());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to query the SQL database. An internal error has occurred. Ensure that the SQL database is working normally and try again. Process aborted.");
                logger.Debug(string.Format("ERROR:When query user infomation from SQL Database:{0}", ex.ToString()));
                // Any SQL failure, including a connection or login error caused by
                // PrepareConnection's settings, ends the run here through Rollback.
                Program.Rollback();
            }
            logger.Debug(string.Format("<<<<<<<<<<<<<<< Leave {0}", MethodBase.GetCurrentMethod()));
        }

        /**
         * @brief Get sqlite users email , id
       * @fn Program::GetSqliteUserAccountDict()
         * @return void
         * @exception Exception
         */
        private static void GetSqliteUserAccountDict()
        {
            logger.Debug(string.Format(">>>>>>>>>>>>>>> Enter {0}", MethodBase.GetCurrentMethod()));
            // Reads the working copy in the debug folder, not the live file, so it must follow
            // BackUpAndValidateSQLite. InitSettings calls it once, and it is not refreshed after
            // Replication inserts rows. Trimmed emails map to ids, and the first row wins for a
            // repeated email.
            m_dictSQLite_Account = new Dictionary<string, string>();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + m_strDebugFolderPath + m_strSQLiteBackUpFileName))
            {
                conn.Open();

                using (SQLiteCommand command = new SQLiteCommand("SELECT email, id FROM users", conn))
                {
                    SQLiteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        if (!m_dictSQLite_Account.ContainsKey(reader["email"].ToString().Trim()))
                        {
                            m_dictSQLite_Account.Add(reader["email"].ToString().Trim(), reader["id"].ToString().Trim());
                        }                        
                    }
                    command.Dispose();
                }
                conn.Close();
                conn.Dispose();
            }
            logger.Debug(string.Format("<<<<<<<<<<<<<<< Leave {0}", MethodBase.GetCurrentMethod()));
        }

        /**
         * @brief get the realname of users
       * @fn Program::GetRealNTAccountName()
         * @return string
         * @exception Exception
         */
        private static string GetRealNTAccountName(string domain, string username)
        {            
            // Turns a domain and account name pair into the key form used by m_dictTMCM_Account.
            // GetADObjectInfo receives domain and username by ref and may overwrite both; the
            // result joins whatever values it leaves. For example, inputs "corp" and "jdoe" that
            // come back unchanged give "corp\jdoe".
            string ADBaseDN = AccountCreator.GetADBaseDN(domain, username);
            string ADObjectGuid = null;
            AccountCreator.GetADObjectInfo(ref ADObjectGuid, ref domain, ref username);
                   
            return domain + "\\" + username;
        }
        /**
         * @brief SourceUserName validation
       * @fn Program::SourceUserValidation()
         * @return void         
         */
        private static void SourceUserValidation(string strSource)
        {
            logger.Debug(string.Format(">>>>>>>>>>>>>>> Enter {0}", MethodBase.GetCurrentMethod()));
            // Failures set bIsExisted instead of aborting at once, so a bad source can print more
            // than one message before the single Rollback at the end. An AD name is split on its
            // backslash: "corp\jdoe" gives domain "corp" and name "jdoe". Text with nothing after
            // the backslash leaves one element after RemoveEmptyEntries, so index 1 throws
            // IndexOutOfRangeException, which InitSettings catches and turns into Rollback.
            bool bIsExisted = true;
            if (strSource.Contains(@"\"))
            {
                string strDomain = strSource.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                string strUserName = strSource.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim(); //user_test 

                string strNewUserName = GetRealNTAccountName(strDomain, strUserName);               

                if (!m_dictTMCM_Account.ContainsKey(strNewUserName))
                {
                    string strInformationToCustomer = "Source account does not exist. Check that the source account exists in Control Manager and try again. Process aborted.";
                    Console.WriteLine(strInformationToCustomer);
                    strInformationToCustomer = string.Format("ERROR: Source account:{0} does not exist in TMCM. abort action.", strSource);
                    logger.Debug(strInformationToCustomer);
                    bIsExisted = false;
                }
            }
            else
            {
                // A plain name is looked up exactly as written. Built-in roles are excluded from
                // m_dictTMCM_Account, so a source that belongs only to _SuperUsers or
                // _DefaultUsers fails here as well.
                if (!m_dictTMCM_Account.ContainsKey(strSource))
                {
                    string strInformationToCustomer = "Source account does not exist or is the \"root\" account. Check that the source account exists in Control Manager and is not the \"root\" account and try again. Process aborted.";
                    Console.WriteLine(strInformationToCustomer);
                    strInformationToCustomer = string.Format("ERROR: Source account:{0} validation failed, abort action. (Please make sure {0} is existed and it's not a super user.)", strSource);
                    logger.Debug(strInformationToCustomer);
                    bIsExisted = false;
                }
            }

            // check the user in sqlite first
            if (strSource.Contains(@"\"))
            {
                string strDomain = strSource.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                string strUserName = strSource.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();  //user_test 

                string strNewUserName = GetRealNTAccountName(strDomain, strUserName);
                // For an AD source, the SQLite users table holds the account's UserGuid as its
                // email, so the GUID taken from m_dictTMCM_Account is looked up rather than the
                // name.
                if (!m_dictSQLite_Account.ContainsKey(m_dictTMCM_Account[strNewUserName]))
                {
                    string strInformationToCustomer = "Source account does not exist in SQLite database. Log onto the Control Manager console, check the account settings, and try again. Process aborted.";
                    Console.WriteLine(strInformationToCustomer);
                    strInformationToCustomer = string.Format("ERROR: Source account:{0} does not exist in WidgetFramework SQLite database, please login with source account first. abort current action.", strSource);
                    logger.Debug(strInformationToCustomer);
                    bIsExisted = false;
                }
            }
            else
            {

                // A plain source appears in SQLite under its user name, and the match is
                // case-sensitive.
                if (!m_dictSQLite_Account.ContainsKey(strSource))
                {
                    string strInformationToCustomer = "Source account does not exist in SQLite database. Log onto the Control Manager console, check the account settings, and try again. Process aborted.";
                    Console.WriteLine(strInformationToCustomer);
                    strInformationToCustomer = string.Format("ERROR: Source account:{0} does not exist in WidgetFramework SQLite database, please login with source account first. abort current action.", strSource);
                    logger.Debug(strInformationToCustomer);
                    bIsExisted = false;
                }
            }

            if (!bIsExisted)
            {
                Rollback();
            }
            logger.Debug(string.Format("<<<<<<<<<<<<<<< Leave {0}", MethodBase.GetCurrentMethod()));
        }
        /**
         * @brief Target role name validation
       * @fn Program::TargetRoleValidation()

* @param[in] strUserRole : the target role name
         * @return void         
         */
        private static void TargetRoleValidation(string strUserRole)
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            // Loads every tb_Account ID whose Type is 2 into lst_RoleNames, then tests the role by
            // exact, case-sensitive Contains. A missing role is only reported: the caller still
            // queries v_UsersInRoles for it and gets no rows. A database error goes to
            // AccountCreator.CreateAccountRollback rather than Rollback.
            lst_RoleNames = new List<string>();
            bool bIsExisted = false;
            try
            {
                SqlConnectionStringBuilder connBuilder = null;

                PrepareConnection(ref connBuilder);

                using (SqlConnection conn = new SqlConnection(connBuilder.ConnectionString))
                {
                    DataTable dtRoleNames = new DataTable();

                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT ID FROM tb_Account WHERE Type = 2", conn))
                    {
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        adapter.Fill(dtRoleNames);
                    }

                    foreach (DataRow row in dtRoleNames.Rows)
                    {
                        if (!lst_RoleNames.Contains(row["ID"].ToString()))
                        {
                            lst_RoleNames.Add(row["ID"].ToString());
                        }
                    }
                }
                if (lst_RoleNames.Contains(strUserRole))
                {
                    bIsExisted = true;
                }

                if (!bIsExisted)
                {
                    string strInformationToCustomer = string.Format("The target role {0} does not exist...", strUserRole);
                    Console.WriteLine(strInformationToCustomer);
                    logger.Debug(strInformationToCustomer);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to extract role information from the SQL database. An internal error has occurred. Verify that the SQL database is working normally and that Control Manager can connect to the database, and try again. Process aborted.");
                logger.Debug(string.Format("ERROR:Extract role information from TMCM database. {0}", ex.Message));
                AccountCreator.CreateAccountRollback();
            }
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }

        /**
         * @brief Validation function for input account
       * @fn Program::InputAccountValidation()

* @param[in] strUserAccount : the account needed to be validated
         * @return bool 

         */
        private static bool InputAccountValidation(string strUserAccount)
        {
            // Rules in order: more than 32 characters fails; any name with a backslash passes as
            // an AD name with no further check; any other name passes only if every character is
            // an ASCII letter, digit, underscore, hyphen, period or dollar sign. Trace:
            // "ops.admin" passes, "ops admin" fails on the space, "corp\any name" passes, and a
            // 33-character name fails before the regex result is read. A null argument throws from
            // Match, outside the try.
            Regex objRegex = new Regex(@"^[a-zA-Z0-9_\-\.\$]+$", RegexOptions.IgnoreCase);            
            Match objMatch = objRegex.Match(strUserAccount);            
            bool bValidate = false;

            if (strUserAccount.Length > 32)
            {
                return bValidate;
            }

            if (strUserAccount.Contains(@"\"))
            {
                // AD Account
                bValidate = true;
                return bValidate;
            }
            else
            {
                // TMCM account
                try
                {
                    if (objMatch.Success)
                    {
                        // doesn't contain special chars
                        bValidate = true;
                        return bValidate;
                    }
                    bValidate = false;
                    return bValidate;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An internal error has occurred. Contact AlmeZo Support. Process aborted.");
                    logger.DebugFormat("ERROR:Unknown error, {0}", ex.ToString());
                    Rollback();
                    return bValidate;
                }               
            }           
        }

        /**
         * @brief Validation function for input password
       * @fn Program::InputPasswordValidation()

* @param[in] strUserPassword : the password needed to be validated
         * @return bool 

         */
        private static bool InputPasswordValidation(string strUserPassword)
        {
            bool bValidate = false;
            // Rejects a password that contains >, < or a double quote, contains a space, or is
            // longer than 32 characters. Trace: "Pa ss1" fails on the space, "Pass<1" fails on the
            // angle bracket, and an empty string passes. A null password throws inside the try and
            // ends in Rollback.
            try
            {
                if (strUserPassword.IndexOf(">") >= 0 || strUserPassword.IndexOf("<") >= 0 || strUserPassword.IndexOf("\"") >= 0
                    || strUserPassword.IndexOf(" ") >= 0 || strUserPassword.Length > 32)
                {
                    bValidate = false;
                }
                else
                {
                    bValidate = true;
                }
                return bValidate;
            }catch(Exception ex)
            {
                Console.WriteLine("An internal error has occurred. Contact AlmeZo Support. Process aborted.");
                logger.DebugFormat("ERROR:Unknown error, {0}", ex.ToString());
                Rollback();
                return bValidate;
            }
        }

        /**
         * @brief Validation function for new users
       * @fn Program::NewUsersValidation()

         * @return void         
         */
        private static void NewUsersValidation()
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            // Works in two passes over m_lstGroups. The first pass rejects a new user name that
            // appears twice anywhere in the file, comparing upper-cased names, so "jdoe" in one
            // section and "JDOE" in another abort. That pass sits outside the try, so its
            // exception travels to InitSettings' catch and Rollback. The second pass builds one
            // TMCM_MembershipUser per name and files the users under the section's source name.
            m_dict_NewUsers = new Dictionary<string, List<TMCM_MembershipUser>>();
            List<TMCM_MembershipUser> lstUsers = null;
            List<string> checkUniqueInSameSection = new List<string>();
            
            // check if the same new user name is in different section.
            for(int iIndex = 0; iIndex < m_lstGroups.Count; iIndex++)
            {
                // RemoveEmptyEntries drops entries between adjacent commas, so "a,,b" yields two
                // names. Entries that hold only spaces survive the split and become empty after
                // Trim.
                string[] newUsers = m_lstGroups[iIndex].m_strNewUserNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                for (int newUserIndex = 0; newUserIndex < newUsers.Length; newUserIndex++)
                {
                    newUsers[newUserIndex] = newUsers[newUserIndex].Trim();
                }

                foreach (string newUserName in newUsers)
                {
                    if (!checkUniqueInSameSection.Contains(newUserName.ToUpper()))
                    {
                        checkUniqueInSameSection.Add(newUserName.ToUpper());
                    }
                    else
                    {
                        string strInformationToCustomer = string.Format("The new user {0} has a duplicate entry in the NewUserNames field. Process aborted.", newUserName);
                        Console.WriteLine(strInformationToCustomer);
                        strInformationToCustomer = string.Format("ERROR:New user {0} has been added to target new user list (Duplicate new user in section {1})", newUserName, m_lstGroups[iIndex].m_strGroupName);
                        logger.Debug(strInformationToCustomer);
                        throw new Exception();
                    }
                }
            }

            // Counts sections that finished the second pass, so inside the catch it indexes the
            // section being processed when the exception was thrown; only the log text uses it.
            int count = 0;//user in section count
            try
            {
                for (int i = 0; i < m_lstGroups.Count; i++)
                {
                    lstUsers = new List<TMCM_MembershipUser>();
                    string[] newUsers = m_lstGroups[i].m_strNewUserNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in newUsers)
                    {
                        string suser = s.Trim();
                        // Names that were only whitespace are empty after Trim and are skipped
                        // here.
                        if (suser != null && suser != "")
                        {
                            // An existing account aborts the whole run. A plain name is checked as
                            // written here; an AD name is checked again after resolution further
                            // down.
                            if (!m_dictTMCM_Account.ContainsKey(suser))
                            {

                                TMCM_MembershipUser user = new TMCM_MembershipUser();
                                if (InputAccountValidation(suser))
                                {
                                    user.SetUserName(suser);
                                }
                                else
                                {
                                    string strInformationToCustomer = string.Format("The new user {0} name is invalid. The account name cannot be longer than 32 characters and only permits the following characters: A to Z, a to z, 0 to 9, -, ., or _\". Process aborted.", suser);
                                    Console.WriteLine(strInformationToCustomer);
                                    logger.Debug(strInformationToCustomer);

                                    throw new Exception();
                                }

                                // Every new user in a section receives that section's one
                                // NewUserPassword, AD users included, so the same password is
                                // validated once per user. An empty password passes, which lets a
                                // section of only AD names leave NewUserPassword blank.
                                if (InputPasswordValidation(m_lstGroups[i].m_strNewUserPassword))
                                {
                                    user.SetModifiedPwd(m_lstGroups[i].m_strNewUserPassword);
                                }
                                else
                                {
                                    string strInformationToCustomer = string.Format("The new user password {0} is invalid. The account password cannot be longer than 32 characters cannot contain the following characters: < > \\\" or a space. Process aborted.", m_lstGroups[i].m_strNewUserPassword);
                                    Console.WriteLine(strInformationToCustomer);
                                    logger.Debug(string.Format("ERROR:The new user password is invalid in section {0}.", m_lstGroups[i].m_strGroupName));

                                    throw new Exception();
                                }

                                // AD account
                                if (suser.Contains(@"\"))
                                {
                                    // check AD domain name
                                    user.DomainName = user.UserName.Split(new char[] { '\\' })[0].Trim();

                                    // The AD branch resolves the typed domain and account name
                                    // through GetADObjectInfo and stores the resolved domain,
                                    // object GUID and name on the user, so later comparisons use
                                    // the resolved form.
                                    user.ADBaseDN = AccountCreator.GetADBaseDN(user.DomainName, user.UserName.Split(new char[] { '\\' })[1].Trim());

                                    string strTempNewUserName = user.UserName; 
                                    string strDomain = user.DomainName;
                                    string strUserName = user.UserName.Split(new char[] { '\\' })[1].Trim(); //user_test 
                                    string strADObjectGuid = null;
                                    
                                    AccountCreator.GetADObjectInfo(ref strADObjectGuid, ref strDomain, ref strUserName);

                                    user.DomainName = strDomain;
                                    user.ADObjectGuid = strADObjectGuid;

                                    user.SetUserName(strDomain + @"\" + strUserName);

                                    // Rewrites the section's NewUserNames text so that
                                    // ReplicateToUsers, called later from Main with this string,
                                    // finds the resolved account. Replace swaps every occurrence:
                                    // if "corp\jdoe" resolved to "CORP\jdoe", each "corp\jdoe" in
                                    // the list becomes "CORP\jdoe".
                                    m_lstGroups[i].m_strNewUserNames = m_lstGroups[i].m_strNewUserNames.Replace(strTempNewUserName, strDomain + @"\" + strUserName);

                                    logger.DebugFormat("newuser.domain:{0}", user.DomainName);
                                    logger.DebugFormat("newuser.ADObjectGuid:{0}", user.ADObjectGuid);

                                    if (m_dictTMCM_Account.ContainsKey(user.UserName))
                                    {
                                        Console.WriteLine("The new user {0} already exists in Control Manager. Process aborted.", suser);
                                        logger.DebugFormat("ERROR:Account {0} is already existed.", suser);
                                        throw new Exception();
                                    }
                                }

                                lstUsers.Add(user);
                            }
                            else
                            {
                                Console.WriteLine("The new user {0} already exists in Control Manager. Process aborted.", suser);
                                logger.DebugFormat("ERROR:Account {0} is already existed.", suser);
                                throw new Exception();
                            }
                        }
                    }

                    // Sections with the same source user are merged into one list, so
                    // NewUsersCreation builds a single AccountCreator for that source name.
                    if (!m_dict_NewUsers.ContainsKey(m_lstGroups[i].m_strSourceUserName))
                    {
                        m_dict_NewUsers.Add(m_lstGroups[i].m_strSourceUserName, lstUsers);
                    }
                    else
                    {
                        foreach (TMCM_MembershipUser user in lstUsers)
                        {
                            m_dict_NewUsers[m_lstGroups[i].m_strSourceUserName].Add(user);
                        }
                    }

                    ++count;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the second pass ends in Rollback. The specific reason was printed
                // where the exception was thrown; this adds a general message and logs the section
                // name.
                string strInformationToCustomer = string.Format("The new user {0} is not a valid account name. Contact AlmeZo Support. Process aborted.", m_strNewAccountUsersKey);
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:NewUserNames is not valid in section {0}, please review the configuration file for further modification.", m_lstGroups[count].m_strGroupName);
                logger.Debug(strInformationToCustomer);
                logger.Debug(ex.ToString());
                Rollback();
            }
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }

        /**
         * @brief Function to create new user in tb_Account Table for TMCM
       * @fn Program::NewUsersCreation()
         * @return void         
         */
        private static void NewUsersCreation()
        {
            try
            {
                // Creates the accounts validated in NewUsersValidation, building one
                // AccountCreator per source name. A backslash in the user name selects
                // AddNewADAccount, otherwise AddNewSQLAccount. It runs after InitSettings and
                // before the second GetUserAccountDict in Main, so the new accounts can be found
                // as targets. After an exception, the remaining accounts are not attempted and
                // AccountCreator.CreateAccountRollback is called.
                foreach (KeyValuePair<string, List<TMCM_MembershipUser>> pair in m_dict_NewUsers)
                {
                    AccountCreator newUserCreator = new AccountCreator(pair.Key.Trim());

                    foreach (TMCM_MembershipUser user in pair.Value)
                    {
                        if (user.UserName.Contains(@"\"))
                        {
                            newUserCreator.AddNewADAccount(user);
                        }
                        else
                        {
                            newUserCreator.AddNewSQLAccount(user);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                logger.DebugFormat("Error:{0}", ex.ToString());
                AccountCreator.CreateAccountRollback();
            }
        }
        /**
         * @brief Validation function for target users
       * @fn Program::TargetUsersValidation()

* @param[in] strTargets : the target users
* @param[in,out] listTargetUser : the target users set
         * @return void         
         */
        private static void TargetUsersValidation(string strTargets, ref List<string> listTargetUser)
        {
            // Turns comma-separated TargetUsers text, or NewUserNames already rewritten by
            // NewUsersValidation, into entries of listTargetUser. That parameter is the static
            // list that ReplicateToUsers passes by ref. For every existing entry it also records
            // tree-node input through ComposeTbSelectedTreeNodesInput. Entries missing from
            // m_dictTMCM_Account are skipped with a message instead of aborting.
            string[] lstTargets = strTargets.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for(int index = 0; index < lstTargets.Length; index++)
            {
                lstTargets[index] = lstTargets[index].Trim();
            }
            for (int i = 0; i < lstTargets.Length; i++)
            {
                string strNewUserName = lstTargets[i];

                // An AD entry is resolved so it matches the key form of m_dictTMCM_Account; a
                // plain entry is looked up exactly as written, case-sensitively.
                if (lstTargets[i].Contains(@"\"))
                {
                    string strDomain = lstTargets[i].Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                    string strUserName = lstTargets[i].Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();//user_test 

                    strNewUserName = GetRealNTAccountName(strDomain, strUserName);
                }

                if (m_dictTMCM_Account.ContainsKey(strNewUserName))
                {                    
                    // check duplicate TargetUsers
                    if (lstTargets[i].Contains(@"\"))
                    {
                        // Duplicates are detected on the value that is stored. For an AD entry
                        // that is the UserGuid, so two spellings resolving to the same account
                        // collapse into one. For a plain entry it is the raw text, so "jdoe" and
                        // "JDOE" would count as different entries.
                        if (!listTargetUser.Contains(m_dictTMCM_Account[strNewUserName]))
                        {
                            listTargetUser.Add(m_dictTMCM_Account[strNewUserName]);
                        }
                        else
                        {
                            string strInformationToCustomer =string.Format("A TargetUsers account {0} has been added. Skipping the replication for {0}...", lstTargets[i]);
                            Console.WriteLine(strInformationToCustomer);
                            strInformationToCustomer = string.Format("WARNING:{0} has been added to target user, ignore it. (Duplicate User)", lstTargets[i]);
                            logger.Debug(strInformationToCustomer);
                        }
                    }
                    else
                    {
                        if (!listTargetUser.Contains(lstTargets[i]))
                        {
                            listTargetUser.Add(lstTargets[i]);
                        }
                        else
                        {
                            string strInformationToCustomer = string.Format("A TargetUsers account {0} has been added. Skipping the replication for {0}...", lstTargets[i]);
                            Console.WriteLine(strInformationToCustomer);
                            strInformationToCustomer = string.Format("WARNING:{0} has been added to target user, ignore it. (Duplicate User)", lstTargets[i]);
                            logger.Debug(strInformationToCustomer);
                        }
                    }

                    // guid starts as the entry text. GetAccountGUID overwrites it with the first
                    // UserGuid found for that name in v_UsersInRoles and leaves it unchanged when
                    // no row matches.
                    string guid = lstTargets[i];
                    SqlConnectionStringBuilder connBuilder = null;

                    PrepareConnection(ref connBuilder);
                    GetAccountGUID(connBuilder, ref guid);
                    WidgetSelectedTreeNodes.ComposeTbSelectedTreeNodesInput(lstTargets[i], guid);
                }
                else
                {
                    string strInformationToCustomer = string.Format("The TargetUsers account {0} does not exist in Control Manager. Skipping the replication for {0}...", lstTargets[i]);
                    Console.WriteLine(strInformationToCustomer);
                    logger.Debug(strInformationToCustomer);
                }
            }
        }

        /**
        * @brief Function to insert selected tree nodes into tb_selectedtreenodes
       * @fn Program::UpdateTbSelectedTreeNodes()
        * @return void         
        */
        private static void UpdateTbSelectedTreeNodes()
        {        
            // Writes every entry of m_dictTargetAccount to SQL Server inside one transaction, so
            // either every entry's product scope is stored or none is. Main calls it after
            // CommitChange, once the SQLite swap is complete. When m_dictTargetAccount is null, no
            // connection is opened.
            SqlConnectionStringBuilder connBuilder = null;
            PrepareConnection(ref connBuilder);
            if (m_dictTargetAccount != null)
            {
                using (SqlConnection conn = new SqlConnection(connBuilder.ConnectionString))
                {
                    conn.Open();
                    SqlTransaction transaction = conn.BeginTransaction("InsertTreeNodesTransaction");
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.Transaction = transaction;
                    try
                    {
                        foreach (var pair in m_dictTargetAccount)
                        {
                            // The same command, connection and transaction go to InsertTreeNodes
                            // for every entry, which is what lets the single Commit or Rollback
                            // below cover all of them.
                            WidgetSelectedTreeNodes.InsertTreeNodes(cmd, conn, transaction, pair.Key, pair.Value.m_strTargetAccountGUID, pair.Value.m_strSelectedProductScope);
                        }

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // On failure, the SQL transaction is rolled back and
                        // WidgetSelectedTreeNodes.RollbackByBackUpFile is called. An exception
                        // raised during those steps is only logged.
                        try
                        {
                            transaction.Rollback();
                            string strInformationToCustomer = "Unable to replicate product tree settings. Contact AlmeZo Support. Process aborted.";
                            Console.WriteLine(strInformationToCustomer);
                            strInformationToCustomer = string.Format("ERROR:When insert product scope for each user into tb_SelectedTreeNodes:{0}", ex.ToString());
                            logger.Debug(strInformationToCustomer);
                            WidgetSelectedTreeNodes.RollbackByBackUpFile();
                        }
                        catch(Exception e)
                        {
                            logger.DebugFormat("Rollback Exception Type: {0}", e.GetType());
                            logger.DebugFormat("  Message: {0}", e.Message);
                        }
                    }
                }
            }
        }

        /**
         * @brief The entry point to Widget Account Replicator Application
       * @fn Main(string[] args)
         * @return int         
         */
        private static int Main(string[] args)
        {
            // The steps must run in this order. Logging comes first, since every method writes
            // through logger. IIS is stopped before the SQLite file is copied, and the registry
            // and DataSource.xml are read before any path or connection is built. The working copy
            // exists before InitSettings reads it, and accounts are created before the account
            // table is reloaded. Replication edits the copy, then CommitChange swaps it live and
            // the tree-node scopes are written.
            XmlConfigurator.Configure();
            logger = log4net.LogManager.GetLogger(typeof(Program));
            logger.Debug("====================Start Widget Setting Replicator====================");
            Console.WriteLine("====================Start Widget Setting Replicator====================");
            StopIISservice();
            CheckTMCMVersion();
            GetDataSourceInfo();                                            
            BackUpAndValidateSQLite();
            InitSettings();

            NewUsersCreation();

            // Reloaded so that accounts added by NewUsersCreation pass the existence check in
            // TargetUsersValidation when a section replicates to its NewUserNames, provided the
            // new account holds a role the query keeps.
            GetUserAccountDict();
            try
            {
                foreach (Group group in m_lstGroups)
                {
                    Console.WriteLine("====================["+ group.m_strGroupName + "]====================");
                    logger.Debug(string.Format("====================[" + group.m_strGroupName + "]===================="));
                    // A section can drive up to three replications, in the order roles, existing
                    // users, new users. Each call rebuilds listTargetUser and runs Replication on
                    // the working copy, so a target reached by two of them is overwritten twice
                    // with the same source data.
                    if (group.m_strTargetRoleNames != "" && group.m_strTargetRoleNames != null)
                    {
                        Console.WriteLine("Replicate to roles...");
                        ReplicateToRoles(group.m_strSourceUserName, group.m_strTargetRoleNames);
                        Console.WriteLine("OK.");
                    }
                    else
                    {
                        string strInformationToLog = string.Format("WARNING:There's not any target role specified, skip profile replication based on user role."); 
                        logger.Debug(strInformationToLog);
                    }

                    if (group.m_strTargetUsers != "" && group.m_strTargetUsers != null)
                    {
                        Console.WriteLine("Replicate to users...");
                        ReplicateToUsers(group.m_strSourceUserName, group.m_strTargetUsers);
                        Console.WriteLine("OK.");
                    }
                    else
                    {
                        string strInformationToLog = string.Format("WARNING:There's not any target users specified, skip profile replication based on users.");
                        logger.Debug(strInformationToLog);                        
                    }
                    if (group.m_strNewUserNames != "" && group.m_strNewUserNames != null)
                    {
                        Console.WriteLine("Replicate to new users...");
                        // New users go through the same path as TargetUsers; NewUsersValidation
                        // has already rewritten AD entries in this string to their resolved names.
                        ReplicateToUsers(group.m_strSourceUserName, group.m_strNewUserNames);
                        Console.WriteLine("OK.");
                    }
                    else
                    {
                        string strInformationToLog = string.Format("WARNING:There's not any new users specified, skip profile replication based on new users.");
                        logger.Debug(strInformationToLog);
                    }
                }
                // Reached only when every section finished without an exception, because a
                // Rollback call inside the loop ends the process before this point.
                CommitChange();
                UpdateTbSelectedTreeNodes();
                StartIISservice();
                Console.WriteLine("User widget setting update successfully.");
                logger.Debug("====================End Widget Setting Replicator====================");
            }
            catch (Exception ex)
            {
                // Unexpected exceptions from the loop or from the final steps end in Rollback,
                // which exits with -1. Only the normal path reaches return 0.
                Console.WriteLine("Unknown Error. Abort the action.");
                logger.Debug(String.Format("ERROR:Unknown Error.{0}", ex.ToString()));
                Program.Rollback();
            }

            return 0;
        }

        /**
         * @brief  Check file is SQLITE Database
       * @fn Program::IsSqliteDatabase(string filename)
		* @param[in] filename : the file path
         * @return bool         
         */
        private static bool IsSqliteDatabase(string filename)
        {
            // Checks the file header. SQLite database files start with the ASCII text "SQLite
            // format 3" followed by a zero byte, so finding "SQLite format" in the first 16 bytes
            // accepts the file. A missing file returns false. FileShare.ReadWrite lets the read
            // succeed while another handle has the file open for writing.
            if (!File.Exists(filename))
                return false;
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var buffer = new Byte[16];
                fs.Read(buffer, 0, 16);
                fs.Close();
                return Encoding.ASCII.GetString(buffer).Contains("SQLite format");
            }
        }

        /**
         * @brief  Check if connect to database
       * @fn Program::DatabaseIsValid(string filename)
		* @param[in] filename : database name
         * @return bool         
       */
        private static bool DatabaseIsValid(string filename)
        {
            // FailIfMissing=True stops the SQLite provider from creating an empty database at a
            // missing path, so a missing file fails here instead of appearing. Opening the
            // connection, then beginning and at once rolling back a transaction, exercises access
            // to the file without changing its data. Any exception returns false after a message,
            // and each caller decides whether to abort.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + filename + ";FailIfMissing=True;"))
            {
                try
                {
                    conn.Open();

                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        trans.Rollback();
                    }

                    conn.Close();
                    conn.Dispose();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to access the SQLite database. The database is not valid. Contact AlmeZo Support. Process aborted.");
                    logger.Debug(string.Format("ERROR: SQLite database file is not valid. {0}", ex.ToString()));
                    return false;
                }            

                return true;
            }
        }

        /**
         * @brief  backup and Validate Check
       * @fn Program::BackUpAndValidateSQLite()
         * @return void         
         */
        private static void BackUpAndValidateSQLite()
        {
            // Check target SQLite DB
            if (!IsSqliteDatabase(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName))
            {
                // m_strHomeDirectory must already hold the registry value. If it is still empty,
                // the path begins with a backslash, resolves from the root of the current drive,
                // and this check fails and aborts.
                string strInformationToCustomer = "Unable to access the SQLite database. The database (tmwf.db) is corrupt. Contact AlmeZo Support. Process aborted.";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:SQLite file corrupt. Abort action, SQLite file:{0}", m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                logger.Debug(strInformationToCustomer);
                Rollback();
            }

            // Check target SQLite DB permission
            if (!DatabaseIsValid(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName))
            {
                string strInformationToCustomer = "Unable to access the SQLite database. Access permission is insufficient. Verify the access permissions to the SQLite database and try again..";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:SQLite file permission check failed, SQLite file:{0}", m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                logger.Debug(strInformationToCustomer);
                Rollback();
            }

            // Backup SQLite DB
            try
            {
                // Overwrites any earlier working copy, so each run starts from the current live
                // file. The copy then takes the live file's access rules:
                // SetAccessRuleProtection(true, true) blocks inheritance from the debug folder
                // while keeping the rules it would have inherited as explicit ones. The file
                // therefore carries the live permissions when CommitChange moves it into the live
                // folder.
                File.Copy(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName, m_strDebugFolderPath + m_strSQLiteBackUpFileName, true);
                FileInfo fiDest = new FileInfo(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                FileInfo fiBack = new FileInfo(m_strDebugFolderPath + m_strSQLiteBackUpFileName);
                FileSecurity fileSecurity = fiDest.GetAccessControl();
                fileSecurity.SetAccessRuleProtection(true, true);
                fiBack.SetAccessControl(fileSecurity);
            }
            catch (Exception ex)
            {
                string strInformationToCustomer = string.Format("Unable to copy the SQLite database file. Another process is preventing the file copy action. " +
                    "Verify that no other processes are blocking file copy actions and try again. " +
                    "Process aborted.");

                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:SQLite file copy failed, SQLite file.", ex.ToString());
                logger.Debug(strInformationToCustomer);
                Rollback();
            }

            // Check Backup File 
            if (!IsSqliteDatabase(m_strDebugFolderPath + m_strSQLiteBackUpFileName))
            {
                string strInformationToCustomer = "Unable to access the SQLite database. The database (tmwf.db) is corrupt. Contact AlmeZo Support. Process aborted.";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:SQLite file corrupt. Abort action, SQLite file:{0}", m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                logger.Debug(strInformationToCustomer);
                Rollback();
            }

            // Check Backup File Permission
            if (!DatabaseIsValid(m_strDebugFolderPath + m_strSQLiteBackUpFileName))
            {
                string strInformationToCustomer = "Unable to access the SQLite database. Access permission is insufficient. Verify the access permissions to the SQLite database and try again..";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:SQLite file permission check failed, SQLite file:{0}", m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                logger.Debug(strInformationToCustomer);
                Rollback();
            }
        }

        /**
         * @brief  Get User Role
       * @fn Program::GetSourceUserRole(string strSourceUser)

		* @param[in] strSourceUser : user name
         * @return string         
         */
        private static string GetSourceUserRole(string strSourceUser)
        {
            // Returns the first RoleName row for the user other than the two built-in roles, or
            // null when there is none. Without ORDER BY the database decides which row comes
            // first, so a user with several roles is compared on only one of them by
            // SourceUserAndTargetUserCompasion. On error it calls
            // AccountCreator.CreateAccountRollback and returns whatever strUserRole holds.
            SqlConnectionStringBuilder connBuilder = null;
            PrepareConnection(ref connBuilder);
            string strUserRole = null;
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            try
            {
                using (SqlConnection conn = new SqlConnection(connBuilder.ConnectionString))
                {
                    DataTable dtUserRole = new DataTable();

                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT RoleName FROM v_UsersInRoles WHERE UserName = @Source AND RoleName <> '_DefaultUsers' AND RoleName <> '_SuperUsers'", conn))
                    {
                        cmd.Parameters.Add(new SqlParameter("Source", strSourceUser));
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        adapter.Fill(dtUserRole);
                    }

                    foreach (DataRow row in dtUserRole.Rows)
                    {
                        strUserRole = row["RoleName"].ToString();
                        break;
                    }
                }
            }catch
            {
                string strInformationToCustomer = "Unable to extract source user role information from the SQL database. An internal error has occurred. Verify that the SQL database is working normally and that Control Manager can connect to the database, and try again.";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:Failed to extract source user role name from SQLSERVER.");
                logger.Debug(strInformationToCustomer);
                AccountCreator.CreateAccountRollback();
            }
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
            return strUserRole;
        }

        /**
         * @brief  Source user and target user Compasion
       * @fn Program::SourceUserAndTargetUserCompasion(Group group)
		* @param[in] group : object group
         * @return void         
         */
        private static void SourceUserAndTargetUserCompasion(Group group)
        {
            // Aborts a section whose source would receive its own settings, either as a listed
            // target user or through a target role. AD targets match the source ignoring case,
            // plain targets only exactly: with source "CORP\jdoe", target "corp\JDOE" matches;
            // with source "admin", target "Admin" does not. The role test resolves an AD source
            // first, then compares its role from GetSourceUserRole with each trimmed
            // TargetRoleNames entry, case-sensitively.
            bool bIsContainInTargetUser = false;
            bool bIsContainInTargetRole = false;

            if (group.m_strTargetUsers != null && group.m_strTargetUsers != "")
            {
                string[] targets = group.m_strTargetUsers.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < targets.Length; i++)
                {
                    targets[i] = targets[i].Trim();
                    if (group.m_strSourceUserName.ToUpper() == targets[i].ToUpper() && targets[i].Contains(@"\"))
                    {
                        bIsContainInTargetUser = true;
                    }
                    else if (group.m_strSourceUserName == targets[i])
                    {
                        bIsContainInTargetUser = true;
                    }
                }
            }

            if (group.m_strSourceUserName != null && group.m_strSourceUserName != "")
            {
                string strUserName = group.m_strSourceUserName;

                if (group.m_strSourceUserName.Contains(@"\")) // AD account
                {
                    //AD domain
                    string strDomainName = group.m_strSourceUserName.Split( new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                    //SamAccountName 
                    string strUsersamaccountname = group.m_strSourceUserName.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();//user_test 

                    strUserName = GetRealNTAccountName(strDomainName, strUsersamaccountname);
                }

                string strSourceRole = GetSourceUserRole(strUserName);
                if (group.m_strTargetRoleNames != null && group.m_strTargetRoleNames != "")
                {
                    string[] roles = group.m_strTargetRoleNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < roles.Length; i++)
                    {
                        roles[i] = roles[i].Trim();
                        if (strSourceRole == roles[i])
                        {
                            bIsContainInTargetRole = true;
                        }
                    }
                }
            }

            if (bIsContainInTargetUser)
            {
                string strInformationToCustomer = "Unable to replicate settings. The source user account exists in the target user account list. Remove the source user account from the target list and try again. Process aborted.";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:Source user account was contained in target user list in section {0}. Abort action.", group.m_strGroupName);
                logger.Debug(strInformationToCustomer);
                Rollback();
            }
            if (bIsContainInTargetRole)
            {
                string strInformationToCustomer = "The source account is the same role as the TargetRoleNames field. Change the source account role in Control Manager or choose a different source account. Process aborted.";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:Source user account was contained in target role list in section {0}. Abort action.", group.m_strGroupName);
                logger.Debug(strInformationToCustomer);
                Rollback();
            }
        }

        /// <summary>
        /// Checks one INI section before it is accepted. A source name is required, the source may
        /// not target itself, and at least one of TargetRoleNames, TargetUsers or NewUserNames must
        /// be set. A password is required whenever NewUserNames holds a plain account. Each failure
        /// calls Rollback, which exits the process, so the return after it is never reached.
        /// </summary>
        private static void GroupValidation(Group group)
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            if (group.m_strSourceUserName == null || group.m_strSourceUserName == "")
            {
                string strInformationToCustomer = string.Format("No SourceUserName specified in the group {0}. Process aborted.", group.m_strGroupName);
                Console.WriteLine(strInformationToCustomer);
                logger.Debug(strInformationToCustomer);
                Rollback();
            }
            else
            {
               logger.Debug(string.Format("SourceUserName = {0}", group.m_strSourceUserName)); 
            }

            SourceUserAndTargetUserCompasion(group);

            if (group.m_strTargetRoleNames == null || group.m_strTargetRoleNames == "")
            {
                if (group.m_strTargetUsers == null || group.m_strTargetUsers == "")
                {
                    if (group.m_strNewUserNames == null || group.m_strNewUserNames == "")
                    {
                        string strInformationToCustomer = string.Format("No TargetUsers, TargetRoleNames, or NewUserNames specified in the group {0}. Process aborted. ", group.m_strGroupName);
                        Console.WriteLine(strInformationToCustomer);
                        logger.Debug(strInformationToCustomer);
                        Rollback();
                        return;
                    }
                }
            }

            logger.Debug(string.Format("TargetRoleName = {0}", group.m_strTargetRoleNames));
            logger.Debug(string.Format("TargetUsers = {0}", group.m_strTargetUsers));
            logger.Debug(string.Format("NewUserNames = {0}", group.m_strNewUserNames));

            if(group.m_strNewUserNames != "" && group.m_strNewUserNames != null)
            {
                string[] strNewUsers = group.m_strNewUserNames.Split(new string[] { @"," }, StringSplitOptions.RemoveEmptyEntries);

                bool adDomain = false;
                // Counts entries that contain a backslash. Trace: "corp\a, corp\b" gives 2 of 2,
                // so no password is needed; "corp\a, b" gives 1 of 2 and needs one; "a, b" has no
                // AD entry and falls to the else branch, which also needs one.
                int adUserCount = 0;
                foreach (string tmpUserName in strNewUsers)
                {
                    if (tmpUserName.Trim().Contains(@"\"))
                    {
                        adDomain = true;
                        adUserCount++;
                    }
                }

                if (adDomain)// any it's true here
                {
                    if (strNewUsers.Length != adUserCount)
                    {
                        if (group.m_strNewUserPassword == "" || group.m_strNewUserPassword == null)
                        {
                            string strInformationToCustomer = string.Format("No NewUserPassword specified in the group {0}. Process aborted.", group.m_strGroupName);
                            Console.WriteLine(strInformationToCustomer);
                            logger.Debug(strInformationToCustomer);
                            Rollback();
                        }
                    }
                }
                else// no  it's false here
                {
                    if (group.m_strNewUserPassword == "" || group.m_strNewUserPassword == null)
                    {
                        string strInformationToCustomer = string.Format("NewUserNames contains TMCM account but NewUserPassword didn't specified in section {0}. Abort action.", group.m_strGroupName);
                        Console.WriteLine(strInformationToCustomer);
                        strInformationToCustomer = string.Format("ERROR:NewUserNames contains TMCM account but NewUserPassword didn't specified in section {0}. Abort action.", group.m_strGroupName);
                        logger.Debug(strInformationToCustomer);
                        Rollback();
                    }
                }

            }
            
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }
        
        /**
         * @brief  function to initiate replication settings
       * @fn Program::InitSettings()
         * @return void         
         */
        private static void InitSettings()
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            
            try
            {
                // Builds m_lstGroups from the INI file, one Group per section. Both account
                // dictionaries are loaded before the loop because GroupValidation and
                // SourceUserValidation read them. An AD source is resolved through
                // GetADObjectInfo, validated under the name as typed, and only then stored with
                // the resolved name. NewUsersValidation runs once after all sections are accepted,
                // and any exception in here ends in Rollback.
                if (File.Exists(m_strConfigurationFileName))
                {
                    m_lstGroups = new List<Group>();

                    INI.IniFileName ini = new INI.IniFileName(m_strConfigurationFileName);
                    string[] lstSectionNames = ini.GetSectionNames();
                    // Declared outside the loop and set only for AD sources. It is read only under
                    // the same condition, so a value left from an earlier section never reaches a
                    // plain one.
                    string strNTAccount = null;

                    // A section list that holds only one empty name counts as no sections and
                    // aborts before any account data is loaded.
                    if (lstSectionNames.Length == 1 && lstSectionNames[0] == "")
                    {
                        string strInformationToCustomer = string.Format("No groups specified in the configuration file. Process aborted.");
                        Console.WriteLine(strInformationToCustomer);
                        logger.Debug(strInformationToCustomer);
                        Rollback();
                    }

                    GetUserAccountDict();
                    GetSqliteUserAccountDict();

                    foreach (string strSectionName in lstSectionNames)
                    {   
                        //----Init the Group Object
                        Group group = new Group();

                        //----Get and Set Replicate Group Settings
                        group.m_strGroupName = strSectionName;
                        group.m_strSourceUserName = ((string)ini.GetEntryValue(strSectionName, m_strSourceUserNameKey)).Trim();                        
                        group.m_strTargetRoleNames = ((string)ini.GetEntryValue(strSectionName, m_strTargetRoleNamesKey)).Trim();
                        group.m_strTargetUsers = ((string)ini.GetEntryValue(strSectionName, m_strTargetUsersKey)).Trim();
                        group.m_strNewUserNames = ((string)ini.GetEntryValue(strSectionName, m_strNewAccountUsersKey)).Trim();
                        group.m_strNewUserPassword = ((string)ini.GetEntryValue(strSectionName, m_strNewUserPasswordKey)).Trim();

                        if (group.m_strSourceUserName.Contains(@"\"))
                        {
                            //AD domain
                            string strDomainName = group.m_strSourceUserName.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                            //SamAccountName 
                            string strUsersamaccountname = group.m_strSourceUserName.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();//user_test                                                        

                            string strADBaseDN = AccountCreator.GetADBaseDN(strDomainName, strUsersamaccountname);

                            string strADObjectGuid = null;

                            AccountCreator.GetADObjectInfo(ref strADObjectGuid, ref strDomainName, ref strUsersamaccountname);

                            strNTAccount = strDomainName + @"\" + strUsersamaccountname;
                        }

                        //----Parameter Validation Required For Import Process
                        GroupValidation(group);

                        //----Source Authentication Validation Required For Export Process (strGroupName)
                        SourceUserValidation(group.m_strSourceUserName);

                        // The resolved name replaces the typed one, so ReplicateToRoles and
                        // ReplicateToUsers later look the source up in the key form of
                        // m_dictTMCM_Account.
                        if (group.m_strSourceUserName.Contains(@"\"))
                        {
                            group.m_strSourceUserName = strNTAccount;
                        }

                        m_lstGroups.Add(group);
                    }
                }
                else
                {
                    Console.WriteLine("Configuration file not found. Process aborted.", MethodBase.GetCurrentMethod().Name);
                    logger.Debug(string.Format("ERROR:[{0}]Couldn't find the ReplicateSettings.ini.", MethodBase.GetCurrentMethod().Name));
                    Rollback();
                }
                // Runs after the loop because its duplicate check spans all sections. It sits
                // inside the try, so an exception thrown from it ends in Rollback.
                NewUsersValidation();
            }
            catch (Exception e)
            {
                Console.WriteLine("Configuration file missing or contains an invalid format. Process aborted.", MethodBase.GetCurrentMethod().Name);
                logger.Debug(string.Format("ERROR:[{0}]Couldn't find the ReplicateSettings.ini or configuration value error.", MethodBase.GetCurrentMethod().Name));
                logger.Debug(e.ToString());
                Rollback();
            }
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }
        /**
         * @brief  Function to swap the updated SQLite database into place
       * @fn Program::CommitChange()
         * @return void         
         */
        private static void CommitChange()
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));

            try
            {
                // Three moves swap the files. With original O at the live tmwf.db and edited copy
                // M at the debug tmwf-bak.db: O moves to temp.db in the live folder, M moves to
                // tmwf.db, and O moves to the debug folder as tmwf-bak.db. Afterwards the edited
                // database is live and the original sits in the debug folder. File.Move throws if
                // its destination exists, so a temp.db already in the live folder stops the first
                // move.
                File.Move(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName, m_strHomeDirectory + m_strSQLiteFilePath + "temp.db");
                File.Move(m_strDebugFolderPath + m_strSQLiteBackUpFileName, m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                File.Move(m_strHomeDirectory + m_strSQLiteFilePath + "temp.db", m_strDebugFolderPath + m_strSQLiteBackUpFileName);
                // Check target SQLite DB
                if (!IsSqliteDatabase(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName))
                {
                    // A failed check on the file now at the live path calls
                    // AccountCreator.CreateAccountRollback instead of Rollback.
                    string strInformationToCustomer = "Unable to access the SQLite database. The database (tmwf.db) is corrupt. Contact AlmeZo Support. Process aborted.";
                    Console.WriteLine(strInformationToCustomer);
                    strInformationToCustomer = string.Format("ERROR:SQLite file corrupt. Abort action, SQLite file:{0}", m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                    logger.Debug(strInformationToCustomer);
                    AccountCreator.CreateAccountRollback();
                }

                // Check target SQLite DB permission
                if (!DatabaseIsValid(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName))
                {
                    string strInformationToCustomer = "Unable to access the SQLite database. Access permission is insufficient. Verify the access permissions to the SQLite database and try again..";
                    Console.WriteLine(strInformationToCustomer);
                    strInformationToCustomer = string.Format("ERROR:SQLite file permission check failed, SQLite file:{0}", m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                    logger.Debug(strInformationToCustomer);
                    AccountCreator.CreateAccountRollback();
                }
            }catch(Exception ex)
            {
                string strInformationToCustomer = "Unable to update the SQLite database file. Another process is preventing the commit action. " +
                    "Verify that no other processes are blocking access to the database and try again. " +
                    "Process aborted.";
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:When commit change to sqlite database file. {0}", ex.Message);
                logger.Debug(strInformationToCustomer);
                try
                {
                    // Put the original database back at the live path if the swap stopped midway.
                    if (!File.Exists(m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName) && File.Exists(m_strHomeDirectory + m_strSQLiteFilePath + "temp.db"))
                    {
                        // Trace: if the first move succeeded and the second failed, the live path
                        // is empty and temp.db holds O, so O goes back. If the third move failed,
                        // M is already live, tmwf.db exists, the condition is false, and temp.db
                        // keeps the original.
                        File.Move(m_strHomeDirectory + m_strSQLiteFilePath + "temp.db", m_strHomeDirectory + m_strSQLiteFilePath + m_strSQLiteFileName);
                    }
                }
                catch (Exception exRestore)
                {
                    logger.Debug(string.Format("ERROR:When restoring sqlite database file. {0}", exRestore.Message));
                }
                AccountCreator.CreateAccountRollback();
            }            
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }

        /**
         * @brief  Function to read the database connection settings from the registry and DataSource.xml
       * @fn Program::GetDataSourceInfo()
         * @return void         
         */
        private static void GetDataSourceInfo()
        {
            try
            {
                logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
                // Reads SQLServer, DBName, SQLWinAccount and HomeDirectory from the same registry
                // key as the version check. It then takes the ID and Password attributes of the
                // first /DataSource/Source element in the home directory's DataSource.xml, passing
                // the password through EncryptDecrypt.NewDecryptStr before storing it. Errors are
                // printed and logged but do not abort, so fields not yet assigned keep their
                // initial values and later steps run with them.
                m_strSQLServer = GetTmcmRegValue("SQLServer");
                m_strDBName = GetTmcmRegValue("DBName");
                m_bWindowsAuthentication = GetTmcmRegValue("SQLWinAccount") == "1" ? true : false;
                m_strHomeDirectory = GetTmcmRegValue("HomeDirectory");                                       
                // FileShare.ReadWrite lets the file be read even while another process holds it
                // open for writing.
                using (StreamReader sr = new StreamReader(new FileStream(Path.Combine(m_strHomeDirectory, "DataSource.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    XPathDocument docNav = new XPathDocument(sr);
                    XPathNodeIterator navIt = docNav.CreateNavigator().Select("/DataSource/Source");
                    if (null == navIt)
                    {
                        return;
                    }

                    navIt.MoveNext();

                    m_strUserID = navIt.Current.GetAttribute("ID", "");
                    m_strPassword = (new EncryptDecrypt()).NewDecryptStr(navIt.Current.GetAttribute("Password", ""));
                }
                logger.Debug(string.Format("WidgetSettingReplicator: <<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                string strInformationToCustomer = string.Format("Unknown Error");
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:{0}:{1}", MethodBase.GetCurrentMethod(), ex.ToString());
                logger.Debug(strInformationToCustomer);
            }                
        }

        /// <summary>
        /// Replaces the caller's builder with a new one, so the incoming ref value is ignored. Both
        /// branches set the same server, database, user and password; Windows authentication only
        /// adds IntegratedSecurity. With Pooling off, each SqlConnection built from this string
        /// opens its own physical connection and closes it on dispose. PersistSecurityInfo = false
        /// keeps the password out of the ConnectionString of an open connection.
        /// </summary>
        public static void PrepareConnection(ref SqlConnectionStringBuilder builder)
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            builder = new SqlConnectionStringBuilder();
            if (true == m_bWindowsAuthentication)
            {
                builder.PersistSecurityInfo = false;
                builder.IntegratedSecurity = true;
                builder.UserID = m_strUserID;
                builder.Password = m_strPassword;
                builder.InitialCatalog = m_strDBName;
                builder.DataSource = m_strSQLServer;
                builder.Pooling = false;
            }
            else
            {
                builder.PersistSecurityInfo = false;
                builder.UserID = m_strUserID;
                builder.Password = m_strPassword;
                builder.InitialCatalog = m_strDBName;
                builder.DataSource = m_strSQLServer;
                builder.Pooling = false;
            }
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }

        /**
         * @brief  Get accounts GUID
       * @fn Program::GetAccountGUID()
		* @param[in] builder : database connection
		* @param[in,out] strSource : source user name, replaced by its GUID
         * @return void         
         */
        public static void GetAccountGUID(SqlConnectionStringBuilder builder, ref string strSource)
        {
            // Replaces strSource with the UserGuid of the first v_UsersInRoles row for that user
            // name. When no row matches, strSource keeps the name it came in with, and callers go
            // on with that name. A query error calls AccountCreator.CreateAccountRollback.
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            try
            {
                using (SqlConnection conn = new SqlConnection(builder.ConnectionString))
                {
                    DataTable dtTargetGUID = new DataTable();

                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("SELECT UserName, UserGuid FROM v_UsersInRoles WHERE UserName = @Source", conn))
                    {
                        cmd.Parameters.Add(new SqlParameter("Source", strSource));
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        adapter.Fill(dtTargetGUID);
                    }

                    foreach (DataRow row in dtTargetGUID.Rows)
                    {
                        strSource = row["UserGuid"].ToString();
                        break;
                    }
                }
            }
            catch
            {
                string strInformationToCustomer = string.Format("Failed to extract source user information from SQLSERVER.");
                Console.WriteLine(strInformationToCustomer);
                strInformationToCustomer = string.Format("ERROR:Failed to extract source user information from SQLSERVER.");
                logger.Debug(strInformationToCustomer);
                AccountCreator.CreateAccountRollback();
            }
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// Copies the source's widget data to each target inside the working copy, one target at a
        /// time. The target's users row is deleted and recreated from the source row with the
        /// target's email, and the new row's id is read back. Then the userdata, serverlist and
        /// proxylist rows owned by that id are replaced with copies of the source's rows. No
        /// transaction wraps these statements, so each commits on its own, and the live database is
        /// untouched until CommitChange.
        /// </summary>
        private static void Replication(string strSource, List<string> listTargetUser)
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + m_strDebugFolderPath + m_strSQLiteBackUpFileName))
                {
                    conn.Open();

                    string strSourceUserID = null;

                    // If several rows share the source email, the loop keeps the last id read.
                    // Emails are plain names for SQL accounts and GUIDs for AD accounts, matching
                    // how strSource and listTargetUser were built.
                    using (SQLiteCommand command = new SQLiteCommand("SELECT id FROM users WHERE email = @Source", conn))
                    {
                        command.Parameters.Add(new SQLiteParameter("Source", strSource));
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            strSourceUserID = reader["id"].ToString();
                        }
                        command.Dispose();
                    }

                    foreach (string strTarget in listTargetUser)
                    {
                        // Deleting first means a target with no earlier row is simply created, and
                        // a target listed twice is rebuilt twice with the same result.
                        using (SQLiteCommand command = new SQLiteCommand("DELETE FROM users WHERE email=@Target", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("Target", strTarget));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }

                        // Only the listed columns are copied. The id is left for SQLite to assign,
                        // which is why the target's id has to be looked up again right after the
                        // insert.
                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO users(email,pass,data,cdata,udata,pdata,lang,theme) " + " SELECT @Target as email," +
                    "pass as pass," +
                    "data as data," +
                    "cdata as cdata," +
                    "udata as udata," +
                    "pdata as pdata," +
                    "lang as lang," +
                    "theme as theme FROM users" +
                    " WHERE email = @Source", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("Source", strSource));
                            command.Parameters.Add(new SQLiteParameter("Target", strTarget));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }//Target

                        string strTargetUserID = null;
                        using (SQLiteCommand command = new SQLiteCommand("SELECT id FROM users WHERE email = @Target", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("Target", strTarget));
                            SQLiteDataReader reader = command.ExecuteReader();
                            while (reader.Read())
                            {
                                strTargetUserID = reader["id"].ToString();
                            }
                            command.Dispose();
                        }

                        // Any userdata already under the target's new id is cleared first, since
                        // SQLite may reissue the old id. Rows under another old id become orphans
                        // and are removed later.
                        using (SQLiteCommand command = new SQLiteCommand("DELETE FROM userdata WHERE uid=@TargetUid", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("TargetUid", strTargetUserID));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }

                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO userdata(uid,wid,modname,data,pid,widget_key,param)" +
                    "SELECT @TargetUid as uid," +
                    "wid as wid," +
                    "modname as modname," +
                    "data as data," +
                    "pid as pid," +
                    "widget_key as widget_key," +
                    "param as param" +
                    " FROM userdata" +
                    " WHERE uid = @SourceUid", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("TargetUid", strTargetUserID));
                            command.Parameters.Add(new SQLiteParameter("SourceUid", strSourceUserID));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }//userdataend

                        // serverlist and proxylist use the same delete-then-copy pattern as
                        // userdata, keyed by owner instead of uid.
                        using (SQLiteCommand command = new SQLiteCommand("DELETE FROM serverlist WHERE owner=@TargetUid", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("TargetUid", strTargetUserID));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }

                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO serverlist(owner,deleted,lastcheck,name,hostinfo,guid) " + " SELECT @TargetUid as owner," +
                    "deleted as deleted," +
                    "lastcheck as lastcheck," +
                    "name as name," +
                    "hostinfo as hostinfo," +
                    "guid as guid FROM serverlist" +
                    " WHERE owner = @SourceUid", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("TargetUid", strTargetUserID));
                            command.Parameters.Add(new SQLiteParameter("SourceUid", strSourceUserID));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }//serverlist

                        using (SQLiteCommand command = new SQLiteCommand("DELETE FROM proxylist WHERE owner=@TargetUid", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("TargetUid", strTargetUserID));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }

                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO proxylist(owner,deleted,lastcheck,name,hostinfo) " + " SELECT @TargetUid as owner," +
                    "deleted as deleted," +
                    "lastcheck as lastcheck," +
                    "name as name," +
                    "hostinfo as hostinfo FROM proxylist" +
                    " WHERE owner = @SourceUid", conn))
                        {
                            command.Parameters.Add(new SQLiteParameter("TargetUid", strTargetUserID));
                            command.Parameters.Add(new SQLiteParameter("SourceUid", strSourceUserID));
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }//proxylist
                    }
                    // Trace: a target previously at id 7 is deleted and reinserted as id 12. Its
                    // old userdata rows keep uid 7, which no longer joins to any users row, so
                    // this single statement after the loop removes them.
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM userdata WHERE uid NOT IN ( SELECT DISTINCT ud.uid FROM userdata as ud INNER JOIN users as u ON ud.uid = u.id)", conn))
                    {
                        command.ExecuteNonQuery();
                        command.Dispose();
                    }
                    conn.Close();
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SQLite database inaccessible. Ensure no processes have blocked the database and sufficient privileges are granted. Process aborted.");
                logger.Debug(string.Format("ERROR: Failed to update widget settings to sqlite, {0}", ex.Message));
                // Any SQLite error in the copy ends in AccountCreator.CreateAccountRollback rather
                // than Rollback.
                AccountCreator.CreateAccountRollback();
            }
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
        }

        /*------------------------------------------------ Query for Source/Target Info' API Group ------------------------------------------------------- */

        /**
         * @brief Replicates widget setting to target roles.
       * @fn Program::ReplicateToRoles()
         * @remarks
         * Scenario:
         * Replicates widget setting of a source account to widget setting of the accounts belonging to specified roles.
         * Steps:
         * (1)Reads data from target SQLite database.
         * (2)Reads source account id from SQLite database so that we can replace the target account id with source.
         * (3)Finds out target accounts.
         * (4)Performs replication.
         * WARNNING: THE METHOD SHOULD BE CALLED WHEN APP STARTED(NOT IIS/APPPOOL) TO PREVENT SQLITE BEING LOCKED.
         * @return bool
         * @exception Exception
         */
        private static bool ReplicateToRoles(string strSource, string strTargetRoles)
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            string strSourceID = string.Empty;
            // Keeps the account name for ComposeWidgetIDWithACLScopeFromCM, because strSource
            // itself is replaced by a GUID below when the source is an AD account.
            string strProfileSourceID = strSource; // for widget id with acl scope
            listTargetUser = new List<string>();

            // Get Appended WidgetID For Source User
            SqlConnectionStringBuilder connBuilder = null;
            PrepareConnection(ref connBuilder);
            // For an AD source, strSource becomes its UserGuid, the form in which AD accounts
            // appear in m_dictSQLite_Account and the SQLite users table; a plain source stays a
            // name. The dictionary indexer two statements later throws KeyNotFoundException for a
            // source SourceUserValidation would have rejected.
            if (strSource.Contains(@"\"))
            {
                GetAccountGUID(connBuilder, ref strSource);
            }
            WidgetSelectedTreeNodes.ComposeWidgetIDWithACLScopeFromCM(strProfileSourceID);

            WidgetSelectedTreeNodes.GetWidgetSelectedNodes(m_dictSQLite_Account[strSource]);
            bool bIsExisted = false;

            // Role names are de-duplicated by exact, case-sensitive match, so "Ops" and "ops" are
            // processed as two roles.
            List<string> lstProcessedRoles = new List<string>();
            string[] roles = strTargetRoles.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < roles.Length; i++)
            {
                roles[i] = roles[i].Trim();
            }
            foreach (string strTargetRole in roles)
            {
                bIsExisted = false;
                try
                {
                    if (!lstProcessedRoles.Contains(strTargetRole))
                    {
                        lstProcessedRoles.Add(strTargetRole);
                        TargetRoleValidation(strTargetRole);

                        using (SqlConnection conn = new SqlConnection(connBuilder.ConnectionString))
                        {
                            DataTable dtTargetGUID = new DataTable();

                            conn.Open();

                            using (SqlCommand cmd = new SqlCommand("SELECT UserName, UserGuid FROM v_UsersInRoles WHERE RoleName = @Target", conn))
                            {
                                cmd.Parameters.Add(new SqlParameter("Target", strTargetRole));
                                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                                adapter.Fill(dtTargetGUID);
                            }

                            // A member is added once for each target role that reaches it, so a
                            // user in two target roles is replicated twice with identical results.
                            // Its GUID, resolved again by name, also feeds
                            // ComposeTbSelectedTreeNodesInput.
                            foreach (DataRow row in dtTargetGUID.Rows)
                            {
                                /* if AD account, use it's UserGUID, otherwise use the UserName. */
                                if (row["UserName"].ToString().Contains(@"\"))
                                {
                                    listTargetUser.Add(row["UserGuid"].ToString());
                                    bIsExisted = true;
                                }
                                else
                                {
                                    listTargetUser.Add(row["UserName"].ToString());
                                    bIsExisted = true;
                                }

                                string userAccount = row["UserName"].ToString();
                                string guid = userAccount;
                                GetAccountGUID(connBuilder, ref guid);
                                WidgetSelectedTreeNodes.ComposeTbSelectedTreeNodesInput(userAccount, guid);
                            }
                        }
                    }
                    else
                    {
                        string strInformationToCustomer = string.Format("The target role {0} has a duplicate entry in the TargetRoleNames field. Skipping duplicate entry...", strTargetRole);
                        Console.WriteLine(strInformationToCustomer);
                        strInformationToCustomer = string.Format("WARNING: {0} has been added to target role, ignore it. (Duplicate role)", strTargetRole);
                        logger.Debug(strInformationToCustomer);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to extract target user information from SQLSERVER");
                    logger.Debug(string.Format("ERROR:Failed to extract target user information from SQLSERVER, {0}", ex.Message));
                    AccountCreator.CreateAccountRollback();
                }

                if (!bIsExisted)
                {
                    Console.WriteLine("The target role {0} does not have any associated accounts. Skipping the replication for {0}...", strTargetRole);
                    logger.Debug(string.Format("WARNING:There's no user belong to target role. Role name:{0}", strTargetRole));
                }
            }
            // Replication runs once per call, with the members of every listed role gathered in
            // listTargetUser.
            Replication(strSource, listTargetUser);
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));
            return true;
        }
        /**
         * @brief Replicates widget setting to target users.
       * @fn Program::ReplicateToUsers()
         * @remarks
         * Scenario:
         * Replicates widget setting of a source account to widget setting of the target accounts.
         * Steps:
         * (1)Reads source account id from SQLite database so that we can replace the target account id with source.
                 * (2) Then delete section and import section in sqlite
                 * WARNNING: THE METHOD SHOULD BE CALLED WHEN APP STARTED(NOT IIS/APPPOOL) TO PREVENT SQLITE BEING LOCKED.
                  * @return bool
         * @exception Exception
         */
        private static bool ReplicateToUsers(string strSource, string strTargets)
        {
            logger.Debug(string.Format("WidgetSettingReplicator: >>>>>> Enter {0}", MethodBase.GetCurrentMethod().Name));
            string strSourceID = string.Empty;
            string strProfileSourceID = strSource; // for widget id with acl scope
            listTargetUser = new List<string>();

            // Get Appended WidgetID For Source User
            SqlConnectionStringBuilder connBuilder = null;
            PrepareConnection(ref connBuilder);
            if (strSource.Contains(@"\"))
            {
                GetAccountGUID(connBuilder, ref strSource);
            }
            WidgetSelectedTreeNodes.ComposeWidgetIDWithACLScopeFromCM(strProfileSourceID);

            WidgetSelectedTreeNodes.GetWidgetSelectedNodes(m_dictSQLite_Account[strSource]);

            // Source handling matches ReplicateToRoles. Target resolution and duplicate filtering
            // happen in TargetUsersValidation, which fills the static listTargetUser that
            // Replication then uses.
            TargetUsersValidation(strTargets, ref listTargetUser);

            Replication(strSource, listTargetUser);
            logger.Debug(string.Format("WidgetSettingReplicator: <<<<<<<< Leave {0}", MethodBase.GetCurrentMethod().Name));

            return true;
        }
    }   //Program class
}           //namespace
