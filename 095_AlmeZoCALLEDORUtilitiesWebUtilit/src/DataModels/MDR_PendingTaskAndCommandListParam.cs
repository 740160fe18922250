/*
 * Describes the JSON body of an approve-or-reject request: an outer "param" object holds an
 * "Action" string and a "Data" object, which lists the selected task IDs and command IDs as lists
 * of strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility.DataModels
{
    public class MDR_PendingTaskAndCommandListParam
    {
        [JsonProperty(PropertyName = "param")] 
        public MDR_PendingTaskAndCommandListAction param { get; set; }
    }

    public class MDR_PendingTaskAndCommandListAction
    {
        [JsonProperty(PropertyName = "Action")]
        public string action { get; set; }

        [JsonProperty(PropertyName = "Data")]
        public MDR_TaskAndCommandList data { get; set; }
    }

    public class MDR_TaskAndCommandList
    {
        [JsonProperty(PropertyName = "SelectedTaskID")]
        public List<string> selectedTaskId { get; set; }

        [JsonProperty(PropertyName = "SelectedCommandID")]
        public List<string> selectedCommandId { get; set; }
    }
}
