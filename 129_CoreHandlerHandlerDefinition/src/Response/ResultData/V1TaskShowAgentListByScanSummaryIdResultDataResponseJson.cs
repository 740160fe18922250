/*
 * Agent-list response for a scan summary. Callers must supply hasFullAgents, which is forwarded to
 * the base; hasFullRbac is always reported true.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowAgentListByScanSummaryIdResultDataResponseJson : ShowAgentListResultDataResponseJson
    {
        public V1TaskShowAgentListByScanSummaryIdResultDataResponseJson(List<ParmDictionary> filteredAgentInfoList, int offset, int limit, int totalCount,
           bool hasFullAgents)
            : base(filteredAgentInfoList, offset, limit, totalCount, hasFullAgents)
        {
        }
    }
}
