/*
 * Clears the product's registry data in both the 32-bit and 64-bit registry views. For each view
 * it deletes the product info under the install root, then the ODBC entries for the product DSN
 * and "TMCM_INSTALL".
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
    public class CleanRegProductInfoFactory : BaseFactoryLib, IActionUnInstall
    {
        private Func<RegistryViewEx, IRegistryKey> funRegistryKey { get; set; }

        public CleanRegProductInfoFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, Func<RegistryViewEx, IRegistryKey> funRegistryKey) : base(log, session)
        {
            this.funRegistryKey = funRegistryKey;
        }

        Adapter IActionUnInstall.Main()
        {
            var cList = new List<RegistryViewEx>();

            cList.Add(RegistryViewEx.Registry32);
            cList.Add(RegistryViewEx.Registry64);

            foreach (var item in cList)
            {
                var cFun = funRegistryKey.Invoke(item);

                // On the first failure Main returns the shared Result without setting its State.
                // The remaining step and any remaining view are not attempted.
                if (cFun.DeleteProductInfo(AppConfig.InstallDef.TVCS_REG_ROOT).State != ResultState.Success)
                {
                    return Result;
                }

                if (cFun.DeleteOdbcConf(AppConfig.InstallDef.ODBC_INI_REG_ROOT, new[] { AppConfig.InstallDef.TVCS_DSN_NAME, "TMCM_INSTALL" }).State != ResultState.Success)
                {
                    return Result;
                }
            }

            // Success is reached only after both deletions pass in both views.
            Result.State = ResultState.Success;
            return Result;
        }
    }
}
