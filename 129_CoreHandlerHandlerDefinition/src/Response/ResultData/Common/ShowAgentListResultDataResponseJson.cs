/*
 * Builds a paged agent-list response. For each input ParmDictionary it converts the agentGuid
 * value through the agent utility and stores it back. It then maps the dictionary onto an
 * AgentEntity by reflection with GetObject. Finally it fills the pagination and query-status
 * blocks from the constructor arguments.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData.Common
{
    public class ShowAgentListResultDataResponseJson : ResponseJson
    {
        /// <summary>
        /// A field initializer, so each instance gets its own agent utility from the factory before
        /// the constructor body runs.
        /// </summary>
        private IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
        public class Pagination
        {
            public int offset { get; set; }
            public int limit { get; set; }
            public int total { get; set; }
        }

        public class AgentQueryStatus
        {
            public bool hasFullRbac { get; set; }
            public bool hasFullAgents { get; set; }
        }

        public class AgentEntity
        {
            public string agentGuid { get; set; }
            public string serverGuid { get; set; }
            public string machineName { get; set; }
            public bool isImportant { get; set; }
            public bool isOnline { get; set; }
            public string ip { get; set; }
            public object machineGuid { get; set; }
            public string machineType { get; set; }
            public object machineLabels { get; set; }
            public object machineOS { get; set; }
            public int isolateStatus { get; set; }

            /// <summary>
            /// Left out of the JSON when null, which holds unless the dictionary carries a non-null
            /// isAllowed value.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int? isAllowed { get; set; }
        }

        public List<AgentEntity> agentEntity { get; set; } = new List<AgentEntity>();
        public Pagination pagination { get; set; } = new Pagination();
        public AgentQueryStatus agentQueryStatus { get; set; } = new AgentQueryStatus();


        public ShowAgentListResultDataResponseJson(List<ParmDictionary> filteredAgentInfoList, int offset, int limit, int totalCount,
            bool hasFullAgents = true)
        {
            foreach (var agent in filteredAgentInfoList)
            {
                var agentGuid = m_agentUtil.ConvertTuidToGuid(agent.GetString("agentGuid"));

                // Must stay ahead of GetObject, which reads agent.Parms and so picks up the
                // converted GUID.
                agent.SetString("agentGuid", agentGuid);

                // GetObject copies only non-null, non-ParmDictionary values whose key exactly
                // matches a property name; other keys are ignored and unmatched properties keep
                // defaults.
                var agentEntity = GetObject<AgentEntity>(agent.Parms);

                this.agentEntity.Add(agentEntity);
            }

            this.pagination.offset = offset;
            this.pagination.limit = limit;
            this.pagination.total = totalCount;

            // hasFullRbac is set to true whatever the input; only hasFullAgents varies.
            this.agentQueryStatus.hasFullRbac = true;
            this.agentQueryStatus.hasFullAgents = hasFullAgents;
        }
    }
}
