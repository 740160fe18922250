using Newtonsoft.Json;

namespace TMCMSaaSInitHelper
{
    /// <summary>
    /// This class defines the format of the JSON input parameters which are used to initialize TMCM SaaS.
    /// </summary>
    public class InputParam
    {
        /// <summary>
        /// URL of license portal
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "my_account_url")]
        public string my_account_url { get; set; }
        /// <summary>
        /// URL to activate individual agent
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "license_url")]
        public string license_url { get; set; }

        /// <summary>
        /// Bound to the JSON key "license_update_url", so the C# property name can be renamed
        /// without changing the input format. Required.Always makes Json.NET throw a
        /// JsonSerializationException when the key is absent; an explicit null value still fails,
        /// because Always also rejects null.
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "license_update_url")]
        public string PRLicenseUrl { get; set; }
        /// <summary>
        /// Hostname for trusted web server
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "hostname")]
        public string hostname { get; set; }
        /// <summary>
        /// FQDN of trusted web server. It should match to name in the SSL certificate. 
        ///  If SSL is disabled, this value will be as same as hostname
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "fqdn")]
        public string FQDN { get; set; }
        /// <summary>
        /// DB Information of access account for configuration DB objects
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "sql")]
        public SQLSetting sqlSetting { get; set; }
        /// <summary>
        /// Path of configuration DB
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "sql_dacpac_path")]
        public string dbdacpac { get; set; }
        /// <summary>
        /// Mail server settings
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "mail")]
        public ESMTPSetting mail { get; set; }
        /// <summary>
        /// Opt account
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "opt")]
        public OptAccount optAccount { get; set; }
        /// <summary>
        /// Storage account for default agent installer
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "storage_account")]
        public StorageAccountInfo storageAccount { get; set; }
        /// <summary>
        /// System information for trusted web server
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "rest_api")]
        public RESTfulServiceSettings restfulServiceSettings { get; set; }
    }
    /// <summary>
    /// the format of the opt account
    /// </summary>
    public class OptAccount
    {
        /// <summary>
        /// opt account
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "opt_account")]
        public string sso_account { get; set; }
        /// <summary>
        /// opt account password
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "opt_password")]
        public string sso_password { get; set; }
    }
    /// <summary>
    /// The format of REST API for trusted web server
    /// </summary>
    public class RESTfulServiceSettings
    {
        #region Fields

        #region Properties

        /// <summary>
        /// Documentation ID for license
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "ps_id")]
        public string documentID { get; set; }
        /// <summary>
        /// URL of trusted web server
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "fqdn")]
        public string FQDN { get; set; }

        #endregion Properties

        #endregion Fields
    }
    /// <summary>
    /// The format of the ESMTP server
    /// </summary>
    public class ESMTPSetting
    {
        #region Properties

        /// <summary>
        /// FQDN of the ESMTP server
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "smtp_fqdn")]
        public string FQDN;
        /// <summary>
        /// Port of the ESMTP server
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "smtp_port")]
        public int Port;
        /// <summary>
        /// Sender email of the notification
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "smtp_sender")]
        public string SenderMailAddress;
        /// <summary>
        /// Account to access ESMTP server
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "smtp_username")]
        public string Account;
        /// <summary>
        /// Password to access ESMTP server
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "smtp_password")]
        public string Password;

        #endregion Properties
    }
    /// <summary>
    /// The format of the SQL
    /// </summary>
    public class SQLSetting
    {
        #region Fields

        #region Properties
        /// <summary>
        /// DB server FQDN
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "sql_server")]
        public string dbserver { get; set; }
        /// <summary>
        /// DB account
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "sql_account")]
        public string dbaccount { get; set; }
        /// <summary>
        /// DB account password
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "sql_password")]
        public string dbpassword { get; set; }
        /// <summary>
        /// DB name for configuration DB objects
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "sql_dbname")]
        public SQLDBName sqlDBName { get; set; }

        #endregion Properties

        #endregion Fields
    }
    /// <summary>
    /// The format of the list of SQL DB names
    /// </summary>
    public class SQLDBName
    {
        /// <summary>
        /// DB name for configuration objects
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "TMCM")]
        public string tmcm;
    }
    /// <summary>
    /// The format of the StorageAccount
    /// </summary>
    public class StorageAccountInfo
    {
        #region Properties

        /// <summary>
        /// Storage account name
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "sa_name")]
        public string Account { get; set; }

        /// <summary>
        /// Password of storage account
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "key")]
        public string Password { get; set; }

        /// <summary>
        /// Name of container for storage agent setup program
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "container_name")]
        public string ContainerName { get; set; }
        /// <summary>
        /// URL of storage account
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "url")]
        public string Url { get; set; }

        #endregion Properties
    }
}
