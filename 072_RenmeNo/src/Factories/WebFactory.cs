/*
 * Prepares IIS for the web application during installation. It registers ASP.NET with
 * aspnet_regiis, resolves the configured website to get its site ID, and then installs script maps
 * on the application's virtual directory under that site. The adapter of the first failing command
 * is returned as it is, and the later steps don't run.
 */
using System;
using System.Collections.Generic;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    public class WebFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Builds the setting utility from the install path and BRAVIBEXSettingUtilDll. Main
        /// invokes it and stores the result in iBRAVIBEXSettingUtil.
        /// </summary>
        private Func<string, string, ITMISettingUtil> funcBRAVIBEXSettingUtil { get; set; }

        private Func<System.IO.FileMode, IFile> funcFile { get; set; }

        /// <summary>
        /// Resolves a site from the session's WebSite value. The resulting IWeb supplies the SiteId
        /// used in the metabase path.
        /// </summary>
        private Func<string, IWeb> funcWeb { get; set; }

        #region ctor

        /// <summary>
        /// 用於IIS站台註冊
        /// </summary>
        /// <param name="log">Wix基底Log方法</param>
        /// <param name="session">Installer安裝用參數</param>
        /// <param name="iExec">iExec</param>
        /// <param name="funcBRAVIBEXSettingUtil">funcBRAVIBEXSettingUtil</param>
        /// <param name="funcWeb">funcWeb</param>
        /// <param name="funcFile">funcFile</param>
        public WebFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IExecCommand iExec, Func<string, string, ITMISettingUtil> funcBRAVIBEXSettingUtil, Func<string, IWeb> funcWeb, Func<System.IO.FileMode, IFile> funcFile) : base(log, session)
        {
            this.iExec = iExec;
            this.funcBRAVIBEXSettingUtil = funcBRAVIBEXSettingUtil;
            this.funcWeb = funcWeb;
            this.funcFile = funcFile;
        }

        #endregion

        #region Property

        /// <summary>
        /// DI IExecCommand
        /// </summary>
        public IExecCommand iExec { get; private set; }

        /// <summary>
        /// DI ITMISettingUtil
        /// </summary>
        public ITMISettingUtil iBRAVIBEXSettingUtil { get; private set; }

        /// <summary>
        /// DI IWeb
        /// </summary>
        public IWeb iWeb { get; private set; }

        /// <summary>
        /// DI IFile
        /// </summary>
        public IFile iFile { get; private set; }

        #endregion
        

        #region Method

        /// <summary>
        /// 安裝
        /// </summary>
        /// <returns>執行結果</returns>
        Adapter IActionInstall.Main()
        {
            var TVCS_INSTALL_PATH = System.IO.Path.Combine(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH);
            // The -i -enable switches install this ASP.NET version and enable it in IIS. A failure
            // here returns before any site lookup or utility creation.
            var regAdapter = this.iExec.ExecAspnet_regiis("-i -enable").Exec;
            if (regAdapter.State != ResultState.Success)
                return regAdapter;
            this.iBRAVIBEXSettingUtil = this.funcBRAVIBEXSettingUtil.Invoke(TVCS_INSTALL_PATH, AppConfig.InstallDef.BRAVIBEXSettingUtilDll);
            this.iWeb = this.funcWeb.Invoke(Session[AppConfig.Bootstrapper.WebSite]);
            // For SiteId 1 the argument becomes -s W3SVC/1/root/ followed by WEBAPP_VIR_DIR_NAME,
            // which directs the script-map installation at that virtual directory's metabase path.
            var mapAdapter = this.iExec.ExecAspnet_regiis(string.Format("-s W3SVC/{0}/root/{1}", this.iWeb.SiteId.ToString(), AppConfig.InstallDef.WEBAPP_VIR_DIR_NAME)).Exec;
            if (mapAdapter.State != ResultState.Success)
                return mapAdapter;

            // When both commands succeed, the script-mapping command's successful adapter is returned.
            return mapAdapter;
        }
        #endregion
    }
}
