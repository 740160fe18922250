/*
 * Agent-list response for lookups by AD object GUID. It passes all arguments to the shared base
 * and fixes hasFullAgents to true.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowAgentListByADObjectGuidResultDataResponseJson : ShowAgentListResultDataResponseJson
    {
        public V1TaskShowAgentListByADObjectGuidResultDataResponseJson(List<ParmDictionary> filteredAgentInfoList, int offset, int limit, int totalCount)
            : base(filteredAgentInfoList, offset, limit, totalCount, hasFullAgents: true)
        {
        }
    }
}
