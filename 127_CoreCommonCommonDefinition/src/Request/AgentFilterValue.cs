/*
 * Holds an agent filter's match values: machine name, machine type, label, an IP range from
 * startIp to endIp, and OS type.
 */
using Core.Common.CommonDefinition.Type;
using Newtonsoft.Json;
using System;

namespace Core.Common.CommonDefinition.Request
{
    public class AgentFilterValue
    {
        [JsonProperty(Order = 1)]
        public String machineName;

        [JsonProperty(Order = 2)]
        public AgentMachineType machineType;

        [JsonProperty(Order = 3)]
        public String labelName;

        [JsonProperty(Order = 4)]
        public String startIp;

        [JsonProperty(Order = 5)]
        public String endIp;

        [JsonProperty(Order = 6)]
        public AgentOSType osType;

        /// <summary>
        /// Each check is false when the numeric enum value names no declared member, so callers can
        /// reject it before use.
        /// </summary>
        public Boolean IsValidAgentMachineType => Enum.IsDefined(typeof(AgentMachineType), machineType);
        public Boolean IsValidAgentOSType      => Enum.IsDefined(typeof(AgentOSType), osType);
    }
}
