/*
 * Plain agent-list response. It passes all arguments to the shared base and always reports both
 * hasFullAgents and hasFullRbac as true.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowAgentListResultDataResponseJson : ShowAgentListResultDataResponseJson
    {
        public V1TaskShowAgentListResultDataResponseJson(List<ParmDictionary> filteredAgentInfoList, int offset, int limit, int totalCount)
            : base(filteredAgentInfoList, offset, limit, totalCount, hasFullAgents: true)
        {
        }
    }
}
