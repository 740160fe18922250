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
    /// By enum <see cref="AppConfig.Commands.Install"/> 
    /// </summary>
    public class InstallServicesFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Gets Wrapper interfaces of Executable command
        /// </summary>
        public IExecCommand iExec { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallServicesFactory"/> class. 
        /// </summary>
        /// <param name="log">Write logger</param>
        /// <param name="session">Session</param>
        /// <param name="iExec">new instance of Exec command</param>
        public InstallServicesFactory(
            Action<LogLevelEx, string> log,
            Dictionary<string, string> session,
            IExecCommand iExec)
            : base(log, session)
        {
            this.iExec = iExec;
        }

        /// <summary>
        ///  Override Interface.IActionInstall
        /// </summary>
        /// <returns>NO USE</returns>
        Adapter IActionInstall.Main()
        {
            string installRootPath = Path.Combine(
                                        this.Session[AppConfig.Bootstrapper.DestFilePath],
                                        AppConfig.InstallDef.TVCS_INSTALL_PATH);

            // Creates the service by name, passing the Create member's name as the command. The
            // only option passed is binPath, set to an empty string.
            this.iExec.ServiceManager(
                ServiceStatus.Create.ToString(),
                AppConfig.InstallDef.TVCS_SERVICE_NAME,
                new Dictionary<string, string>()
                {
                    { "binPath", string.Empty }
                });

            // Returns null rather than Result, so callers get no state from this action.
            return null;
        }
    }
}
