/*
 * Writes the initial BRAVIBEX configuration during install. Main builds two native helpers from
 * factory delegates that point at the TVCS folder under the destination path, makes sure a
 * download folder exists, works out the server address and ports, and composes a host ID. It then
 * writes a long list of key/value pairs through the config API. Session passwords are encrypted
 * through the setting utility before they are written. Failed reads, writes and helper calls are
 * logged and the run continues; the only early return is when the download folder cannot be
 * created.
 */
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
    public class ConfigBRAVIBEXFactory : BaseFactoryLib, IActionInstall
    {
        #region 方法參照

        /// <summary>
        /// Factory that takes a folder path and a DLL name and returns the config API; Main calls
        /// it, so the public helper properties stay null until Main has run.
        /// </summary>
        private Func<string, string, ITMICfgApi> funcBRAVIBEXCfgApi { get; set; }
        private Func<string, string, ITMISettingUtil> funcBRAVIBEXSettingUtil { get; set; }

        #endregion

        #region 方法

        public ITMICfgApi iBRAVIBEXCfgApi { get; private set; }
        public ITMISettingUtil iBRAVIBEXSettingUtil { get; private set; }
        public IFolder iFolder { get; private set; }

        #endregion

        #region 建構子
        /// <summary>
        /// Only stores the delegates and folder helper; no native helper is created here.
        /// </summary>
        public ConfigBRAVIBEXFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, Func<string, string, ITMICfgApi> funcBRAVIBEXCfgApi, Func<string, string, ITMISettingUtil> funcBRAVIBEXSettingUtil, IFolder iFolder)
            : base(log, session)
        {
            this.funcBRAVIBEXCfgApi = funcBRAVIBEXCfgApi;
            this.funcBRAVIBEXSettingUtil = funcBRAVIBEXSettingUtil;
            this.iFolder = iFolder;
        }
        #endregion
        #region Interface

        Adapter IActionInstall.Main()
        {
            // Both helpers load from DestFilePath combined with TVCS_INSTALL_PATH, so the session
            // must already hold DestFilePath or the dictionary indexer throws.
            iBRAVIBEXCfgApi = funcBRAVIBEXCfgApi(Path.Combine(this.Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH), AppConfig.InstallDef.BRAVIBEXCfgApiDll);
            iBRAVIBEXSettingUtil = funcBRAVIBEXSettingUtil(Path.Combine(this.Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH), AppConfig.InstallDef.BRAVIBEXSettingUtilDll);

            var bravibexPath = Path.Combine(this.Session[AppConfig.Bootstrapper.DestFilePath], @"COMMON\BRAVIBEX");
            var mrfConfig = new MRFConfig();
            // The same Download path is written later as CFG_MRF_SAVEFILEPATH, which is why the
            // folder is created before anything else.
            var mrfSaveFilePath = Path.Combine(bravibexPath, "Download");
            if (this.iFolder.GuaranteeFolderExist(mrfSaveFilePath).State != ResultState.Success)
            {
                // Returns Result as it stands, before any configuration has been written.
                return Result;
            }

            // Starts as the configured address and is replaced only when addAddrToHost succeeds
            // with a non-null output.
            string serverAddr = mrfConfig.ServerAddr;

            // An address that contains a colon is used as it is. Without a colon, the ports are
            // first read from the stored config and the address is passed to addAddrToHost with
            // the outer port. So "srv" enters this block, while "srv:8080" skips it.
            if (mrfConfig.ServerAddr.IndexOf(":") < 0)
            {
                // Pairs each config key with a setter on mrfConfig, so one loop can read both
                // ports.
                var funcs = new List<(string, Action<int>)>
                {
                    (AppConfig.BRAVIBEXConfigDef.CFG_MRF_OUTERPORT, new Action<int>(i => { mrfConfig.OuterPort = i; })),
                    (AppConfig.BRAVIBEXConfigDef.CFG_MRF_INNERPORT, new Action<int>(i => { mrfConfig.InnerPort = i; })),
                };
                foreach (var (cgfKey, fun) in funcs)
                {
                    var result = this.iBRAVIBEXCfgApi.BRAVIBEX_getCfgData(cgfKey);
                    if (result.State == ResultState.Success)
                    {
                        // int.Parse throws on a non-numeric stored value, which ends Main with an
                        // exception. A failed read only logs a warning and leaves the mrfConfig
                        // port unchanged.
                        fun(int.Parse(result.Outstring));
                    }
                    else
                    {
                        this.Log(LogLevelEx.WARN, string.Format(LogFormatManager.BRAVIBEX_getCfgData, cgfKey));
                    }
                }

                // Uses the outer port, which the loop above may just have overwritten.
                var addrInfo = iBRAVIBEXSettingUtil.BRAVIBEXSetting_MR_addAddrToHost(mrfConfig.ServerAddr, mrfConfig.OuterPort);
                if (addrInfo.State != ResultState.Success)
                {
                    this.Log(LogLevelEx.WARN, LogFormatManager.BRAVIBEXSetting_MR_addAddrToHost);
                }
                else
                {
                    serverAddr = addrInfo.Outstring ?? serverAddr;
                }
            }

            // Passes serverAddr with two empty leading arguments. If this fails, only a warning is
            // logged, and Outstring is still written as CFG_MRF_HOSTID below.
            var bravibexHostInfo = iBRAVIBEXSettingUtil.BRAVIBEXSetting_MR_composeHostID(string.Empty, string.Empty, serverAddr);
            if (bravibexHostInfo.State != ResultState.Success)
            {
                this.Log(LogLevelEx.WARN, LogFormatManager.BRAVIBEXSetting_MR_composeHostID);
            }

            // The first argument is only a label for the log message. Outstring is returned even
            // when encryption fails, and whatever it holds then is written.
            var funcEncrypt = new Func<string, string, string>((szDription, szPwd) =>
            {
                var pwdEncryptInfo = iBRAVIBEXSettingUtil.BRAVIBEXSetting_DM_Encrypt(szPwd);
                if (pwdEncryptInfo.State != ResultState.Success)
                {
                    this.Log(LogLevelEx.ERROR, string.Format(LogFormatManager.BRAVIBEXSetting_DM_Encrypt, szDription));
                }
                return pwdEncryptInfo.Outstring;
            });

            // Registers the product ID and always returns false. It is invoked while the list is
            // being built, so registration runs before any write. Its entry, which has an empty
            // key, is always skipped by the write loop.
            var funcRegister = new Func<bool>(() =>
            {
                if (iBRAVIBEXSettingUtil.BRAVIBEXSetting_BRAVIBEX_CfgRegister(AppConfig.InstallDef.PRODUCT_ID).State != ResultState.Success)
                {
                    this.Log(LogLevelEx.WARN, string.Format(LogFormatManager.BRAVIBEXSetting_BRAVIBEX_CfgRegister, AppConfig.InstallDef.PRODUCT_ID));
                }
                return false;
            });

            // Every value is evaluated while the list is built, so every session key read here
            // must exist and all encryption calls run before the first write. Entries are then
            // written in list order. A false check skips an entry; for example, CFG_MRF_OUTBOUND
            // is written as empty only when the outbound route type is Direct.
            var items = new List<(bool check, string ConfigKey, string ConfigValue)>
            {
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_ALLOWUDP, "1" ) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_ENABLEIPTRANSPARENCY, "1") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_SAVEFILEPATH, mrfSaveFilePath) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_PROXY, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_HOSTID, bravibexHostInfo.Outstring) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_INNERPORT, mrfConfig.InnerPort.ToString()) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_OUTERPORT, mrfConfig.OuterPort.ToString()) },
                {(mrfConfig.OutboundRouteConfig.Type == MRFRouteType.Direct, AppConfig.BRAVIBEXConfigDef.CFG_MRF_OUTBOUND, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_EMERGENCY_MSG_EXCEPTION_LIST, "222,223") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_NORMAL_MSG_BLOCK_LIST, "0") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_STANDALONE, "0") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_TYPE, AppConfig.BRAVIBEXConfigDef.BRAVIBEX_SERVER_PACK) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_INSTALLED_TMS_ID, AppConfig.InstallDef.PRODUCT_ID) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_LOCALE, this.Session[AppConfig.Bootstrapper.Languages].ToString().Replace("-","_")) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SUPER_USER_ID, this.Session[AppConfig.Bootstrapper.SuperUserId].ToString()) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SUPER_USER_EMAIL_ADDR, this.Session[AppConfig.Bootstrapper.SuperUserMail].ToString()) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SUPER_USER_CELL_PHONE_NO, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SUPER_USER_PAGER_NO, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SUPER_USER_PWD, funcEncrypt("SuperUserPwd", this.Session[AppConfig.Bootstrapper.SuperUserPwd]) ) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SUPER_USER_FULL_NAME, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SUPER_USER_MSN, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_COMPANY_NAME, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_LANGUAGE, this.Session[AppConfig.Bootstrapper.Languages].Replace("-","_")) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_WEBUIPATH, Path.Combine(this.Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.TVCS_INSTALL_PATH,AppConfig.InstallDef.TVCS2_VIR_DIR)) },
                {(true, AppConfig.BRAVIBEXConfigDef.TVCS_DEBUG_ON, "0") },
                {(true, AppConfig.BRAVIBEXConfigDef.TVCS_DEBUG_LEVEL, "1") },
                {(funcRegister(), string.Empty, string.Empty) },

                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_USE_PROXY_FOR_DOWNLOAD, "0") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_NAME_FOR_DOWNLOAD, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_PORT_FOR_DOWNLOAD, "80") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_PROTOCOL_FOR_DOWNLOAD, "HTTP") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_AUTHEN_ID_FOR_DOWNLOAD, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SMTP_SERVER_NAME, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SMTP_SERVER_PORT, "25") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_ADMIN_EMAIL_ADDRESS, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PAGER_COM_PORT, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SNMP_COMMUNITY_NAME, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_SNMP_SERVER_IP_ADDRESS, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_USE_PROXY_TO_CONNECT_AGENT, "0") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_NAME_TO_CONNECT_AGENT, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_PORT_TO_CONNECT_AGENT, "80") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_PROTOCOL_TO_CONNECT_AGENT, "HTTP") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_AUTHEN_ID_TO_CONNECT_AGENT, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_MRF_MAXSECURITY, ((int)mrfConfig.SecurityLevel).ToString()) },

                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_USE_PROXY_FOR_MSN, "0") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_NAME_FOR_MSN, string.Empty) },

                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_NAME_FOR_MSN, "1080") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_PROTOCOL_FOR_MSN, "socks_4") },

                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_AUTHEN_ID_FOR_MSN, string.Empty) },

                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_MSN_SENDER_NAME, string.Empty) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_ENABLE_AFFINITY_MASK, "1") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_FULL_DM_FAST_QUEUE_THREAD_NO, "180") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_FULL_DM_FAST_QUEUE_SIZE, "1000") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_ENTITY_MEM_BLOCK, "200") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_TASK_QUEUE_THREAD_NO, "180") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_DB_DSN, $"DSN={AppConfig.InstallDef.TVCS_DSN_NAME}") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_DB_ID, this.Session[AppConfig.Bootstrapper.DbAccount].ToString()) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DMVERSION, this.Session[AppConfig.Bootstrapper.Version].ToString())},
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DMBUILDNO, this.Session[AppConfig.Bootstrapper.Build_Number].ToString())},
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_FORCE_UPLOAD_MAP_TIME, "1800") },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_AUTHEN_PWD_FOR_DOWNLOAD, funcEncrypt("CFG_DM_PROXY_AUTHEN_PWD_FOR_DOWNLOAD",string.Empty) ) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_AUTHEN_PWD_TO_CONNECT_AGENT, funcEncrypt("CFG_DM_PROXY_AUTHEN_PWD_TO_CONNECT_AGENT",string.Empty) ) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_PROXY_AUTHEN_PWD_FOR_MSN, funcEncrypt("CFG_DM_PROXY_AUTHEN_PWD_FOR_MSN", string.Empty) ) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_MSN_SENDER_PASSWORD, funcEncrypt("CFG_DM_MSN_SENDER_PASSWORD", string.Empty) ) },
                {(true, AppConfig.BRAVIBEXConfigDef.CFG_DM_DB_PWD, funcEncrypt("DataBasePassword", this.Session[AppConfig.Bootstrapper.DbPassword]) ) },
            };

            // Skips entries whose check is false or whose key is null or empty. A failed write
            // logs the key and value as a warning, and the loop carries on with the next entry.
            foreach (var (check, ConfigKey, ConfigValue) in items)
            {
                if (check && !string.IsNullOrEmpty(ConfigKey))
                {
                    var result = this.iBRAVIBEXCfgApi.BRAVIBEX_setCfgData(ConfigKey, ConfigValue);
                    if (result.State != ResultState.Success)
                    {
                        this.Log(LogLevelEx.WARN, string.Format(LogFormatManager.BRAVIBEX_setCfgData, ConfigKey, ConfigValue));
                    }
                }
            }

            // Success is reported no matter how many warnings were logged above.
            this.Result.State = ResultState.Success;
            return this.Result;
        }

        #endregion

    }
}
