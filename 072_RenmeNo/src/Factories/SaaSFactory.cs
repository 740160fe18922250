/*
 * Runs the migration job executor from the install directory to apply environment settings,
 * passing the Session build number; Main returns the execution adapter unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Interfaces;

namespace RenmeNo.Factories
{
    public class SaaSFactory : BaseFactoryLib, IActionInstall
    {
        public IExecCommand iExec { get; private set; }

        public SaaSFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IExecCommand iExec) : base(log, session)
        {
            this.iExec = iExec;
        }

        Modules.Adapter IActionInstall.Main()
        {
            string targetDir = Path.Combine(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH);
            string buildNumber = Session[AppConfig.Bootstrapper.Build_Number];

            // For example, build number 1234 yields the arguments -ApplyEnvSettings
            // -set_package_build_number=1234.
            return iExec.TriggerMigrationJobExecutor(targetDir, "-ApplyEnvSettings -set_package_build_number=" + buildNumber).Exec;
        }
    }
}
