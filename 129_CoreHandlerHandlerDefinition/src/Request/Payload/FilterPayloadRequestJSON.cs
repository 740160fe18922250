/*
 * Holds one agent-list filter from a request: an integer `type` and a JSON `value` whose shape
 * depends on that type. Callers first resolve the type with `GetFilterTypeInfo`, then call the one
 * `Get…Info` method matching it. That method validates `value` and flattens it into a single
 * string: a label, a `"start;end"` pair or a semicolon-joined list. Every rejected input these
 * methods check raises `BaseApiError` with `ApiRequestParamFormatError`. The static
 * `PreProcessFilterValue` is used for free-text filter values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Core.Utility.CommandUtil.Util;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class FilterPayloadRequestJson
    {
        /// <summary>
        /// A single static instance is shared by all filter objects for IP conversion.
        /// </summary>
        private static readonly NetworkUtil m_networkUtil = new NetworkUtil();
        public int type { get; set; }
        public JToken value { get; set; }

        public void GetFilterTypeInfo(out AgentFilterType agentFilterType)
        {
            // -1 is rejected even if the enum defines it, because `GetFilterByFirstItem` uses -1
            // to mean "no filter".
            if (!Enum.IsDefined(typeof(AgentFilterType), type) || type == -1)
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "Filter type error.");
            }
            agentFilterType = (AgentFilterType)type;
        }

        public void GetAgentMachineTypeInfo(out string agentMachineType)
        {
            int agentMachineTypeValue = Convert.ToInt32(value);
            if (!Enum.IsDefined(typeof(AgentMachineType), agentMachineTypeValue))
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "MachineType format error.");
            }

            // A value the enum defines but that is neither `Desktop` nor `Server` still reaches
            // the default and is rejected.
            switch ((AgentMachineType)agentMachineTypeValue)
            {
                case AgentMachineType.Desktop:
                    agentMachineType = "Desktop";
                    break;
                case AgentMachineType.Server:
                    agentMachineType = "Server";
                    break;
                default:
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "MachineType format error.");
            }
        }

        public void GetAgentIpRangeInfo(out string ipRange)
        {
            List<string> ipRangeList = value.ToObject<List<string>>();
            if (ipRangeList.Count != 2)
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "IP range format error.");
            }

            string ipRangeStart = ipRangeList[0];
            string ipRangeEnd = ipRangeList[1];
            if (ipRangeStart == null || ipRangeEnd == null)
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "IP range format error.");
            }

            Regex ipRangeRegex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
            Match ipRangeStartMatch = ipRangeRegex.Match(ipRangeStart);
            Match ipRangeEndMatch = ipRangeRegex.Match(ipRangeEnd);
            if (!ipRangeStartMatch.Success || !ipRangeEndMatch.Success)
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "IP range format error.");
            }
            long ipRangeStartLong = m_networkUtil.IPv4StrToInt(ipRangeStartMatch.Value);
            long ipRangeEndLong = m_networkUtil.IPv4StrToInt(ipRangeEndMatch.Value);

            ipRange = string.Format("{0};{1}", ipRangeStartLong, ipRangeEndLong);
        }

        public void GetAgentOSTypeInfo(out string agentOSType)
        {
            StringBuilder builder = new StringBuilder();
            agentOSType = "";
            // An empty list is rejected. Each entry must be a defined `AgentOSType` and is mapped
            // through `AgentOSTypeValue.valueTable`. The mapped values are joined with `';'`,
            // keeping duplicates and input order, and the trailing separator is trimmed.
            List<int> osTypeList = value.ToObject<List<int>>();
            if (osTypeList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "OS type format error.");
            }

            foreach (int item in osTypeList)
            {
                if (!Enum.IsDefined(typeof(AgentOSType), item))
                {
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "OS type format error.");
                }

                builder.Append(Core.Common.CommonDefinition.Type.AgentOSTypeValue.valueTable[(AgentOSType)item]);
                builder.Append(";");
            }
            agentOSType = builder.ToString().TrimEnd(';');
        }


        public void GetScanFrequencyTypeInfo(out string scanFrequencyType)
        {
            StringBuilder stringBuilder = new StringBuilder();
            scanFrequencyType = "";
            List<int> frequencyList = value.ToObject<List<int>>();
            if (frequencyList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "Frequency format error.");
            }

            foreach (int frequency in frequencyList)
            {
                if (!Enum.IsDefined(typeof(ScanFrequencyType), frequency))
                {
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "Frequency format error.");
                }

                // Unlike OS types, frequencies are written as their numeric values, so a valid
                // list `[a, b]` becomes `"a;b"`.
                stringBuilder.Append(frequency.ToString());
                stringBuilder.Append(";");
            }
            scanFrequencyType = stringBuilder.ToString().TrimEnd(';');
        }

        public void GetScanMethodTypeInfo(out string scanMethodType)
        {
            StringBuilder stringBuilder = new StringBuilder();
            scanMethodType = "";
            List<int> methodList = value.ToObject<List<int>>();
            if (methodList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "Scan method format error.");
            }

            foreach (int method in methodList)
            {
                if (!Enum.IsDefined(typeof(ScanMethodType), method))
                {
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "Scan method format error.");
                }

                // Scan methods follow the same rule as frequencies: they are validated against the
                // enum and written as numbers joined with `';'`.
                stringBuilder.Append(method.ToString());
                stringBuilder.Append(";");
            }
            scanMethodType = stringBuilder.ToString().TrimEnd(';');
        }

        /// <summary>
        /// HTML-encodes the text first, then brackets `%`, `_` and `\`. For example, `50%_a\b`
        /// becomes `50[%][_]a[\]b`. The bracketed replacements come after encoding so the inserted
        /// brackets are not themselves encoded. The backslash replacement runs last, so it never
        /// touches the brackets added before it.
        /// </summary>
        public static string PreProcessFilterValue(string filterValue)
        {
            filterValue = HttpUtility.HtmlEncode(filterValue);
            filterValue = filterValue.Replace("%", "[%]").Replace("_", "[_]").Replace(@"\", @"[\]");
            return filterValue;
        }
    }
}
