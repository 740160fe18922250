/*
 * Works out the access settings for the email-message sweep APIs, and reports whether AD sync and
 * the SaaS account are active. SyncAccessConfig asks SCOService for a fresh token result, using
 * the connection string read once in the constructor. It turns that result into an access config
 * and blanks the stored user token in system configuration when the token is expired or lacks the
 * needed API flag. GetAccessConfig instead returns the service URL and token already stored there.
 * GetApiConfig maps an API type to a fixed HTTP method and relative path. The AD sync check needs
 * both a configuration flag and a stored procedure to agree, and the SaaS check parses a JSON
 * status document.
 */
using System;
using System.Security.Cryptography;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Bussiness
{
    public class EndpointMessageDRConfigurationWrapper
    {
        private static readonly log4net.ILog _logger           = log4net.LogManager.GetLogger(typeof(EndpointMessageDRConfigurationWrapper));
        private static readonly string _typeName             = typeof(EndpointMessageDRConfigurationWrapper).Name;
        /// <summary>
        /// Shared by the configuration reads in this class (service URL, stored token, AD sync
        /// flag) and by the token reset in SyncAccessConfig.
        /// </summary>
        private readonly AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper _systemConfigurationXmlWrapper;
        private readonly string _connectionString;

        public EndpointMessageDRConfigurationWrapper()
        {
            // autoReload is enabled on this wrapper, which every later read and write in this
            // instance goes through.
            _systemConfigurationXmlWrapper = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper(autoReload: true);

            // The named connection string is resolved once here and reused for both SCOService
            // calls and the AD sync stored procedure.
            var sqlConnString = new AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings("db_CMConnectionString");
            _connectionString = sqlConnString.GetConnectionString();
        }

        public Shared.EndpointMessageDRAccessConfig SyncAccessConfig(Shared.EndpointMessageDRApiType apiType)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // The result can be null or unsuccessful, and both cases are handled by the check
            // below.
            var casToken = AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.SCOService.GetCASToken(_connectionString);

            _logger.DebugFormat("___{0}.{1}___: CASTokenResult.Succeeded = {2}"  , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , casToken?.Succeeded);
            _logger.DebugFormat("___{0}.{1}___: CASTokenResult.ServiceUrl = {2}" , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , casToken?.ServiceUrl);
            // Only the token length is logged, not the token value.
            _logger.DebugFormat("___{0}.{1}___: CASTokenResult.Token.Length = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , casToken?.Token?.Length);
            _logger.DebugFormat("___{0}.{1}___: CASTokenResult.Expired = {2}"    , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , casToken?.Expired);
            _logger.DebugFormat("___{0}.{1}___: CASTokenResult.SupportAPIType = {2}"    , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , casToken?.SupportAPIType);

            // On a null or failed result the method returns null before building any config, and
            // the stored token is left unchanged, so callers must handle a null return.
            if (casToken == null || !casToken.Succeeded)
            {
                return null;
            }

            var accessConfig = new Shared.EndpointMessageDRAccessConfig()
            {
                ServiceUrl    = casToken.ServiceUrl,
                AccessToken   = casToken.Token,
                IsExpired     = casToken.Expired,
                HasPermission = confirmPermission(apiType, casToken.SupportAPIType),
            };

            _logger.DebugFormat("___{0}.{1}___: EndpointMessageDRAccessConfig.ServiceUrl = {2}"   , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , accessConfig?.ServiceUrl);
            _logger.DebugFormat("___{0}.{1}___: EndpointMessageDRAccessConfig.AccessToken.Length = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , accessConfig?.AccessToken?.Length);
            _logger.DebugFormat("___{0}.{1}___: EndpointMessageDRAccessConfig.IsExpired = {2}"    , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , accessConfig?.IsExpired);
            _logger.DebugFormat("___{0}.{1}___: EndpointMessageDRAccessConfig.HasPermission = {2}"    , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , accessConfig?.HasPermission);

            // Example: Expired is false but SupportAPIType lacks SupportsEmailMessageSweeping, so
            // HasPermission is false and m_CASUserToken is set to empty. The config is still
            // returned with the token values from the result, and the caller decides what to do
            // with the flags.
            if (accessConfig.IsExpired || !accessConfig.HasPermission)
            {
                _systemConfigurationXmlWrapper.SetValueByName("m_CASUserToken", string.Empty);
            }

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return accessConfig;
        }

        public Shared.EndpointMessageDRAccessConfig GetAccessConfig(Shared.EndpointMessageDRApiType apiType)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Values come straight from system configuration without contacting SCOService.
            // IsExpired and HasPermission are fixed to false and true, so nothing here checks the
            // token.
            var accessConfig = new Shared.EndpointMessageDRAccessConfig()
            {
                ServiceUrl    = _systemConfigurationXmlWrapper.GetValueByParameterName("m_CASServiceUrl"),
                AccessToken   = _systemConfigurationXmlWrapper.GetValueByParameterName("m_CASUserToken"),
                IsExpired     = false,
                HasPermission = true,
            };

            _logger.DebugFormat("___{0}.{1}___: ServiceUrl = {2}"   , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , accessConfig?.ServiceUrl);
            _logger.DebugFormat("___{0}.{1}___: AccessToken.Length = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , accessConfig?.AccessToken?.Length);

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return accessConfig;
        }

        public Shared.EndpointMessageDRApiConfig GetApiConfig(Shared.EndpointMessageDRApiType apiType)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            Shared.EndpointMessageDRApiConfig apiConfig = null;
            // Only the two sweep types are mapped; any other value leaves apiConfig null, and null
            // is returned after logging.
            switch(apiType)
            {
                case Shared.EndpointMessageDRApiType.CAS_SweepForEmailMessage:
                         apiConfig = new Shared.EndpointMessageDRApiConfig()
                         {
                             Method = System.Net.Http.HttpMethod.Get,
                             Path   = "/v1/sweeping/mails"
                         };
                         break;
                case Shared.EndpointMessageDRApiType.CAS_ImpactAssessment:
                         apiConfig = new Shared.EndpointMessageDRApiConfig()
                         {
                             Method = System.Net.Http.HttpMethod.Get,
                             Path   = "/v1/sweeping/mails?mailboxonly=1"
                         };
                         break;
            }

            _logger.DebugFormat("___{0}.{1}___: Method = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , apiConfig?.Method?.ToString());
            _logger.DebugFormat("___{0}.{1}___: Path = {2}"  , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , apiConfig?.Path);

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return apiConfig;
        }

        public bool GetADSyncStatus()
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            bool isEnabled = false;
            // The && short-circuits, so the database is queried only when the configuration flag
            // is exactly "1".
            if (queryADSyncStatusBySysCfg() && queryADSyncStatusByDb())
            {
                isEnabled = true;
            }

            _logger.DebugFormat("___{0}.{1}___: isEnabled = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , isEnabled);
            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return isEnabled;
        }

        public bool GetSaasAccountStatus()
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            bool isAccountActivated = false;
            // Returns a JSON string that is parsed below; a string that is not valid JSON makes
            // JObject.Parse throw.
            var syncSCOProductServerStatusResult = AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.SCOService.SyncSCOProductServerStatus(_connectionString);

            _logger.DebugFormat("___{0}.{1}___: syncSCOProductServerStatusResult = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name, syncSCOProductServerStatusResult);

            var jsonResult = Newtonsoft.Json.Linq.JObject.Parse(syncSCOProductServerStatusResult);
            // Expects a shape like {"DocumentElement":{"Result":"..."}}. Enum.TryParse accepts
            // either a member name or a numeric value, and only Return_Successful marks the
            // account as activated.
            if( Enum.TryParse(
                value : jsonResult.SelectToken("DocumentElement").Value<string>("Result"), 
                result: out AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility.ReturnCode returnCode) && 
                returnCode == AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility.ReturnCode.Return_Successful)
            {
                isAccountActivated = true;
            }

            // When TryParse fails, returnCode holds the default enum value, so that default is
            // what gets logged.
            _logger.DebugFormat("___{0}.{1}___: ReturnCode = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name, returnCode.ToString());
            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return isAccountActivated;
        }

        /// <summary>
        /// check permission.
        /// </summary>
        /// <param name="apiType"></param>
        /// <param name="supportAPIType"></param>
        /// <returns></returns>
        private bool confirmPermission(Shared.EndpointMessageDRApiType apiType, AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.CASTokenResult.CASAPIType supportAPIType)
        {
            // Both API types require the same SupportsEmailMessageSweeping flag. HasFlag is true
            // when every bit of that flag is set in supportAPIType, even if other flags are set
            // too.
            switch (apiType)
            {
                case Shared.EndpointMessageDRApiType.CAS_SweepForEmailMessage:
                    return supportAPIType.HasFlag(AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.CASTokenResult.CASAPIType.SupportsEmailMessageSweeping);
                case Shared.EndpointMessageDRApiType.CAS_ImpactAssessment:
                    return supportAPIType.HasFlag(AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.CASTokenResult.CASAPIType.SupportsEmailMessageSweeping);
                default:
                    throw new ArgumentOutOfRangeException("apiType");
            }
        }

        /// <summary>
        /// query AD sync status from DB
        /// </summary>
        /// <returns>true if enabled or false if disabled</returns>
        private bool queryADSyncStatusByDb()
        {
            bool result = false;
            var sqlString = "[dbo].[sp_AD_QueryADSyncStatus]";
            using (var sqlConn = new System.Data.SqlClient.SqlConnection(_connectionString))
            using (var sqlCmd = new System.Data.SqlClient.SqlCommand(sqlString, sqlConn))
            {
                // The stored procedure call is limited to 30 seconds, after which ExecuteReader
                // throws.
                sqlCmd.CommandTimeout = 30;
                sqlCmd.CommandType    = System.Data.CommandType.StoredProcedure;

                sqlConn.Open();

                using (var sqlReader = sqlCmd.ExecuteReader())
                using (var dataTable = new System.Data.DataTable())
                {
                    dataTable.Load(sqlReader);
                    // Reads IsEnabled from the first row only. The cast needs a non-null bit
                    // value, and an empty result set makes Rows[0] throw.
                    result = (bool)dataTable.Rows[0]["IsEnabled"];
                }
            }

            _logger.DebugFormat("___{0}.{1}___: result = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// query AD sync status from source : System_configuration.xml
        /// </summary>
        /// <returns>true if enabled or false if disabled</returns>
        private bool queryADSyncStatusBySysCfg()
        {
            string m_EnableADSync = _systemConfigurationXmlWrapper.GetValueByParameterName("m_EnableADSync");

            _logger.DebugFormat("___{0}.{1}___: m_EnableADSync = {2}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name, m_EnableADSync);

            // Only the exact string "1" counts as enabled; null, "0", or "1" with surrounding
            // spaces all give false.
            return (m_EnableADSync == "1");
        }
    }
}
