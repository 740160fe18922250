/*
 * Creates and removes the installer's shortcuts from session values. Install creates a readme URL
 * shortcut and a login-page URL shortcut. When the main installer is running it also writes an
 * uninstall batch file and creates a shortcut to it. A failed creation returns Result early.
 * Uninstall deletes the shortcuts by the service display name. Only the first constructor supplies
 * the registry factory that install depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;
using RenmeNo.Properties;
using static System.Environment;
using System.IO;

namespace RenmeNo.Factories
{
    public class ShortcutFactory : BaseFactoryLib, IActionInstall, IActionUnInstall
    {
        /// <summary>
        /// Maps a registry view to an IShortcutRegistry. Install invokes it once with
        /// RegistryViewEx.Default. The second constructor leaves it unset.
        /// </summary>
        private Func<RegistryViewEx, IShortcutRegistry> funcIShortcutRegistry { get; set; }
        /// <summary>
        /// Reads strings from the RenmeNo.Properties.Resource resources in the assembly that holds
        /// Resource. Install takes the uninstall shortcut's title from msg_shortcut_unistall.
        /// </summary>
        private ResourceManager Resource { get; set; }

        #region ctor

        /// <summary>
        /// 用於快捷方式製作
        /// </summary>
        /// <param name="log">Wix基底Log方法</param>
        /// <param name="session">Installer安裝用參數</param>
        /// <param name="iShortcut">iShortcut</param>
        /// <param name="funcIShortcutRegistry">funcIShortcutRegistry</param>
        public ShortcutFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IShortcut iShortcut, Func<RegistryViewEx, IShortcutRegistry> funcIShortcutRegistry) : base(log, session)
        {
            this.iShortcut = iShortcut;
            this.funcIShortcutRegistry = funcIShortcutRegistry;
            Resource = new ResourceManager("RenmeNo.Properties.Resource", typeof(Resource).Assembly);
        }

        /// <summary>
        /// 用於快捷方式刪除
        /// </summary>
        /// <param name="log">Wix基底Log方法</param>
        /// <param name="session">Installer安裝用參數</param>
        /// <param name="iShortcut">iShortcut</param>
        public ShortcutFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IShortcut iShortcut) : base(log, session)
        {
            this.iShortcut = iShortcut;
            Resource = new ResourceManager("RenmeNo.Properties.Resource", typeof(Resource).Assembly);
        }

        #endregion

        #region Property

        /// <summary>
        /// DI IShortcut
        /// </summary>
        public IShortcut iShortcut { get; private set; }

        /// <summary>
        /// DI IShortcutRegistry
        /// </summary>
        public IShortcutRegistry iShortcutRegistry { get; private set; }

        #endregion

        #region Method

        /// <summary>
        /// 安裝
        /// </summary>
        /// <returns>執行結果</returns>
        Adapter IActionInstall.Main()
        {
            // Must run before the uninstall branch, which reads the uninstall string through
            // iShortcutRegistry.
            iShortcutRegistry = funcIShortcutRegistry.Invoke(RegistryViewEx.Default);
            var TVCS_INSTALL_PATH = Path.Combine(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH);
            var strLanguage = "en-us";
            // Underscores become hyphens and the value is lowercased, so ja_JP and JA-jp both give
            // ja-jp. Any other value, such as zh-cn, keeps en-us.
            if (Session[AppConfig.Bootstrapper.Languages].ToString().Replace("_", "-").ToLower() == "ja-jp")
            {
                strLanguage = "ja-jp";
            }
            else if (Session[AppConfig.Bootstrapper.Languages].ToString().Replace("_", "-").ToLower() == "zh-tw")
            {
                strLanguage = "zh-tw";
            }
            Log(LogLevelEx.INFO, string.Format("Detect ShortCut Path by [Bootstrapper.Languages]:{0}, and we set strLanguage:{1} in path.", Session[AppConfig.Bootstrapper.Languages], strLanguage));
            // The readme URL is TVCS_READEME_SHORTCUT formatted with the chosen language. On
            // failure Result is returned without its State being set to Success here.
            if (this.iShortcut.CreateUrl(AppConfig.InstallDef.TVCS_SERVICE_DISPLAY_NAME, "Readme", string.Format(AppConfig.InstallDef.TVCS_READEME_SHORTCUT, strLanguage), Path.Combine(TVCS_INSTALL_PATH, "ShortcutIcon", "readme.ico")).State != ResultState.Success)
                return Result;

            int Port;
            // A missing or non-numeric SSL port leaves Port at 0, which selects plain http below.
            int.TryParse(Session[AppConfig.Bootstrapper.WebSiteSSL], out Port);

            int PortTCP = 0;
            // The TCP port falls back to 80 when it can't be parsed, for example when it is empty.
            if (!int.TryParse(Session[AppConfig.Bootstrapper.WebSiteTCP], out PortTCP))
                PortTCP = 80;

            if (this.iShortcut.CreateUrl(AppConfig.InstallDef.TVCS_SERVICE_DISPLAY_NAME, AppConfig.InstallDef.TVCS_SERVICE_DISPLAY_NAME, string.Format("{0}://{1}:{2}/{3}/Login.html", Port > 0 ? "https" : "http", Dns.GetHostAddresses(Environment.MachineName).Any(i => i.ToString() == Session[AppConfig.Bootstrapper.WebAddress] && i.AddressFamily == AddressFamily.InterNetworkV6) ? "[" + Session[AppConfig.Bootstrapper.WebAddress] + "]" : Session[AppConfig.Bootstrapper.WebAddress], Port > 0 ? Port.ToString() : PortTCP.ToString(), AppConfig.InstallDef.WEBAPP_VIR_DIR_NAME), Path.Combine(TVCS_INSTALL_PATH, "ShortcutIcon", "installer.ico")).State != ResultState.Success)
                return Result;
            
            // The uninstall shortcut is made only when ExecByMainInstaller is exactly "1".
            if (Session[AppConfig.Bootstrapper.ExecByMainInstaller] == "1")
            {
                var UninstallString = this.iShortcutRegistry.GetUninstallString(Session[AppConfig.Bootstrapper.WixBundleProviderKey]);

                // The folder of the uninstall executable is created if it is missing, so the batch
                // file can be written beside it.
                var parentpath = Directory.GetParent(UninstallString.Outstring).FullName;
                if (!Directory.Exists(parentpath))
                    Directory.CreateDirectory(parentpath);
                
                var batpath = Path.Combine(parentpath, "Uninstall.bat");

                var writer = new StreamWriter(batpath);
                writer.WriteLine("CD \"" + parentpath + "\"");
                // START takes its first quoted argument as the window title, hence the empty pair.
                // Stripping the folder leaves a relative name, which works because the CD line
                // already moved into that folder.
                writer.WriteLine("START \"\" \"" + UninstallString.Outstring.Replace(parentpath, "").TrimStart(Path.DirectorySeparatorChar) + "\" /uninstall");
                writer.Close();

                if (UninstallString.State == ResultState.Success && this.iShortcut.CreateUrl(AppConfig.InstallDef.TVCS_SERVICE_DISPLAY_NAME, Resource.GetString("msg_shortcut_unistall"), @"file:///" + batpath, Path.Combine(TVCS_INSTALL_PATH, "ShortcutIcon", "uninstall.ico")).State != ResultState.Success)
                    return Result;
            }

            // Reached once both URL shortcuts were created and the uninstall branch did not return
            // early.
            Result.State = ResultState.Success;
            return Result;
        }

        /// <summary>
        /// 解安裝
        /// </summary>
        /// <returns>執行結果</returns>
        Adapter IActionUnInstall.Main()
        {
            try
            {
                // DeleteAll is given only the display name under which install created its
                // shortcuts. Any exception is swallowed, and Result is returned with the State it
                // already had.
                this.iShortcut.DeleteAll(AppConfig.InstallDef.TVCS_SERVICE_DISPLAY_NAME);
                Result.State = ResultState.Success;
            }
            catch (Exception)
            {
            }
            return Result;
        }

        #endregion
    }
}
