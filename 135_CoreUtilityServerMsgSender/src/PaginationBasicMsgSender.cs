/*
 * Sends one JSON request to a list of servers, where each entry is its own parameter dictionary
 * holding a ServerEntity plus any per-server values, then gathers the replies. Send checks that
 * the list is not empty and calls SendMessage. On a pool thread, SendMessage builds a connector
 * per entry through PreSendRequest and starts either a live HTTP send or an offline reply taken
 * from the failure cache. PreSendRequest writes the connector settings into that entry's own
 * dictionary, so each server keeps its own URL, address and routing flag. PostSendRequest then
 * waits on the shared completion event and collects the success and error responses.
 */
#region

using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Core.Common.CommonDefinition.Extensions;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

#endregion

namespace Core.Utility.ServerMsgSender
{
    public class PaginationBasicMsgSender : AServerMsgSender
    {
        /// <summary>
        /// A config category separate from the default sender's, so this class's Timeout is
        /// configured on its own.
        /// </summary>
        private const string CATEGORY = "/Utility/ServerMsgSender/PaginationBasicMsgSender/";

        private const string KEY = "Timeout";
        /// <summary>
        ///     The m_log.
        /// </summary>
        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        ///     The m_server alive info util.
        /// </summary>
        private readonly IServerAliveInfoUtil m_serverAliveInfoUtil = CommandUtilFactory.CreateServerAliveInfoUtil();

        /// <summary>
        ///     The m_config util.
        /// </summary>
        private readonly IConfigUtil m_configUtil = CommandUtilFactory.CreateConfigUtil();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PaginationBasicMsgSender"/> class.
        /// </summary>
        public PaginationBasicMsgSender()
        {
            // The base-class default is passed as a string fallback. A value that is not an
            // integer makes the constructor throw on the next line.
            var configValue = m_configUtil.GetDefaultConfig(CATEGORY, KEY, Convert.ToString(DEFAULT_TIMEOUT_MILLISECOND));
            // Used both as each connector's TimeOut and as the delay before TimeoutCallback in
            // PostSendRequest.
            m_defaultTimeout = Convert.ToInt32(configValue);
        }

        /// <summary>
        ///     The send.
        /// </summary>
        /// <param name="parms">
        ///     The parms.
        /// </param>
        /// <returns>
        ///     The <see cref="ParmDictionary" />.
        /// </returns>
        public override ParmDictionary Send(ParmDictionary parms)
        {

            m_log.Debug(">>");
            m_parms = parms;
            List<ParmDictionary> successResponses;
            List<ParmDictionary> errorResponses;

            var retParms = new ParmDictionary();
            try
            {
                var httpMethod = parms.GetString("HttpMethod");
                parms.GetJObject("Request");
                // Servers here is a list of dictionaries, not server entities. SendMessage reads a
                // ServerEntity from each one.
                var servers = parms.GetParmDictionaryList("Servers");

                // One entry per target server; the count is stored before any sending starts.
                m_maxCount = servers.Count;

                // An empty list fails with CDM_NO_TARGET_SERVER before any thread is started.
                if (m_maxCount > 0)
                {
                    SendMessage(httpMethod, servers, parms, out successResponses, out errorResponses);
                }
                else
                {
                    m_log.Error("<< There are no alive servers / There are no target servers");
                    throw new BaseApiError(CMEFErrorCode.CDM_NO_TARGET_SERVER,
                        "There are no alive servers / There are no target servers");
                }
                // Built only after SendMessage has filled both out lists. The streaming and
                // CM-response flags are always false.
                retParms.SetParmDictionaryList("Response", successResponses)
                        .SetParmDictionaryList("ErrorResponse", errorResponses)
                        .SetString("HttpMethod", httpMethod)
                        .SetBool("IsStreamingQuery", false)
                        .SetBool("IsCmResp", false);
            }
            catch (BaseApiError)
            {
                // BaseApiError keeps its own code. Other exceptions are wrapped as a connection
                // error with the original as inner exception.
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.CMEF_API_NETWORK_CONNETION_TROUBLE, "Cannot connect to servers", e);
            }
            return retParms;
        }

        /// <summary>
        ///     The send request.
        /// </summary>
        /// <param name="httpMethod">
        ///     The http method.
        /// </param>
        /// <param name="serverEntity">
        ///     The server entity.
        /// </param>
        /// <param name="parms">
        ///     The parms.
        /// </param>
        /// <returns>
        ///     The <see cref="AWebConnector" />.
        /// </returns>
        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">>");
            // The path comes from the request body's Url field. A missing field gives null.
            var url = (string) reqJsonObj["Url"];
            JObject respJObject;
            string originalUrl;
            // The bool later picks between a live send and an offline reply. originalUrl replaces
            // the body's URL from here on.
            var isRequest2Server = m_serverAliveInfoUtil.IsRequest2Server(serverEntity, url, out originalUrl, out respJObject);
            m_log.Debug($"[url={url}][originalUrl={originalUrl}][isRequest2Server={isRequest2Server}]");
            url = originalUrl;
            var ipAddress = m_helper.GetServerAddress(serverEntity.Protocol, serverEntity.Host, serverEntity.Port, url);
            // The decorator sees a dictionary built from this server's own parms, so per-server
            // keys such as its Pagination slices are available to it alongside the request, URL
            // and GUID.
            ParmDictionary reqDecoratedParms = m_reqDecorator.Process(new ParmDictionary(parms).SetJObject("Request", reqJsonObj).SetString("URL", url).SetString("ServerGuid", serverEntity.ServerID));
            bool isValidRequest = reqDecoratedParms.GetBool("IsValidRequest");
            // An invalid request returns null, and SendMessage leaves that server out.
            if (isValidRequest)
            {
                m_log.Debug($"[ipAddress]={ipAddress};[serverId]={serverEntity.ServerID}");
                reqJsonObj = reqDecoratedParms.GetJObject("Request");
                // These keys are written onto the per-server dictionary passed in. SendMessage
                // reads IsRequest2Server from that same dictionary right after this call.
                parms.SetString("URL", url)
                     .SetString("IpAddress", ipAddress)
                     .SetString("Content", reqJsonObj.ToString())
                     .SetInt("TimeOut", m_defaultTimeout)
                     .SetString("HttpMethod", httpMethod)
                     .SetString("ContentType", "application/json")
                     .SetTMCMServerEntity("ServerEntity", serverEntity)
                     .SetBool("IsRequest2Server", isRequest2Server);
                AWebConnector newAgentWebConnector = WebConnectorFactory.CreateDefaultWebConnector();
                // The connector gets the base-class callbacks for live, error and offline replies.
                newAgentWebConnector.BuildRequest(parms, WebResponseCallback, BuildErrorJsonResponse, BuildOfflineJsonResponse);
                return newAgentWebConnector;
            }
            return null;
        }

        public override async Task<bool> SendRequestAsync(AWebConnector connector)
        {
            m_log.Debug(">>");
            // Only logging is added here; the connector performs the send itself.
            return await connector.SendRequestAsync();
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            // TimeoutCallback runs once, either on m_allDone or after m_defaultTimeout
            // milliseconds, and receives the connector list as its state.
            m_waitHandle = ThreadPool.RegisterWaitForSingleObject(m_allDone, TimeoutCallback, connectors, m_defaultTimeout, true);
            // Blocks until m_allDone is set. The timeout above does not bound this wait itself.
            m_allDone.WaitOne();
            // Drops the registration once the event has been seen.
            m_waitHandle.Unregister(null);
            m_log.Debug("Finish ...");
            // The outer parms, not the per-server dictionaries, is handed on for collecting the
            // replies.
            CollectWebResponses(parms, connectors, out successResponses, out errorResponses);
        }

        /// <summary>
        ///     The send message.
        /// </summary>
        /// <param name="httpMethod">
        ///     The http method.
        /// </param>
        /// <param name="serverParmList">
        ///     The server parm list.
        /// </param>
        /// <param name="parms">
        ///     The parms.
        /// </param>
        /// <param name="successResponses">
        ///     The success responses.
        /// </param>
        /// <param name="errorResponses">
        ///     The error responses.
        /// </param>
        public void SendMessage(string httpMethod, List<ParmDictionary> serverParmList, ParmDictionary parms, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            var connectors = new List<AWebConnector>();
            AWebConnector connector = null;
            // Outer variables reused for every entry; only the current iteration's values matter.
            TMCMServerEntity server = null;
            var request = parms.GetJObject("Request");

            // Sending runs on a pool thread. The Wait below lasts only until all requests are
            // started.
            var task = Task.Run(() =>
                                {
                                    try
                                    {
                                        foreach (var serverParms in serverParmList)
                                        {
                                            server = serverParms.GetTMCMServerEntity("ServerEntity");
                                            // Passing serverParms rather than parms keeps each
                                            // server's settings apart. The request template is
                                            // copied so decoration stays per server.
                                            connector = PreSendRequest(httpMethod, server, serverParms, new JObject(request));
                                            if (connector != null)
                                            {
                                                connectors.Add(connector);
                                                JObject respJObject;
                                                // The bool is ignored. The call only fetches the
                                                // cached failure reply used for an offline server.
                                                m_serverAliveInfoUtil.IsTMCMServerEntityInFailedCache(server, out respJObject);
                                                // Read from this entry's dictionary, where
                                                // PreSendRequest has just stored it.
                                                if (serverParms.GetBool("IsRequest2Server"))
                                                {
                                                    m_log.Debug($" SendRequestAsync. [ServerID]={server.ServerID}");
                                                    // Wait(0) does not block, so all live sends are
                                                    // started before the loop finishes. Replies arrive
                                                    // through the connector callbacks.
                                                    SendRequestAsync(connector).Wait(0);
                                                }
                                                else
                                                {
                                                    m_log.Debug($" SendRequestToOfflineServer. [ServerID]={server.ServerID}");
                                                    string reason;
                                                    HttpStatusCode statusCode;
                                                    string detail;
                                                    // The cached reply is split into a reason, a status
                                                    // code and a detail for the offline connector.
                                                    ParseErrorResponse(respJObject, out reason, out statusCode, out detail);
                                                    SendRequestToOfflineServer(connector, respJObject, reason, statusCode, detail);
                                                }
                                            }
                                        }
                                        // Reached with an empty list only when the decorator
                                        // rejected every entry.
                                        if (connectors.Count <= 0)
                                        {
                                            m_log.Error("<< There are no target servers");
                                            throw new BaseApiError(CMEFErrorCode.CDM_NO_TARGET_SERVER,
                                                "There are no target servers");
                                        }
                                    }
                                    catch(BaseApiError)
                                    {
                                        throw;
                                    }
                                    catch (Exception e)
                                    {
                                        // Any other failure in the loop is logged and becomes a
                                        // BaseApiError with the original as inner exception.
                                        m_log.Error($"<< Exception={e.Message}");
                                        throw new BaseApiError(CMEFErrorCode.CMEF_API_NETWORK_CONNETION_TROUBLE, "Send Message Failed", e);
                                    }
                                });
            // This waits until the send loop has started every request. Its exceptions
            // surface through this Wait.
            m_log.TryCatchLogThrow(() => task.Wait());
            // The connectors are filled on the pool thread and read here only after the task has
            // finished.
            PostSendRequest(parms, connectors, out successResponses, out errorResponses);
        }
    }
}
