/*
 * Writes the product's install settings into the Windows registry as a final install step. Main
 * first builds its collaborators from the injected factory delegates. It then encrypts an install
 * timestamp and stores it through the config API, and registers a .NET assembly. Next it walks an
 * ordered list of registry entries, taken mostly from the shared Session dictionary, and writes
 * each one as a string value. A required entry that fails to write, or an optional entry with an
 * empty name, ends Main early without marking success; otherwise one DWord entry is written under
 * both the 32-bit and 64-bit views before Result is marked successful.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using Microsoft.Win32;

namespace RenmeNo.Factories
{
    /// <summary>
    /// Products registry
    /// </summary>
    public class RegProductInfoFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Factories supplied by the caller; Main invokes them, so the web, config, setting and
        /// registry objects are created only when the action runs, using the install directory and
        /// site read from Session.
        /// </summary>
        private Func<string, IWeb> funcWeb { get; set; }
        private Func<string, string, ITMICfgApi> funcBRAVIBEXCfgApi { get; set; }
        private Func<string, string, ITMISettingUtil> funcBRAVIBEXSettingUtil { get; set; }
        private Func<RegistryViewEx, IRegistryKey> funRegistryKey { get; set; }

        /// <summary>
        /// Instances built in Main from the delegates above; they remain null until Main runs.
        /// After a full run iRegistryKey holds the 64-bit view object, because funcRegProductInfo
        /// reassigns it for each view.
        /// </summary>
        public IWeb iWeb { get; private set; }
        public ITMICfgApi iBRAVIBEXCfgApi { get; private set; }
        public ITMISettingUtil iBRAVIBEXSettingUtil { get; private set; }
        public IRegistryKey iRegistryKey { get; private set; }
        public IExecCommand iExec { get; private set; }

        /// <summary>
        /// Only stores the factories and the command runner; no collaborator is created and nothing
        /// is written until Main is called.
        /// </summary>
        public RegProductInfoFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, Func<string, IWeb> funcWeb, Func<string, string, ITMICfgApi> funcBRAVIBEXCfgApi, Func<string, string, ITMISettingUtil> funcBRAVIBEXSettingUtil, Func<RegistryViewEx, IRegistryKey> funRegistryKey, IExecCommand iExec) : base(log, session)
        {
            this.funcWeb = funcWeb;
            this.funcBRAVIBEXCfgApi = funcBRAVIBEXCfgApi;
            this.funcBRAVIBEXSettingUtil = funcBRAVIBEXSettingUtil;
            this.funRegistryKey = funRegistryKey;
            this.iExec = iExec;
        }


        Modules.Adapter IActionInstall.Main()
        {
            // The install directory is the Session destination path joined with the fixed product
            // subfolder; the config and setting DLLs are loaded from it and it is also written as
            // the home directory.
            var targetDir = Path.Combine(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH);
            iWeb = funcWeb(Session[AppConfig.Bootstrapper.WebSite]);
            iBRAVIBEXCfgApi = funcBRAVIBEXCfgApi(targetDir, AppConfig.InstallDef.BRAVIBEXCfgApiDll);
            iBRAVIBEXSettingUtil = funcBRAVIBEXSettingUtil(targetDir, AppConfig.InstallDef.BRAVIBEXSettingUtilDll);
            // This default-view key object is the one the main write loop below uses.
            iRegistryKey = funRegistryKey(RegistryViewEx.Default);

            var szEncryptValue = string.Empty;
            // Encrypts the current time and saves it via the config API; on success it stores the
            // cipher text in szEncryptValue and returns true. Its result becomes the required flag
            // of the install-date entry, so if either step fails that entry is passed over rather
            // than written with an empty value.
            Func<bool> funcPreProcess = () =>
            {
                bool boReturn = false;
                // Seconds elapsed since DateTime.MinValue, formatted from a double, serve as the
                // install timestamp.
                string strInstallDate = DateTime.Now.Subtract(DateTime.MinValue).TotalSeconds.ToString();
                Modules.Adapter adpEncrypt = iBRAVIBEXSettingUtil.BRAVIBEXSetting_DM_Encrypt(strInstallDate);
                if (adpEncrypt.State != ResultState.Success)
                {
                    this.Log(LogLevelEx.WARN, LogFormatManager.BRAVIBEXSetting_DM_Encrypt.xFormatOf(strInstallDate));
                    return boReturn;
                }
                else
                {
                    // The encrypted value goes to the config store first; the registry copy is
                    // only written if this succeeds.
                    if (iBRAVIBEXCfgApi.BRAVIBEX_setCfgData(AppConfig.BRAVIBEXConfigDef.CFG_DM_TMS_INSTALL_DATE, adpEncrypt.Outstring).State != ResultState.Success)
                    {
                        this.Log(LogLevelEx.ERROR, LogFormatManager.BRAVIBEX_setCfgData.xFormatOf(AppConfig.BRAVIBEXConfigDef.CFG_DM_TMS_INSTALL_DATE, adpEncrypt.Outstring));
                    }
                    else
                    {
                        szEncryptValue = adpEncrypt.Outstring;
                        boReturn = true;
                    }
                }
                return boReturn;
            };

            // Registers the log aggregation assembly with /codebase and a quoted full path, so
            // spaces in targetDir stay in one argument. Returning false turns its placeholder list
            // entry into a non-required, empty-named entry, which stops the main loop.
            Func<bool> funcRegTVCSAggregateModule = () =>
            {
                var strCmd = string.Format("/codebase \"{0}\"", Path.Combine(targetDir, AppConfig.InstallDef.LOG_AGGREGATE_MODULE_DLL));
                if (iExec.RegisterDotNetAssembly(strCmd).Exec.State != ResultState.Success)
                {
                    this.Log(LogLevelEx.WARN, LogFormatManager.ErrorRegisterDotNetAssemblyCmd.xFormatOf(strCmd));
                    return false;
                }
                return true;
            };

            // Writes each entry of regList under the given registry view, replacing iRegistryKey
            // with a key object for that view. Failed writes and empty-named optional entries are
            // logged and skipped, and the lambda returns true in every case, so later entries are
            // still attempted.
            Func<List<(bool required, string regKey, string regName, string regValue, RegistryValueKind regValueKind)>, RegistryViewEx, bool> funcRegProductInfo = (List<(bool required, string regKey, string regName, string regValue, RegistryValueKind regValueKind)> regList, RegistryViewEx regType) =>
            {
                iRegistryKey = funRegistryKey(regType);
                foreach (var (required, regKey, regName, regValue, regValueKind) in regList)
                {
                    if (required && (!string.IsNullOrEmpty(regName) && (iRegistryKey.RegProductInfo(regKey, regName, regValue, regValueKind).State != ResultState.Success)))
                    {
                        this.Log(LogLevelEx.WARN, LogFormatManager.ErrorRegProductInfo.xFormatOf(regKey, regName, regValue));
                        continue;
                    }
                    else if (!required && string.IsNullOrEmpty(regName))
                    {
                        this.Log(LogLevelEx.WARN, LogFormatManager.ErrorRegProductInfo.xFormatOf(regKey, regName, regValue));
                        continue;
                    }
                }
                return true;
            };

            // If the product root key or its installed-version value is missing, 8.0 is assumed.
            // The value is read directly through Microsoft.Win32, read-only, before the list below
            // overwrites it, so it records the version being replaced.
            var installedVersion = "8.0";
            var installedKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AppConfig.InstallDef.TVCS_REG_ROOT, false);
            if (installedKey != null)
            {
                installedVersion = installedKey.GetValue(AppConfig.InstallDef.TVCS_REG_INSTALLED_VER, installedVersion).ToString().Trim();
            }

            // Entries are written in list order, but building the list already runs funcPreProcess
            // and funcRegTVCSAggregateModule, before any registry write. In the install-date tuple
            // funcPreProcess() is evaluated before szEncryptValue is read, so the tuple carries
            // the fresh cipher text. Derived values: DbMode "Windows" gives NT auth "1"; security
            // level "Low" picks the TCP port, any other the SSL port; language "en-US" becomes
            // "en_US"; the level name is parsed to its WebSecrity number. The SQL Express version
            // entry is required only when InstallSQLExpress is "1".
            var paramList80 = new List<(bool required, string regKey, string regName, string regValue)>()
            {
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_HOMEDIR                         , targetDir),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_DBNAME                          , Session[AppConfig.Bootstrapper.DbDatabase]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_DB_NTAUTH                       , Session[AppConfig.Bootstrapper.DbMode] == DataBaseMode.Windows.ToString() ? "1" : "0"),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_SQL_SERVER                      , Session[AppConfig.Bootstrapper.DbServer]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_SQLEXPRESS                      , Session[AppConfig.Bootstrapper.InstallSQLExpress]),
                (Session[AppConfig.Bootstrapper.InstallSQLExpress] != null && Session[AppConfig.Bootstrapper.InstallSQLExpress] == "1", AppConfig.InstallDef.TVCS_REG_ROOT, AppConfig.InstallDef.TVCS_REG_SQLEXPRESS_VERSION     , Session[AppConfig.Bootstrapper.InstallSQLExpress]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_WEBSITE                         , iWeb.SiteId.ToString()),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_WEBSITE_SECURITY_LEVEL          , ((int)Enum.Parse(typeof(WebSecrity), Session[AppConfig.Bootstrapper.WebSecurityLevel])).ToString()),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_LANGUAGE                        , Session[AppConfig.Bootstrapper.Languages].ToString().Replace("-", "_")),
                (funcPreProcess(), AppConfig.InstallDef.TVCS_REG_ROOT                   , AppConfig.InstallDef.TVCS_REG_INSTALLED_DATE                  , szEncryptValue),

                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_USER_NAME                       , "Windows User"),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_COMPANY_NAME                    , ""),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_WEBADDRESS                      , Session[AppConfig.Bootstrapper.WebAddress]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_WEBPORT                         , Session[AppConfig.Bootstrapper.WebSecurityLevel] == WebSecrity.Low.ToString() ? Session[AppConfig.Bootstrapper.WebSiteTCP] : Session[AppConfig.Bootstrapper.WebSiteSSL]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_WEBPORT_SSL                     , Session[AppConfig.Bootstrapper.WebSiteSSL]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_WEBPORT_HTTP                    , Session[AppConfig.Bootstrapper.WebSiteTCP]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_WEBSERVER                       , "IIS"),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_KEY_BACKUP_PATH                 , Session[AppConfig.Bootstrapper.KeyBackupPath]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_IPC_INTERNAL_KEY                , Guid.NewGuid().ToString()),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_IPC_BACKGROUND_SESSION          , Guid.NewGuid().ToString()),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TMCM_REG_SHORTCUT_FOLDER                 , AppConfig.InstallDef.TVCS_SHORTCUT_FOLDER_NAME),
                (true, AppConfig.InstallDef.TVCS_REG_CURRENT_ROOT                       , AppConfig.InstallDef.TVCS_REG_MAX_CGI_REQUEST_SIZE            , AppConfig.InstallDef.TVCS_MAX_CGI_REQUEST_SIZE.ToString()),
                (true, AppConfig.InstallDef.TVCS_REG_CURRENT_ROOT                       , AppConfig.InstallDef.TVCS_REG_MAX_CGI_FILE_DELEGATE_THREAD_COUNT , AppConfig.InstallDef.TVCS_MAX_CGI_FILE_DELEGATE_THREAD_COUNT.ToString()),
                (true, AppConfig.InstallDef.TVCS_REG_TIC_ROOT                           , AppConfig.InstallDef.TMCM_TIC_REG_HOME_DIR                    , targetDir),
                (true, AppConfig.InstallDef.TVCS_REG_TIC_ROOT                           , AppConfig.InstallDef.TMCM_TIC_REG_LOG_RECEIVE_TIME            , "No data to display"),
                (true, AppConfig.InstallDef.TVCS_REG_TIC_ROOT                           , AppConfig.InstallDef.TMCM_TIC_REG_PLUGIN_STATUS               , "Disconnected"),

                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_INSTALLED_VER                   , Session[AppConfig.Bootstrapper.Version]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_PREVIOUS_INSTALLED_VER          , installedVersion),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_INSTALLED_DISPLAY_VER           , Session[AppConfig.Bootstrapper.DisplayVersion]),

                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_BUILD_VER                       , Session[AppConfig.Bootstrapper.Build_Number]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_MENU_VER                        , Session[AppConfig.Bootstrapper.Menu_Ver]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_SERVICE_PACK_VER                , Session[AppConfig.Bootstrapper.ServicePackVersion]),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_REPACK_VER                      , Session[AppConfig.Bootstrapper.RepackVersion]),
                (true, AppConfig.InstallDef.TVCS_REG_HOTFIX_ROOT                        , AppConfig.InstallDef.TVCS_REG_SCM_UPDATE_VER                  , Session[AppConfig.Bootstrapper.Build_Number]),
                (true, AppConfig.InstallDef.TVCS_REG_HOTFIX_ROOT                        , AppConfig.InstallDef.TVCS_REG_HOTFIX_VER                      , Session[AppConfig.Bootstrapper.Build_Number]),
                (true, AppConfig.InstallDef.TVCS_REG_HOTFIX_ROOT                        , AppConfig.InstallDef.TVCS_REG_HOTFIX_SCHEMA_BUILD             , Session[AppConfig.Bootstrapper.Build_Number]),
                (true, AppConfig.InstallDef.TVCS_REG_HOTFIX_ROOT                        , AppConfig.InstallDef.TVCS_REG_HOTFIX_SERVICE_PACK_VER         , Session[AppConfig.Bootstrapper.ServicePackVersion]),
                (true, AppConfig.InstallDef.TVCS_REG_HOTFIX_ROOT                        , AppConfig.InstallDef.TVCS_REG_HOTFIX_PATCH_VER                , Session[AppConfig.Bootstrapper.PatchVersion]),
                (funcRegTVCSAggregateModule(), "", "", ""),
                (true, AppConfig.InstallDef.TVCS_REG_ROOT                               , AppConfig.InstallDef.TVCS_REG_SETUP_STATUS                    , "Complete")
            };

            // Every value here is written as a string. A required entry with a non-empty name is
            // written, and a failed write returns Result unmarked. A non-required, empty-named
            // entry (the assembly placeholder after a failed registration) also returns, so setup
            // status "Complete" is not written. A non-required entry with a name, such as a
            // skipped install date, is passed over silently.
            foreach (var (required, regKey, regName, regValue) in paramList80)
            {
                if (required && (!string.IsNullOrEmpty(regName) && (
                iRegistryKey.RegProductInfo(regKey, regName, regValue, RegistryValueKind.String).State != ResultState.Success)))
                {
                    this.Log(LogLevelEx.WARN, LogFormatManager.ErrorRegProductInfo.xFormatOf(regKey, regName, regValue));
                    return Result;
                }
                else if (!required && string.IsNullOrEmpty(regName))
                {
                    return Result;
                }
            }

            // A single DWord value of 1 named w3wp.exe, the IIS worker process, under the key
            // named by FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI; it is written to both the 32-bit
            // and 64-bit views.
            var paramList100 = new List<(bool required, string regKey, string regName, string regValue, RegistryValueKind regValueKind)>()
            {
                (true, AppConfig.InstallDef.FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI ,"w3wp.exe", "1", RegistryValueKind.DWord)
            };

            // Both views are always attempted, because funcRegProductInfo returns true even when
            // writes fail; individual failures appear only in the log.
            if (!funcRegProductInfo(paramList100, RegistryViewEx.Registry32) || !funcRegProductInfo(paramList100, RegistryViewEx.Registry64))
            {
                return Result;
            }


            // Result is marked successful only here, after every list entry and both view writes
            // have been processed.
            Result.State = ResultState.Success;
            return Result;
        }
    }
}
