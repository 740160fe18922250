/*
 * Describes one agent in a response: its guids, machine name, IP, type, labels, OS and numeric
 * isolate status, written to JSON in the listed order.
 */
using Newtonsoft.Json;
using System;

namespace Core.Common.CommonDefinition.Response
{
    public class AgentEntity
    {
        [JsonProperty(Order = 1)]
        public String agentGuid { get; set; }

        [JsonProperty(Order = 2)]
        public String serverGuid { get; set; }

        [JsonProperty(Order = 3)]
        public String machineName { get; set; }

        /// <summary>
        /// Nullable so a response can leave importance or online state unknown. With Newtonsoft
        /// defaults a null is written as JSON null.
        /// </summary>
        [JsonProperty(Order = 4)]
        public Boolean? isImportant { get; set; }

        [JsonProperty(Order = 5)]
        public Boolean? isOnline { get; set; }

        [JsonProperty(Order = 6)]
        public String ip { get; set; }

        [JsonProperty(Order = 7)]
        public String machineGuid { get; set; }

        [JsonProperty(Order = 8)]
        public String machineType { get; set; }

        [JsonProperty(Order = 9)]
        public String machineLabels { get; set; }

        [JsonProperty(Order = 10)]
        public String machineOS { get; set; }

        [JsonProperty(Order = 11)]
        public Int32 isolateStatus { get; set; }
    }
}
