/*
 * Builds a single-agent response. At most the first entry of the input list is mapped onto
 * AgentEntity through reflection-based GetObject. agentEntityCnt reports whatever count the caller
 * passes, which need not match the list length.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.CommandUtil;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowAgentResultDataResponseJson : ResponseJson
    {
        private IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
        public List<AgentEntity> agentEntity { get; set; } = new List<AgentEntity>();
        public int agentEntityCnt { get; set; }

        public class AgentEntity
        {
            public string agentGuid { get; set; }
            public string serverGuid { get; set; }
            public string ip { get; set; }
            public string machineName { get; set; }
            public Object machineGuid { get; set; }
            public string machineType { get; set; }
            public Object machineOS { get; set; }
            public Object machineLabels { get; set; }
            public string userName { get; set; }
            public string userGuid { get; set; }
            public string userProxyMail { get; set; }
            public bool isImportant { get; set; }
            public bool isOnline { get; set; }
            public int isolateStatus { get; set; }
        }

        public V1TaskShowAgentResultDataResponseJson(List<ParmDictionary> agentInfoDicList, int agentEntityCnt)
        {
            // An empty list yields an empty agentEntity array; entries after the first are
            // ignored.
            if (agentInfoDicList.Count > 0)
            {
                agentInfoDicList[0].SetString("agentGuid", agentInfoDicList[0].GetString("agentGuid"));
                // Only keys that exactly match AgentEntity property names and hold non-null,
                // non-ParmDictionary values are copied.
                var agentPreorder = GetObject<AgentEntity>(agentInfoDicList[0].Parms);
                agentEntity.Add(agentPreorder);
            }
            // Example: three dictionaries with agentEntityCnt 3 still produce one entity, with
            // agentEntityCnt reported as 3.
            this.agentEntityCnt = agentEntityCnt;
        }
    }
}
