/*
 * Runs the CMEF install step. It joins the session's destination folder with a fixed relative
 * install path. It passes that folder, a batch file name, a DSN name and the session's database
 * account, password, database and server to iExec.CMEF_Manager, and returns the resulting Exec
 * adapter unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    public class CMEFactory : BaseFactoryLib, IActionInstall
    {
        public IExecCommand iExec { get; private set; }
        public CMEFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IExecCommand iExec) : base(log, session)
        {
            this.iExec = iExec;
        }

        Adapter IActionInstall.Main()
        {
            var cCMEFInstall = Path.Combine(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH);
            // The last argument is true only when the session's DbMode is exactly "Windows".
            // String == is case-sensitive, so "windows" yields false.
            var cExec = iExec.CMEF_Manager(cCMEFInstall,
           AppConfig.InstallDef.CMEF_INSTALL_BATCH_FILE, false, false, AppConfig.InstallDef.TVCS_DSN_NAME,
           Session[AppConfig.Bootstrapper.DbAccount].ToString(), Session[AppConfig.Bootstrapper.DbPassword].ToString(),
           Session[AppConfig.Bootstrapper.DbDatabase].ToString(), Session[AppConfig.Bootstrapper.DbServer].ToString(), Session[AppConfig.Bootstrapper.DbMode] == "Windows").Exec;

            return cExec;
        }
    }
}
