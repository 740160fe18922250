/*
 * Describes the incoming create-schedule request and gives handlers typed access to it. Members
 * marked Required.Always must be present, or Json.NET deserialization fails before any method here
 * runs. GetSelectAllFilterByFirstItem turns the first selectAll entry into a filter type code and
 * value. The two date methods split scheduleCriteria's start and end strings into numeric parts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Type;
using Core.Common.CommonDefinition.Error;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskCreateScanSchedulePayloadRequestJson : RequestJson
    {
        [JsonProperty(Order = 4, NullValueHandling = NullValueHandling.Ignore)]
        public CreateScanSchedulePayload Payload { get; set; }
    }

    public class CreateScanSchedulePayload : CreateScanCriteriaPayloadRequestJson
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string scanScheduleGuid { get; set; }

        [JsonProperty(Required = Required.Always)]
        public string name { get; set; }
        [JsonProperty(Required = Required.Always)]
        public int userTimezone { get; set; }
        [JsonProperty(Required = Required.Always)]
        public int scanType { get; set; }
        [JsonProperty(Required = Required.Always)]
        public Timerange timeRange { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string[] serverGuid { get; set; }
        [JsonProperty(Required = Required.Always)]
        public JToken agentGuid { get; set; }
        [JsonProperty(Required = Required.Always)]
        public ScheduleCriteria scheduleCriteria { get; set; }
        /// <summary>
        /// Not required, so an absent timeout deserializes as 0, and it is always written when
        /// serialized.
        /// </summary>
        public int timeout { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<FilterPayloadRequestJson> selectAll { get; set; }

        /// <summary>
        /// Carries only rangeType; the schedule's date bounds live in ScheduleCriteria.
        /// </summary>
        public class Timerange
        {
            public string rangeType { get; set; }
        }

        /// <summary>
        /// startDate and endDate are hyphen-separated strings decoded by the date methods below.
        /// repeatType and repeatValue are passed on without checks here.
        /// </summary>
        public class ScheduleCriteria
        {
            public string startDate { get; set; }
            public string endDate { get; set; }
            public int repeatType { get; set; }
            public string repeatValue { get; set; }
        }

        /// <summary>
        /// Uses the same mapping as the outgoing create-scan payload. Only the first selectAll
        /// entry counts, and null or empty gives -1 with an empty string. Types other than AuthKey,
        /// MachineType, IpRange and OSType throw BaseApiError after agentFilterType is already set.
        /// </summary>
        public void GetSelectAllFilterByFirstItem(ref int agentFilterType, ref string agentFilterValue)
        {
            if ((this.selectAll == null) || (this.selectAll.Count == 0))
            {
                agentFilterType = -1;
                agentFilterValue = "";
            }
            else
            {
                AgentFilterType filterType;
                string valueStr;
                this.selectAll[0].GetFilterTypeInfo(out filterType);
                
                agentFilterType = (int)filterType;
                switch (filterType)
                {
                    case AgentFilterType.AuthKey:
                        {
                            agentFilterValue = FilterPayloadRequestJson.PreProcessFilterValue(this.selectAll[0].value.ToString());
                            break;
                        }
                    case AgentFilterType.MachineType:
                        {
                            this.selectAll[0].GetAgentMachineTypeInfo(out valueStr);
                            agentFilterValue = valueStr;
                            break;
                        }
                    case AgentFilterType.IpRange:
                        {
                            this.selectAll[0].GetAgentIpRangeInfo(out valueStr);
                            agentFilterValue = valueStr;
                            break;
                        }
                    case AgentFilterType.OSType:
                        {
                            this.selectAll[0].GetAgentOSTypeInfo(out valueStr);
                            agentFilterValue = valueStr;
                            break;
                        }
                    default:
                        {
                            throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "Select all type error.");
                        }

                }
            }
        }

        /// <summary>
        /// Takes year, month and day from the first three hyphen-separated parts of startDate, so
        /// "12-3-4" gives 12, 3 and 4. Further parts are ignored, and the time parts are fixed at
        /// 0. Requires scheduleCriteria and startDate to be set with at least three parts; a
        /// non-numeric part throws BaseApiError.
        /// </summary>
        public void GetScheduleCriteriaStartDateInfo(out int year, out int month, out int day, out int hour, out int min, out int seconds)
        {
            List<string> startDateList = scheduleCriteria.startDate.Split('-').ToList();
            if (!int.TryParse(startDateList[0], out year))
            {
                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "scheduleCriteria.startDate format error.");
            }
            if (!int.TryParse(startDateList[1], out month))
            {
                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "scheduleCriteria.startDate format error.");
            }
            if (!int.TryParse(startDateList[2], out day))
            {
                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "scheduleCriteria.startDate format error.");
            }
            hour = 0;
            min = 0;
            seconds = 0;
        }

        /// <summary>
        /// Mirrors the start-date parser for endDate. The end also comes back at hour, minute and
        /// second 0, so callers get the start of the end day.
        /// </summary>
        public void GetScheduleCriteriaEndDateInfo(out int year, out int month, out int day, out int hour, out int min, out int seconds)
        {
            List<string> endDateList = scheduleCriteria.endDate.Split('-').ToList();
            if (!int.TryParse(endDateList[0], out year))
            {
                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "scheduleCriteria.endDate format error.");
            }
            if (!int.TryParse(endDateList[1], out month))
            {
                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "scheduleCriteria.endDate format error.");
            }
            if (!int.TryParse(endDateList[2], out day))
            {
                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "scheduleCriteria.endDate format error.");
            }
            hour = 0;
            min = 0;
            seconds = 0;
        }
    }
}
