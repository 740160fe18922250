/*
 * Fans one JSON request out to a list of servers and gathers the replies into a single result
 * dictionary. Send checks that there is at least one target, then calls SendMessage. On a pool
 * thread, SendMessage runs PreSendRequest for each server to decorate the request and build a
 * connector. It then either starts a live HTTP send or makes the connector report a cached failure
 * reply for a server the alive-info utility routes offline. PostSendRequest arranges for
 * TimeoutCallback to run and waits on the shared m_allDone event before CollectWebResponses sorts
 * the connectors into success and error lists.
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
    public class DefaultMsgSender : AServerMsgSender
    {
        /// <summary>
        /// Config category under which this class's Timeout is looked up; the paging sender uses
        /// its own category, so the two timeouts are configured separately.
        /// </summary>
        private const string CATEGORY = "/Utility/ServerMsgSender/DefaultMsgSender/";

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
        /// Initializes a new instance of the <see cref="DefaultMsgSender"/> class.
        /// </summary>
        public DefaultMsgSender()
        {
            // The base-class default is passed in as a string fallback. A configured value that is
            // not an integer makes Convert.ToInt32 throw, so the constructor fails.
            var configValue = m_configUtil.GetDefaultConfig(CATEGORY, KEY, Convert.ToString(DEFAULT_TIMEOUT_MILLISECOND));
            // This value is used twice: as each connector's TimeOut and as the delay before
            // TimeoutCallback in PostSendRequest.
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

            m_log.Debug($">> [parms={parms}][ServersCnt={parms.GetTMCMServerEntityList("Servers").Count}]");

            m_parms = parms;
            List<ParmDictionary> successResponses;
            List<ParmDictionary> errorResponses;

            var retParms = new ParmDictionary();
            try
            {
                var httpMethod = parms.GetString("HttpMethod");
                var servers = parms.GetTMCMServerEntityList("Servers");

                // Set before any connector is built, so it holds this Send's target count for the
                // whole call.
                m_maxCount = servers.Count;
                m_log.Debug($"[m_maxCount]={m_maxCount}");

                // An empty list fails at once with CDM_NO_TARGET_SERVER. SendMessage raises the
                // same code when servers exist but the decorator rejected every one.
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
                // Reached only after SendMessage returns, so both out lists are assigned by then.
                // The streaming and CM-response flags are always false for this sender.
                retParms.SetParmDictionaryList("Response", successResponses)
                        .SetParmDictionaryList("ErrorResponse", errorResponses)
                        .SetString("HttpMethod", httpMethod)
                        .SetBool("IsStreamingQuery", false)
                        .SetBool("IsCmResp", false);
            }
            catch (BaseApiError)
            {
                // A BaseApiError, including the no-target error above, keeps its own code. Any
                // other exception becomes a network-connection error that carries the original as
                // its inner exception.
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
            m_log.Debug(">> ");
            // The target path comes from the request body's Url field. A missing field casts to a
            // null url.
            var url = (string) reqJsonObj["Url"];
            JObject respJObject;
            string originalUrl;
            // The bool chooses between a live send and an offline reply in SendMessage.
            // originalUrl replaces the body's URL for every later step, including the address
            // below.
            var isRequest2Server = m_serverAliveInfoUtil.IsRequest2Server(serverEntity, url, out originalUrl, out respJObject);
            m_log.Debug($"[url={url}][originalUrl={originalUrl}][isRequest2Server={isRequest2Server}]");
            url = originalUrl;
            var ipAddress = m_helper.GetServerAddress(serverEntity.Protocol, serverEntity.Host, serverEntity.Port, url);
            // The decorator gets a new dictionary built from parms plus this server's request, URL
            // and GUID. Only its Request and IsValidRequest values are read back.
            ParmDictionary reqDecoratedParms = m_reqDecorator.Process(new ParmDictionary(parms).SetJObject("Request", reqJsonObj).SetString("URL", url).SetString("ServerGuid", serverEntity.ServerID));
            bool isValidRequest = reqDecoratedParms.GetBool("IsValidRequest");
            m_log.Debug($"[isValidRequest]={isValidRequest};");
            // A request the decorator marks invalid returns null, and SendMessage then skips that
            // server.
            if (isValidRequest)
            {
                m_log.Debug($"[serverEntity]={JsonConvert.SerializeObject(serverEntity)};[ipAddress]={ipAddress};[serverId]={serverEntity.ServerID}");
                reqJsonObj = reqDecoratedParms.GetJObject("Request");
                // These keys are written onto the caller's parms itself, so in SendMessage's loop
                // each server overwrites the previous server's values. The IsRequest2Server check
                // there runs right after this call, so it sees this server's value.
                parms.SetString("URL", url)
                     .SetString("IpAddress", ipAddress)
                     .SetString("Content", reqJsonObj.ToString())
                     .SetInt("TimeOut", m_defaultTimeout)
                     .SetString("HttpMethod", httpMethod)
                     .SetString("ContentType", "application/json")
                     .SetTMCMServerEntity("ServerEntity", serverEntity)
                     .SetBool("IsRequest2Server", isRequest2Server);
                AWebConnector newAgentWebConnector = WebConnectorFactory.CreateDefaultWebConnector();
                // The connector receives three base-class callbacks: one for a live reply, one for
                // an error reply and one for an offline reply.
                newAgentWebConnector.BuildRequest(parms, WebResponseCallback, BuildErrorJsonResponse, BuildOfflineJsonResponse);
                return newAgentWebConnector;
            }
            return null;
        }

        public override async Task<bool> SendRequestAsync(AWebConnector connector)
        {
            m_log.Debug(">>");
            return await connector.SendRequestAsync();
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            // With executeOnlyOnce set, TimeoutCallback runs a single time: either when m_allDone
            // is signalled or after m_defaultTimeout milliseconds. It receives the connector list
            // as its state.
            m_waitHandle = ThreadPool.RegisterWaitForSingleObject(m_allDone, TimeoutCallback, connectors, m_defaultTimeout, true);
            // Blocks this thread until m_allDone is set. The timeout above controls only when
            // TimeoutCallback fires, not how long this wait lasts.
            m_allDone.WaitOne();
            // Removes the registration so that no callback is left pending once the wait is over.
            m_waitHandle.Unregister(null);
            CollectWebResponses(parms, connectors, out successResponses, out errorResponses);
        }
        /// <summary>
        ///     The send message.
        /// </summary>
        /// <param name="httpMethod">
        ///     The http method.
        /// </param>
        /// <param name="servers">
        ///     The servers.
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
        public void SendMessage(string httpMethod, List<TMCMServerEntity> servers, ParmDictionary parms, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");

            var connectors = new List<AWebConnector>();
            // Declared outside the lambda and reassigned for each server, so it always holds the
            // latest PreSendRequest result.
            AWebConnector connector = null;
            var request = parms.GetJObject("Request");

            // The sends are started on a pool thread. Only the send-off is awaited by the wait
            // below; the replies are awaited in PostSendRequest.
            var task = Task.Run(() =>
            {
                try
                {
                    foreach (var server in servers)
                    {
                        // Each server gets its own copy of the request template, so decorating one
                        // server's request cannot change the JSON sent to another.
                        connector = PreSendRequest(httpMethod, server, parms, new JObject(request));
                        if (connector != null)
                        {
                            connectors.Add(connector);
                            JObject respJObject;
                            // The bool result is ignored. The call is made only to fetch
                            // respJObject, the cached failure reply used when the server is
                            // treated as offline.
                            m_serverAliveInfoUtil.IsTMCMServerEntityInFailedCache(server, out respJObject);
                            if (parms.GetBool("IsRequest2Server"))
                            {
                                m_log.Debug($" SendRequestAsync. [ServerID]={server.ServerID}");
                                // Wait(0) starts the send and returns without blocking, so every
                                // live request is in flight before the loop ends. Completion is
                                // observed through the connector callbacks and m_allDone.
                                SendRequestAsync(connector).Wait(0);
                            }
                            else
                            {
                                m_log.Debug($" SendOfflineResquest. [ServerID]={server.ServerID}");
                                string reason;
                                HttpStatusCode statusCode;
                                string detail;
                                // Splits the cached reply into a reason, a status code and a
                                // detail, which the connector reports instead of a real response.
                                ParseErrorResponse(respJObject, out reason, out statusCode, out detail);
                                SendRequestToOfflineServer(connector, respJObject, reason, statusCode, detail);
                            }
                        }
                    }
                    // Reached with an empty list only when the decorator rejected every server.
                    if (connectors.Count <= 0)
                    {
                        m_log.Error("<< There are no target servers");
                        throw new BaseApiError(CMEFErrorCode.CDM_NO_TARGET_SERVER,
                            "There are no target servers");
                    }
                }
                catch (BaseApiError)
                {
                    throw;
                }
                catch (Exception e)
                {
                    m_log.Error($"<< Exception={e.Message}");
                    throw new BaseApiError(CMEFErrorCode.CMEF_API_NETWORK_CONNETION_TROUBLE, "Send Message Failed", e);
                }
            });
            // This waits until the loop has started all sends.
            // Exceptions thrown inside the task surface through this Wait.
            m_log.TryCatchLogThrow(() => task.Wait(Timeout.Infinite));
            // connectors is filled on the pool thread. Reading it here comes after that work
            // because the task has completed.
            PostSendRequest(parms, connectors, out successResponses, out errorResponses);
        }
    }
}
