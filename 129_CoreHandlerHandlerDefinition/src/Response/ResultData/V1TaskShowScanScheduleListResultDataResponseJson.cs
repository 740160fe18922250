/*
 * Scan-schedule list response that passes through to the shared base. The paged constructor
 * forwards enableCount as totalEnable, while the unpaged one leaves pagination null and skips the
 * latest-summary mapping.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowScanScheduleListResultDataResponseJson : ShowScanScheduleListResultDataResponseJson
    {
        public V1TaskShowScanScheduleListResultDataResponseJson(List<ParmDictionary> scanScheduleDicList, int offset, int limit, int totalCount, int enableCount) : base(scanScheduleDicList, offset, limit, totalCount, enableCount)
        {
        }

        public V1TaskShowScanScheduleListResultDataResponseJson(List<ParmDictionary> scanScheduleDicList) : base(scanScheduleDicList)
        {
        }
    }
}
