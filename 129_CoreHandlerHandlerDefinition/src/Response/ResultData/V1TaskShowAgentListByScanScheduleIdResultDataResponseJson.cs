/*
 * Agent-list response for a scan schedule. Unlike the AD-object and plain variants, it requires
 * hasFullAgents from the caller, while hasFullRbac stays true.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowAgentListByScanScheduleIdResultDataResponseJson : ShowAgentListResultDataResponseJson
    {
        public V1TaskShowAgentListByScanScheduleIdResultDataResponseJson(List<ParmDictionary> filteredAgentInfoList, int offset, int limit, int totalCount,
            bool hasFullAgents)
            : base(filteredAgentInfoList, offset, limit, totalCount, hasFullAgents)
        {
        }
    }
}
