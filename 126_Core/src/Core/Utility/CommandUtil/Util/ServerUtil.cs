/*
 * Builds lists of Windows and Mac server entities, narrows them to requested server IDs, and
 * checks that the caller has servers and agents to work with, throwing BaseApiError when not.
 * Server IDs come from the server service by product type and component.
 * GetServerInfoByGuidWithCache turns the IDs into entities, either in one batch query or one by
 * one through the server-alive cache. On the one-by-one path, servers already recorded as failed
 * reuse their cached SSO state, and new SSO failures are written back to the cache.
 * CheckServerAndAgentStatus runs after fetching to pick which "no servers" or "no agents" error
 * applies. The remaining methods read server lists and the database UTC time through ServerDao,
 * and pair Mac servers with Windows servers by MAC address list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.BaseUtil.SqlDao.Interface;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Core.Common.CommonDefinition.Log;

namespace Core.Utility.CommandUtil.Util
{
    /// <summary>
    /// Holds no per-call state beyond the services created at construction, so each method's result
    /// depends only on its arguments, the services and the alive-info cache.
    /// </summary>
    public class ServerUtil : IServerUtil
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// cm server service
        /// </summary>
        private readonly IServerService m_serverService = CmServiceFactory.CreateServerService();
        /// <summary>
        /// Reads and writes the failed-server alive-info cache; only the one-by-one fetch path
        /// touches it.
        /// </summary>
        private readonly IServerAliveInfoUtil m_serverAliveInfoUtil = CommandUtilFactory.CreateServerAliveInfoUtil();
        /// <summary>
        /// Used only by CheckServerAndAgentStatus, and only when a user is passed, to look up the
        /// agents under each server.
        /// </summary>
        private readonly IEndpointService m_endpointService = CmServiceFactory.CreateEndpointService();
        /// <summary>
        /// Read once when the instance is built, so a later config change needs a new instance;
        /// CATEGORY and KEY are const, so they are usable here despite being declared below. The
        /// third argument passes the string "True". Convert.ToBoolean throws FormatException on any
        /// text other than "True" or "False" (case-insensitive). When this is false, every fetch
        /// takes the batch path.
        /// </summary>
        private readonly bool m_defaultEnableServerAliveInfoCache = Convert.ToBoolean(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY_ENABLE_SERVER_ALIVE_INFO_CACHE, Convert.ToString(true)));
        private const string CATEGORY = "/Utility/CommandUtil/ServerAliveInfoUtil/ServerAliveInfo/";
        private const string KEY_ENABLE_SERVER_ALIVE_INFO_CACHE = "EnableServerAliveInfoCache";

        /// <summary>
        /// The specified IDs are not used to filter here; they only steer which error
        /// CheckServerAndAgentStatus throws. The status check runs on the combined list, so with
        /// isOnlyGetWinServerEntityList set and no Windows servers, the method still returns an
        /// empty Windows list whenever any Mac server exists.
        /// </summary>
        public List<TMCMServerEntity> GetMacAndWinServerEntityListWithStatusChecking(List<string> specifiedServerTuidList, ParmDictionary parms, bool withRBAC = true, bool bNeedSSO = true, TMCM_UserInfo userInfo = null, bool isOnlyGetWinServerEntityList = false)
        {
            m_log.Debug(string.Format(">> [withRBAC]={0} [bNeedSSO]={1}", withRBAC, bNeedSSO));
            // Both lists hold the same Windows entity objects, so a change to one entity shows in
            // both lists.
            List<TMCMServerEntity> winServerEntityList = new List<TMCMServerEntity>();
            List<TMCMServerEntity> macAndWinServerEntityList = new List<TMCMServerEntity>();

            //get win
            string productId = Convert.ToString((int)ProductType.Win);
            string component = Convert.ToString((int)ProductVersion.Win);
            // withRBAC goes straight to the ID query; the password is never requested on this path
            // (isWithPassword is false).
            string[] serverTuidList = m_serverService.GetServerGuidListByProductID(productId, component, withRBAC);
            List<TMCMServerEntity> winTmcmServerList = GetServerInfoByGuidWithCache(serverTuidList, parms, false, bNeedSSO);
            macAndWinServerEntityList.AddRange(winTmcmServerList);
            winServerEntityList.AddRange(winTmcmServerList);

            //get mac
            productId = Convert.ToString((int)ProductType.Mac);
            component = Convert.ToString((int)ProductVersion.Mac);
            string[] macServerTuidList = m_serverService.GetServerGuidListByProductID(productId, component, withRBAC);
            // Mac entities go only into the combined list, after the Windows ones, so Windows
            // entries always come first.
            macAndWinServerEntityList.AddRange(GetServerInfoByGuidWithCache(macServerTuidList, parms, false, bNeedSSO));

            m_log.Debug(string.Format("[serverEntityList.Count={0}]", macAndWinServerEntityList.Count));
            // CheckServerAndAgentStatus either throws or returns the same list object, so this
            // assignment keeps the list unchanged.
            macAndWinServerEntityList = CheckServerAndAgentStatus(macAndWinServerEntityList, specifiedServerTuidList, parms, withRBAC, bNeedSSO, userInfo);
            if (isOnlyGetWinServerEntityList)
            {
                return winServerEntityList;
            }

            return macAndWinServerEntityList;
        }

        public List<TMCMServerEntity> GetWinServerEntityListWithStatusCheckingWithFilter(List<string> queryServerTuidList, ParmDictionary parms, bool isFilter, bool withRBAC = true, bool bNeedSSO = true, TMCM_UserInfo userInfo = null)
        {
            m_log.Debug(string.Format(">> queryServerTuidList.Count={0}", queryServerTuidList.Count));
            // With isFilter set, an empty query list means "nothing requested" and returns an
            // empty list without querying. Without isFilter, an empty list means "no filter",
            // because ServerListFilterBySpecifiedServerTuidList keeps every ID when the specified
            // list is empty. A null list throws at the Count read above.
            if (isFilter && queryServerTuidList.Count <= 0)
            {
                return new List<TMCMServerEntity>();
            }

            List<TMCMServerEntity> serverEntityList = GetWinServerEntityListWithStatusChecking(queryServerTuidList, parms, withRBAC, bNeedSSO, userInfo);
            m_log.Debug(string.Format("[serverEntityList.Count={0}][queryServerTuidList.Count={1}]", serverEntityList.Count, queryServerTuidList.Count));
            return serverEntityList;
        }

        /// <summary>The form 131's handlers call (written from them): the Windows servers with status, under RBAC and SSO;
        /// the two flags name kinds of server the list holds anyway.</summary>
        public List<TMCMServerEntity> GetWinServerEntityListWithStatusChecking(List<string> specifiedServerTuidList, ParmDictionary parms, bool includeOnlySupportServer, bool includeHasExceptionServer = false)
        {
            // Because userInfo is null here, CheckServerAndAgentStatus skips the agent lookup and
            // only the empty-list errors can be thrown.
            return GetWinServerEntityListWithStatusChecking(specifiedServerTuidList, parms, true, true, null);
        }

        /// <summary>
        /// Narrows the Windows IDs before fetching, so entities, and any SSO work, are produced
        /// only for the requested servers.
        /// </summary>
        public List<TMCMServerEntity> GetWinServerEntityListWithStatusChecking(List<string> specifiedServerTuidList, ParmDictionary parms, bool withRBAC = true, bool bNeedSSO = true, TMCM_UserInfo userInfo = null)
        {
            m_log.Debug(string.Format(">> [withRBAC]={0}, [bNeedSSO]={1}, [specifiedServerTuidList.Count]={2}", withRBAC, bNeedSSO, specifiedServerTuidList.Count));

            //get win
            string productId = Convert.ToString((int)ProductType.Win);
            string component = Convert.ToString((int)ProductVersion.Win);
            string[] serverTuidList = m_serverService.GetServerGuidListByProductID(productId, component, withRBAC);
            m_log.Debug(string.Format("[serverTuidList.Count={0}]", serverTuidList.Length));
            // Must run before the fetch: the cached path performs an SSO query per ID, so
            // filtering afterwards would still pay for unrequested servers.
            ServerListFilterBySpecifiedServerTuidList(ref serverTuidList, specifiedServerTuidList);

            List<TMCMServerEntity> serverEntityList = GetServerInfoByGuidWithCache(serverTuidList, parms, false, bNeedSSO);
            m_log.Debug(string.Format("[serverEntityList.Count={0}][serverEntityList={1}]", serverEntityList.Count, JsonConvert.SerializeObject(serverEntityList)));
            serverEntityList = CheckServerAndAgentStatus(serverEntityList, specifiedServerTuidList, parms, withRBAC, bNeedSSO, userInfo);

            return serverEntityList;
        }

        /// <summary>
        /// Replaces the caller's array only when the specified list is non-empty; otherwise the
        /// array is left as is. Matching ignores case and keeps the order and any duplicates of
        /// serverTuidList. Example: IDs {"A1","B2","C3"} with specified {"b2","c3"} become
        /// {"B2","C3"}; specified {"x9"} yields an empty array.
        /// </summary>
        public void ServerListFilterBySpecifiedServerTuidList(ref string[] serverTuidList, List<string> specifiedServerTuidList)
        {
            List<string> filteredServerList = new List<string>();
            if (specifiedServerTuidList.Count > 0)
            {
                foreach (string serverTuid in serverTuidList)
                {
                    if (specifiedServerTuidList.Contains(serverTuid, StringComparer.OrdinalIgnoreCase))
                    {
                        filteredServerList.Add(serverTuid);
                    }
                }

                serverTuidList = filteredServerList.ToArray();
                m_log.Debug(string.Format("[filteredServerList.Count={0}]", serverTuidList.Length));
            }
        }

        /// <summary>
        /// Decides the error for an empty list, then, if a user is given, requires at least one
        /// server with agents. Example: the RBAC query returned nothing, but the unrestricted query
        /// finds two matching Windows servers, so RbacNoWinServers is thrown (servers exist but
        /// none are accessible). Had it found none and the specified list was {"a1"}, it is still
        /// RbacNoWinServers; with nothing specified it is Win_NoRegisteredServer.
        /// </summary>
        public List<TMCMServerEntity> CheckServerAndAgentStatus(List<TMCMServerEntity> serverEntityList, List<string> specifiedServerTuidList, ParmDictionary parms, bool withRBAC = true, bool bNeedSSO = true, TMCM_UserInfo userInfo = null)
        {
            if (serverEntityList.Count == 0)
            {
                if (withRBAC)
                {
                    string productId = (Convert.ToString((int)ProductType.Win));
                    string component = (Convert.ToString((int)ProductVersion.Win));
                    // Queries with RBAC off so that servers hidden from this caller are counted;
                    // only Windows IDs are checked, even when the list came from Windows and Mac
                    // together.
                    string[] orbitServerTuidList = m_serverService.GetServerGuidListByProductID(
                        Convert.ToString(productId), Convert.ToString(component), false);
                    ServerListFilterBySpecifiedServerTuidList(ref orbitServerTuidList, specifiedServerTuidList);

                    // bNeedSSO false forces the batch path, so this probe neither performs SSO nor
                    // touches the alive-info cache.
                    if (GetServerInfoByGuidWithCache(orbitServerTuidList, parms, false, false).Count > 0)
                    {
                        throw new BaseApiError(CMEFErrorCode.RbacNoWinServers, "There are no accessible servers.");
                    }
                }
                if (specifiedServerTuidList.Count > 0)
                {
                    throw new BaseApiError(CMEFErrorCode.RbacNoWinServers, "There are no accessible servers.");
                }
                throw new BaseApiError(CMEFErrorCode.Win_NoRegisteredServer, "There are no registered servers.");
            }

            // Stops at the first server that has at least one agent; only when every server has
            // none is Win_NoAgent thrown. The endpoint service is called once per server until a
            // match is found.
            if (userInfo != null)
            {
                foreach (string serverTuid in CommandUtilFactory.CreateUserUtil(userInfo).GetServerTuidListByTMCMServerEntityList(serverEntityList).ToArray())
                {
                    List<EndpointEntity> agentEntityList = m_endpointService.GetEndpointsByGuid(serverTuid, userInfo);
                    m_log.Debug("[agentEntityList.Count]=" + agentEntityList.Count.ToString());
                    if (agentEntityList.Count > 0)
                    {
                        return serverEntityList;
                    }
                }

                throw new BaseApiError(CMEFErrorCode.Win_NoAgent, "<< There are no agents.");
            }
            return serverEntityList;
        }

        public CMEFErrorCode GetWinAndMacTMCMSDKServerInfo(out List<ParmDictionary> tmcmSDKServerInfoList)
        {
            m_log.Debug(">>");
            // Assigned first because an out parameter must be set; the DAO call below replaces it
            // with its own list.
            tmcmSDKServerInfoList = new List<ParmDictionary>();

            CMEFErrorCode cmefReturn;

            // The DAO is disposed when the block ends, even if the query throws; the error code is
            // returned unchanged for the caller to check.
            using (ServerDao serverDao = new ServerDao())
            {
                ParmDictionary parms = new ParmDictionary();
                List<int> productTypeIntList = new List<int>() { (int)ProductType.Win, (int)ProductType.Mac };
                // The DAO reads the product types from this key; Windows and Mac here, against
                // Windows only in GetWinTMCMSDKServerInfo.
                parms.SetIntList("ProductTypeIntList", productTypeIntList);

                cmefReturn = serverDao.GetTMCMSDKServerInfo(parms, out tmcmSDKServerInfoList);
            }

            return cmefReturn;
        }

        public CMEFErrorCode GetWinTMCMSDKServerInfo(out List<ParmDictionary> tmcmSDKServerInfoList)
        {
            m_log.Debug(">>");
            tmcmSDKServerInfoList = new List<ParmDictionary>();

            CMEFErrorCode cmefReturn;

            using (ServerDao serverDao = new ServerDao())
            {
                ParmDictionary parms = new ParmDictionary();
                List<int> productTypeIntList = new List<int>() { (int)ProductType.Win };
                parms.SetIntList("ProductTypeIntList", productTypeIntList);
                // Only the Windows-only query sends this flag; the Windows-and-Mac query leaves it
                // unset.
                parms.SetInt("IsOnlyES", 0);
                cmefReturn = serverDao.GetTMCMSDKServerInfo(parms, out tmcmSDKServerInfoList);
            }

            return cmefReturn;
        }

        /// <summary>
        /// Unlike the status-checking methods, this applies no ID filter and no agent check.
        /// isWithPassword is passed through to the entity fetch. The empty check covers Windows
        /// alone when isOnlyWin is set.
        /// </summary>
        public List<TMCMServerEntity> GetServerListOfMacNWin(ParmDictionary parms, bool withRBAC = true, bool isWithPassword = false, bool bNeedSSO = true, bool isOnlyWin = false)
        {
            m_log.Debug(string.Format(">> [withRBAC]={0}", withRBAC));
            List<TMCMServerEntity> macAndWinServerEntityList = new List<TMCMServerEntity>();

            string productId = Convert.ToString((int)ProductType.Win);
            string component = Convert.ToString((int)ProductVersion.Win);
            macAndWinServerEntityList.AddRange(GetServerInfoByGuidWithCache(m_serverService.GetServerGuidListByProductID(
                productId, component, withRBAC), parms, isWithPassword, bNeedSSO));
            if (!isOnlyWin)
            {
                productId = Convert.ToString((int)ProductType.Mac);
                component = Convert.ToString((int)ProductVersion.Mac);
                macAndWinServerEntityList.AddRange(GetServerInfoByGuidWithCache(m_serverService.GetServerGuidListByProductID(
                    productId, component, withRBAC), parms, isWithPassword, bNeedSSO));
            }
            if (macAndWinServerEntityList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.Win_NoRegisteredServer, "There are no Window and Mac servers registered in CM.");
            }
            return macAndWinServerEntityList;
        }

        /// <summary>
        /// Get the server info from multiple
        /// </summary>
        /// <param name="serverTuidList"></param>
        /// <param name="isWithPassword"></param>
        /// <returns></returns>
        public virtual List<TMCMServerEntity> GetServerInfoByGuidWithCache(string[] serverTuidList, ParmDictionary parms, bool isWithPassword = false, bool bNeedSSO = true)
        {
            m_log.Debug(">>");
            List<TMCMServerEntity> serverEntityList;

            int serverTuidArraySize = serverTuidList.Count();
            // The batch path is taken when SSO is not needed, the cache is disabled, or exactly
            // one ID is given. Example: three IDs with SSO needed and the cache on go one by one;
            // one ID goes batch; zero IDs go one by one and yield an empty list. The method is
            // virtual, so a subclass can replace the whole choice.
            if (!bNeedSSO || (!m_defaultEnableServerAliveInfoCache) || (serverTuidArraySize == 1))
            {
                serverEntityList = m_serverService.GetServerInfoByGuid(serverTuidList.ToArray(), isWithPassword, bNeedSSO);
            }
            else
            {
                serverEntityList = GetServerInfo1By1ByGuidWithCache(serverTuidList, parms, isWithPassword, bNeedSSO);
            }

            return serverEntityList;
        }

        /// <summary>
        /// Produces one entity per ID, in input order. A server listed in the failed alive-info
        /// cache is fetched with its cached SSO flag and then merged with the cache entry. Any
        /// other server is fetched normally; if its SSO turns out failed, the cache is updated and
        /// the entity is rebuilt from the new entry.
        /// </summary>
        private List<TMCMServerEntity> GetServerInfo1By1ByGuidWithCache(string[] serverTuidList, ParmDictionary parms, bool isWithPassword, bool bNeedSSO)
        {
            m_log.Debug(">>");
            List<TMCMServerEntity> queryServerEntityListByGetServerInfoByGuidWithCache = new List<TMCMServerEntity>();
            MyDictionary<string, ParmDictionary> failedServerAliveInfoDict = new MyDictionary<string, ParmDictionary>();
            // The dictionary created just above is replaced by this out value. Keys are looked up
            // by the lowercased server ID below.
            m_serverAliveInfoUtil.GetFailedServerAliveInfo(out failedServerAliveInfoDict);

            m_log.Debug(string.Format("serverSsoEntityNeedToQueryList={0}", serverTuidList.Count()));
            foreach (string serverTuidInString in serverTuidList)
            {
                if (failedServerAliveInfoDict.ContainsKey(serverTuidInString.ToLower()))
                {
                    bool ssoStatusInCache = failedServerAliveInfoDict[serverTuidInString.ToLower()].GetBool("SsoStatus");
                    // Takes the first entity from the service result without a count check, so an
                    // empty result for a cached ID throws ArgumentOutOfRangeException. SSO is
                    // requested according to the cached SsoStatus, not bNeedSSO.
                    TMCMServerEntity serverBasicInfoFormDB = m_serverService.GetServerInfoByGuid(new string[] { serverTuidInString }, isWithPassword, ssoStatusInCache)[0];
                    TMCMServerEntity serverSsoEntityFromServerAliveCache =
                        m_serverAliveInfoUtil.GetServerEntity4Cache(serverBasicInfoFormDB, failedServerAliveInfoDict[serverTuidInString.ToLower()]);
                    queryServerEntityListByGetServerInfoByGuidWithCache.Add(serverSsoEntityFromServerAliveCache);
                    m_log.Debug(string.Format("serverSsoEntityFromServerAliveCache=[ServerTuid={0}][AliveStatus={1}][SsoStatus={2}][LastUpdateTime={3}]"
                        , serverTuidInString.ToUpper()
                        , failedServerAliveInfoDict[serverTuidInString.ToLower()].GetBool("AliveStatus")
                        , failedServerAliveInfoDict[serverTuidInString.ToLower()].GetBool("SsoStatus")
                        , CommonDefinition.CommonDefinationFactory.CreateDatetimeHelper().UnixTimeStampToDateTime(failedServerAliveInfoDict[serverTuidInString.ToLower()].GetInt("LastUpdateTime"))));

                }
                else
                {
                    m_log.Debug(string.Format("serverSsoEntityFromSsoQuery=[ServerTuid={0}]", serverTuidInString.ToUpper()));

                    // Starts from a blank entity so that an empty service result still adds one
                    // entry for this ID.
                    TMCMServerEntity serverSsoEntityFromSsoQuery = new TMCMServerEntity();
                    List<TMCMServerEntity> serverSsoEntityFromSsoQueryList = m_serverService.GetServerInfoByGuid(new string[] { serverTuidInString }, isWithPassword, bNeedSSO);
                    if (serverSsoEntityFromSsoQueryList.Count > 0)
                    {
                        serverSsoEntityFromSsoQuery = serverSsoEntityFromSsoQueryList[0];
                    }

                    // For an example of the test, see IsSsoFailed: a server with SSOInfo 0 never
                    // counts as failed, so it skips the cache update.
                    if (IsSsoFailed(serverSsoEntityFromSsoQuery))
                    {
                        m_log.Debug("=> serverSsoEntityFromSsoQuery - SSO Failed.");
                        // chagne sso status
                        bool ssoStatus = false;
                        // Records SSO as failed for this server, passing the caller's parms
                        // through; this is what puts the server into the failed cache for later
                        // calls.
                        m_serverAliveInfoUtil.SetServerSsoStatus(serverTuidInString, ssoStatus, parms);

                        // get the 'web console aliev info' to every it
                        m_serverAliveInfoUtil.GetFailedServerAliveInfo(out failedServerAliveInfoDict);
                        serverSsoEntityFromSsoQuery = m_serverAliveInfoUtil.GetServerEntity4Cache(serverSsoEntityFromSsoQuery, failedServerAliveInfoDict[serverTuidInString.ToLower()]);
                    }

                    queryServerEntityListByGetServerInfoByGuidWithCache.Add(serverSsoEntityFromSsoQuery);
                }
            }

            return queryServerEntityListByGetServerInfoByGuidWithCache;
        }

        /// <summary>
        /// Returns false when SSOInfo is 0; otherwise returns true when the cookie is null or
        /// renders as "{}". Example: SSOInfo 1 with cookie "{}" is failed; SSOInfo 0 with no cookie
        /// is not. server and server.SSO must be non-null.
        /// </summary>
        public bool IsSsoFailed(TMCMServerEntity server)
        {
            bool isFailed = false;
            if (server.SSO.SSOInfo == 0)
            {
                return isFailed;
            }
            TMCMSingleSignOnInfo sso = server.SSO;
            if (sso.SSOCookie == null || sso.SSOCookie.ToString() == "{}")
            {
                isFailed = true;
            }
            return isFailed;
        }

        /// <summary>
        /// For the Undownloaded software and Software version information page, can get Servers by serverListId.
        /// </summary>
        /// <param name="serverListId">server list id of server list flag table data row</param>
        /// <returns>Server list, specific columns in "TbServerListFlag" table</returns>
        public ParmDictionary GetServerListByServerListId(int serverListId)
        {
            m_log.Debug(">>");
            ParmDictionary servers;

            using (ServerDao serverDao = new ServerDao())
            {
                // Failures are only logged; the method never throws and returns whatever the DAO
                // placed in servers. The not-found code gets its own message.
                CMEFErrorCode cmefReturn = serverDao.GetServerListByServerListId(serverListId, out servers);

                if (CMEFErrorResult.IsFailed(cmefReturn))
                {
                    string errorMsg = (cmefReturn == CMEFErrorCode.ReturnSuccess_NotFound)
                                      ? string.Format("There are no servers registered in CM by serverListId={0}", serverListId)
                                      : string.Format("Cannot get server list by serverListId={0}", serverListId);
                    m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]={1}", cmefReturn, errorMsg));
                }
            }

            return servers;
        }

        /// <summary>
        /// For the Undownloaded software and Software version information page, can get Servers by serverTuid.
        /// </summary>  
        /// <param name="serverTuid">Unique ID of Server</param>
        /// <returns>Server list, specific columns in "TbServerListFlag" table</returns>
        public ParmDictionary GetServerListByServerTuid(string serverTuid)
        {
            m_log.Debug(">>");
            ParmDictionary servers;

            using (ServerDao serverDao = new ServerDao())
            {
                // Same handling as GetServerListByServerListId: log on failure, no throw, return
                // the DAO output.
                CMEFErrorCode cmefReturn = serverDao.GetServerListByServerTuid(serverTuid, out servers);

                if (CMEFErrorResult.IsFailed(cmefReturn))
                {
                    string errorMsg = (cmefReturn == CMEFErrorCode.ReturnSuccess_NotFound)
                                      ? string.Format("There are no servers registered in CM by serverTuid={0}", serverTuid)
                                      : string.Format("Cannot get server list by serverTuid={0}", serverTuid);
                    m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]={1}", cmefReturn, errorMsg));
                }
            }

            return servers;
        }

        /// <summary>
        /// Get servers by specified scanSummaryId
        /// </summary>
        /// <param name="scanSummaryId"></param>
        /// <param name="userInfo"></param>
        /// <param name="productTypeId"> Win =15;Mac=31001</param>
        /// <returns></returns>
        public Dictionary<string, ParmDictionary> GetServerListByScanSummaryId(long scanSummaryId, TMCM_UserInfo userInfo, int productTypeId = (int)ProductType.Win)
        {
            m_log.Debug(">>");
            Dictionary<string, ParmDictionary> servers = new Dictionary<string, ParmDictionary>();

            using (ServerDao serverDao = new ServerDao())
            {
                // The dictionary created above is replaced by the DAO's out value. On failure the
                // method only logs, so callers get the DAO result either way.
                CMEFErrorCode cmefReturn = serverDao.GetServerListByScanSummaryId(scanSummaryId, userInfo, productTypeId, out servers);

                if (CMEFErrorResult.IsFailed(cmefReturn))
                {
                    string errorMsg = (cmefReturn == CMEFErrorCode.ReturnSuccess_NotFound)
                                      ? string.Format("There are no servers registered in CM by scanSummaryId={0}", scanSummaryId)
                                      : string.Format("Cannot get server list by scanSummaryId={0}", scanSummaryId);
                    m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]={1}", cmefReturn, errorMsg));
                }
            }

            return servers;
        }

        /// <summary>
        /// Get servers by specified scanScheduleId
        /// </summary>
        /// <param name="scanScheduleId"></param>
        /// <param name="userInfo"></param>
        /// <param name="productTypeId">Win =15;Mac=31001</param>
        /// <returns></returns>
        public Dictionary<string, ParmDictionary> GetServerListByScanScheduleId(long scanScheduleId, TMCM_UserInfo userInfo, int productTypeId = (int)ProductType.Win)
        {
            m_log.Debug(">>");
            Dictionary<string, ParmDictionary> servers = new Dictionary<string, ParmDictionary>();

            using (ServerDao serverDao = new ServerDao())
            {
                // Same log-only failure handling as GetServerListByScanSummaryId, keyed by
                // schedule instead of summary.
                CMEFErrorCode cmefReturn = serverDao.GetServerListByScanScheduleId(scanScheduleId, userInfo, productTypeId, out servers);

                if (CMEFErrorResult.IsFailed(cmefReturn))
                {
                    string errorMsg = (cmefReturn == CMEFErrorCode.ReturnSuccess_NotFound)
                                      ? string.Format("There are no servers registered in CM by scanScheduleId={0}", scanScheduleId)
                                      : string.Format("Cannot get server list by scanScheduleId={0}", scanScheduleId);
                    m_log.Error(string.Format("<< [statusCode]={0};[errorMsg]={1}", cmefReturn, errorMsg));
                }
            }

            return servers;
        }

        /// <summary>
        /// Filter the duplicate info
        /// </summary>
        /// <returns></returns>
        public MyDictionary<string, string> GetMacSrvTuid2WinSrvTuidDic()
        {
            // Maps each Mac server GUID to the first Windows server GUID whose MAC address list
            // appears inside the Mac's list. Mac servers with no match are left out, and a
            // repeated Mac GUID keeps its first mapping. Example: Mac "AA;BB" and Windows "BB"
            // pair up; Windows "CC" does not.
            MyDictionary<string, string> dicMacSrvTuid2WinSrvTuid = new MyDictionary<string, string>();
            // 1.拿到 manager cm 这边的数据
            List<ParmDictionary> tmcmMacAndWinServerInfoList;
            // The returned code is not examined; the loops work on whatever list the DAO left.
            GetWinAndMacTMCMSDKServerInfo(out tmcmMacAndWinServerInfoList);
            m_log.Debug(string.Format("[macAndWinTmcmSDKServerInfoList={0}]", JsonConvert.SerializeObject(tmcmMacAndWinServerInfoList)));
            List<ParmDictionary> macSrvList = GetMacServerInfoList(tmcmMacAndWinServerInfoList);
            List<ParmDictionary> winSrvList = GetWinServerInfoList(tmcmMacAndWinServerInfoList);

            // 4.当前遍历过的mac设备对应的win服务器，如果为空添加一条
            foreach (ParmDictionary macSrvInfo in macSrvList)
            {
                foreach (ParmDictionary winSrvInfo in winSrvList)
                {
                    if (IsMacWinInSameSrv(macSrvInfo, winSrvInfo) && !dicMacSrvTuid2WinSrvTuid.ContainsKey(macSrvInfo.GetString("ServerGuid")))
                    {
                        dicMacSrvTuid2WinSrvTuid.Add(macSrvInfo.GetString("ServerGuid"), winSrvInfo.GetString("ServerGuid"));
                        // Stops at the first matching Windows server, so the order of winSrvList
                        // decides which GUID wins.
                        break;
                    }
                }
            }

            return dicMacSrvTuid2WinSrvTuid;
        }

        /// <summary>
        /// Is Mac And Win In same server
        /// </summary>
        /// <param name="macServerInfo"></param>
        /// <param name="winServerInfo"></param>
        /// <returns></returns>
        protected bool IsMacWinInSameSrv(ParmDictionary macServerInfo, ParmDictionary winServerInfo)
        {
            bool isInSameSrv = false;
            string macMacAddressList = macServerInfo.GetString("MacAddressList");
            string macWinAddressList = winServerInfo.GetString("MacAddressList");
            // A plain substring test using culture-sensitive String.IndexOf. An empty Windows
            // address list matches every Mac server, because IndexOf of an empty string returns 0.
            if (macMacAddressList.IndexOf(macWinAddressList) != -1)
            {
                isInSameSrv = true;
            }
            return isInSameSrv;
        }

        /// <summary>
        /// Get the mac info
        /// </summary>
        /// <param name="tmcmMacAndWinServerInfoList"></param>
        /// <returns></returns>
        protected List<ParmDictionary> GetMacServerInfoList(List<ParmDictionary> tmcmMacAndWinServerInfoList)
        {
            List<ParmDictionary> macSrvList = new List<ParmDictionary>();
            foreach (ParmDictionary srv in tmcmMacAndWinServerInfoList)
            {
                // Keeps rows whose ProductType equals the Mac value and preserves their order;
                // rows of any other type are dropped.
                if (srv.GetInt("ProductType") == (int)ProductType.Mac)
                {
                    macSrvList.Add(srv);
                }
            }

            return macSrvList;
        }

        /// <summary>
        /// Get the Win 
        /// </summary>
        /// <param name="tmcmMacAndWinServerInfoList"></param>
        /// <returns></returns>
        protected List<ParmDictionary> GetWinServerInfoList(List<ParmDictionary> tmcmMacAndWinServerInfoList)
        {
            List<ParmDictionary> winSrvList = new List<ParmDictionary>();

            foreach (ParmDictionary srv in tmcmMacAndWinServerInfoList)
            {
                // Same filter as GetMacServerInfoList, selecting the Windows product type instead.
                if (srv.GetInt("ProductType") == (int)ProductType.Win)
                {
                    winSrvList.Add(srv);
                }
            }
            return winSrvList;
        }

        public DateTime GetUTCDateTime()
        {
            using (IServerDao serverDao = SqlDaoFactory.CreateServerDao())
            {
                DateTime dbUTCTime = default(DateTime);
                // Prefers the database clock so that times agree across hosts. On a failed code it
                // returns this machine's UtcNow, and the caller cannot tell which source was used.
                if (CMEFErrorResult.IsSucceed(serverDao.GetDBUTCDateTime(ref dbUTCTime)))
                {
                    return dbUTCTime;
                }
                else
                {
                    return DateTime.UtcNow;
                }
            }
        }
    }
}
