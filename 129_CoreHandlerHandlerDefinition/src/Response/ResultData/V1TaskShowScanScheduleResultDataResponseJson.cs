/*
 * Single-schedule response on the schedule-list base. Its paged constructor always passes 0 as
 * enableCount, so totalEnable is written as 0; the unpaged form omits pagination.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowScanScheduleResultDataResponseJson : ShowScanScheduleListResultDataResponseJson
    {
        public V1TaskShowScanScheduleResultDataResponseJson(List<ParmDictionary> scanScheduleDicList, int offset, int limit, int total) : base(scanScheduleDicList, offset, limit, total, 0)
        {
        }

        public V1TaskShowScanScheduleResultDataResponseJson(List<ParmDictionary> scanScheduleDicList) : base(scanScheduleDicList)
        {
        }
    }
}
