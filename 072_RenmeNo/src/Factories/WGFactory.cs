/*
 * Runs an initialization batch file through the injected command executor during installation and
 * hands the executor's result back unchanged.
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
    /// <summary>
    /// WGFactory
    /// </summary>
    public class WGFactory : BaseFactoryLib, IActionInstall
    {
        #region ctor

        /// <summary>
        /// 用於安裝IWGF工具初始化
        /// </summary>
        /// <param name="log">Wix基底Log方法</param>
        /// <param name="session">Installer安裝用參數</param>
        /// <param name="iExec">iExec</param>
        public WGFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IExecCommand iExec) : base(log, session)
        {
            // The executor is this factory's only dependency. Session and Log come from
            // BaseFactoryLib.
            this.iExec = iExec;
        }

        #endregion

        #region Property

        /// <summary>
        /// DI ExecCommand
        /// </summary>
        public IExecCommand iExec { get; private set; }

        #endregion



        #region Method

        /// <summary>
        /// 安裝
        /// </summary>
        /// <returns>執行結果</returns>
        Adapter IActionInstall.Main()
        {
            var TVCS_INSTALL_PATH = System.IO.Path.Combine(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH);
            // The batch path is the install path, then SETUP_DIR, then
            // WGF_INITIALZATION_BATCH_FILE. The install path is passed again together with
            // WGFMode.INIT. The installer receives the Exec adapter, whose State tells success or
            // failure.
            return this.iExec.WGF_Manager(System.IO.Path.Combine(TVCS_INSTALL_PATH, AppConfig.InstallDef.SETUP_DIR, AppConfig.InstallDef.WGF_INITIALZATION_BATCH_FILE), TVCS_INSTALL_PATH, WGFMode.INIT).Exec;
        }
        #endregion
    }
}
