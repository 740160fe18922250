/*
 * Running scan-summary list response that forwards both constructors to
 * ShowScanSummaryListResultDataResponseJson: a paged form with offset, limit and total, and an
 * unpaged form. It adds no fields.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowRunningScanSummaryListByScanScheduleIdResultDataResponseJson : ShowScanSummaryListResultDataResponseJson
    {
        public V1TaskShowRunningScanSummaryListByScanScheduleIdResultDataResponseJson(List<ParmDictionary> scanSummaryDicList, int offset, int limit, int total) : base(scanSummaryDicList, offset, limit, total)
        {
        }

        public V1TaskShowRunningScanSummaryListByScanScheduleIdResultDataResponseJson(List<ParmDictionary> scanSummaryDicList) : base(scanSummaryDicList)
        {
        }
    }
}
