/*
 * Splits one global Offset/Limit page across scan summaries and the servers within them, then
 * sends each server only its share. Send reads the per-summary, per-server counts and has
 * ProccessPagination turn the global window into ScanSummaryGuid, Offset and Limit slices keyed by
 * upper-cased server GUID. It then wraps each matching server in its own dictionary and passes
 * them to the base Send. When no server gets a share, nothing is sent and a single empty default
 * response is returned.
 */
#region

using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
#endregion

namespace Core.Utility.ServerMsgSender
{
    public class PaginationDefaultMsgSender : PaginationBasicMsgSender
    {
        /// <summary>
        /// The m_log.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// The send.
        /// </summary>
        /// <param name="parms">
        /// The parms.
        /// </param>
        /// <returns>
        /// The <see cref="ParmDictionary"/>.
        /// </returns>
        public ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_parms = parms;
            var retParms = new ParmDictionary();
            List<ParmDictionary> serverScanCountParmList = new List<ParmDictionary>();
            List<ParmDictionary> errorResponses = new List<ParmDictionary>();
            List<ParmDictionary> pagingServers = new List<ParmDictionary>();
            MyDictionary<string, List<ParmDictionary>> serverTuid2PaginationParmsDic = null;
            MyDictionary<string, List<EndpointEntity>> serverTuid2EpInfoDic = null;
            try
            {
                var httpMethod = parms.GetString("HttpMethod");
                var request = parms.GetJObject("Request");
                // Limit and Offset count records across all summaries and servers together, taken
                // in list order.
                var totalLimit = parms.GetInt("Limit");
                var totalOffset = parms.GetInt("Offset");
                // Errors the caller has already collected are carried into both result paths.
                errorResponses = parms.GetParmDictionaryList("ErrorResponse");

                //get server entity list
                var servers = parms.GetTMCMServerEntityList("Servers");

                serverScanCountParmList = parms.GetParmDictionaryList("ServerCounts");

                // This whole dictionary is attached unchanged to every paging server entry.
                serverTuid2EpInfoDic = parms.GetTMCMEndpointEntityListDictionary("AgentInfo");

                var canSkip = parms.GetBool("CanSkip");

                // Must run before the server loop, which only keeps servers that have an entry in
                // the resulting dictionary.
                ProccessPagination(totalLimit, totalOffset, serverScanCountParmList, out serverTuid2PaginationParmsDic);
                foreach (var server in servers)
                {
                    // Upper-casing matches the keys ProccessPagination builds from upper-cased
                    // ServerGuid values, so the lookup ignores case. A server with no share of the
                    // page is left out.
                    var serverID = server.ServerID.ToUpper();
                    if (serverTuid2PaginationParmsDic.ContainsKey(serverID))
                    {
                        // Each entry carries the server's list of slices, one for each scan
                        // summary the server contributes records to.
                        pagingServers.Add(new ParmDictionary()
                                              .SetTMCMServerEntity("ServerEntity", server)
                                              .SetParmDictionaryList("Pagination", serverTuid2PaginationParmsDic[serverID])
                                              .SetTMCMEndpointEntityListDictionary("AgentInfo", serverTuid2EpInfoDic)
                                              .SetBool("CanSkip", canSkip)
                                              );
                    }
                }

                // The base Send throws CDM_NO_TARGET_SERVER on an empty server list, so the
                // no-share case is answered here instead.
                if (pagingServers.Count > 0)
                {
					retParms = base.Send(new ParmDictionary()
					.SetString("HttpMethod", httpMethod)
					.SetJObject("Request", request)
					.SetParmDictionaryList("Servers", pagingServers)
					.SetParmDictionaryList("ErrorResponse", errorResponses));
                }
                else
                {
	                List<ParmDictionary> successResponses = new List<ParmDictionary>();
	                // Deserialising an empty JSON object gives a DefaultCEFResponse with default
	                // values. It is returned as the only success reply, so callers still see one
	                // Response entry.
	                var defaultEntity = JsonConvert.DeserializeObject<DefaultCEFResponse>(@"{}");
	                successResponses.Add(new ParmDictionary().SetJObject("Response", JObject.FromObject(defaultEntity)));
	                retParms.SetParmDictionaryList("Response", successResponses)
	                        .SetParmDictionaryList("ErrorResponse", errorResponses)
	                        .SetString("HttpMethod", httpMethod)
	                        .SetBool("IsStreamingQuery", false)
	                        .SetBool("IsCmResp", false);
                }
				
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                // BaseApiError from pagination or the base Send passes through above. Anything
                // else is wrapped as a connection error.
                throw new BaseApiError(CMEFErrorCode.CMEF_API_NETWORK_CONNETION_TROUBLE, "Cannot connect to servers", e);
            }

            return retParms;
        }


        /// <summary>
        /// The proccess pagination.
        /// </summary>
        /// <param name="totalLimit">
        /// The limit.
        /// </param>
        /// <param name="totalOffset">
        /// The total offset.
        /// </param>
        /// <param name="serverScanCountParmList">
        /// The server scan count parm list.
        /// </param>
        /// <param name="serverTuid2PaginationParmsDic">
        /// The server guid to pagination parms.
        /// </param>
        private void ProccessPagination(int totalLimit, int totalOffset, List<ParmDictionary> serverScanCountParmList, out MyDictionary<string, List<ParmDictionary>> serverTuid2PaginationParmsDic)
        {
            // Treats all summaries, and the servers inside each, as one sequence in list order:
            // first it skips totalOffset records, then it hands out up to totalLimit. Example:
            // Limit 10 and Offset 15, with summary A (TotalCount 12) and summary B holding S1
            // (Count 2) and S2 (Count 20). A is skipped, leaving 3; S1 is skipped, leaving 1; S2
            // gets Offset 1 and Limit 10; then both loops stop.
            m_log.Debug($">> [totalLimit]={totalLimit};[totalOffset]={totalOffset}");

            // Assigned before the walk, so an early stop still returns an empty dictionary rather
            // than null.
            serverTuid2PaginationParmsDic = new MyDictionary<string, List<ParmDictionary>>();

            List<ParmDictionary> serverCounts = null;
            string scanSummaryGuid = "";
            string serverGuid = "";
            int totalCount = 0;
            int count = 0;
            int offset = 0;
            int limit = 0;
            int restCount = 0;

            try
            {
                foreach (var serverScanCountParm in serverScanCountParmList)
                {
                    // Stops once the page is filled. A Limit of 0 therefore produces no slices,
                    // and Send returns the default response.
                    if (totalLimit == 0)
                    {
                        break;
                    }

                    scanSummaryGuid = serverScanCountParm.GetString("ScanSummaryGuid");
                    serverCounts = serverScanCountParm.GetParmDictionaryList("ServerCounts");

                    totalCount = serverScanCountParm.GetInt("TotalCount");
                    // A summary lying wholly inside the remaining offset is skipped in one step
                    // using its TotalCount, without visiting its servers.
                    if (totalOffset > 0 && totalOffset >= totalCount)
                    {
                        totalOffset -= totalCount;
                        continue;
                    }

                    foreach (var serverCount in serverCounts)
                    {
                        count = serverCount.GetInt("Count");
                        // Reset for each server so values from the previous server do not carry
                        // over.
                        offset = 0;
                        limit = 0;
                        restCount = 0;
                        if (totalOffset > 0)
                        {
                            // All of this server's records lie before the page start, so its count
                            // is taken off the offset and it gets no slice.
                            if (totalOffset >= count)
                            {
                                totalOffset -= count;
                                continue;
                            }
                            // The page starts inside this server. The leftover offset becomes its
                            // local Offset, and every later server starts at 0.
                            offset = totalOffset;
                            totalOffset = 0;
                        }

                        if (totalOffset == 0)
                        {
                            if (totalLimit == 0)
                            {
                                // The page is full: this stops the servers of the current summary,
                                // and the check at the top then stops the summaries.
                                break;
                            }
                            serverGuid = serverCount.GetString("ServerGuid").ToUpper();
                            // The number of records this server can still supply after its local
                            // offset.
                            restCount = count - offset; // get the rest count of this server
                            // Either the server fills the rest of the page, or it gives everything
                            // it has and the remainder moves on to the next server.
                            if (restCount >= totalLimit)
                            {
                                limit = totalLimit;
                                totalLimit = 0;
                            }
                            else
                            {
                                limit = restCount;
                                // A server with Count 0 that is reached here still gets a slice
                                // with Limit 0.
                                totalLimit -= restCount;
                            }

                            // One server can appear under several summaries, so its slices build
                            // up in a list.
                            if (!serverTuid2PaginationParmsDic.ContainsKey(serverGuid))
                            {
                                serverTuid2PaginationParmsDic[serverGuid] = new List<ParmDictionary>();
                            }

                            serverTuid2PaginationParmsDic[serverGuid].Add(new ParmDictionary().SetString("ScanSummaryGuid", scanSummaryGuid).SetInt("Offset", offset).SetInt("Limit", limit));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during the walk surfaces as a connection-trouble BaseApiError,
                // which Send passes through unchanged.
                throw new BaseApiError(CMEFErrorCode.CMEF_API_NETWORK_CONNETION_TROUBLE, "Cannot process pagination", e);
            }
        }
    }
}
