/*
 * Writes installer choices into the product's XML configuration files under INSTALLDIR. It builds
 * a file wrapper from a setup utility loaded from the ExecSourcePath install folder. It first
 * obtains the API key through GuaranteeSystemConfApiKey, which is given both the DestFilePath and
 * the INSTALLDIR copies of the system configuration file. It then applies a fixed list of XPath
 * edits with EditConf, taking values from Session, from that key, or from constants. The first
 * failing step ends Main, and only a full run sets Result.State to Success.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    /// <summary>
    /// modify file content in Setup folder by config wix variable
    /// </summary>
    public class EditFilesContentFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Method type
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="dllFilename">dllFilename</param>
        /// <param name="result">Interfaces.ISetupUtility</param>
        private Func<string, string, ISetupUtility> funcSetupUtility { get; set; }

        /// <summary>
        /// Method type
        /// </summary>
        /// <param name="setupUtility">Interfaces.ISetupUtility</param>
        /// <param name="result">Interfaces.IFile</param>
        private Func<ISetupUtility, IFile> funcFile { get; set; }

        /// <summary>
        /// Gets Wrapper interfaces of SetupUtility
        /// </summary>
        public ISetupUtility iSetupUtility { get; private set; }

        /// <summary>
        /// Gets Wrapper interfaces File Utility
        /// </summary>
        public IFile iFile { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditFilesContentFactory"/> class.
        /// </summary>
        /// <param name="log">Writelog</param>
        /// <param name="session">session</param>
        /// <param name="funcSetupUtility">new instance of SetupUtility</param>
        /// <param name="funcFile">new instance of File</param>
        public EditFilesContentFactory(
            Action<LogLevelEx, string> log,
            Dictionary<string, string> session,
            Func<string, string, ISetupUtility> funcSetupUtility,
            Func<ISetupUtility, IFile> funcFile)
            : base(log, session)
        {
            // Only the factories are stored here, because the setup utility's location comes from
            // Session and is known only inside Main.
            this.funcSetupUtility = funcSetupUtility;
            this.funcFile = funcFile;
        }

        /// <summary>
        /// Mathod for override Interface.IActionInstall
        /// </summary>
        /// <returns>Result Task</returns>
        Adapter IActionInstall.Main()
        {
            // This path is used only to locate the setup utility DLL. The variable is reused for
            // INSTALLDIR a few lines further down.
            var setupUtilityDynamicPath = Path.Combine(
                this.Session[AppConfig.Bootstrapper.ExecSourcePath],
                AppConfig.InstallDef.TVCS_INSTALL_PATH);

            // Setup utility Wrapper
            var setupUtility = this.funcSetupUtility(
                                    setupUtilityDynamicPath,
                                    AppConfig.InstallDef.SetupUtilityDll);

            // iFile wraps the local setupUtility, and every file operation below goes through it.
            this.iFile = this.funcFile(setupUtility);

            //// get System Installdir Properties
            setupUtilityDynamicPath = this.Session["INSTALLDIR"];

            // From this point setupUtilityDynamicPath holds INSTALLDIR, so every file edited below
            // lives there. The message XPath and the m_apiKey parameter XPath are passed as two
            // separate parts.
            var reusltOutput = this.iFile.GuaranteeSystemConfApiKey(
                                Path.Combine(
                                    this.Session[AppConfig.Bootstrapper.DestFilePath],
                                    AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                                Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                                "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']", "/P[@Name='m_apiKey']");

            if (reusltOutput.State != ResultState.Success)
            {
                // Returns the callee's own Adapter instead of this.Result, so its State and
                // Outstring reach the caller directly.
                return reusltOutput;
            }

            // The key read by the call above is written back into m_apiKey by the list below.
            var value = reusltOutput.Outstring;
            // The list is built in full before the loop starts, so every Session lookup happens
            // first, and a missing key throws KeyNotFoundException before any file is edited.
            // m_strTMS_InstallPath gets a trailing backslash; for example, DestFilePath D:\App
            // gives D:\App\<install folder>\. m_strProtocol is http only when WebSecurityLevel is
            // exactly "Low", and https otherwise. The last two entries target the entity emulator
            // file.
            foreach (var (isExecuteable, xmlPath, xpath, value1) in new List<(bool IsExecuteable, string XmlPath, string Xpath, string Value)>
                        {
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_strTMS_InstallPath']",
                            Path.Combine(this.Session[AppConfig.Bootstrapper.DestFilePath].ToString(), AppConfig.InstallDef.TVCS_INSTALL_PATH) + @"\"),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_strTMS_Language']",
                            this.Session[AppConfig.Bootstrapper.Languages]),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_iEnableFeedback']",
                            this.Session[AppConfig.Bootstrapper.EnableFeedback]),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_strIndustryID']",
                            this.Session[AppConfig.Bootstrapper.IndustryID]),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            @"/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_apiKey']",
                            value),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_strProtocol']",
                            this.Session[AppConfig.Bootstrapper.WebSecurityLevel] != "Low" ? "https" : "http"),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_strWebServer_HostName']",
                            this.Session[AppConfig.Bootstrapper.WebAddress]),

                            // SSL
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_uiWebServer_Https_Port']",
                            this.Session[AppConfig.Bootstrapper.WebSiteSSL]),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_uiWebServer_Port']",
                            this.Session[AppConfig.Bootstrapper.WebSiteTCP]),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_iSSO_MultiSessions']",
                            "1"),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.SYSTEMCONFIGURATION_FILE_NAME),
                            "/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P[@Name='m_iSSOConnectionTimeout']",
                            "5"),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.ENTITY_EMULATOR_FILE_NAME),
                            "/Document/MSG[@Type='ENTITYEMULATOR_CONFIGURATION']/P[@Name='m_strTVCS1X_AgentUpgradePkgFileName']",
                            Path.Combine(
                                this.Session[AppConfig.Bootstrapper.DestFilePath],
                                AppConfig.InstallDef.TVCS_INSTALL_PATH,
                                AppConfig.InstallDef.DOWNLOAD_PHYSICAL_DIR,
                                AppConfig.InstallDef.TVCS1_AGENT_NEW_FILE_NAME)),
                            (true,
                            Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.ENTITY_EMULATOR_FILE_NAME),
                            "/Document/MSG[@Type='ENTITYEMULATOR_CONFIGURATION']/P[@Name='m_strTVCS1X_AgentUpgradePkgVersion']",
                            this.Session[AppConfig.Bootstrapper.VCS1X_AgentUpgradePkgVersion])
                        })
            {
                // Every entry sets IsExecuteable to true, so EditConf runs for each entry in list
                // order. The && skips EditConf for any entry flagged false.
                if (isExecuteable &&
                    this.iFile.EditConf(xmlPath, xpath, value1).State != ResultState.Success)
                {
                    // Edits already written stay in place, and the remaining entries are skipped.
                    return this.Result;
                }
            }

            // Reached only when every EditConf call has returned Success.
            this.Result.State = ResultState.Success;
            return this.Result;
        }
    }
}
