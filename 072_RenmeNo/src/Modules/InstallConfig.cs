using Newtonsoft.Json;
using System.Configuration;
using System.IO;

namespace RenmeNo.Modules
{
    /// <summary>
    /// 安裝資 Config 類
    /// </summary>
    public class InstallConfig
    {
        /// <summary>
        /// 安裝資 Config 類
        /// </summary>
        public InstallConfig()
        {}

        /// <summary>
        /// 安裝資 Config 類
        /// </summary>
        public InstallConfig(string strConfigPath)
        {
            // The mapped configuration is opened but its result is not kept, so it sets none of
            // the properties below; a missing or invalid file can still make this call throw.
            ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = strConfigPath
            }, ConfigurationUserLevel.None);

            // IndustryID starts as an empty string and EnableFeedback as "1"; every other property
            // stays null until it is set or deserialized.
            IndustryID = "";
            EnableFeedback = "1";
            // UIExecSourcePath is the folder holding the config file; a relative path resolves
            // against the current directory first, for example "cfg\\setup.config" run from
            // C:\\inst gives C:\\inst\\cfg.
            UIExecSourcePath = Path.GetDirectoryName(System.IO.Path.GetFullPath(strConfigPath));

        }

        /// <summary>
        /// 產品語系
        /// </summary>
        [JsonProperty(PropertyName = "MSILANGUAGES")]
        public string Languages { get; set; }

        /// <summary>
        /// UIExec 來源
        /// </summary>
        [JsonProperty(PropertyName = "UIEXECSOURCEPATH")]
        public string UIExecSourcePath { get; set; }

        /// <summary>
        /// 要產生到哪個資料夾
        /// </summary>
        [JsonProperty(PropertyName = "DESTFILEPATH")]
        public string DestFilePath { get; set; }

        /// <summary>
        /// KEYBACKUPPATH
        /// </summary>
        [JsonProperty(PropertyName = "KEYBACKUPPATH")]
        public string KeyBackupPath { get; set; }

        /// <summary>
        /// 產品版本號
        /// </summary>
        [JsonProperty(PropertyName = "VERSION")]
        public string Version { get; set; }

        /// <summary>
        /// 顯示產品版號
        /// </summary>
        [JsonProperty(PropertyName = "DISPLAYVERSION")]
        public string DisplayVersion { get; set; }

        /// <summary>
        /// 內部作業版號
        /// </summary>
        [JsonProperty(PropertyName = "BUILD_NUMBER")]
        public string Build_Number { get; set; }

        /// <summary>
        /// 內部作業版號曾改成用原SR作業名稱
        /// </summary>
       [JsonProperty(PropertyName = "MENU_VER")]
        public string Menu_Ver { get; set; }

        /// <summary>
        /// Service Pack 序號
        /// </summary>
        [JsonProperty(PropertyName = "SERVICEPACKVERSION")]
        public string ServicePackVersion { get; set; }

        /// <summary>
        /// Patch 序號
        /// </summary>
        [JsonProperty(PropertyName = "PATCHVERSION")]
        public string PatchVersion { get; set; }

        /// <summary>
        /// Repack 序號
        /// </summary>
        [JsonProperty(PropertyName = "REPACKVERSION")]
        public string RepackVersion { get; set; }

        /// <summary>
        /// 行業代號
        /// </summary>
        [JsonProperty(PropertyName = "INDUSTRYID")]
        public string IndustryID { get; set; }

        /// <summary>
        /// SCM的組件，用來控制更新程式安裝
        /// </summary>
        [JsonProperty(PropertyName = "SCMUPDATEVERSION")]
        public string SCMUpdateVersion { get; set; }


        /// <summary>
        /// VCS1X_AgentUpgradePkgVersion
        /// </summary>
        [JsonProperty(PropertyName = "VCS1X_AGENTUPGRADEPKGVERSION")]
        public string VCS1X_AgentUpgradePkgVersion { get; set; }

      
        /// <summary>
        /// EnableFeedback
        /// </summary>
        [JsonProperty(PropertyName = "ENABLEFEEDBACK")]
        public string EnableFeedback { get; set; }

        /// <summary>
        /// 產品金鑰
        /// </summary>
        [JsonProperty(PropertyName = "ACTIVATIONKEY")]
        public string ActivationKey { get; set; }

        /// <summary>
        /// 是否安裝 SQL Express 2005
        /// </summary>
        [JsonProperty(PropertyName = "INSTALL_SQLEXPRS")]
        public string InstallSQLExpress { get; set; }

        /// <summary>
        /// 資料庫伺服器位址
        /// </summary>
        [JsonProperty(PropertyName = "DBSERVER")]
        public string DbServer { get; set; }

        /// <summary>
        /// 資料庫名稱 
        /// </summary>
        [JsonProperty(PropertyName = "DBDATABASE")]
        public string DbDatabase { get; set; }

        /// <summary>
        /// SQLExpress 登入帳號
        /// </summary>
        [JsonProperty(PropertyName = "DBACCOUNT")]
        public string DbAccount { get; set; }

        /// <summary>
        /// SQLExpress 登入密碼
        /// </summary>
        [JsonProperty(PropertyName = "DBPASSWORD")]
        public string DbPassword { get; set; }

        /// <summary>
        /// SQLExpress Windows認證
        /// </summary>
        [JsonProperty(PropertyName = "DBMODE")]
        public string DbMode { get; set; }

        /// <summary>
        /// SC 超級管理員密碼
        /// </summary>
        [JsonProperty(PropertyName = "SUPERUSERPWD")]
        public string SuperUserPwd { get; set; }

        /// <summary>
        /// SC 超級管理員帳號(天眼可視為成功收集器ID所設定)
        /// </summary>
        [JsonProperty(PropertyName = "SUPERUSERID")]
        public string SuperUserId { get; set; }

        /// <summary>
        /// SC 超級管理員 全名(暫時性沒有用到)
        /// </summary>
        [JsonProperty(PropertyName = "SUPERUSERFULLNAME")]
        public string SuperUserFullName { get; set; }

        /// <summary>
        /// SC 超級管理員信箱(暫時性沒有用到)
        /// </summary>
        [JsonProperty(PropertyName = "SUPERUSERMAIL")]
        public string SuperUserMail { get; set; }

        /// <summary>
        /// 安裝網站限定於 VSM or CAM
        /// </summary>
        [JsonProperty(PropertyName = "WEBSITE")]
        public string WebSite { get; set; }

        /// <summary>
        /// 安裝網址( 預設為安裝主機IP 在建make file from bundle 需修正)
        /// </summary>
        [JsonProperty(PropertyName = "WEBADDRESS")]
        public string WebAddress { get; set; }

        /// <summary>
        /// 安裝網址之 SSL Port
        /// </summary>
        [JsonProperty(PropertyName = "WEBSITESSL")]
        public string WebSiteSSL { get; set; }

        /// <summary>
        /// 安裝網址之 TCP Port
        /// </summary>
        [JsonProperty(PropertyName = "WEBSITETCP")]
        public string WebSiteTCP { get; set; }
        
        /// <summary>
        /// 安安全等級
        /// </summary>
        [JsonProperty(PropertyName = "WEBSECURITYLEVEL")]
        public string WebSecurityLevel { get; set; }

        /// <summary>
        /// 使用既有授權碼
        /// </summary>
        [JsonProperty(PropertyName = "ISKEYREUSE")]
        public string IsKeyReuse { get; set; }

        /// <summary>
        /// 執行動作
        /// </summary>
        [JsonProperty(PropertyName = "COMMANDACTION")]
        public string CommandAction { get; set; }

        /// <summary>
        /// 是否成功執行
        /// </summary>
        [JsonProperty(PropertyName = "ACTIONSTATE")]
        public string ActionState { get; set; }

        /// <summary>
        /// 移除資料庫
        /// </summary>
        [JsonProperty(PropertyName = "ISDROPDB")]
        public string IsDropDb { get; set; }

        /// <summary>
        /// Bundle 提供者金鑰
        /// </summary>
        [JsonProperty(PropertyName = "WIXBUNDLEPROVIDERKEY")]
        public string WixBundleProviderKey { get; set; }

    }
}
