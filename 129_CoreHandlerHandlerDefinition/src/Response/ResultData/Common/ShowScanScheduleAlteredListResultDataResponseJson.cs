/*
 * Builds a response listing altered scan schedules, reusing ScanScheduleEntity from the
 * schedule-list response and filling each entry by reflection through GetObject. Nested criteria
 * and summary objects and endpointType are not mapped here. Those nested entries stay null and are
 * dropped from the JSON.
 */
using Core.Common.CommonDefinition.Paramter;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData.Common
{
    public class ShowScanScheduleAlteredListResultDataResponseJson : ResponseJson
    {
        public List<ShowScanScheduleListResultDataResponseJson.ScanScheduleEntity> scanScheduleAlteredEntity { get; set; } = new List<ShowScanScheduleListResultDataResponseJson.ScanScheduleEntity>();

        public ShowScanScheduleAlteredListResultDataResponseJson(List<ParmDictionary> alteredScanScheduleDicList)
        {
            foreach (var alteredScanScheduleDic in alteredScanScheduleDicList)
            {
                var scanScheduleEntity = GetObject<ShowScanScheduleListResultDataResponseJson.ScanScheduleEntity>(alteredScanScheduleDic.Parms);

                this.scanScheduleAlteredEntity.Add(scanScheduleEntity);
            }
        }
    }
}
