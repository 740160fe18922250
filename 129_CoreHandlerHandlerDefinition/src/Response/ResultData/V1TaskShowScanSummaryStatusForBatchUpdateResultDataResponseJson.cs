/*
 * Response with no constructor. scanSummaryEntityStatusList starts null and, under default
 * serializer settings, is written as null until a list is assigned.
 */
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson : ResponseJson
    {
        public List<ScanSummaryEntityStatus> scanSummaryEntityStatusList { get; set; }

        public class ScanSummaryEntityStatus
        {
            public int scanId { get; set; }
            public string scanGuid { get; set; }
            public int status { get; set; }
        }

    }
}
