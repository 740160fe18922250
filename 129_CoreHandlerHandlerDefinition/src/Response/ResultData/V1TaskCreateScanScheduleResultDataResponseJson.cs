/*
 * Flat create-schedule response filled by SetRootProperties. That call assigns each dictionary key
 * that matches a property name on the runtime type.
 */
using Core.Common.CommonDefinition.Paramter;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskCreateScanScheduleResultDataResponseJson : ResponseJson
    {
        public long scanScheduleId { get; set; }
        public string scanScheduleGuid { get; set; }
        public string name { get; set; }
        public int userTimezone { get; set; }
        public int status { get; set; }
        public int repeatType { get; set; }
        public string repeatValue { get; set; }
        public int endpointType { get; set; }
        public int startDate { get; set; }
        public int endDate { get; set; }
        public int scanType { get; set; }

        public V1TaskCreateScanScheduleResultDataResponseJson(ParmDictionary scanScheduleDict)
        {
            // Keys without a matching property are ignored. Values are assigned as-is with no
            // conversion, so each must already have its property's type.
            SetRootProperties(scanScheduleDict);
        }
    }
}
