/*
 * Serves server lookups for the REST layer by delegating to Server with the connection string from
 * ConnectionStringService. The constructor captures the signed-in TMCM_UserInfo from the web
 * session when there is one. GetServerGuidListByProductID uses that user's guid to scope its
 * query, and GetServerInfoByGuid converts each ServerEntity into a TMCMServerEntity.
 */
using log4net;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Service for RESTful API: Server
    /// </summary>
    public class ServerService
    {
        readonly ILog m_Logger = LogManager.GetLogger(typeof(ServerService));

        public ServerService()
        {
            // Outside a web request, or when no user is stored under the session key, User stays
            // null, and RBAC scoping is then skipped in GetServerGuidListByProductID.
            if (HttpContext.Current != null && HttpContext.Current.Session[USER] != null)
            {
                User = (TMCM_UserInfo)HttpContext.Current.Session[USER];
            }
        }

        private TMCM_UserInfo User
        {
            get { return m_User; }
            set { m_User = value; }
        }

        /// <summary>
        /// Session key under which the signed-in user object is expected.
        /// </summary>
        private const string USER = "TMCMRestfulServiceUser";

        private TMCM_UserInfo m_User;


        /// <summary>
        /// Get server infos by specified guids.
        /// </summary>
        /// <param name="ServerGuidList"></param>
        /// <returns></returns>
        public List<TMCMServerEntity> GetServerInfoByGuid(string[] ServerGuidList, bool isWithPassword = false, bool bNeedSSO = false)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            List<TMCMServerEntity> serverList = new List<TMCMServerEntity>();

			using (DataTable dt = new DataTable())
            {
                Server server = new Server(ConnectionStringService.GetConnectionString());
                foreach (ServerEntity se in server.GetServerInfoByGuid(ServerGuidList, isWithPassword, bNeedSSO))
                {
                    // A JSON serialize/deserialize round trip copies the properties whose names
                    // match between ServerEntity and TMCMServerEntity; unmatched properties keep
                    // their default values.
                    TMCMServerEntity TMCMse = JsonConvert.DeserializeObject<TMCMServerEntity>(JsonConvert.SerializeObject(se));

                    serverList.Add(TMCMse);
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return serverList;
        }

        /// <summary>
        /// Get serwer's guid by product id and plugin id
        /// </summary>
        /// <param name="strProductID"></param>
        /// <param name="strPluginId"></param>
        /// <returns></returns>
        public string[] GetServerGuidListByProductID(string strProductID, string strPluginID, bool bWithRBAC = true)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            string[] serverList = new string[] { };

            // A user guid is passed only when bWithRBAC is true and a session user with a
            // non-empty guid exists; otherwise null is passed to the query.
            string strUserGuid = (bWithRBAC && User != null && !string.IsNullOrEmpty(User.userGuid)) ? User.userGuid : null;

            Server server = new Server(ConnectionStringService.GetConnectionString());
            string[] servers = server.GetServerGuidListByProductType(strUserGuid, strProductID, strPluginID);
            // The array from Server is returned as is, replacing the empty array set at the start.
            serverList = servers;
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return serverList;
        }
    }
}
