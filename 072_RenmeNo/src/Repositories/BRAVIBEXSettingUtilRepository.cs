/*
 * Wraps four native setting calls behind ITMISettingUtil, each run through Win32Wrapper.DllImport
 * with a callback that casts the supplied delegate and converts its int result. Three calls treat
 * zero as success; the encryption call instead treats any positive result as success. Text outputs
 * come back through StringBuilder arguments and are copied into Outstring only on success.
 */
using System;
using System.Text;
using RenmeNo.Attributes;
using RenmeNo.Commons;
using RenmeNo.Commons.Win32Manager.BRAVIBEXSettingUtil;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Repositories
{
    /// <summary>
    /// BRAVIBEXSettingUtil.dll
    /// </summary>
    public class BRAVIBEXSettingUtilRepository : BaseLib, ITMISettingUtil
    {
        public Win32Wrapper win32 { get; private set; }

        public BRAVIBEXSettingUtilRepository(Action<LogLevelEx, string> Log, Win32Wrapper win32) : base(Log)
        {
            this.win32 = win32;
        }

        Adapter ITMISettingUtil.BRAVIBEXSetting_MR_addAddrToHost(string Addr, int Port)
        {
            // Host starts empty and receives the native output; on a nonzero result Outstring is
            // empty instead.
            var Host = new StringBuilder("");

            return win32.DllImport(typeof(BRAVIBEXSetting_MR_addAddrToHost), delegateDBSchema =>
            {
                var result = ((BRAVIBEXSetting_MR_addAddrToHost)delegateDBSchema)(Addr, Port, Host);
                string outString = result == 0 ? Host.ToString() : string.Empty;
                ResultState state = ResultState.Fail;
                if (result == 0)
                    state = ResultState.Success;

                return new Adapter(outString, state);
            });
        }

        Adapter ITMISettingUtil.BRAVIBEXSetting_MR_composeHostID(string UpperLayerHostID, string ProxyHost, string Host)
        {
            // HostID is the output buffer; Outstring takes its text only when the call returns
            // zero.
            var HostID = new StringBuilder("");

            return win32.DllImport(typeof(BRAVIBEXSetting_MR_composeHostID), delegateDBSchema =>
            {
                var result = ((BRAVIBEXSetting_MR_composeHostID)delegateDBSchema)(UpperLayerHostID, ProxyHost, Host, HostID);
                string outString = result == 0 ? HostID.ToString() : string.Empty;
                ResultState state = ResultState.Fail;
                if (result == 0)
                    state = ResultState.Success;

                return new Adapter(outString, state);
            });
        }

        /// <summary>
        /// 金鑰加密
        /// </summary>
        /// <param name="szPwd"></param>
        /// <returns></returns>
        [Secure("szPwd")]
        Adapter ITMISettingUtil.BRAVIBEXSetting_DM_Encrypt(string szPwd)
        {
            // The buffer is preloaded with szPwd and given room for 1024 characters, so the native
            // call reads its input from this buffer and the result is read back from the same
            // buffer.
            var pszHash = new StringBuilder(1024).Append(szPwd);

            return win32.DllImport(typeof(BRAVIBEXSetting_DM_Encrypt), delegateDBSchema =>
            {
                var result = ((BRAVIBEXSetting_DM_Encrypt)delegateDBSchema)(pszHash);

                // Unlike the other calls, a positive result is success here: for example 5 gives
                // Success with the buffer text, while 0 or -1 gives Fail and an empty string.
                return new Adapter(result > 0 ? pszHash.ToString() : string.Empty, result > 0 ? ResultState.Success : ResultState.Fail);
            });
        }

        AdapterBase ITMISettingUtil.BRAVIBEXSetting_BRAVIBEX_CfgRegister(string ProductID)
        {
            return win32.DllImport(typeof(BRAVIBEXSetting_BRAVIBEX_CfgRegister), delegateDBSchema =>
            {
                ResultState state = ResultState.Fail;
                if (((BRAVIBEXSetting_BRAVIBEX_CfgRegister)delegateDBSchema)(ProductID) == 0)
                    state = ResultState.Success;

                return new AdapterBase(state);
            });
        }
    }
}
