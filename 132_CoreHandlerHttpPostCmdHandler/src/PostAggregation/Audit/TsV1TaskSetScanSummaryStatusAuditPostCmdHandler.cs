/*
 * Writes one stop-scan audit record for each scan-summary ID named in the request's
 * Payload.scanSummaryStatusInfo. Display names come from a lookup of those IDs scoped to the
 * user's GUID. Each ID's result depends on whether it appears in the response's
 * Data.successTargetList.
 */
using Core.Common.CommonDefinition.Auditing;
using CommonDefinition.Interface;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.PostAggregation.Audit.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition.Log;

using CommonDefinition = Core.Common.CommonDefinition;
using LogFactory = Core.Common.CommonDefinition.Log.LogFactory;

using log4net;
using Core.Utility.CommandUtil.Util;
using Newtonsoft.Json;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit
{
    public class TsV1TaskSetScanSummaryStatusAuditPostCmdHandler : IAuditPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IAuditingUtil m_auditingUtil = CommandUtilFactory.CreateAuditingUtil();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        public void Process(ParmDictionary parms)
        {
            m_log.Debug($">> [{nameof(parms)}]={parms.ToString()}");

            JObject request = parms.GetJObject("Request");
            JObject response = parms.GetJObject("Response");
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");

            List<string> requestScanSummaryId = m_helper.GetScanSummaryStringValuePropListFromRequest("scanSummaryId", "Payload.scanSummaryStatusInfo", request, true);
            // The keys are the looked-up ScanSummaryId longs turned into strings, so they match
            // the request's string IDs. ToDictionary throws if the lookup returns the same ID
            // twice.
            Dictionary<string, ParmDictionary> mappingScanSummaryInfo = m_scanSummaryUtil.GetScanSummaryInIdList(requestScanSummaryId, userInfo.userGuid).ToDictionary(x => x.GetLong("ScanSummaryId").ToString(), x => x);

            List<string> successScanSummaryIdList = m_helper.GetScanSummaryStringValuePropListInTargetListFromResponse("scanSummaryId", "Data.successTargetList", response);
            List<string> failedScanSummaryIdList = m_helper.GetScanSummaryStringValuePropListInTargetListFromResponse("scanSummaryId", "Data.failedTargetList", response);

            foreach (string endpointScanSummaryId in requestScanSummaryId)
            {
                // IDs that the lookup did not return are audited under the name "N/A".
                string scanSummaryName = "N/A";
                if (mappingScanSummaryInfo.ContainsKey(endpointScanSummaryId))
                {
                    scanSummaryName = mappingScanSummaryInfo[endpointScanSummaryId].GetString("Name");
                }
                string[] param = new string[] {
                    scanSummaryName
                };

                // Only membership in the success list gives Success. An ID in the failed list, or
                // in neither list, is recorded as Failure. For example, request IDs 5 and 6 with
                // only 5 in successTargetList yield Success for 5 and Failure for 6.
                UserOperationResult opRes;
                if (successScanSummaryIdList.Contains(endpointScanSummaryId))
                {
                    opRes = UserOperationResult.Success;
                }
                else
                {
                    if (failedScanSummaryIdList.Contains(endpointScanSummaryId))
                    {
                        opRes = UserOperationResult.Failure;
                    }
                    else
                    {
                        opRes = UserOperationResult.Failure;
                    }                        
                }
                m_auditingUtil.WriteAuditLog("IES_SetScanSummaryStatus_StopOneTimeInv", opRes, param, userInfo);
            }
        }
    }
}
