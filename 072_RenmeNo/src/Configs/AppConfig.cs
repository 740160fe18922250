// RenmeNo.Configs: names and defaults of the installer (session keys, Burn variables, registry, files,
// BRAVIBEX configuration keys), written from their callers in 072 and 081. Registry names are those
// the other parts read under HKLM\SOFTWARE\AlmeZo\TVCS.
namespace RenmeNo.Configs
{
    public static class AppConfig
    {
        public static class BRAVIBEXConfigDef
        {
            public const string BRAVIBEX_AGENT_PACK = "0";
            public const string BRAVIBEX_SERVER_PACK = "1";
            public const string CFG_DMBUILDNO = "CFG_DMBUILDNO";
            public const string CFG_DMVERSION = "CFG_DMVERSION";
            public const string CFG_DM_ADMIN_EMAIL_ADDRESS = "CFG_DM_ADMIN_EMAIL_ADDRESS";
            public const string CFG_DM_COMPANY_NAME = "CFG_DM_COMPANY_NAME";
            public const string CFG_DM_DB_DSN = "CFG_DM_DB_DSN";
            public const string CFG_DM_DB_ID = "CFG_DM_DB_ID";
            public const string CFG_DM_DB_PWD = "CFG_DM_DB_PWD";
            public const string CFG_DM_EMERGENCY_MSG_EXCEPTION_LIST = "CFG_DM_EMERGENCY_MSG_EXCEPTION_LIST";
            public const string CFG_DM_ENABLE_AFFINITY_MASK = "CFG_DM_ENABLE_AFFINITY_MASK";
            public const string CFG_DM_ENTITY_MEM_BLOCK = "CFG_DM_ENTITY_MEM_BLOCK";
            public const string CFG_DM_FORCE_UPLOAD_MAP_TIME = "CFG_DM_FORCE_UPLOAD_MAP_TIME";
            public const string CFG_DM_INSTALLED_TMS_ID = "CFG_DM_INSTALLED_TMS_ID";
            public const string CFG_DM_LANGUAGE = "CFG_DM_LANGUAGE";
            public const string CFG_DM_LOCALE = "CFG_DM_LOCALE";
            public const string CFG_DM_MSN_SENDER_NAME = "CFG_DM_MSN_SENDER_NAME";
            public const string CFG_DM_MSN_SENDER_PASSWORD = "CFG_DM_MSN_SENDER_PASSWORD";
            public const string CFG_DM_NORMAL_MSG_BLOCK_LIST = "CFG_DM_NORMAL_MSG_BLOCK_LIST";
            public const string CFG_DM_PAGER_COM_PORT = "CFG_DM_PAGER_COM_PORT";
            public const string CFG_DM_PROXY_AUTHEN_ID_FOR_DOWNLOAD = "CFG_DM_PROXY_AUTHEN_ID_FOR_DOWNLOAD";
            public const string CFG_DM_PROXY_AUTHEN_ID_FOR_MSN = "CFG_DM_PROXY_AUTHEN_ID_FOR_MSN";
            public const string CFG_DM_PROXY_AUTHEN_ID_TO_CONNECT_AGENT = "CFG_DM_PROXY_AUTHEN_ID_TO_CONNECT_AGENT";
            public const string CFG_DM_PROXY_AUTHEN_PWD_FOR_DOWNLOAD = "CFG_DM_PROXY_AUTHEN_PWD_FOR_DOWNLOAD";
            public const string CFG_DM_PROXY_AUTHEN_PWD_FOR_MSN = "CFG_DM_PROXY_AUTHEN_PWD_FOR_MSN";
            public const string CFG_DM_PROXY_AUTHEN_PWD_TO_CONNECT_AGENT = "CFG_DM_PROXY_AUTHEN_PWD_TO_CONNECT_AGENT";
            public const string CFG_DM_PROXY_NAME_FOR_DOWNLOAD = "CFG_DM_PROXY_NAME_FOR_DOWNLOAD";
            public const string CFG_DM_PROXY_NAME_FOR_MSN = "CFG_DM_PROXY_NAME_FOR_MSN";
            public const string CFG_DM_PROXY_NAME_TO_CONNECT_AGENT = "CFG_DM_PROXY_NAME_TO_CONNECT_AGENT";
            public const string CFG_DM_PROXY_PORT_FOR_DOWNLOAD = "CFG_DM_PROXY_PORT_FOR_DOWNLOAD";
            public const string CFG_DM_PROXY_PORT_TO_CONNECT_AGENT = "CFG_DM_PROXY_PORT_TO_CONNECT_AGENT";
            public const string CFG_DM_PROXY_PROTOCOL_FOR_DOWNLOAD = "CFG_DM_PROXY_PROTOCOL_FOR_DOWNLOAD";
            public const string CFG_DM_PROXY_PROTOCOL_FOR_MSN = "CFG_DM_PROXY_PROTOCOL_FOR_MSN";
            public const string CFG_DM_PROXY_PROTOCOL_TO_CONNECT_AGENT = "CFG_DM_PROXY_PROTOCOL_TO_CONNECT_AGENT";
            public const string CFG_DM_SMTP_SERVER_NAME = "CFG_DM_SMTP_SERVER_NAME";
            public const string CFG_DM_SMTP_SERVER_PORT = "CFG_DM_SMTP_SERVER_PORT";
            public const string CFG_DM_SNMP_COMMUNITY_NAME = "CFG_DM_SNMP_COMMUNITY_NAME";
            public const string CFG_DM_SNMP_SERVER_IP_ADDRESS = "CFG_DM_SNMP_SERVER_IP_ADDRESS";
            public const string CFG_DM_SUPER_USER_CELL_PHONE_NO = "CFG_DM_SUPER_USER_CELL_PHONE_NO";
            public const string CFG_DM_SUPER_USER_EMAIL_ADDR = "CFG_DM_SUPER_USER_EMAIL_ADDR";
            public const string CFG_DM_SUPER_USER_FULL_NAME = "CFG_DM_SUPER_USER_FULL_NAME";
            public const string CFG_DM_SUPER_USER_ID = "CFG_DM_SUPER_USER_ID";
            public const string CFG_DM_SUPER_USER_MSN = "CFG_DM_SUPER_USER_MSN";
            public const string CFG_DM_SUPER_USER_PAGER_NO = "CFG_DM_SUPER_USER_PAGER_NO";
            public const string CFG_DM_SUPER_USER_PWD = "CFG_DM_SUPER_USER_PWD";
            public const string CFG_DM_TASK_QUEUE_THREAD_NO = "CFG_DM_TASK_QUEUE_THREAD_NO";
            public const string CFG_DM_TMS_INSTALL_DATE = "CFG_DM_TMS_INSTALL_DATE";
            public const string CFG_DM_USE_PROXY_FOR_DOWNLOAD = "CFG_DM_USE_PROXY_FOR_DOWNLOAD";
            public const string CFG_DM_USE_PROXY_FOR_MSN = "CFG_DM_USE_PROXY_FOR_MSN";
            public const string CFG_DM_USE_PROXY_TO_CONNECT_AGENT = "CFG_DM_USE_PROXY_TO_CONNECT_AGENT";
            public const string CFG_FULL_DM_FAST_QUEUE_SIZE = "CFG_FULL_DM_FAST_QUEUE_SIZE";
            public const string CFG_FULL_DM_FAST_QUEUE_THREAD_NO = "CFG_FULL_DM_FAST_QUEUE_THREAD_NO";
            public const string CFG_MRF_ALLOWUDP = "CFG_MRF_ALLOWUDP";
            public const string CFG_MRF_ENABLEIPTRANSPARENCY = "CFG_MRF_ENABLEIPTRANSPARENCY";
            public const string CFG_MRF_HOSTID = "CFG_MRF_HOSTID";
            public const string CFG_MRF_INNERPORT = "CFG_MRF_INNERPORT";
            public const string CFG_MRF_MAXSECURITY = "CFG_MRF_MAXSECURITY";
            public const string CFG_MRF_OUTBOUND = "CFG_MRF_OUTBOUND";
            public const string CFG_MRF_OUTERPORT = "CFG_MRF_OUTERPORT";
            public const string CFG_MRF_PROXY = "CFG_MRF_PROXY";
            public const string CFG_MRF_SAVEFILEPATH = "CFG_MRF_SAVEFILEPATH";
            public const string CFG_MRF_STANDALONE = "CFG_MRF_STANDALONE";
            public const string CFG_TYPE = "CFG_TYPE";
            public const string CFG_WEBUIPATH = "CFG_WEBUIPATH";
            public const string TVCS_DEBUG_LEVEL = "TVCS_DEBUG_LEVEL";
            public const string TVCS_DEBUG_ON = "TVCS_DEBUG_ON";
        }
        public static class Bootstrapper
        {
            public const string BRAVIBEXDestFilePath = "BRAVIBEXDESTFILEPATH";
            public const string Build_Number = "BUILD_NUMBER";
            public const string DbAccount = "DBACCOUNT";
            public const string DbDatabase = "DBDATABASE";
            public const string DbMode = "DBMODE";
            public const string DbPassword = "DBPASSWORD";
            public const string DbServer = "DBSERVER";
            public const string DestFilePath = "DESTFILEPATH";
            public const string DisplayVersion = "DISPLAYVERSION";
            public const string EnableFeedback = "ENABLEFEEDBACK";
            public const string ExecByMainInstaller = "EXECBYMAININSTALLER";
            public const string ExecSourcePath = "EXECSOURCEPATH";
            public const string IndustryID = "INDUSTRYID";
            public const string InstallConfig = "INSTALLCONFIG";
            public const string InstallSQLExpress = "INSTALL_SQLEXPRS";
            public const string IsDropDb = "ISDROPDB";
            public const string KeyBackupPath = "KEYBACKUPPATH";
            public const string Languages = "MSILANGUAGES";
            public const string Menu_Ver = "MENU_VER";
            public const string PatchVersion = "PATCHVERSION";
            public const string RepackVersion = "REPACKVERSION";
            public const string ServicePackVersion = "SERVICEPACKVERSION";
            public const string SuperUserFullName = "SUPERUSERFULLNAME";
            public const string SuperUserId = "SUPERUSERID";
            public const string SuperUserMail = "SUPERUSERMAIL";
            public const string SuperUserPwd = "SUPERUSERPWD";
            public const string UIExecSourcePath = "UIEXECSOURCEPATH";
            public const string VCS1X_AgentUpgradePkgVersion = "VCS1X_AGENTUPGRADEPKGVERSION";
            public const string Version = "VERSION";
            public const string WebAddress = "WEBADDRESS";
            public const string WebSecurityLevel = "WEBSECURITYLEVEL";
            public const string WebSite = "WEBSITE";
            public const string WebSiteSSL = "WEBSITESSL";
            public const string WebSiteTCP = "WEBSITETCP";
            public const string WixBundleProviderKey = "WIXBUNDLEPROVIDERKEY";
        }
        public static class ClientSide
        {
            public const string TRENDEncryptKey = "";
        }
        public static class Commands
        {
            public const string Install = "Install";
        }
        public static class CustomDialog
        {
            public const string IsCmKeyReuse = "IsCmKeyReuse";
            public const string cboAccessLevel = "cboAccessLevel";
            public const string cboFQDN = "cboFQDN";
            public const string cboFQDN_ShowMessagebox = "cboFQDN_ShowMessagebox";
            public const string cboIndustry = "cboIndustry";
            public const string cboIpAddress = "cboIpAddress";
            public const string cboSecurityLevel = "cboSecurityLevel";
            public const string cboWebSite = "cboWebSite";
            public const string chkFeedback = "chkFeedback";
            public const string conditionCheck = "conditionCheck";
            public const string gpHostAddress_Checked = "gpHostAddress_Checked";
            public const string gpRouteMsg_Checked = "gpRouteMsg_Checked";
            public const string gpSourceMsg_Checked = "gpSourceMsg_Checked";
            public const string gpSqlAutheniation = "gpSqlAutheniation";
            public const string hasLocalSql = "hasLocalSql";
            public const string isTxtCmKeyInit = "isTxtCmKeyInit";
            public const string picActivationKeyOK = "picActivationKeyOK";
            public const string pnlSqlServer = "pnlSqlServer";
            public const string txrSqlServer = "txrSqlServer";
            public const string txtActivationKey = "txtActivationKey";
            public const string txtAvailable = "txtAvailable";
            public const string txtCmKey = "txtCmKey";
            public const string txtDbName = "txtDbName";
            public const string txtEmailAddress = "txtEmailAddress";
            public const string txtFullName = "txtFullName";
            public const string txtInstallPath = "txtInstallPath";
            public const string txtIpAddress = "txtIpAddress";
            public const string txtPassword = "txtPassword";
            public const string txtPasswordConfirm = "txtPasswordConfirm";
            public const string txtSSLPort = "txtSSLPort";
            public const string txtSourceIP = "txtSourceIP";
            public const string txtSourcePort = "txtSourcePort";
            public const string txtSqlName = "txtSqlName";
            public const string txtSqlPassword = "txtSqlPassword";
            public const string txtTcpPort = "txtTcpPort";
            public const string txtUserID = "txtUserID";
        }
        public static class InstallDef
        {
            public const string AddDefaultConstraint = "AddDefaultConstraint.sql";
            public const string BRAVIBEXCfgApiDll = "BRAVIBEXCfgApi.dll";
            public const string BRAVIBEXSettingUtilDll = "BRAVIBEXSettingUtil.dll";
            public const string BRAVIBEX_SERVICE_NAME = "BRAVIBEX";
            public const string BRAVIBEX_SETUP_PATH = "BRAVIBEX";
            public const string CMD_CREATE_DSN = "/A {{CONFIGSYSDSN \"SQL Server\" \"DSN={0}|Description={1}|Server={2}|Trusted_Connection={3}|Database={4}\"}}";
            public const string CMD_EDIT_DSN_DATABASE = "/A {{CONFIGSYSDSN \"SQL Server\" \"DSN={0}|Database={1}\"}}";
            public const string CMEF_INSTALL_BATCH_FILE = "CMEFInstall.bat";
            public const string CM_CONNECTION_STRING_NAME = "db_CMConnectionString";
            public const string CURRENT_BUILD_NUMBER = "CURRENT_BUILD_NUMBER";
            public const string DATA_SOURCE_FILE_NAME = "DataSource.xml";
            public const string DB_DEFAULT_NAME = "db_ControlManager";
            public const string DB_TYPE_MSSQL = "MSSQL";
            public const string DOWNLOAD_PHYSICAL_DIR = "download";
            public const string ENTITY_EMULATOR_FILE_NAME = "EntityEmulator.xml";
            public const string FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI = "FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI";
            public const string InitSql = "init.sql";
            public const string InstallVC20152019 = "InstallVC20152019";
            public const string LOG_AGGREGATE_MODULE_DLL = "LogAggregator.dll";
            public const string ODBCINST_INI_REG_ROOT = "SOFTWARE\\ODBC\\ODBCINST.INI";
            public const string ODBC_DRIVER_REG_KEY = "SQL Server";
            public const string ODBC_INI_REG_ROOT = "SOFTWARE\\ODBC\\ODBC.INI";
            public const string PRODUCT_ID = "10";
            public const string ProcessManagerSource = "Control Manager\\ProcessManager.xml";
            public const string SCHEMA_DTD_FILE_NAME = "Schema.dtd";
            public const string SCHEMA_FILE_NAME = "Schema.xml";
            public const string SETUP_DIR = "Setup";
            public const string SPList = "SPList.txt";
            public const string SPList_DDM_Txt = "SPList_DDM.txt";
            public const string SYSTEMCONFIGURATION_FILE_NAME = "SystemConfiguration.xml";
            public const string SetupUtilityDll = "SetupUtility.dll";
            public const string SetupUtilityLogPath = "SetupUtility.log";
            public const string SyncEntityInfoToServerList = "SyncEntityInfoToServerList.sql";
            public const string TMCM_APPLICATION_POOL_NAME = "TMCM Application Pool";
            public const string TMCM_CGI_EXT_NAME = "TMCM CGI";
            public const string TMCM_PR_INFORMATION_FILENAME = "ProductInfo.ini";
            public const string TMCM_REG_SHORTCUT_FOLDER = "TMCM_REG_SHORTCUT_FOLDER";
            public const string TMCM_TIC_REG_HOME_DIR = "TMCM_TIC_REG_HOME_DIR";
            public const string TMCM_TIC_REG_LOG_RECEIVE_TIME = "TMCM_TIC_REG_LOG_RECEIVE_TIME";
            public const string TMCM_TIC_REG_PLUGIN_STATUS = "TMCM_TIC_REG_PLUGIN_STATUS";
            public const string TVCS1_AGENT_NEW_FILE_NAME = "TVCS1Agent.new";
            public const string TVCS1_VIR_DIR_NAME = "TVCS";
            public const string TVCS2_VIR_DIR = "WebUI";
            public const string TVCS2_VIR_DIR_NAME = "ControlManager";
            public const string TVCS_DOWNLOAD_VIR_DIR_NAME = "TVCSDownload";
            public const string TVCS_DSN_NAME = "ControlManager_Database";
            public const string TVCS_INSTALL_PATH = "Control Manager";
            public const string TVCS_KEY_BACKUP_CERT_FILE = "CertFile";
            public const string TVCS_KEY_BACKUP_INI = "CmKeyBackup.ini";
            public const string TVCS_KEY_BACKUP_PRI_FILE = "PriKeyFile";
            public const string TVCS_KEY_BACKUP_PUB_FILE = "PubKeyFile";
            public const string TVCS_KEY_BACKUP_SECTION = "KeyBackup";
            public const string TVCS_MAX_CGI_FILE_DELEGATE_THREAD_COUNT = "10";
            public const string TVCS_MAX_CGI_REQUEST_SIZE = "10485760";
            public const string TVCS_READEME_SHORTCUT = "Readme.lnk";
            public const string TVCS_REG_BUILD_VER = "BuildVersion";
            public const string TVCS_REG_COMPANY_NAME = "TVCS_REG_COMPANY_NAME";
            public const string TVCS_REG_CURRENT_ROOT = "SOFTWARE\\AlmeZo\\TVCS\\CurrentVersion";
            public const string TVCS_REG_DBNAME = "DBName";
            public const string TVCS_REG_DB_NTAUTH = "SQLWinAccount";
            public const string TVCS_REG_HOMEDIR = "HomeDirectory";
            public const string TVCS_REG_HOTFIX_PATCH_VER = "TVCS_REG_HOTFIX_PATCH_VER";
            public const string TVCS_REG_HOTFIX_ROOT = "SOFTWARE\\AlmeZo\\TVCS\\HOTFIX";
            public const string TVCS_REG_HOTFIX_SCHEMA_BUILD = "TVCS_REG_HOTFIX_SCHEMA_BUILD";
            public const string TVCS_REG_HOTFIX_SERVICE_PACK_VER = "TVCS_REG_HOTFIX_SERVICE_PACK_VER";
            public const string TVCS_REG_HOTFIX_VER = "HotfixVersion";
            public const string TVCS_REG_INSTALLED_DATE = "TVCS_REG_INSTALLED_DATE";
            public const string TVCS_REG_INSTALLED_DISPLAY_VER = "DisplayVersion";
            public const string TVCS_REG_INSTALLED_VER = "Version";
            public const string TVCS_REG_IPC_BACKGROUND_SESSION = "TVCS_REG_IPC_BACKGROUND_SESSION";
            public const string TVCS_REG_IPC_INTERNAL_KEY = "InternalIPCKey";
            public const string TVCS_REG_KEY_BACKUP_PATH = "KeyBackupDir";
            public const string TVCS_REG_LANGUAGE = "Language";
            public const string TVCS_REG_MAX_CGI_FILE_DELEGATE_THREAD_COUNT = "TVCS_REG_MAX_CGI_FILE_DELEGATE_THREAD_COUNT";
            public const string TVCS_REG_MAX_CGI_REQUEST_SIZE = "TVCS_REG_MAX_CGI_REQUEST_SIZE";
            public const string TVCS_REG_MENU_VER = "TVCS_REG_MENU_VER";
            public const string TVCS_REG_PREVIOUS_INSTALLED_VER = "TVCS_REG_PREVIOUS_INSTALLED_VER";
            public const string TVCS_REG_REPACK_VER = "TVCS_REG_REPACK_VER";
            public const string TVCS_REG_ROOT = "SOFTWARE\\AlmeZo\\TVCS";
            public const string TVCS_REG_SCM_UPDATE_VER = "TVCS_REG_SCM_UPDATE_VER";
            public const string TVCS_REG_SERVICE_PACK_VER = "TVCS_REG_SERVICE_PACK_VER";
            public const string TVCS_REG_SETUP_STATUS = "TVCS_REG_SETUP_STATUS";
            public const string TVCS_REG_SQLEXPRESS = "TVCS_REG_SQLEXPRESS";
            public const string TVCS_REG_SQLEXPRESS_VERSION = "TVCS_REG_SQLEXPRESS_VERSION";
            public const string TVCS_REG_SQL_SERVER = "SQLServer";
            public const string TVCS_REG_TIC_ROOT = "SOFTWARE\\AlmeZo\\TVCS\\TIC";
            public const string TVCS_REG_USER_NAME = "UserName";
            public const string TVCS_REG_WEBADDRESS = "WebAddress";
            public const string TVCS_REG_WEBPORT = "WebPort";
            public const string TVCS_REG_WEBPORT_HTTP = "HTTPPort";
            public const string TVCS_REG_WEBPORT_SSL = "SSLPort";
            public const string TVCS_REG_WEBSERVER = "TVCS_REG_WEBSERVER";
            public const string TVCS_REG_WEBSITE = "WebSite";
            public const string TVCS_REG_WEBSITE_SECURITY_LEVEL = "WebSiteSecurityLevel";
            public const string TVCS_REG_WINDWOS_UNINSTALL = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            public const string TVCS_SERVICE_DISPLAY_NAME = "Console";
            public const string TVCS_SERVICE_NAME = "TMCM";
            public const string TVCS_SHORTCUT_FOLDER_NAME = "Console";
            public const string WEBAPP_VIR_DIR = "WebUI\\WebApp";
            public const string WEBAPP_VIR_DIR_NAME = "WebApp";
            public const string WGF_INITIALZATION_BATCH_FILE = "WGFInit.bat";
        }
    }
}
