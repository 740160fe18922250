/*
 * Uninstalls BRAVIBEX. It reads its UninstallString from the registry, unregisters the product
 * through a config API built from the destination folder, then runs the uninstaller with an added
 * " -a" switch. A missing key or an empty string counts as success, since there is nothing to
 * remove. Dependencies arrive as factories, so the registry view and the API instance are created
 * only when Main runs.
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
    public class CleanBRAVIBEXFactory : BaseFactoryLib, IActionUnInstall
    {
        private Func<RegistryViewEx, IRegistryKey> funRegistryKey { get; set; }
        private Func<string, string, ITMICfgApi> funcBRAVIBEXCfgApi { get; set; }

        public IRegistryKey iRegistryKey { get; private set; }
        public ITMICfgApi iBRAVIBEXCfgApi { get; private set; }
        public IExecCommand iExec { get; private set; }

        public CleanBRAVIBEXFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session,
            Func<RegistryViewEx, IRegistryKey> funRegistryKey,
            Func<string, string, ITMICfgApi> funcBRAVIBEXCfgApi,
            IExecCommand iExec
            ) : base(log, session)
        {
            this.funRegistryKey = funRegistryKey;
            this.funcBRAVIBEXCfgApi = funcBRAVIBEXCfgApi;
            this.iExec = iExec;
        }

        Adapter IActionUnInstall.Main()
        {
            var cRegKey = funRegistryKey.Invoke(RegistryViewEx.Default);
            // The key is opened writable under the WOW6432Node branch, which holds 32-bit
            // uninstall entries on 64-bit Windows.
            var cRegKeyBRAVIBEX = cRegKey.BaseKey.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BRAVIBEX", true);

            //沒有註冊TMI
            if (cRegKeyBRAVIBEX == null)
            {
                Result.State = ResultState.Success;
                return Result;
            }

            // A missing value becomes an empty string, so the check below treats absent and empty
            // alike.
            var cUnInstallString = (cRegKeyBRAVIBEX.GetValue("UninstallString") ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(cUnInstallString))
            {
                Result.State = ResultState.Success;
                return Result;
            }

            iBRAVIBEXCfgApi = funcBRAVIBEXCfgApi.Invoke(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.BRAVIBEXCfgApiDll);

            // The || short-circuits: if unregistering fails, setCfgData is never called and the
            // uninstaller is not run.
            if (iBRAVIBEXCfgApi.BRAVIBEX_CfgUnregister(AppConfig.InstallDef.PRODUCT_ID).State != ResultState.Success
                || iBRAVIBEXCfgApi.BRAVIBEX_setCfgData(AppConfig.BRAVIBEXConfigDef.CFG_TYPE, AppConfig.BRAVIBEXConfigDef.BRAVIBEX_AGENT_PACK).State != ResultState.Success)
            {
                Result.State = ResultState.Fail;
                Result.Outstring = "Uninstall BRAVIBEX Fail";
                return Result;
            }

            // Splits at the first '-': the part before it is the executable, the rest its
            // switches. A string without '-' is taken whole as the executable.
            var cLocation = cUnInstallString.IndexOf('-');
            if (cLocation < 0) cLocation = cUnInstallString.Length;
            var cPath = cUnInstallString.Substring(0, cLocation).Trim();
            // Example: "C:\B\setup.exe -r" gives cPath "C:\B\setup.exe" and arguments "-r -a".
            // With no '-', cPath is the trimmed whole string and the arguments are just " -a".
            cUnInstallString = cUnInstallString.Substring(cLocation, cUnInstallString.Length - cLocation) + " -a";

            return iExec.UninstallBRAVIBEX(cPath, cUnInstallString).Exec;
        }
    }
}
