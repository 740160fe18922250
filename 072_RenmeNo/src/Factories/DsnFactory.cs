using System;
using System.Collections.Generic;

using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    /// <summary>
    /// wix ca.dll action main Factory
    /// </summary>
    public class DsnFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Method type
        /// </summary>
        /// <param name="rigistryView">Registry32 or Registry64</param>
        /// <param name="result">interfcae of registry</param>
        private Func<RegistryViewEx, IRegistryKey> RegistryKey { get; set; }

        /// <summary>
        /// Mathod of Interface
        /// </summary>
        public IExecCommand iExec { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DsnFactory"/> class.
        /// </summary>
        /// <param name="log">Write Logger</param>
        /// <param name="session">Session</param>
        /// <param name="registryKey">new instance of RegistryKey</param>
        /// <param name="exec">new instance of Exec command</param>
        public DsnFactory(
            Action<LogLevelEx, string> log,
            Dictionary<string, string> session,
            Func<RegistryViewEx, IRegistryKey> registryKey,
            IExecCommand exec)
            : base(log, session)
        {
            this.RegistryKey = registryKey;
            this.iExec = exec;
        }

        /// <summary>
        /// override <see cref="IActionInstall.Main()"/>
        /// </summary>
        /// <returns>Result Task</returns>
        Adapter IActionInstall.Main()
        {
            // The ODBC driver key must exist in either the 32-bit or the 64-bit registry view. If
            // neither has it, no DSN is created and Result keeps its initial state.
            var regSubKey = AppConfig.InstallDef.ODBCINST_INI_REG_ROOT + "\\" + AppConfig.InstallDef.ODBC_DRIVER_REG_KEY;
            if (this.RegistryKey(
                         RegistryViewEx.Registry32).VaildODBC(regSubKey) ||
                this.RegistryKey(
                            RegistryViewEx.Registry64).VaildODBC(regSubKey))
            {
                // The format arguments, in order, are: DSN name, description, server,
                // trusted-connection flag and default database. The flag is "yes" only when DbMode
                // equals the Windows member name; the default database is always master.
                string cmd = string.Format(
                        AppConfig.InstallDef.CMD_CREATE_DSN,
                        AppConfig.InstallDef.TVCS_DSN_NAME,
                        "This is for creating clean TMCM DB",
                        this.Session[AppConfig.Bootstrapper.DbServer],
                        this.Session[AppConfig.Bootstrapper.DbMode] == DataBaseMode.Windows.ToString() ? "yes" : "no",
                        "master");

                var reusltOutput = iExec.OdbcConf(OdbcConfType.Bit32, cmd);
                // The 64-bit call runs only if the 32-bit call succeeded, because &&
                // short-circuits. Success requires both calls to succeed.
                if (reusltOutput.Exec.State == ResultState.Success &&
                    iExec.OdbcConf(OdbcConfType.Bit64, cmd).Exec.State == ResultState.Success)
                {
                    Result.State = ResultState.Success;
                }
            }

            return this.Result;
        }
    }
}
