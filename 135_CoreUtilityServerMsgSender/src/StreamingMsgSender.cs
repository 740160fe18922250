/*
 * Sends one streaming query to several servers at once and keeps a single usable answer. Send
 * reads a paging cursor (ContentId, a JSON array with one entry per server) from the request and
 * picks the servers that still have data. SendMessage then builds and fires a web connector for
 * each of them on a worker task. Responses arrive through WebResponseCallback, which, under
 * m_lock, picks one server as the winner and signals m_allDone. PostSendRequest blocks on that
 * event with a timeout, then CollectWebResponses gathers the winner and any failures.
 * UpdateContentId writes the winner's new position back into the cursor that is returned.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Diagnostics.CodeAnalysis;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Utility.ServerMsgSender
{
    /// <summary>
    /// Per-request state (m_connectors, FinishedServers, SuccessServerId, EmptyRspServerId) is
    /// filled during a Send and nothing in this class resets it, so each instance carries the
    /// results of the sends it has already made.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class StreamingMsgSender : Interface.AServerMsgSender
    {
        private const string CATEGORY = "/Utility/ServerMsgSender/StreamingMsgSender/";
        private const string KEY = "Timeout";
        private const string CATEGORY_SRV_ALIVE_INFO = "/Utility/CommandUtil/ServerAliveInfoUtil/ServerAliveInfo/";
        private const string KEY_ENABLE_SERVER_ALIVE_INFO_CACHE = "EnableServerAliveInfoCache";

        #region Member Function
        /// <summary>
        /// Every connector built by SendMessage, whether its server is online or not. Adds go
        /// through m_lock because WebResponseCallback iterates this list from callback threads.
        /// </summary>
        private List<AWebConnector> m_connectors = new List<AWebConnector>();
        /// <summary>
        /// Store every connector that has get response or timeout
        /// </summary>
        private List<string> FinishedServers { get; set; } = new List<string>();
        /// <summary>
        /// The last server that answered successfully but with an empty Data.content array. It
        /// becomes the winner only if no server returns real content before the last answer
        /// arrives.
        /// </summary>
        private string EmptyRspServerId { get; set; } = "";
        /// <summary>
        /// Store the server id whose connector received success response
        /// </summary>
        private string SuccessServerId { get; set; } = "";

        #endregion

        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly IConfigUtil m_configUtil = CommandUtilFactory.CreateConfigUtil();
        private readonly IServerAliveInfoUtil m_serverAliveInfoUtil = CommandUtilFactory.CreateServerAliveInfoUtil();

        private object m_lock = new object();
        /// <summary>
        /// Read once at construction from configuration; "True" is passed as the fallback when the
        /// setting is missing.
        /// </summary>
        private readonly bool m_defaultEnableServerAliveInfoCache = Convert.ToBoolean(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY_SRV_ALIVE_INFO, KEY_ENABLE_SERVER_ALIVE_INFO_CACHE, Convert.ToString(true)));
        #region Member Function
        public StreamingMsgSender() : base()
        {
            // Convert.ToInt32 throws if the configured value is not numeric, so a bad setting
            // makes construction fail. The value is used both as each connector's TimeOut and as
            // the overall wait in PostSendRequest.
            m_defaultTimeout = Convert.ToInt32(m_configUtil.GetDefaultConfig(CATEGORY, KEY, Convert.ToString(DEFAULT_TIMEOUT_MILLISECOND)));
        }

        public override ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_parms = parms;
            var returnResult = new ParmDictionary();
            JObject request = null;
            var httpMethod = "";
            var contentId = "";
            var hasMore = false;
            try
            {
                httpMethod = parms.GetString("HttpMethod");
                request = parms.GetJObject("Request");
                var servers = parms.GetTMCMServerEntityList("Servers");
                //Dictionary<serverTuid, ContentIdEntity>
                this.ExtractContentId(request, servers, out Dictionary<string, ContentIdEntity> serverTuid2ContentIdDict, out Dictionary<string, ContentIdEntity> aliveServerTuid2ContentIdDict);
                // Only servers still marked hasMore in the cursor count. WebResponseCallback
                // compares the number of finished servers against this to detect the last answer.
                m_maxCount = aliveServerTuid2ContentIdDict.Count;
                if (m_maxCount > 0)
                {
                    this.SendMessage(httpMethod, servers, aliveServerTuid2ContentIdDict, parms, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses);
                    // This runs after SendMessage so that the cursor reflects the winner's
                    // lastContentId and hasMore, and the other servers' entries pass through
                    // unchanged.
                    this.UpdateContentId(serverTuid2ContentIdDict, ref successResponses, out contentId, out hasMore);
                    returnResult.SetParmDictionaryList("Response", successResponses)
                                .SetParmDictionaryList("ErrorResponse", errorResponses)
                                .SetString("HttpMethod", httpMethod)
                                .SetString("ContentId", contentId)
                                .SetBool("IsStreamingQuery", true)      //cm will not treat it as failed if response not contain statusCode, The reason we add this flag is to avoid adding "statusCode" to response, and we adjust that in composer.(response by tmcm directly.)
                                .SetBool("HasMore", hasMore)
                                .SetBool("IsCmResp", false);            // Not use CM's response, use First response received.
                }
                else
                {
                    m_log.Error("<< There are no alive servers / There are no target servers");
                    throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001008_NO_TARGETED_SERVERS, "There are no alive servers / There are no target servers"); ;
                }
            }
            catch (BaseApiError)
            {
                // API errors keep their own code. Any other exception, such as a bad cast of a
                // parameter, is reported as a connection failure with the original as inner
                // exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001001_CMS_CONNECTION_FAILED, "Cannot connect to server", ex);
            }
            return returnResult;
        }

        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">>");

            var url = (string)reqJsonObj["Url"];
            // Decides whether this server is contacted at all and returns in originalUrl the URL
            // to use, which replaces the one from the request.
            var isRequest2Server = m_serverAliveInfoUtil.IsRequest2Server(serverEntity, url, out string originalUrl, out JObject errorObj);
            m_log.Debug($"[url={url}][originalUrl={originalUrl}][isRequest2Server={isRequest2Server}]");
            url = originalUrl;

            var ipAddress = m_helper.GetServerAddress(serverEntity.Protocol, serverEntity.Host, serverEntity.Port, url);

            // The request decorator receives this server's last content id, so it can turn the
            // shared request into a paged one. If IsValidRequest comes back false, null is
            // returned and SendMessage skips the server.
            ParmDictionary reqDecoratorParms = this.m_reqDecorator.Process(new ParmDictionary(parms).SetJObject("Request", reqJsonObj).SetString("URL", url).SetString("ServerGuid", serverEntity.ServerID).SetInt("ContentId", contentId));

            // PASS -> setting web connector, build request
            if (reqDecoratorParms.GetBool("IsValidRequest"))
            {
                m_log.Debug($"[ipAddress]={ipAddress};[serverId]={serverEntity.ServerID}");
                reqJsonObj = reqDecoratorParms.GetJObject("Request");
                CookieContainer cookies = null;
                var defaultConnector = WebConnectorFactory.CreateDefaultWebConnector(null);
                // These settings are written into the parms object passed in, not a copy. Each
                // call overwrites the previous server's values, and SendMessage reads
                // IsRequest2Server from it right after this call.
                parms.SetString("URL", url)
                     .SetString("IpAddress", ipAddress)
                     .SetString("Content", reqJsonObj.ToString())
                     .SetInt("TimeOut", m_defaultTimeout)
                     .SetString("HttpMethod", httpMethod)
                     .SetString("ContentType", "application/json")
                     .SetTMCMServerEntity("ServerEntity", serverEntity)
                     .SetBool("IsRequest2Server", isRequest2Server);
                defaultConnector.BuildRequest(parms, this.WebResponseCallback, this.BuildErrorJsonResponse, this.BuildOfflineJsonResponse, cookies);
                return defaultConnector;
            }
            return null;
        }

        public override async Task<bool> SendRequestAsync(AWebConnector connector)
        {
            m_log.Debug(">>");
            // Awaiting here only covers dispatching the request. The response itself is delivered
            // through WebResponseCallback, which was registered in PreSendRequest.
            return await connector.SendRequestAsync();
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            // register event for timeout
            m_log.Debug(">>");
            // RegisterWaitForSingleObject runs TimeoutCallback once, with the connectors as state,
            // either when m_allDone is signalled or after m_defaultTimeout milliseconds. The
            // WaitOne below blocks until the event is set by a response callback or by whatever
            // TimeoutCallback does.
            m_waitHandle = ThreadPool.RegisterWaitForSingleObject(m_allDone, this.TimeoutCallback, connectors, m_defaultTimeout, true);
            m_allDone.WaitOne();

            // unregister event for timeout
            m_waitHandle.Unregister(null);

            // get all responses
            this.CollectWebResponses(parms, connectors, out successResponses, out errorResponses);
        }

        /// <summary>
        /// Dispatch happens on a worker task, and this method blocks until that task ends. It then
        /// waits for responses in PostSendRequest, so callers get the out lists only after the wait
        /// has finished.
        /// </summary>
        public void SendMessage(string httpMethod, List<TMCMServerEntity> servers, Dictionary<string, ContentIdEntity> aliveServerTuid2ContentIdDict, ParmDictionary parms
                                , out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            AWebConnector connector = null;
            var request = parms.GetJObject("Request");
            var task = Task.Run(() =>
            {
                try
                {
                    foreach (var serverEntity in servers)
                    {
                        if (aliveServerTuid2ContentIdDict.Keys.Contains(serverEntity.ServerID))
                        {
                            // PreSendRequest and collect all connectors
                            if ((connector = this.PreSendRequest(httpMethod, serverEntity, parms, new JObject(request), null, aliveServerTuid2ContentIdDict[serverEntity.ServerID].lastContentId)) != null)
                            {
                                lock (m_lock)
                                {
                                    this.m_connectors.Add(connector);
                                }
                                // Only the errorObj out value is used. It describes the failure of
                                // an offline server and is passed to ParseErrorResponse below.
                                this.m_serverAliveInfoUtil.IsTMCMServerEntityInFailedCache(serverEntity, out JObject errorObj);
                                // This flag was just set by PreSendRequest for this server on the
                                // shared parms.
                                if (parms.GetBool("IsRequest2Server"))
                                {
                                    m_log.Debug($" SendRequestAsync. [ServerID]={serverEntity.ServerID}");
                                    // Wait(0) does not block; it only starts the request so the
                                    // loop can move on to the next server at once.
                                    this.SendRequestAsync(connector).Wait(0);
                                }
                                else
                                {
                                    m_log.Debug($" SendRequestToOfflineServer. [ServerID]={serverEntity.ServerID}");
                                    this.ParseErrorResponse(errorObj, out string url, out HttpStatusCode statusCode, out string statusDetail);
                                    // For a server the alive-info check says not to contact, the
                                    // connector is completed with an error response built from the
                                    // failure cache, so it still counts toward the finished
                                    // servers.
                                    this.SendRequestToOfflineServer(connector, errorObj, url, statusCode, statusDetail);
                                }
                            }
                        }
                    }

                    // If every target was rejected by the request decorator, no connector exists
                    // and the call fails here instead of waiting for a timeout.
                    if (this.m_connectors.Count <= 0)
                    {
                        m_log.Error("<< There are no target servers");
                        throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001008_NO_TARGETED_SERVERS, "There are no target servers");
                    }
                }
                catch (BaseApiError)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    m_log.Error($"<< Exception={ex.Message}");
                    throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001001_CMS_CONNECTION_FAILED, "Send Message Failed", ex);
                }
            });
            // This waits until the dispatch loop has finished. Responses
            // arrive later through callbacks and are awaited in PostSendRequest.
            m_log.TryCatchLogThrow(() => task.Wait());
            this.PostSendRequest(parms, this.m_connectors, out successResponses, out errorResponses);
        }
        #endregion

        #region Callback
        /// <summary>
        /// Runs once per connector, possibly on different threads at the same time. The whole body
        /// holds m_lock. Once SuccessServerId is set, later callbacks do nothing, so they are not
        /// added to FinishedServers either.
        /// </summary>
        protected override void WebResponseCallback(ref ConnectorStatus status, string serverName, string serverId, ref JObject response)
        {
            m_log.Debug($">> [serverId]={serverId};[status]={status}");
            lock (m_lock)
            {
                if (string.IsNullOrEmpty(SuccessServerId))
                {
                    FinishedServers.Add(serverId);
                    // Example: with three alive servers, the third callback that gets here sets
                    // isLast, whatever the other two returned.
                    bool isLast = FinishedServers.Count >= m_maxCount;
                    m_log.Debug($"Start to parse response. [finishedCount]={FinishedServers.Count};[maxCount]={m_maxCount};[isLast]={isLast};");
                    if (Equals(status, ConnectorStatus.CompletedSuccess))
                    {
                        if (m_helper.GetJsonToken("Data.content", response, out JToken content))
                        {
                            var contents = (JArray)content;
                            if (contents.Count > 0)
                            {
                                foreach (JObject obj in contents)
                                {
                                    // An element without a statusCode is checked as
                                    // GATEWAY_UNKNOWN. The first element that IsFailed rejects
                                    // turns the whole response into an error, and the loop stops.
                                    var statusCode = m_helper.GetJsonToken("statusCode", obj, out JToken token) && token != null ? token.ToObject<IESErrorCode>() : IESErrorCode.GATEWAY_UNKNOWN;
                                    if(IESErrorCodeResult.IsFailed(statusCode))
                                    {
                                        m_log.Debug($"Fail response. [response]={response.ToString(Formatting.None)};");
                                        // status and response are ref parameters, so the
                                        // downgraded status and the rebuilt error body go back to
                                        // the caller in place of the original reply.
                                        status = ConnectorStatus.Completed;
                                        response = BuildCustomErrorJsonResponse(response, serverName, serverId, (int)statusCode, System.Net.HttpStatusCode.OK, m_helper.GetJsonToken("message", obj, out token) && token != null ? token.ToObject<string>() : string.Empty);
                                        break;
                                    }
                                }
                                if (Equals(status, ConnectorStatus.CompletedSuccess))
                                {
                                    m_log.Debug($"Success response. [response]={response.ToString(Formatting.None)};");
                                    // First server with non-empty, non-failing content wins.
                                    // Connectors still waiting are disposed, and the event is
                                    // signalled at once without waiting for the others.
                                    SuccessServerId = serverId;
                                    m_connectors.ForEach(x =>
                                    {
                                        if (!FinishedServers.Contains(x.ServerId))
                                            x.Dispose(false);
                                    });
                                    m_allDone.Set();
                                    return;
                                }
                            }
                            else
                            {
                                m_log.Debug($"Empty response. [response]={response.ToString(Formatting.None)};");
                                // Status stays CompletedSuccess. An empty page is not a failure,
                                // but it only wins if nothing better arrives.
                                EmptyRspServerId = serverId;
                            }
                        }
                        else
                        {
                            m_log.Debug($"Failed to parse response. [response]={response.ToString(Formatting.None)}");
                            // A success reply without Data.content is treated as a failure, so
                            // CollectWebResponses puts it in the error list.
                            status = ConnectorStatus.Completed;
                        }
                    }
                    if (isLast)
                    {
                        if (string.IsNullOrEmpty(SuccessServerId))
                        {
                            // Example: A returns an empty page, B fails, and C returns an empty
                            // page. EmptyRspServerId ends as C, so C's response is returned and
                            // A's is dropped. If no server returned even an empty page,
                            // SuccessServerId stays empty and no success response is collected.
                            SuccessServerId = EmptyRspServerId;
                        }
                        m_log.Debug($"Signal finish event. [status]={status};[response]={response.ToString(Formatting.None)}");
                        m_allDone.Set();
                    }
                }

            }
        }


        /// <summary>
        /// Parse response to a ParmDictionary and put them into a list
        /// </summary>
        protected override void CollectWebResponses(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");
            var parmDictResult = new ParmDictionary();
            var emptyResponse = new JObject();
            JObject successResponse = null;
            successResponses = new List<ParmDictionary>();
            errorResponses = new List<ParmDictionary>();
            foreach (var webConnector in connectors)
            {
                // Connectors that never called back, or were disposed after another server won,
                // are not in FinishedServers and are skipped, as are those whose response is an
                // empty JSON object.
                if (FinishedServers.Contains(webConnector.ServerId) &&
                    !JToken.DeepEquals(webConnector.Response, emptyResponse))
                { 
                    // Any finished connector not marked CompletedSuccess becomes an error entry.
                    // This includes replies downgraded in WebResponseCallback and offline servers.
                    if (!Equals(webConnector.Status, ConnectorStatus.CompletedSuccess))
                    {
                        m_log.Debug($">> Failed - [response]={successResponse};[serverId]={webConnector.ServerId}");
                        errorResponses.Add(new ParmDictionary().SetJObject("Response", webConnector.Response).SetString("ServerGuid", webConnector.ServerId).SetBool("IsCmResp", false));
                    }
                    else if (webConnector.ServerId == SuccessServerId)
                    {
                        successResponse = this.m_respDecorator.Process(new ParmDictionary(parms)
                                        .SetJObject("Response", webConnector.Response)
                                        .SetTMCMServerEntity("ServerEntity", webConnector.ServerEntity)
                                        .SetString("URL", webConnector.Url)
                                        .SetString("ServerGuid", webConnector.ServerId)
                                        .SetString("ServerDisplayName", webConnector.ServerDisplayName)).GetJObject("Response");
                        m_log.Debug($">> Success - [response]={successResponse};[serverId]={webConnector.ServerId}");
                        successResponses.Add(new ParmDictionary().SetJObject("Response", successResponse).SetString("ServerGuid", webConnector.ServerId).SetBool("IsCmResp", false));
                    }


                }

            }
        }

        #endregion

        #region Private Function

        /// <summary>
        /// Builds two maps keyed by server id: every entry of the incoming cursor, and the subset
        /// that will be queried. A request without a ContentId field is rejected. A duplicate
        /// server id makes Dictionary.Add throw, and that is reported as "Cannot parse content id".
        /// </summary>
        protected void ExtractContentId(JObject request, List<TMCMServerEntity> serverEntityList, out Dictionary<string, ContentIdEntity> serverTuid2ContentIdDict, out Dictionary<string, ContentIdEntity> aliveServerTuid2ContentIdDict)
        {
            m_log.Debug($">> [request]={request.ToString()}");
            try
            {
                serverTuid2ContentIdDict = new Dictionary<string, ContentIdEntity>();
                aliveServerTuid2ContentIdDict = new Dictionary<string, ContentIdEntity>();
                var strContentId = "";
                ContentIdEntity entity;
                if (m_helper.GetJsonToken("ContentId", request, out JToken token))
                {
                    strContentId = token.ToString(); 
                    //empty content id represent that this is first request. 
                    //we still need to register this serverId in content id, otherwise the response will lost the serverId mapping for the response.
                    if (string.IsNullOrEmpty(strContentId))
                    {
                        foreach (var serverEntity in serverEntityList)
                        {
                            // A first request starts every listed server at content id -1 with
                            // hasMore true and zero progress, so all of them are queried and get a
                            // cursor entry.
                            entity = new ContentIdEntity(serverEntity.ServerID, -1, true, 0, 0);
                            serverTuid2ContentIdDict.Add(serverEntity.ServerID, entity);
                            aliveServerTuid2ContentIdDict.Add(serverEntity.ServerID, entity);
                        }
                    }
                    else
                    {
                        List<string> serverTuidList = m_helper.GetServerTuidList(serverEntityList);
                        // On later requests the cursor is parsed as a JSON array. Entries for
                        // servers no longer in the list are kept in the full map so they go back
                        // in the next cursor, but only listed servers with hasMore true are
                        // queried again.
                        foreach (var item in JArray.Parse(strContentId).ToObject<List<ContentIdEntity>>())
                        {
                            serverTuid2ContentIdDict.Add(item.serverGuid, item);
                            if (serverTuidList.Contains(item.serverGuid) && item.hasMore)
                            {
                                aliveServerTuid2ContentIdDict.Add(item.serverGuid, item);
                            }                
                        }
                    }
                    m_log.Debug($"Extract Content ID. contentId={JObject.FromObject(aliveServerTuid2ContentIdDict).ToString()}");
                }
                else
                {
                    m_log.Error("<< Cannot parse content id");
                    throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001002_CMS_INVALID_RESPONSE, "Cannot parse content id");
                }
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001001_CMS_CONNECTION_FAILED,
                                       "Cannot parse content id", ex);
            }
        }

        /// <summary>
        /// Only the first success response is read. It must carry Data.lastContentId and
        /// Data.hasMore, or the call fails. Missing progress fields count as 0. The updated entry
        /// replaces the winner's old one only if the cursor already had that server.
        /// </summary>
        protected void UpdateContentId(Dictionary<string, ContentIdEntity> serverTuid2ContentIdDict, ref List<ParmDictionary> successresponses, out string contentId, out bool hasMore)
        {
            m_log.Debug(">>");
            try
            {
                contentId = "";
                hasMore = false;
                if (successresponses.Count > 0)
                {
                    var response = successresponses[0].GetJObject("Response");
                    var serverGuid = successresponses[0].GetString("ServerGuid");
                    JToken token;
                    int lastContentId2 = -1;
                    if (m_helper.GetJsonToken("Data.lastContentId", response, out token) && m_helper.GetJsonToken("Data.hasMore", response, out JToken more))
                    {
                        lastContentId2 = token.ToObject<int>();
                        hasMore = more.ToObject<bool>();
                        var totalProgress = m_helper.GetJsonToken("Data.totalProgress", response, out JToken tp) ? tp.ToObject<int>() : 0;
                        var currentProgress = m_helper.GetJsonToken("Data.currentProgress", response, out JToken cp) ? cp.ToObject<int>() : 0;

                        if (serverTuid2ContentIdDict.ContainsKey(serverGuid))
                        {
                            serverTuid2ContentIdDict[serverGuid] = new ContentIdEntity(serverGuid, lastContentId2, hasMore, totalProgress, currentProgress);
                        }
                    }
                    else
                    {
                        m_log.Error("<< Cannot parse last content id of the response");
                        throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001002_CMS_INVALID_RESPONSE,
                                               "Cannot parse last content id of the response");
                    }
                }
                // The new cursor is every entry serialized as a JSON array. hasMore becomes true
                // if the winner or any entry still has more. Example: A with hasMore false and B
                // with hasMore true gives true. With no success response, the old cursor is
                // serialized unchanged.
                var contentIdEntities = new List<ContentIdEntity>();
                foreach (var item in serverTuid2ContentIdDict)
                {
                    contentIdEntities.Add(item.Value);
                    hasMore = hasMore || item.Value.hasMore;
                }
                contentId = JArray.FromObject(contentIdEntities).ToString();
                m_log.Debug($"<< UpdateContentId. contentId={contentId}, hasMore={hasMore}");
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BaseApiError((CMEFErrorCode)IESErrorCode.C01001001_CMS_CONNECTION_FAILED,
                                       "Cannot parse last content id of the response", ex);
            }
        }
        
        #endregion
    }
}
