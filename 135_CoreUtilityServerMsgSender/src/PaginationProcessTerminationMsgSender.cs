/*
 * Splits one global offset/limit window across servers. The total offset and limit are walked over
 * per-group and per-server agent counts, giving each server in range its own offset and limit,
 * keyed by upper-cased server GUID. Send then keeps only the alive servers that received a window
 * and passes them, with the original request, to the base class's Send. When no alive server has a
 * window, no request is sent and a single empty default response is returned. Pagination is
 * computed before the server list is filtered, because the filter reads its result.
 */
using System;
using System.Collections.Generic;
using log4net;
using Core.Utility.BaseUtil.WebConnector;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Extensions;
using Core.Common.CommonDefinition.Log;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Response;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.ServerMsgSender
{
    public class PaginationProcessTerminationMsgSender : PaginationBasicMsgSender
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Declared without override, so this Send runs only when called through a
        /// PaginationProcessTerminationMsgSender reference; a call through the base type runs the
        /// base class's Send.
        /// </summary>
        public ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_parms = parms;
            var perServerAgentCountParmList = new List<ParmDictionary>();
            var errorResponses = new List<ParmDictionary>();
            var serverPaginationParmList = new List<ParmDictionary>();
            var servers = new List<TMCMServerEntity>();
            MyDictionary<string, ParmDictionary> serverTuid2PaginationParmsDic = null;
            MyDictionary<string, List<EndpointEntity>> perServerAgentBasicInfos;
            var parmDict = new ParmDictionary();
            JObject request = null;
            string httpMethod = "";
            string serverTuid = "";
            bool canSkip = true;
            int totalLimit = 0;
            int totalOffset = 0;

            try
            {
                // 取得parameters
                httpMethod = parms.GetString(ParmCommon.HttpMethod);
                request = parms.GetJObject(ParmCommon.Request);
                totalLimit = parms.GetInt(ParmCommon.Limit);
                totalOffset = parms.GetInt(ParmCommon.Offset);
                errorResponses = parms.GetParmDictionaryList(ParmCommon.ErrorResponse);
                servers = parms.GetTMCMServerEntityList(ParmCommon.Servers); //alive server list
                perServerAgentCountParmList = parms.GetParmDictionaryList(ParmCommon.ServerCounts);
                perServerAgentBasicInfos = parms.GetTMCMEndpointEntityListDictionary(ParmCommon.AgentInfo);
                canSkip = parms.GetBool(ParmCommon.CanSkip);

                // 處理分頁
                ProccessPagination(totalLimit, totalOffset, perServerAgentCountParmList, out serverTuid2PaginationParmsDic);
                // Server IDs and GUID keys are both upper-cased, so matching ignores case. A
                // server that got a window but is not in the alive list is dropped, and its share
                // of the limit is not given to another server.
                foreach (var server in servers)
                {
                    serverTuid = server.ServerID.ToUpper();
                    if (serverTuid2PaginationParmsDic.ContainsKey(serverTuid))
                    {
                        // Every entry carries the whole agent-info dictionary, not a per-server
                        // slice, plus the same skip flag.
                        serverPaginationParmList.Add(new ParmDictionary().SetTMCMServerEntity(ParmCommon.ServerEntity, server)
                                                                        .SetParmDictionary(ParmCommon.Pagination, serverTuid2PaginationParmsDic[serverTuid])
                                                                        .SetTMCMEndpointEntityListDictionary(ParmCommon.AgentInfo, perServerAgentBasicInfos)
                                                                        .SetBool(ParmCommon.CanSkip, canSkip) //check server can be skip or not. If true, this server cannot be skipped
                        );
                    }
                }

                if (serverPaginationParmList.Count > 0)
                {
                    parmDict = base.Send(new ParmDictionary().SetString(ParmCommon.HttpMethod, httpMethod)
                                                              .SetJObject(ParmCommon.Request, request)
                                                              .SetParmDictionaryList(ParmCommon.Servers, serverPaginationParmList)
                                                              .SetParmDictionaryList(ParmCommon.ErrorResponse, errorResponses)
                    );
                }
                else
                {
                    // Reached when the limit is zero, when the offset lies past every counted
                    // agent, or when no server with a window is alive. The body is
                    // DefaultCEFResponse deserialized from an empty JSON object, so its fields
                    // hold their defaults.
                    var successResponses = new List<ParmDictionary>();

                    successResponses.Add(new ParmDictionary()
                                            .SetJObject(ParmCommon.Response, JObject.FromObject(JsonConvert.DeserializeObject<DefaultCEFResponse>("{}")))
                    );

                    parmDict.SetParmDictionaryList(ParmCommon.Response, successResponses)
                            .SetParmDictionaryList(ParmCommon.ErrorResponse, errorResponses)
                            .SetString(ParmCommon.HttpMethod, httpMethod)
                            .SetBool(ParmCommon.IsStreamingQuery, false)
                            .SetBool(ParmCommon.IsCmResp, false);
                }
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                // BaseApiError instances, including those from ProccessPagination, pass through
                // unchanged above; any other exception is wrapped here.
                throw new BaseApiError(CMEFErrorCode.UnExpectedError, "Cannot connect to servers", e);
            }

            return parmDict;
        }

        /// <summary>
        /// Visits groups in order and skips any group whose whole TotalCount lies inside the
        /// remaining offset by subtracting it. The first group not skipped is walked server by
        /// server, and it is the only group that receives windows. Example: group totals 10 and 20,
        /// second group servers A=5 and B=15, offset 12, limit 6. The first group is skipped,
        /// leaving offset 2. A gets offset 2 and limit 3, leaving limit 3. B gets offset 0 and
        /// limit 3, and the limit reaches zero.
        /// </summary>
        private void ProccessPagination(int totalLimit, int totalOffset, List<ParmDictionary> serverAgentCountParmList, out MyDictionary<string, ParmDictionary> serverTuid2PaginationParmsDic)
        {
            m_log.Debug($">> [totalLimit]={totalLimit};[totalOffset]={totalOffset};[serverAgentCountParmList.Count]={serverAgentCountParmList.Count}");

            serverTuid2PaginationParmsDic = new MyDictionary<string, ParmDictionary>(); //key:serverTuid, value:paginationParms

            List<ParmDictionary> serverAgentCountList = null;
            string serverTuid = "";
            int totalCount = 0;
            int serverCount = 0;
            int offset = 0;
            int limit = 0;
            int itemDiff = 0;

            try
            {
                foreach (var serverAgentCountParm in serverAgentCountParmList) // per serges
                {
                    // A limit given as zero leaves the dictionary empty, so Send falls back to the
                    // empty response.
                    if (0 == totalLimit)
                    {
                        break;
                    }

                    serverAgentCountList = serverAgentCountParm.GetParmDictionaryList(ParmCommon.ServerCounts);
                    totalCount = serverAgentCountParm.GetInt(ParmCommon.TotalCount);

                    // Only a positive offset skips a whole group; with offset zero the first group
                    // is walked, even when its count is zero.
                    if (totalOffset > 0 && totalOffset >= totalCount)
                    {
                        totalOffset -= totalCount;
                    }
                    else
                    {
                        foreach (var serverAgentCount in serverAgentCountList) // per companies
                        {
                            serverCount = serverAgentCount.GetInt(ParmCommon.Count);
                            limit = 0;
                            offset = 0;
                            itemDiff = 0;

                            if (totalOffset > 0)
                            {
                                // This server lies entirely before the offset, so it gets no
                                // window and its count is consumed from the offset.
                                if (totalOffset >= serverCount)
                                {
                                    totalOffset -= serverCount;
                                    continue;
                                }
                                else
                                {
                                    // The offset falls inside this server; what remains of it
                                    // becomes this server's starting offset, and the global offset
                                    // is used up.
                                    offset = totalOffset;
                                    totalOffset = 0;
                                }
                            }

                            if (0 == totalOffset)
                            {
                                if (0 == totalLimit)
                                {
                                    // Limit used up: the remaining servers in this group get no
                                    // window.
                                    break;
                                }
                                serverTuid = serverAgentCount.GetString(ParmCommon.ServerGuid).ToUpper();
                                // Items this server holds from its start offset onward; it takes
                                // all of them, or only what is left of the limit if that is
                                // smaller.
                                itemDiff = serverCount - offset;

                                if (itemDiff >= totalLimit)
                                {
                                    limit = totalLimit;
                                    totalLimit = 0;
                                }
                                else
                                {
                                    limit = itemDiff;
                                    totalLimit -= itemDiff;
                                }

                                // A GUID seen twice keeps only the last window written for it.
                                serverTuid2PaginationParmsDic[serverTuid] = new ParmDictionary().SetInt(ParmCommon.Offset, offset).SetInt(ParmCommon.Limit, limit);
                            }
                        }
                        // Ends the outer loop after the first group not skipped, even when some of
                        // the limit remains.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while reading counts or GUIDs, such as a missing list, surfaces as
                // this pagination error.
                throw new BaseApiError(CMEFErrorCode.UnExpectedError, "Cannot process pagination", e);
            }
        }
    }
}
