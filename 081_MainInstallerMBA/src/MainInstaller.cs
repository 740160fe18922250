/*
 * Runs a WiX Burn bootstrapper that allows one instance at a time and waits until no "mmc" process
 * is running. It then fills a shared AppRuntime session with default or configured values and has
 * the engine detect packages. When detection completes, the bundle conditions are checked while
 * Run blocks on an event. Depending on the launch action and whether a previous version is
 * registered, it shows the install, uninstall or migration dialog sequence; migration and
 * uninstall first reload their settings from the registry, web.config and DataSource.xml. Finally
 * it zips the logs and hands runtime.State to the engine as the exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Deployment.WindowsInstaller;
using System.Xml.XPath;
using System.Threading;
using RenmeNo.Configs;
using MainInstallerMBA.CustomDialogs;
using MainInstallerMBA.Common;
using RenmeNo.Extension;
using RenmeNo.Enums;
using System.Data.SqlClient;
using System.Web.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Web.Administration;
using RenmeNo.Modules;
using System.Text;
using System.Data;
using log4net;

namespace MainInstallerMBA
{
    public class MainInstaller : BootstrapperApplication
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(MainInstaller));

		/// <summary>
		/// Dialogs are actually sequenced through magagedUI below.
		/// </summary>
		private List<Form> InstallDialogs = new List<Form>();
        /// <summary>
        /// The active dialog sequence; each Show method and OnCondtionCheckFail replace it with a
        /// new ManagedUI built over the same runtime.
        /// </summary>
        private ManagedUI magagedUI;
        /// <summary>
        /// Session values shared with every dialog, plus the action and the State that Run passes
        /// to Engine.Quit; created in Initialize, so it exists before detection starts.
        /// </summary>
        private AppRuntime runtime;
        /// <summary>
        /// Blocks Run until OnDetectComplete signals that the condition checks are done.
        /// </summary>
        private ManualResetEvent wait;
        /// <summary>
        /// Holds the bundle's BalConditions that OnDetectComplete evaluates.
        /// </summary>
        private BootstrapperApplicationData baData;
        /// <summary>
        /// Written by OnDetectComplete before it sets wait, so Run reads the final value after
        /// WaitOne returns.
        /// </summary>
        private bool balConditionStatus = false;
        /// <summary>
        /// Static so that both Run and Exit can close it; it is cleared to null after closing so a
        /// second close is skipped.
        /// </summary>
        public static Mutex mutex;


        /// <summary>
        /// Entry point called by the Burn engine; the steps must run in this order because the
        /// detect handlers use the wait event and the runtime session that are created before
        /// Detect is called.
        /// </summary>
        protected override void Run()
        {
            // The mutex is created with initial ownership; isNew is false when another process
            // already holds a mutex of this name.
            bool isNew;
            mutex = new Mutex(true, "Apex Central 14e0454f-2f35-4209-be35-08ca5fd65122", out isNew);
            // A second instance logs the duplicate, shows a warning only under full UI, and quits
            // without running any dialogs.
            if (!isNew)
            {
                Engine.Log(LogLevel.Error, Properties.Resources.ErrMsg_DuplicateInstanceContent);
                if (this.Command.Display == Display.Full)
                    MessageBox.Show(Properties.Resources.ErrMsg_DuplicateInstanceContent, Properties.Resources.SetupHeader, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                this.Exit(Microsoft.Deployment.WindowsInstaller.ActionResult.NotExecuted);
                return;
            }

            // The check repeats after every Retry, so setup continues only once no "mmc" process
            // is found; silent runs cannot prompt and exit at once, and Cancel exits as a user
            // exit.
            while ((Process.GetProcessesByName("mmc")).FirstOrDefault() != null)
            {
                if (this.Command.Display == Display.None)
                {
                    Engine.Log(LogLevel.Error, Properties.Resources.ErrMsg_MMCisExist);
                    this.Exit(Microsoft.Deployment.WindowsInstaller.ActionResult.NotExecuted);
                    return;
                }
                else if (MessageBox.Show(Properties.Resources.ErrMsg_MMCisExist, Properties.Resources.SetupHeader, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    this.Exit(Microsoft.Deployment.WindowsInstaller.ActionResult.UserExit);
                    return;
                }
            }
            wait = new ManualResetEvent(false);
            LogMessage(string.Format("MainInstallerMBA.MainInstaller.Run() >>>"));

            baData = new BootstrapperApplicationData();

            // Must precede Detect: OnDetectComplete adds its failure text to runtime.Session, and
            // the TmBuild.h value is written to an engine variable that conditions can then use.
            Initialize();

            this.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(OnDetectPackageComplete);
            this.DetectComplete += new EventHandler<DetectCompleteEventArgs>(OnDetectComplete);


            this.Engine.Detect();

            // Detect returns without waiting; this waits for OnDetectComplete, which runs on the
            // engine's callback thread and calls Set.
            wait.WaitOne();

            // Any failed bundle condition, update check or version check shows only the failure
            // dialog and ends with exit code -1.
            if (!balConditionStatus)
            {
                OnCondtionCheckFail();
                this.Engine.Quit(-1);

                return;
            }
            // An empty value means no earlier installation is registered for the bundle.
            var TMCMVersion = Engine.StringVariables.Contains("TMCMVersion") ? Engine.StringVariables["TMCMVersion"] : string.Empty;

            LaunchAction launchAction = Command.Action;
            // A plain install over a registered version becomes a migration; for example, a
            // requested Install with TMCMVersion set runs OnMigrationMode.
            if (!string.IsNullOrEmpty(TMCMVersion) && launchAction == LaunchAction.Install)
            {
                launchAction = LaunchAction.Modify;
            }

            runtime.Action = launchAction;
            // Other actions show no dialogs and quit with the INIT state set in Initialize.
            switch (launchAction)
            {
                case LaunchAction.Install:
                    this.OnInstallMode();
                    break;
                case LaunchAction.Uninstall:
                    this.OnUninstallMode();
                    break;
                case LaunchAction.Modify:
                    this.OnMigrationMode();
                    break;
                default:
                    break;
            }
            if (MainInstaller.mutex != null)
            {
                MainInstaller.mutex.Close();
                MainInstaller.mutex = null;
            }

            LogFileHandler fileHandler = new LogFileHandler() { BootstrapperApp = this };
            // The log files are deleted only if the zip was created, so they are never lost when
            // zipping fails.
            if (fileHandler.CreateZipLogFile())
            {
                fileHandler.RemoveAllLogFiles();
            }

            LogMessage(string.Format("MainInstallerMBA.MainInstaller.Run() State={0} <<<", runtime.State.ToString()));
            this.Engine.Quit(runtime.State);
        }

        /// <summary>
        /// Releases the single-instance mutex and ends the engine with the ActionResult's integer
        /// value; the exit is logged at Error level whatever the result.
        /// </summary>
        public void Exit(Microsoft.Deployment.WindowsInstaller.ActionResult actionResult)
        {
            if (MainInstaller.mutex != null)
            {
                MainInstaller.mutex.Close();
                MainInstaller.mutex = null;
            }

            Engine.Log(LogLevel.Error, string.Format("Exiting with code {0}", actionResult));
            this.Engine.Quit((int)actionResult);
        }


        /// <summary>
        /// 執行遷移模式
        /// </summary>
        void OnMigrationMode()
        {
            MigrateInitialize();
            ShowMigrationDialogs();
        }

        /// <summary>
        /// Loads the existing installation's settings from the registry into the session so the
        /// shorter migration wizard can skip the folder, web and database pages. The key and each
        /// value read with ToString must exist, or the call throws.
        /// </summary>
        private void MigrateInitialize()
        {
            var reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlmeZo\\TVCS", true);
            
            var buildVersion = reg.GetValue("BuildVersion").ToString();
            var dbName = reg.GetValue("DBName").ToString();
            var installFolder = reg.GetValue("HomeDirectory").ToString();
            var keyBackupFolder = reg.GetValue("KeyBackupDir").ToString();
            // A missing hotfix version value defaults to 0, which becomes the string "0".
            var tvcshotfixver = Registry.LocalMachine.OpenSubKey(AppConfig.InstallDef.TVCS_REG_HOTFIX_ROOT, true).GetValue(AppConfig.InstallDef.TVCS_REG_HOTFIX_VER, 0).ToString();

            runtime.Action = LaunchAction.Modify;
            runtime.State = ((int)ACTION.INIT);
            runtime.Session[AppConfig.Bootstrapper.Languages] = reg.GetValue("Language").ToString();
            // For example, a HomeDirectory of "D:\Apps\Control Manager" gives an install path of
            // "D:\Apps"; any other folder is used as it is.
            runtime.Session[AppConfig.CustomDialog.txtInstallPath] = installFolder.IndexOf("Control Manager") > -1 ? Directory.GetParent(installFolder).FullName : installFolder;

            runtime.Session[AppConfig.CustomDialog.pnlSqlServer] = reg.GetValue("SQLServer").ToString();
            runtime.Session[AppConfig.CustomDialog.txrSqlServer] = reg.GetValue("SQLServer").ToString();
            // A stored "0" selects SQL authentication; any other value selects Windows
            // authentication.
            runtime.Session[AppConfig.CustomDialog.gpSqlAutheniation] = reg.GetValue("SQLWinAccount").ToString() == "0" ? "radSqlAccount" : "radWindowsAccount";


            runtime.Session[AppConfig.CustomDialog.txtIpAddress] = reg.GetValue("WebAddress").ToString();
            runtime.Session[AppConfig.CustomDialog.cboIpAddress] = reg.GetValue("WebAddress").ToString();

            runtime.Session[AppConfig.CustomDialog.txtSSLPort] = reg.GetValue("WebPort").ToString();
            runtime.Session[AppConfig.CustomDialog.txtTcpPort] = reg.GetValue("HTTPPort").ToString();

            // A value that fails to parse leaves TryParse's 0, so the site id is reset to 1; for
            // example, "abc" becomes 1.
            int siteId = 1;
            if (!int.TryParse(reg.GetValue("WebSite").ToString(), out siteId))
            {
                siteId = 1;
            }

            ServerManager server = new ServerManager();

            // Maps the stored IIS site id to its name; when no site has that id, the WebSite key
            // stays unset and cboWebSite keeps the default from Initialize.
            foreach (var site in server.Sites)
            {
                if (site.Id == siteId)
                {
                    runtime.Session[AppConfig.Bootstrapper.WebSite] = site.Name;
                    runtime.Session[AppConfig.CustomDialog.cboWebSite] = site.Name;
                    break;
                }
            }

            var webSecLvl = reg.GetValue("WebSiteSecurityLevel").ToString();

            WebSecrity webSite = WebSecrity.Medium;
            // An unparsable level keeps the access level set by Initialize; Enum.TryParse also
            // accepts numeric text, which is then written back through ToString.
            if (System.Enum.TryParse<WebSecrity>(webSecLvl, out webSite))
            {
                runtime.Session[AppConfig.CustomDialog.cboAccessLevel] = webSite.ToString();
            }

            runtime.Session[AppConfig.CustomDialog.txtCmKey] = keyBackupFolder;
            // Replaces the "0" placeholder that Initialize sets.
            runtime.Session[AppConfig.InstallDef.CURRENT_BUILD_NUMBER] = tvcshotfixver;
            
            // Runs last, so the SQL server and database name it reads replace the values set
            // above.
            GetDataSourceInfo();

        }

        /// <summary>
        /// Reads the SQL server, database name and stored SQL credentials for migration. It opens
        /// the key read-only, and the key must exist.
        /// </summary>
        private void GetDataSourceInfo()
        {
            var reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlmeZo\\TVCS");

            // SQLServer is copied only when present; DBName is cast directly, so a missing value
            // stores null.
            if (reg.GetValue("SQLServer") != null)
            {
                runtime.Session[AppConfig.CustomDialog.txrSqlServer] = (string)reg.GetValue("SQLServer");
            }
            runtime.Session[AppConfig.CustomDialog.txtDbName] = (string)reg.GetValue("DBName");

            var install_folder = (string)reg.GetValue("HomeDirectory");

            // DataSource.xml is read from HomeDirectory itself, not from the parent path used as
            // the install path.
            if (!string.IsNullOrEmpty(install_folder))
            {

                // FileShare.ReadWrite lets the file be opened while another process has it open
                // for writing.
                using (var srDataSource = new StreamReader(new FileStream(Path.Combine(install_folder, "DataSource.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    XPathDocument docDataSourceConfig = new XPathDocument(srDataSource);
                    var iter = docDataSourceConfig.CreateNavigator().Select("/DataSource/Source");

                    if (null == iter)
                    {
                        return;
                    }

                    // Only the first Source element is read.
                    iter.MoveNext();

                    runtime.Session[AppConfig.CustomDialog.txtSqlName] = iter.Current.GetAttribute("ID", "");

                    // The stored password is decoded through EncryptDecrypt.NewDecryptStr before
                    // it reaches the session.
                    runtime.Session[AppConfig.CustomDialog.txtSqlPassword] = new EncryptDecrypt().NewDecryptStr(iter.Current.GetAttribute("Password", ""));
                }
            }

        }

    
        /// <summary>
        /// 顯示遷移精靈窗格
        /// </summary>
        private void ShowMigrationDialogs()
        {
            // The migration sequence keeps only the EULA, environment, progress and finish pages,
            // because the other settings were loaded by MigrateInitialize.
            magagedUI = new ManagedUI(runtime, this);

            magagedUI.InstallDialogs.Add<MigrationDialog>();

            //add the EulaDialog form
            magagedUI.InstallDialogs.Add<EulaDialog>();

            //add the EnvironmentDialog form
            magagedUI.InstallDialogs.Add<EnvironmentDialog>();

            //add the Customized Progress form
            magagedUI.InstallDialogs.Add<ProgressDialog>();

            //finally add the FinishDialog form
            magagedUI.InstallDialogs.Add<FinishDialog>();

            //start to use the custom form above
            magagedUI.Start();
        }

        /// <summary>
        /// Shows a single FailDialog; by this point OnDetectComplete has stored the combined
        /// failure text under conditionCheck in the session.
        /// </summary>
        private void OnCondtionCheckFail()
        {
            magagedUI = new ManagedUI(runtime, this);

            magagedUI.InstallDialogs.Add<FailDialog>();

            magagedUI.Start();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        void Initialize()
        {
            //Delete old log files in temp folders
            LogFileHandler fileHandler = new LogFileHandler() { BootstrapperApp = this };
            // Temporary-folder logs from earlier runs are removed before this run writes new ones.
            fileHandler.RemoveOldLogFilesInTempFolder();

            InstallConfig config = null;
            // Any argument beginning with INSTALLCONFIG= names a UTF-8 JSON file that presets the
            // wizard values. Each match is processed, so a later readable file replaces an earlier
            // one, and a later parse failure resets config to null.
            string[] cmdLineArgs = this.Command.GetCommandLineArgs();

            //get language information
            string language = (this.Engine.StringVariables.Contains(AppConfig.Bootstrapper.Languages) &&
                this.Engine.StringVariables[AppConfig.Bootstrapper.Languages] != null) ?
                this.Engine.StringVariables[AppConfig.Bootstrapper.Languages] : "en_US";

            // Read TMCM Install Config on cmd trun on
            if (cmdLineArgs != null)
            {
                foreach (var param in cmdLineArgs)
                {
                    if (param.StartsWith("INSTALLCONFIG="))
                    {
                        String installConfig = (param.Split('='))[1];
                        if (File.Exists(installConfig))
                        {
                            try
                            {
                                config = File.ReadAllText(installConfig, Encoding.UTF8).JsonConvertTo<InstallConfig>();
                            }
                            catch (Exception ex)
                            {
                                Engine.Log(LogLevel.Error, string.Format("<ERROR> Initialize: Fail to parse the install config. Exception={0}", ex.ToString()));
                                config = null;
                            }
                        }
                    }
                }
            }

            // A new runtime starts in the INIT state; the migration and uninstall setup methods
            // later reassign its State, Action and session values.
            runtime = new AppRuntime();
            runtime.State = ((int)ACTION.INIT);

            //initialize runtime session
            if (config != null)
            {
                runtime.Session.Add(AppConfig.CustomDialog.txtInstallPath, config.DestFilePath);
                runtime.Session.Add(AppConfig.CustomDialog.txtActivationKey, config.ActivationKey);
                runtime.Session.Add(AppConfig.CustomDialog.cboIndustry, config.IndustryID);
                runtime.Session.Add(AppConfig.CustomDialog.cboAccessLevel, config.WebSecurityLevel);
                runtime.Session.Add(AppConfig.CustomDialog.cboWebSite, config.WebSite);
                runtime.Session.Add(AppConfig.CustomDialog.cboIpAddress, config.WebAddress);
                runtime.Session.Add(AppConfig.CustomDialog.txtSSLPort, config.WebSiteSSL);
                runtime.Session.Add(AppConfig.CustomDialog.txtTcpPort, config.WebSiteTCP);

                runtime.Session.Add(AppConfig.CustomDialog.txtCmKey, config.KeyBackupPath);

                // With InstallSQLExpress "1", the server becomes the local SQLEXPRESS instance and
                // the account becomes "sa", ignoring DbServer and DbAccount.
                runtime.Session.Add(AppConfig.CustomDialog.pnlSqlServer, config.InstallSQLExpress == "1" ? "radSqlExpress" : "radSqlServer");
                runtime.Session.Add(AppConfig.CustomDialog.txrSqlServer, config.InstallSQLExpress == "1" ? "(local)\\SQLEXPRESS" : config.DbServer);
                // Only the exact DbMode "Sql" selects SQL authentication; any other value selects
                // Windows authentication.
                runtime.Session.Add(AppConfig.CustomDialog.gpSqlAutheniation, config.DbMode == "Sql" ? "radSqlAccount" : "radWindowsAccount");

                runtime.Session.Add(AppConfig.CustomDialog.txtSqlName, config.InstallSQLExpress == "1" ? "sa" : config.DbAccount);
                runtime.Session.Add(AppConfig.CustomDialog.txtSqlPassword, config.DbPassword);
                runtime.Session.Add(AppConfig.CustomDialog.txtDbName, config.DbDatabase);

                runtime.Session.Add(AppConfig.CustomDialog.txtUserID, config.SuperUserId);
                runtime.Session.Add(AppConfig.CustomDialog.txtFullName, config.SuperUserFullName);

                runtime.Session.Add(AppConfig.CustomDialog.txtPassword, config.SuperUserPwd);
                // The confirmation field receives the same password, so the pair matches when the
                // user page validates it.
                runtime.Session.Add(AppConfig.CustomDialog.txtPasswordConfirm, config.SuperUserPwd);

                runtime.Session.Add(AppConfig.CustomDialog.txtEmailAddress, config.SuperUserMail);

                runtime.Session.Add(AppConfig.Bootstrapper.IsDropDb, config.IsDropDb);

            }
            else
            {
                //install path
                runtime.Session.Add(AppConfig.CustomDialog.txtInstallPath, "C:\\Program Files (x86)\\Examplesoft");
                // Without a config file, these defaults target a local SQL Express instance with
                // SQL authentication and leave the administrator fields empty for the user to fill
                // in.
                runtime.Session.Add(AppConfig.CustomDialog.txtActivationKey, "");
                runtime.Session.Add(AppConfig.CustomDialog.cboIndustry, "Not_specilied");

                //site list
                runtime.Session.Add(AppConfig.CustomDialog.cboWebSite, "Default Web Site");
                runtime.Session.Add(AppConfig.CustomDialog.cboIpAddress, "Default");

                //access level
                runtime.Session.Add(AppConfig.CustomDialog.txtSSLPort, "443");
                runtime.Session.Add(AppConfig.CustomDialog.txtTcpPort, "80");
                runtime.Session.Add(AppConfig.CustomDialog.cboAccessLevel, "Medium");

                runtime.Session.Add(AppConfig.CustomDialog.txtCmKey, "C:\\Program Files (x86)\\Examplesoft\\CmKeyBackup");

                //Database local account
                runtime.Session.Add(AppConfig.CustomDialog.pnlSqlServer, "radSqlExpress");
                runtime.Session.Add(AppConfig.CustomDialog.txrSqlServer, "(local)\\SQLEXPRESS");
                runtime.Session.Add(AppConfig.CustomDialog.gpSqlAutheniation, "radSqlAccount");
                
                //database tab
                runtime.Session.Add(AppConfig.CustomDialog.txtSqlName, "sa");
                runtime.Session.Add(AppConfig.CustomDialog.txtSqlPassword, "");
                runtime.Session.Add(AppConfig.CustomDialog.txtDbName, AppConfig.InstallDef.DB_DEFAULT_NAME);


                //root information
                runtime.Session.Add(AppConfig.CustomDialog.txtUserID, "");
                runtime.Session.Add(AppConfig.CustomDialog.txtFullName, "");

                runtime.Session.Add(AppConfig.CustomDialog.txtPassword, "");
                runtime.Session.Add(AppConfig.CustomDialog.txtPasswordConfirm, "");

                runtime.Session.Add(AppConfig.CustomDialog.txtEmailAddress, "");

                //db name
                runtime.Session.Add(AppConfig.Bootstrapper.IsDropDb, "0");
            }

            runtime.Session.Add(AppConfig.Bootstrapper.Languages, language);


            // Version strings come from C header defines beside the executable, read with the
            // system ANSI code page; a missing file makes the StreamReader constructor throw.
            using (System.IO.StreamReader srVersion = new System.IO.StreamReader(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TmVersion.h"), System.Text.Encoding.Default))
            {
                while (!srVersion.EndOfStream)
                {
                    string line = srVersion.ReadLine();
                    // Each matching line has its macro name removed and is trimmed and unquoted;
                    // for example, #define TM_VERSION_SZ "1.2" yields 1.2. A repeated define
                    // replaces the earlier value.
                    if (line.IndexOf("#define TM_DISPLAY_VERSION_SZ") >= 0)
                    {
                        line = line.Replace("#define TM_DISPLAY_VERSION_SZ", "").Trim().Replace("\"", "");

                        if (runtime.Session.ContainsKey(AppConfig.Bootstrapper.DisplayVersion))
                        {
                            runtime.Session[AppConfig.Bootstrapper.DisplayVersion] = line;
                        }
                        else
                        {
                            runtime.Session.Add(AppConfig.Bootstrapper.DisplayVersion, line);
                        }
                    }
                    else if (line.IndexOf("#define TM_VERSION_SZ") >= 0)
                    {
                        // The main version string fills both the Version and Menu_Ver entries.
                        line = line.Replace("#define TM_VERSION_SZ", "").Trim().Replace("\"", "");

                        if (runtime.Session.ContainsKey(AppConfig.Bootstrapper.Version))
                        {
                            runtime.Session[AppConfig.Bootstrapper.Version] = line;
                        }
                        else
                        {
                            runtime.Session.Add(AppConfig.Bootstrapper.Version, line);
                        }

                        if (runtime.Session.ContainsKey(AppConfig.Bootstrapper.Menu_Ver))
                        {
                            runtime.Session[AppConfig.Bootstrapper.Menu_Ver] = line;
                        }
                        else
                        {
                            runtime.Session.Add(AppConfig.Bootstrapper.Menu_Ver, line);
                        }
                    }
                    else if (line.IndexOf("#define TM_SERVICE_PACK_VERSION_SZ") >= 0)
                    {
                        line = line.Replace("#define TM_SERVICE_PACK_VERSION_SZ", "").Trim().Replace("\"", "");

                        if (runtime.Session.ContainsKey(AppConfig.Bootstrapper.ServicePackVersion))
                        {
                            runtime.Session[AppConfig.Bootstrapper.ServicePackVersion] = line;
                        }
                        else
                        {
                            runtime.Session.Add(AppConfig.Bootstrapper.ServicePackVersion, line);
                        }
                    }
                    else if (line.IndexOf("#define TM_PACTCH_VERSION_SZ") >= 0)
                    {
                        line = line.Replace("#define TM_PACTCH_VERSION_SZ", "").Trim().Replace("\"", "");

                        if (runtime.Session.ContainsKey(AppConfig.Bootstrapper.PatchVersion))
                        {
                            runtime.Session[AppConfig.Bootstrapper.PatchVersion] = line;
                        }
                        else
                        {
                            runtime.Session.Add(AppConfig.Bootstrapper.PatchVersion, line);
                        }
                    }
                    else if (line.IndexOf("#define TM_REPACK_VERSION_SZ") >= 0)
                    {
                        line = line.Replace("#define TM_REPACK_VERSION_SZ", "").Trim().Replace("\"", "");

                        if (runtime.Session.ContainsKey(AppConfig.Bootstrapper.RepackVersion))
                        {
                            runtime.Session[AppConfig.Bootstrapper.RepackVersion] = line;
                        }
                        else
                        {
                            runtime.Session.Add(AppConfig.Bootstrapper.RepackVersion, line);
                        }
                    }
                }
            }

            using (System.IO.StreamReader srBuildNumber = new System.IO.StreamReader(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TmBuild.h"), System.Text.Encoding.Default))
            {
                while (!srBuildNumber.EndOfStream)
                {
                    string line = srBuildNumber.ReadLine();
                    // Only the first TM_BUILD_SZ line is used; the loop stops there even if the
                    // value is rejected.
                    if (line.IndexOf("#define TM_BUILD_SZ") >= 0)
                    {
                        line = line.Replace("#define TM_BUILD_SZ", "").Trim().Replace("\"", "");
                        int build_number = -1;

                        // A build number is stored only if it is a positive integer. For example,
                        // "1234" is written both to the session and to the engine variable of the
                        // same name, while "0" or "abc" leaves both unset.
                        if (int.TryParse(line, out build_number) && build_number > 0)
                        {
                            runtime.Session[AppConfig.Bootstrapper.Build_Number] = line;
                            this.Engine.StringVariables[AppConfig.Bootstrapper.Build_Number] = line;
                        }

                        break;
                    }
                }
            }

           

            //send feedback
            runtime.Session.Add(AppConfig.CustomDialog.chkFeedback, true.ToString());

            runtime.Session.Add(AppConfig.CustomDialog.cboSecurityLevel, "Medium");

            //cm key
            runtime.Session.Add(AppConfig.CustomDialog.isTxtCmKeyInit, "1");
            runtime.Session.Add(AppConfig.CustomDialog.IsCmKeyReuse, "0");

            //environment available size
            runtime.Session.Add(AppConfig.CustomDialog.txtAvailable, "0 MB");

            runtime.Session.Add(AppConfig.CustomDialog.picActivationKeyOK, false.ToString());

            //host address
            runtime.Session.Add(AppConfig.CustomDialog.cboFQDN, "FQDN_LastDefault"); //use Last Registered FQDN by default
            runtime.Session.Add(AppConfig.CustomDialog.txtIpAddress, "127.0.0.1");
            runtime.Session.Add(AppConfig.CustomDialog.gpHostAddress_Checked, "radIpAddress");
            runtime.Session.Add(AppConfig.CustomDialog.cboFQDN_ShowMessagebox, false.ToString());

            //agent connection
            runtime.Session.Add(AppConfig.CustomDialog.gpSourceMsg_Checked, "radSourceDirect");
            runtime.Session.Add(AppConfig.CustomDialog.gpRouteMsg_Checked, "radRouteDirect");
            runtime.Session.Add(AppConfig.CustomDialog.txtSourceIP, "127.0.0.1");
            runtime.Session.Add(AppConfig.CustomDialog.txtSourcePort, "8000");

            // A "0" placeholder for migration; MigrateInitialize replaces it with the registered
            // hotfix version.
            runtime.Session.Add(AppConfig.InstallDef.CURRENT_BUILD_NUMBER, "0");
            runtime.Session.Add(AppConfig.InstallDef.InstallVC20152019, "0");

        }


        /// <summary>
        /// Reconstructs the install path, web site and database credentials of the installed
        /// product so the uninstall pages can remove them. The registry key and its Language value
        /// must exist, or the calls throw.
        /// </summary>
        private void UninstallInitialize()
        {
            var reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlmeZo\\TVCS", true);

            // Missing values fall back to an empty path and site id "0", which leaves the site
            // name empty.
            var installFolder = (reg.GetValue(AppConfig.InstallDef.TVCS_REG_HOMEDIR) ?? string.Empty).ToString();

            var webIdStr = (reg.GetValue(AppConfig.InstallDef.TVCS_REG_WEBSITE) ?? "0").ToString();
            long webSiteId;
            if(!long.TryParse(webIdStr,out webSiteId))
            {
                webSiteId = 0;
            }
            var webappName = string.Empty;

            //Uninstall pre date to dot12, the tvcs_reg_website record id
            if (webSiteId > 0)
            {
                // Looks up the site by its IIS id; a site that is no longer there leaves
                // webappName empty, so no connection string is read.
                var webSite = Common.Utility.GetWebSites().FirstOrDefault(i => i.Id == webSiteId);

                if (webSite != null)
                {
                    webappName = webSite.Name;
                }
                    
            }
            
            SqlConnectionStringBuilder dbSetting = null;

            // The connection string is read only when the IIS site id resolves to a site name.
            if (!string.IsNullOrEmpty(webappName))
            {
                var webAppDir = Path.Combine(installFolder, AppConfig.InstallDef.WEBAPP_VIR_DIR);

                // the site's web.config opened as a file: outside ASP.NET, Mono's mapped web configuration reads the program's own .exe.config
                var webConfig = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(webAppDir, "web.config") }, System.Configuration.ConfigurationUserLevel.None);
                // The named connection string must exist in web.config; if it does not, the
                // collection returns null and ToString throws.
                var mars_dbstr = webConfig.ConnectionStrings.ConnectionStrings[AppConfig.InstallDef.CM_CONNECTION_STRING_NAME].ToString();

                dbSetting = new SqlConnectionStringBuilder(mars_dbstr);
            }

            runtime.Action = LaunchAction.Uninstall;
            runtime.State = ((int)ACTION.INIT);
            runtime.Session[AppConfig.Bootstrapper.Languages] = reg.GetValue("Language").ToString();
            // HomeDirectory is the product's "Control Manager" folder; the install path is its parent, as the install used it.
            runtime.Session[AppConfig.CustomDialog.txtInstallPath] = installFolder.IndexOf("Control Manager") > -1 ? Directory.GetParent(installFolder).FullName : installFolder;
            runtime.Session[AppConfig.CustomDialog.cboWebSite] = webappName;

            if (dbSetting != null)
            {

                runtime.Session[AppConfig.CustomDialog.txrSqlServer] = dbSetting.DataSource;
                runtime.Session[AppConfig.CustomDialog.txtDbName] = dbSetting.InitialCatalog;

                runtime.Session[AppConfig.CustomDialog.txtSqlName] = dbSetting.UserID;
                runtime.Session[AppConfig.CustomDialog.txtSqlPassword] = dbSetting.Password;

                runtime.Session[AppConfig.CustomDialog.gpSqlAutheniation] = dbSetting.IntegratedSecurity ? "radWindowsAccount" : "radSqlAccount";
                // With integrated security the connection string holds no SQL user, so the
                // credentials are taken from the first Source entry in DataSource.xml and its
                // password is decoded.
                if (dbSetting.IntegratedSecurity)
                {
                    using (var srDataSource = new StreamReader(new FileStream(Path.Combine(installFolder, "DataSource.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        XPathDocument docDataSourceConfig = new XPathDocument(srDataSource);
                        var iter = docDataSourceConfig.CreateNavigator().Select("/DataSource/Source");
                        if (null != iter)
                        {
                            iter.MoveNext();

                            runtime.Session[AppConfig.CustomDialog.txtSqlName] = iter.Current.GetAttribute("ID", "");
                            runtime.Session[AppConfig.CustomDialog.txtSqlPassword] = new EncryptDecrypt().NewDecryptStr(iter.Current.GetAttribute("Password", ""));

                        }
                    }
                }

            }

        }
        /// <summary>
        /// 执行反安装模式
        /// </summary>
        void OnUninstallMode()
        {
            // The session must be filled before the dialogs are built so they show the installed
            // values.
            UninstallInitialize();
            ShowUnInstallDialogs();
        }
        /// <summary>
        /// 执行安装模式
        /// </summary>
        void OnInstallMode()
        {
            // Install mode uses the defaults or config values set by Initialize without further
            // loading.
            ShowInstallDialogs();
        }
        /// <summary>
        /// Logs only each package's detected state; it does not affect the conditions.
        /// </summary>
        void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            LogMessage(string.Format("MainInstaller.OnDetectPackageComplete() >>>"));
            LogMessage(string.Format("MainInstaller.OnDetectPackageComplete: Package ID={0}, State={1}", e.PackageId, e.State.ToString()));
            LogMessage(string.Format("MainInstaller.OnDetectPackageComplete() <<<"));
        }

        /// <summary>
        /// Runs after detection and combines every check into one pass or fail result plus a bullet
        /// list of reasons, then releases the waiting Run thread. All failures are collected rather
        /// than stopping at the first.
        /// </summary>
        void OnDetectComplete(object sender, DetectCompleteEventArgs args)
        {

            //check bal condition
            string failMessage = string.Empty;
            bool status = true;
            foreach (var balCondition in baData.Data.BalConditions)
            {
                if (Engine.EvaluateCondition(balCondition.Condition) == false)
                {
                    status = false;

                    // Messages are joined one per line with a "- " prefix; for example, two
                    // failures give "- A\n- B".
                    if (!string.IsNullOrEmpty(failMessage))
                    {
                        failMessage = failMessage + "\n- " + Engine.FormatString(balCondition.Message);
                    }
                    else
                    {
                        failMessage = "- " + Engine.FormatString(balCondition.Message);
                    }
                  
                }
            }

              // Version 6.2 is Windows 8 or Server 2012, where a batch file beside the assembly
              // checks for an update by the id passed as its argument. A nonzero exit code adds a
              // failure.
              if (Environment.OSVersion.Version.Major == 6
                && Environment.OSVersion.Version.Minor == 2)
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CheckWindowUpdate.bat"), "KB2999226")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    Verb = "runas"
                };

                var process = Process.Start(processStartInfo);
                // Blocks detection completion until the batch file finishes.
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    string errorMessage = Properties.Resources.ErrMsg_CheckKB2999226;

                    status = false;

                    if (!string.IsNullOrEmpty(failMessage))
                    {
                        failMessage = failMessage + "\n- " + errorMessage;
                    }
                    else
                    {
                        failMessage = "- " + Engine.FormatString(errorMessage);
                    }
                }
            }


            // Only install runs check versions. They pass when no version is registered, when the
            // registered version is older, or when it is the same version with a higher build. For
            // example, with equal versions, BUILD_NUMBER 120 against CurrentHotifxBuildNumber 110
            // passes, while 110 against 110 fails.
            if (Command.Action == LaunchAction.Install)
            {
                string bal_condition = "(TMCMVersion AND TMCMVersion = VERSION AND BUILD_NUMBER > CurrentHotifxBuildNumber) " +
                                        "OR NOT (TMCMVersion) " +
                                        "OR TMCMVersion < VERSION";
                var errMsg = Properties.Resources.ErrMsg_DuplicateInstalled;

                if (Engine.EvaluateCondition(bal_condition) == false)
                {
                    status = false;
                    if (!string.IsNullOrEmpty(failMessage))
                    {
                        failMessage = failMessage + "\n- " + errMsg;
                    }
                    else
                    {
                        failMessage = "- " + Engine.FormatString(errMsg);
                    }
                }
            }




            // Must be set before wait.Set, because Run reads it as soon as WaitOne returns.
            balConditionStatus = status;

            if (!balConditionStatus)
            {
                // The failure text is stored only on failure, where the fail dialog can read it
                // from the session.
                runtime.Session.Add(AppConfig.CustomDialog.conditionCheck, failMessage);
            }
            // Without this Set, Run would block forever in WaitOne.
            wait.Set();
        }

        /// <summary>
        /// Logs the status, result and restart state reported when applying finishes.
        /// </summary>
        void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            LogMessage(string.Format("MainInstaller.OnApplyComplete() >>>"));
            LogMessage(string.Format("MainInstaller.OnApplyComplete: Status={0}, Result={1}, Restart={2}", e.Status.ToString(), e.Result.ToString(), e.Restart.ToString()));
            LogMessage(string.Format("MainInstaller.OnApplyComplete() <<<"));
        }



        /// <summary>
        /// Builds the full install wizard in page order, from welcome through EULA, environment,
        /// folder, activation, web, key, user and database settings, to progress and finish, then
        /// starts it. It always returns true.
        /// </summary>
        bool ShowInstallDialogs()
        {
            this.magagedUI = new ManagedUI(this.runtime, this);
           
            //NEW ADD: Create the actions for the UI to execute
            this.magagedUI.InstallDialogs.Add<WelcomeDialog>();
            this.magagedUI.InstallDialogs.Add<EulaDialog>();

            //add the EnvironmentPicture form
            this.magagedUI.InstallDialogs.Add<EnvironmentDialog>();

            //add the InstallFolder form
            this.magagedUI.InstallDialogs.Add<InstallFolderDialog>();

            //add the Activation form
            this.magagedUI.InstallDialogs.Add<ActivationDialog>();

            //add the Web setting form
            this.magagedUI.InstallDialogs.Add<WebInfoDialog>();

            //add the Control Manager key form
            this.magagedUI.InstallDialogs.Add<CmKeyDialog>();

           
            //add the User form
            this.magagedUI.InstallDialogs.Add<UserDialog>();

            //add the Database form
            this.magagedUI.InstallDialogs.Add<DatabaseDialog>();

            //add the Customized Progress form
            this.magagedUI.InstallDialogs.Add<ProgressDialog>();

            //finally add the FinishDialog form
            this.magagedUI.InstallDialogs.Add<FinishDialog>();

            //start to use the custom form above
            this.magagedUI.Start();
            return true;
        }

        /// <summary>
        /// 显示反安装精灵
        /// </summary>


        bool ShowUnInstallDialogs()
        {
            // The uninstall sequence has just a confirmation page, progress and a finish page; the
            // values come from UninstallInitialize.
            this.magagedUI = new ManagedUI(this.runtime, this);



            //NEW ADD: Create the actions for the UI to execute
            this.magagedUI.InstallDialogs.Add<UninstallDialog>();
            this.magagedUI.InstallDialogs.Add<ProgressDialog>();
            this.magagedUI.InstallDialogs.Add<FinishRemoveDialog>();


            //start to use the custom form above
            this.magagedUI.Start();
            return true;
        }

        /// <summary>
        /// Writes at Standard level to the engine's log, which Run later zips with the other logs.
        /// </summary>
        private void LogMessage(string message)
        {
            Engine.Log(LogLevel.Standard, message);
        }
    }
}
