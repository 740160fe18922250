/*
 * Converts a command-tracking entity into per-agent results. Each tracked item yields one
 * AgentResultEntity carrying its entity ID as agentGuid, its trimmed error description and its
 * status cast to int.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowProcessTerminationAgentResultResultDataResponseJson : ResponseJson
    {
        public List<AgentResultEntity> agentResultEntity { get; set; } = new List<AgentResultEntity>();
        public V1TaskShowProcessTerminationAgentResultResultDataResponseJson(CommandTrackingEntity commandTrackingEntity)
        {
            // An empty item list returns early, leaving an empty agentResultEntity array in the
            // JSON.
            if (commandTrackingEntity.Items.Count == 0)
            {
                return;
            }

            foreach (CommandItemTrackingEntity commandItem in commandTrackingEntity.Items)
            {
                AgentResultEntity ae = new AgentResultEntity();
                ae.agentGuid = commandItem.EntityID;
                // Trim is called directly on ErrorDescription, so each item is expected to carry a
                // non-null description.
                ae.description = commandItem.ErrorDescription.Trim();
                ae.status = (int)commandItem.Status;
                agentResultEntity.Add(ae);
            }
        }
        public class AgentResultEntity
        {
            public string agentGuid { get; set; }
            public string description { get; set; }
            public int status { get; set; }
        }
    }
}
