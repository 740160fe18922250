/*
 * Sends one JSON request to a list of servers and gathers their keyword-suggestion replies, ending
 * the wait early once enough distinct keywords have arrived. Send checks that servers were given
 * and calls SendMessage, which builds a connector per server on a worker thread through
 * PreSendRequest. For each server it either starts a live request or passes a parsed cached error
 * to SendRequestToOfflineServer. PostSendRequest then blocks on m_allDone, which
 * WebResponseCallback sets once every server has answered or the keyword limit is reached, and
 * collects the results. The sending loop and the callbacks share m_connectors, FinishedServers and
 * m_keywordSet under m_lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender.Interface;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Utility.ServerMsgSender
{
    public class QuickScanWordSuggestionMsgSender : AServerMsgSender
    {
        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private const string CATEGORY = "/Utility/ServerMsgSender/QuickScanWordSuggestionMsgSender/";
        private const string KEY = "Timeout";
        private readonly IConfigUtil m_configUtil = CommandUtilFactory.CreateConfigUtil();
        private IServerAliveInfoUtil m_serverAliveInfoUtil = CommandUtilFactory.CreateServerAliveInfoUtil();
        /// <summary>
        /// Connectors created so far. Callbacks can read this list while SendMessage is still
        /// adding to it, so both sides use m_lock.
        /// </summary>
        private List<AWebConnector> m_connectors = new List<AWebConnector>();

        /// <summary>
        /// Read again from parms for each server in PreSendRequest, so the last value read is the
        /// one in force.
        /// </summary>
        private int m_keywordMaxCount;
        /// <summary>
        /// Distinct keywords, upper-cased, so "abc" and "ABC" count once. Nothing in this class
        /// clears it, nor FinishedServers or m_connectors, so they keep growing across Send calls
        /// on the same instance.
        /// </summary>
        private HashSet<string> m_keywordSet;

        private List<string> FinishedServers { get; set; } = new List<string>();

        private object m_lock = new object();

        public QuickScanWordSuggestionMsgSender()
        {
            // The configured timeout falls back to DEFAULT_TIMEOUT_MILLISECOND. Convert.ToInt32
            // throws if the configured text is not numeric.
            m_defaultTimeout = Convert.ToInt32(m_configUtil.GetDefaultConfig(CATEGORY, KEY, Convert.ToString(DEFAULT_TIMEOUT_MILLISECOND)));
            m_keywordSet = new HashSet<string>();
        }

        public override ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [parms={0}][ServersCnt={1}]", parms.ToString(), parms.GetTMCMServerEntityList("Servers").Count));

            m_parms = parms;

            List<ParmDictionary> successResponses, errorResponses;
            var returnParms = new ParmDictionary();
            try
            {
                string httpMethod = parms.GetString("HttpMethod");
                List<TMCMServerEntity> servers = parms.GetTMCMServerEntityList("Servers");
                // m_maxCount is the number of replies WebResponseCallback waits for before it
                // releases the wait.
                m_maxCount = servers.Count;

                m_log.Debug(string.Format("[m_maxCount]={0}", m_maxCount));
                if (m_maxCount > 0)
                {
                    SendMessage(httpMethod, servers, parms, out successResponses, out errorResponses);
                }
                else
                {
                    m_log.Error("<< There are no alive servers / There are no target servers");
                    throw new BaseApiError(CMEFErrorCode.NotfoundAliveServer, "There are no alive servers / There are no target servers");
                }

                returnParms
                    .SetParmDictionaryList("Response", successResponses)
                    .SetParmDictionaryList("ErrorResponse", errorResponses)
                    .SetString("HttpMethod", httpMethod)
                    .SetBool("IsStreamingQuery", false)
                    .SetBool("IsCmResp", false);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.UnKnownError, "Cannot connect to servers", e);
            }

            return returnParms;
        }

        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">> ");
            string url = (string)reqJsonObj["Url"];
            // Stored in a field because WebResponseCallback, which runs later on another thread,
            // compares the keyword count against it.
            m_keywordMaxCount = parms.GetInt("KeywordMaxCount");

            JObject outJsonData;
            string outOriginalUrl;
            // Tells whether this server should really be contacted. It also returns the URL to use
            // and cached JSON, which SendMessage uses for the offline path.
            bool isRequest2Server = m_serverAliveInfoUtil.IsRequest2Server(serverEntity, url, out outOriginalUrl, out outJsonData);
            m_log.Debug(string.Format("[url={0}][originalUrl={1}][isRequest2Server={2}][keywordMaxCount={3}]", url, outOriginalUrl, isRequest2Server, m_keywordMaxCount));
            url = outOriginalUrl;

            string ipAddress = m_helper.GetServerAddress(serverEntity.Protocol, serverEntity.Host, serverEntity.Port, url);

            #region Decorators 
            // The decorator works on a copy of parms. Only the request it returns, and its
            // IsValidRequest verdict, are carried forward.
            ParmDictionary reqDecoratorparms = m_reqDecorator.Process(new ParmDictionary(parms).SetJObject("Request", reqJsonObj).SetString("URL", url).SetString("ServerGuid", serverEntity.ServerID));
            bool isValidRequest = reqDecoratorparms.GetBool("IsValidRequest");
            m_log.Debug(string.Format("[isValidRequest]={0};", isValidRequest));
            #endregion

            if (isValidRequest)
            {
                m_log.Debug(string.Format("[serverEntity]={0};[ipAddress]={1};[serverId]={2}", JsonConvert.SerializeObject(serverEntity), ipAddress, serverEntity.ServerID));
                reqJsonObj = reqDecoratorparms.GetJObject("Request");
                // This writes into the caller's shared parms. SendMessage reads IsRequest2Server
                // from it right after this call, so the value must belong to the server just
                // handled.
                parms.SetString("URL", url)
                    .SetString("IpAddress", ipAddress)
                    .SetString("Content", reqJsonObj.ToString())
                    .SetInt("TimeOut", m_defaultTimeout)
                    .SetString("HttpMethod", httpMethod)
                    .SetString("ContentType", "application/json")
                    .SetTMCMServerEntity("ServerEntity", serverEntity)
                    .SetBool("IsRequest2Server", isRequest2Server);
                AWebConnector connector = WebConnectorFactory.CreateDefaultWebConnector(null);
                connector.BuildRequest(parms, WebResponseCallback, BuildErrorJsonResponse, BuildOfflineJsonResponse, null);
                return connector;
            }

            // A null return means the decorator rejected the request. SendMessage then skips this
            // server.
            return null;
        }

        public async override Task<bool> SendRequestAsync(AWebConnector connector)
        {
            m_log.Debug(">>");
            return await connector.SendRequestAsync();
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            // Registers the timeout on m_allDone with the connectors as state, firing at most
            // once. WaitOne below blocks until m_allDone is set.
            m_waitHandle = ThreadPool.RegisterWaitForSingleObject(m_allDone, TimeoutCallback, connectors, m_defaultTimeout, true);
            m_allDone.WaitOne();
            m_waitHandle.Unregister(null);

            CollectWebResponses(parms, connectors, out successResponses, out errorResponses);
        }

        protected override void WebResponseCallback(ref ConnectorStatus status, string serverName, string serverId, ref JObject response)
        {
            m_log.Debug(string.Format(">> [serverId]={0};[status]={1};[m_maxCount]={2}", serverId, status, m_maxCount));
            lock (m_lock)
            {
                FinishedServers.Add(serverId);
                // Once every expected server has reported, the wait ends. On that branch the
                // reply's keywords are not read.
                if (FinishedServers.Count >= m_maxCount)
                {
                    m_allDone.Set();
                }
                else
                {
                    // check target count
                    JToken jToken;
                    // Only replies with status Response that contain
                    // Data.content[0].content.keywords add keywords. For example, with a limit of
                    // 3, ["a","B","A"] adds A and B and skips the second A, leaving the count at
                    // 2.
                    if (ConnectorStatus.Response.Equals(status) && m_helper.GetJsonToken("Data.content[0].content.keywords", response, out jToken))
                    {
                        foreach (string item in ((JArray)jToken).ToObject<List<string>>())
                        {
                            var upperItem = item.ToUpper();
                            if (!m_keywordSet.Contains(upperItem))
                            {
                                m_keywordSet.Add(upperItem);
                                // The loop stops as soon as the limit is reached, so later items
                                // in the same array are ignored.
                                if (m_keywordSet.Count >= m_keywordMaxCount)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // If KeywordMaxCount is 0 or less, this holds on the first non-final reply
                    // even when it adds no keywords.
                    if (m_keywordSet.Count >= m_keywordMaxCount)
                    {
                        // Early stop: connectors whose server has not yet replied are disposed,
                        // then the waiting thread is released.
                        m_connectors.ForEach(x =>
                        {
                            if (!FinishedServers.Contains(x.ServerId))
                            {
                                x.Dispose(false);
                            }
                        });
                        m_allDone.Set();
                    }
                }
            }
        }

        public void SendMessage(string httpMethod, List<TMCMServerEntity> servers, ParmDictionary parms, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");
            AWebConnector connector = null;
            JObject request = parms.GetJObject("Request");
            // Requests are started on a worker thread; the caller waits below until all are started.
            Task task = Task.Run(() =>
            {
                try
                {
                    foreach (TMCMServerEntity server in servers)
                    {
                        // Each server gets its own deep copy of the request, so decorators cannot
                        // leak changes between servers.
                        connector = PreSendRequest(httpMethod, server, parms, new JObject(request));
                        if (connector != null)
                        {
                            // Added under m_lock because earlier requests may already be calling
                            // back and walking m_connectors.
                            lock (m_lock) { m_connectors.Add(connector); }
                            JObject outJsonData;
                            // Only the cached JSON returned here is used, on the offline branch.
                            m_serverAliveInfoUtil.IsTMCMServerEntityInFailedCache(server, out outJsonData);
                            if (parms.GetBool("IsRequest2Server"))
                            {
                                m_log.Debug(string.Format(" SendRequestAsync. [ServerID]={0}", server.ServerID));
                                // Wait(0) only starts the send and returns at once. Completion is
                                // reported through WebResponseCallback.
                                SendRequestAsync(connector).Wait(0);
                            }
                            else
                            {
                                m_log.Debug(string.Format(" SendOfflineResquest. [ServerID]={0}", server.ServerID));
                                string outUrl, outResBody;
                                HttpStatusCode outStatusCode;
                                // The cached failure is turned into a URL, status code and body,
                                // which the offline request reports as the response.
                                ParseErrorResponse(outJsonData, out outUrl, out outStatusCode, out outResBody);
                                SendRequestToOfflineServer(connector, outJsonData, outUrl, outStatusCode, outResBody);
                            }
                        }
                    }

                    // This is reached when every server's request was rejected by the decorator.
                    if (m_connectors.Count <= 0)
                    {
                        m_log.Error("<< There are no target servers");
                        throw new BaseApiError(CMEFErrorCode.NotfoundAliveServer, "There are no target servers");
                    }
                }
                catch (BaseApiError)
                {
                    throw;
                }
                catch (Exception e)
                {
                    m_log.Error(string.Format("<< Exception={0}", e.Message));
                    throw new BaseApiError(CMEFErrorCode.UnKnownError, "Send Message Failed", e);
                }
            });

            // Blocks until all requests have been started or the worker has thrown.
            m_log.TryCatchLogThrow(() => { return task.Wait(Timeout.Infinite); });

            // Runs only after the loop above finishes, so m_connectors holds every connector
            // created for this call.
            PostSendRequest(parms, m_connectors, out successResponses, out errorResponses);
        }

    }
}
