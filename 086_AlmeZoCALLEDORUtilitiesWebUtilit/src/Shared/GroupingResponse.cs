/*
 * Response body for the member list. Group is serialized under the JSON name "GroupingMemberList".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared
{

    public class GroupingResponse
    {
        [JsonProperty(PropertyName = "GroupingMemberList")]
        public List<GroupingMember> Group { get; set; }

    }
}
