/*
 * Lists scans for the given scan summary GUIDs across many servers in two rounds. The first round
 * is a count query to every server, sent to URLForShowCount. CollectScanListTotalCount turns its
 * responses into per-summary, per-server counts and a grand total. Those counts drive a paged
 * fetch through the pagination sender and are passed on as TotalCount. When nothing can be
 * queried, or no requested summary has a positive count, a single default response is used
 * instead. The result then passes through the aggregator, the aggregated-response decorator and
 * the post-aggregation handler.
 */
using log4net;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.CommandUtil;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Utility.Aggregator;
using Core.Utility.Decorator;
using Core.Utility.Decorator.Entry;
using Core.Utility.Decorator.AggregatedResponse;
using Core.Utility.ServerMsgSender;
using Core.Utility.ServerMsgSender.Interface;
using Newtonsoft.Json;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Handler.HttpCmdDirector
{
    public class TsShowScanListByScanSummaryGuidCmdDirector : IHttpCommandDirector
    {
        readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger(CommonInfo.CmeSrvLogInstanceName.OSCE_iES);
        readonly HttpCmdDirectorHelper m_helper = new HttpCmdDirectorHelper();
        readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        readonly AServerMsgSender m_sender = new DefaultMsgSender();
        readonly PaginationDefaultMsgSender m_paginationSender = new PaginationDefaultMsgSender();
        readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        readonly PostAggCmdHandler m_aggregatedCmdHandler = new PostAggCmdHandler();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            ParmDictionary ret = new ParmDictionary();
            TMCM_UserInfo userInfo;
            JObject reqObj;
            string method = "", url = "", urlForShowCount = "";
            List<TMCMServerEntity> serverEntity;
            List<ParmDictionary> scanSummaryParentList;
            List<ParmDictionary> responseParentList;
            List<ParmDictionary> serverScanCountList;
            List<ParmDictionary> errorResponseList = new List<ParmDictionary>();
            List<int> scanTypeList;
            int limit = 0;
            int offset = 0;
            // serverCount stays 0 unless counts are collected, and it is passed on as TotalCount.
            int serverCount = 0;
            Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>> targetAgentEndpointEntityList;
            bool hasCriteria;
            bool isStreamingQuery = false;
            // This is never changed, so the aggregator always gets WillSkipEmptyResponse set to
            // false.
            bool willSkipEmptyResponse = false;

            userInfo = parms.GetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo);
            reqObj = parms.GetJObject(CommonInfo.ParmDictionaryKey.APIRequest);
            method = parms.GetString(CommonInfo.ParmDictionaryKey.HttpMethod);
            url = parms.GetString(CommonInfo.ParmDictionaryKey.URL);
            urlForShowCount = parms.GetString(CommonInfo.ParmDictionaryKey.URLForShowCount);
            serverEntity = parms.GetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers);
            scanSummaryParentList = parms.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.ScanSummary);
            scanTypeList = parms.GetIntList(CommonInfo.ParmDictionaryKey.ScanType);
            limit = parms.GetInt(CommonInfo.ParmDictionaryKey.Limit);
            offset = parms.GetInt(CommonInfo.ParmDictionaryKey.Offset);
            targetAgentEndpointEntityList = parms.GetTMCMEndpointEntityListDictionary(CommonInfo.ParmDictionaryKey.AgentInfo);
            hasCriteria = parms.GetBool(CommonInfo.ParmDictionaryKey.HasCriteria);

            // Zero is allowed for both values; a zero limit skips the queries below and yields the
            // default response.
            if (limit < 0 || offset < 0)
            {
                string strErr = string.Format("Illegal limit ({0}) or offset ({1}) in request payload", limit, offset);
                this.m_log.Error(string.Format("<< {0}", strErr));
                throw new BaseApiError(CMEFErrorCode.Internal_API_InvalidParameter, strErr);
            }

            // All three conditions must hold, or no server is contacted. Because .Count is read,
            // the ScanSummary and Servers lists must be non-null here.
            if (scanSummaryParentList.Count > 0 && limit > 0 && serverEntity.Count > 0)
            {
                // The entry decorator gets a deep copy of reqObj, so any change it makes does not
                // reach the reqObj later used for the paged fetch and the final stages.
                ret = m_entryDecorator.Process(
                    new ParmDictionary().SetJObject(
                                            CommonInfo.ParmDictionaryKey.APIRequest, new JObject(reqObj))
                                        .SetString(CommonInfo.ParmDictionaryKey.URL, urlForShowCount)
                                        .SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo)
                                        .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers, serverEntity)
                                        .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ScanSummary, scanSummaryParentList));
                // First round, the count query. CanSkip is the inverse of HasCriteria, and the
                // agent endpoint map goes along to the sender.
                ret = m_sender.Send(
                    ret.SetString(CommonInfo.ParmDictionaryKey.HttpMethod, method)
                       .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers, serverEntity)
                       .SetBool(CommonInfo.ParmDictionaryKey.CanSkip, !hasCriteria)
                       .SetTMCMEndpointEntityListDictionary(CommonInfo.ParmDictionaryKey.AgentInfo, targetAgentEndpointEntityList));
                responseParentList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.Response);
                errorResponseList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse);
                isStreamingQuery = ret.GetBool(CommonInfo.ParmDictionaryKey.IsStreamingQuery);
                // With no count responses, an empty error list leads to the default response. A
                // non-empty error list leaves responseParentList as the sender's empty list, so
                // only the errors are aggregated.
                if (responseParentList.Count > 0)
                {
                    CMEFErrorCode errCode = CollectScanListTotalCount(responseParentList, serverEntity,
                                                                    scanSummaryParentList, out serverCount,
                                                                    out serverScanCountList);
                    // The paged fetch runs only when collection succeeded and at least one
                    // requested summary has a positive count on a listed server.
                    if (CMEFErrorResult.IsSucceed(errCode) && serverScanCountList.Count > 0)
                    {
                        // A fresh dictionary drops everything the count round returned; that
                        // round's errors are forwarded explicitly through ErrorResponse.
                        ret = new ParmDictionary();
                        // Second round: the pagination sender gets the original reqObj, the limit,
                        // the offset and the per-summary server counts.
                        ret = m_paginationSender.Send(
                            ret.SetString(CommonInfo.ParmDictionaryKey.HttpMethod, method)
                               .SetJObject(CommonInfo.ParmDictionaryKey.APIRequest, reqObj)
                               .SetInt(CommonInfo.ParmDictionaryKey.Limit, limit)
                               .SetInt(CommonInfo.ParmDictionaryKey.Offset, offset)
                               .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers, serverEntity)
                               .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ServerCounts, serverScanCountList)
                               .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse, errorResponseList)
                               .SetTMCMEndpointEntityListDictionary(CommonInfo.ParmDictionaryKey.AgentInfo, targetAgentEndpointEntityList)
                               .SetBool(CommonInfo.ParmDictionaryKey.CanSkip, !hasCriteria));
                        // These values replace the count round's results, so first-round errors
                        // reach the aggregator only if the pagination sender returns them.
                        responseParentList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.Response);
                        errorResponseList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse);
                        isStreamingQuery = ret.GetBool(CommonInfo.ParmDictionaryKey.IsStreamingQuery);
                    }
                    else
                    {
                        // Any exception during collection becomes this failure, which is raised
                        // here as UnexpectedError_NoResource.
                        if (CMEFErrorResult.IsFailed(errCode))
                        {
                            m_log.Error("<< Cannot collect scan total count");
                            throw new BaseApiError(CMEFErrorCode.UnexpectedError_NoResource, "Cannot collect scan total count");
                        }
                        responseParentList = BuildEmptyResponseList();
                    }
                }
                else if (errorResponseList.Count <= 0)
                {
                    responseParentList = BuildEmptyResponseList();
                }
            }
            else
            {
                // Reached for a zero limit or an empty summary or server list.
                responseParentList = BuildEmptyResponseList();
            }

            // At this point ret is either the last sender's result or, when nothing was sent, the
            // empty dictionary created at the start.
            ret = m_aggregator.Process(ret.SetParmDictionaryList(CommonInfo.ParmDictionaryKey.Response, responseParentList)
                                          .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse, errorResponseList)
                                          .SetBool(CommonInfo.ParmDictionaryKey.IsStreamingQuery, isStreamingQuery)
                                          .SetBool(CommonInfo.ParmDictionaryKey.WillSkipEmptyResponse, willSkipEmptyResponse));
            // Unlike TsDefaultCmdDirector, this director runs the aggregated-response decorator
            // before the post-aggregation handler.
            ret = m_aggregatedDecorator.Process(
                ret.SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo)
                   .SetString(CommonInfo.ParmDictionaryKey.URL, url)
                   .SetJObject(CommonInfo.ParmDictionaryKey.APIRequest, reqObj)
                   .SetString(CommonInfo.ParmDictionaryKey.HttpMethod, method)
                   .SetString(CommonInfo.ParmDictionaryKey.ContentId, "")
                   .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers, serverEntity)
                   .SetBool(CommonInfo.ParmDictionaryKey.HasMore, false)
                   .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ScanSummary, scanSummaryParentList));
            // TotalCount is the sum of all requested summaries' counts over the listed servers,
            // not the number of items on this page.
            ret = m_aggregatedCmdHandler.ProcessCommand(
                ret.SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo)
                   .SetString(CommonInfo.ParmDictionaryKey.URL, url)
                   .SetInt(CommonInfo.ParmDictionaryKey.Limit, limit)
                   .SetInt(CommonInfo.ParmDictionaryKey.Offset, offset)
                   .SetInt(CommonInfo.ParmDictionaryKey.TotalCount, serverCount)
                   .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.ServerEntity, serverEntity)
                   .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ScanSummary, scanSummaryParentList));
            return ret;
        }

        /// <summary>
        /// Builds a map from upper-cased summary GUID, to upper-cased server ID, to scan count,
        /// using the ScanCountList path of each response. It then walks scanSummaryParmList in
        /// order and, for each summary that has counts, emits its server counts in serverList order
        /// together with their sum. Example: server A reports g1:3 and g2:0, and server B reports
        /// g1:2. g2 is dropped for its zero count, so with summaries [g1, g2] the list holds one g1
        /// entry with A:3 and B:2 and TotalCount 5, and total is 5.
        /// </summary>
        private CMEFErrorCode CollectScanListTotalCount(
            List<ParmDictionary> responseParmList, List<TMCMServerEntity> serverList,
            List<ParmDictionary> scanSummaryParmList,
            out int total, out List<ParmDictionary> serverScanCountList)
        {
            this.m_log.Debug(">>");
            CMEFErrorCode retCode = default(CMEFErrorCode);
            JObject joResp;
            JToken jt = null;
            int subTotal = 0;
            string svrId = "";
            string scanSummaryGuid = "";
            Dictionary<string, Dictionary<string, int>> summaryGuidSvrChkScanCnt = new Dictionary<string, Dictionary<string, int>>();
            Dictionary<string, int> svrChkScanCounts = null;
            List<ParmDictionary> serverCounts = null;

            serverScanCountList = new List<ParmDictionary>();
            total = 0;
            try
            {
                foreach (ParmDictionary responseParm in responseParmList)
                {
                    joResp = responseParm.GetJObject(CommonInfo.ParmDictionaryKey.Response);
                    // Upper-casing here and on both lookups below makes GUID matching
                    // case-insensitive. A later response from the same server overwrites an
                    // earlier count for the same summary.
                    svrId = responseParm.GetString(CommonInfo.ParmDictionaryKey.ServerGuid).ToUpper();
                    //Response.Data.content[0].content.scanCountList[0].count
                    if (m_helper.GetJsonToken(CommonInfo.ScanLogQuery.JsonPath.ScanCountList, joResp, out jt))
                    {
                        foreach (JToken jtScanCntAry in (JArray)jt)
                        {
                            // A missing ScanSummaryGuid or Count element, or a count that is not
                            // an integer, throws and ends collection with the failure code.
                            scanSummaryGuid = jtScanCntAry[CommonInfo.ScanLogQuery.Element.ScanSummaryGuid].ToString().ToUpper();
                            // Counts of zero or less are never stored, so a summary with no
                            // positive count on any server gets no entry in serverScanCountList.
                            if ((int)jtScanCntAry[CommonInfo.ScanLogQuery.Element.Count] > 0)
                            {
                                if (!summaryGuidSvrChkScanCnt.ContainsKey(scanSummaryGuid))
                                {
                                    summaryGuidSvrChkScanCnt[scanSummaryGuid] = new Dictionary<string, int>();
                                }
                                summaryGuidSvrChkScanCnt[scanSummaryGuid][svrId] = (int)jtScanCntAry[CommonInfo.ScanLogQuery.Element.Count];
                            }
                        }
                    }
                }
                foreach (ParmDictionary scanSummary in scanSummaryParmList)
                {
                    subTotal = 0;
                    scanSummaryGuid = scanSummary.GetString(CommonInfo.ParmDictionaryKey.ScanSummaryGuid);
                    if (summaryGuidSvrChkScanCnt.ContainsKey(scanSummaryGuid.ToUpper()))
                    {
                        serverCounts = new List<ParmDictionary>();
                        svrChkScanCounts = summaryGuidSvrChkScanCnt[scanSummaryGuid.ToUpper()];
                        // Servers without a stored count are skipped, and counts from servers not
                        // in serverList are ignored. The output keeps each server's original ID
                        // casing.
                        foreach (TMCMServerEntity tuid in serverList)
                        {
                            svrId = tuid.ServerID.ToUpper();
                            if (svrChkScanCounts.ContainsKey(svrId))
                            {
                                subTotal += svrChkScanCounts[svrId];
                                serverCounts.Add(new ParmDictionary().SetString(CommonInfo.ParmDictionaryKey.ServerGuid, tuid.ServerID)
                                                              .SetInt(CommonInfo.ParmDictionaryKey.Count, svrChkScanCounts[svrId]));
                            }
                        }
                        // A summary GUID listed twice in scanSummaryParmList is counted twice in
                        // total and appears twice in the list.
                        total += subTotal;
                        serverScanCountList.Add(new ParmDictionary().SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ServerCounts, serverCounts)
                                                                .SetString(CommonInfo.ParmDictionaryKey.ScanSummaryGuid, scanSummaryGuid)
                                                                .SetInt(CommonInfo.ParmDictionaryKey.TotalCount, subTotal));
                    }
                }
            }
            catch (Exception ex)
            {
                // total and serverScanCountList may already be partly filled when this failure
                // code is returned.
                this.m_log.Error(string.Format("<< Exception={0}", ex));
                retCode = CMEFErrorCode.UnexpectedError_NoResource;
            }
            // This stays default(CMEFErrorCode) unless an exception was caught.
            return retCode;
        }

        /// <summary>
        /// Builds a one-item response list holding a DefaultCEFResponse made from an empty JSON
        /// object, so its fields keep their type's default values.
        /// </summary>
        private List<ParmDictionary> BuildEmptyResponseList()
        {
            JObject joTmp = JObject.FromObject(JsonConvert.DeserializeObject<DefaultCEFResponse>("{}"));
            ParmDictionary pdResp = new ParmDictionary().SetJObject(CommonInfo.ParmDictionaryKey.Response, joTmp);
            return new List<ParmDictionary>() { pdResp };
        }
    }
}
