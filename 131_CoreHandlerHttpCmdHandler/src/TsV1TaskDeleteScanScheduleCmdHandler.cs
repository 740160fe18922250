/*
 * Turns a delete-scan-schedule request into a delete-scan request. It reads the schedule ids from
 * the payload and looks up server info for each id. That info is grouped by server GUID into the
 * payload, and the URL is redirected in both the request and the parameters before the default
 * director runs. A missing or empty id list ends the call with an error before any lookup.
 */
namespace Core.Handler.HttpCmdHandler
{
    using System.Collections.Generic;
    using Core.Common.CommonDefinition.Paramter;
    using Core.Common.CommonDefinition.Log;
    using Core.Common.CommonDefinition.Error;
    using Core.Handler.HttpCmdDirector.Interface;
    using Core.Handler.HttpCmdHandler.Interface;
    using Core.Handler.HandlerDefinition.Response.ResultData.Common;
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
    using Core.Utility.CommandUtil;
    using Core.Utility.CommandUtil.Util.Interface;
    using Core.Handler.HandlerDefinition.Request.Payload;

    public class TsV1TaskDeleteScanScheduleCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly IHttpCommandDirector director = new Core.Handler.HttpCmdDirector.TsDefaultCmdDirector();
        private readonly IScanScheduleUtil m_scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();
        private readonly IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();
        
        /// <summary>
        /// The incoming url is ignored. The out url and the request's Url field both get the same
        /// delete-scan path, so the director sees one target either way.
        /// </summary>
        protected void ReplaceURL(ref JObject requestObj, ref string url)
        {
            url = "V1/Task/DeleteScan";
            requestObj["Url"] = "V1/Task/DeleteScan";
        }

        //================================================
        //Request
        //================================================
        public string GetPathScanScheduledIds()
        {
            // Path of the schedule id array inside the request, used by Process to find the ids.
            return ConstItem.PATH_HTTP_REQUEST_PAYLOAD_SCANSCHEDULEDIDS;
        }

        /// <summary>
        /// Writes action type 1, a deleteScanInfo object keyed by server GUID, and the list of
        /// those GUIDs into the payload. Each GUID enters the list once, in order of first
        /// appearance, while every row adds an entry to that GUID's array. E.g. rows for servers A,
        /// B, A give serverGuid [A, B], with two entries under A and one under B.
        /// </summary>
        public void AppendDeleteScanInfoIntoPayload(ref JObject requestObj, List<ParmDictionary> serverInfoDictList)
        {
            requestObj[ConstItem.PATH_HTTP_REQUEST_PAYLOAD][ConstItem.REQ_BODY_KEY_ACTION_TYPE] = 1;
            var serverGuidList = new JArray();
            var deleteScanInfos = new JObject();
            foreach (var serverInfoDict in serverInfoDictList)
            {
                var serverGuid = serverInfoDict.GetString(ConstItem.PARM_KEY_SERVERGUID);             
                var scanInfo = new JObject();
                scanInfo["scheduleGuid"] = serverInfoDict.GetString("ScanScheduleGuid");
                scanInfo["scanScheduleId"] = serverInfoDict.GetLong(ParmId.ScanScheduleId);
                scanInfo["name"] = serverInfoDict.GetString("Name");

                // A key not yet present reads as null, which marks the first row seen for this
                // server.
                if (deleteScanInfos[serverGuid] == null)
                {
                    deleteScanInfos[serverGuid] = new JArray() { scanInfo };
                    serverGuidList.Add(serverGuid);
                }
                else
                {
                    ((JArray)deleteScanInfos[serverGuid]).Add(scanInfo);
                }
            }
            // Both keys replace anything the payload already held; an empty row list gives an
            // empty object and an empty array.
            requestObj[ConstItem.PATH_HTTP_REQUEST_PAYLOAD]["deleteScanInfo"] = deleteScanInfos;
            requestObj[ConstItem.PATH_HTTP_REQUEST_PAYLOAD][ConstItem.REQ_BODY_KEY_SERVER_GUID] = serverGuidList;
        }

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");            
            JObject request;
            string url = "";
            request = parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST);
            //Query ServerInfo
            string path_scanschduleds = GetPathScanScheduledIds();
            JToken scanScheduledIds;
            // GetJsonToken returns false when the path is absent, which becomes a
            // missing-parameter error.
            if (!m_helper.GetJsonToken(path_scanschduleds, request, out scanScheduledIds))
            {
                throw new BaseApiError(CMEFErrorCode.REQUEST_PARAMETER_MISSING, "Missing scanScheduledIds property.");
            } else {
                // The token must convert to a list of longs, and an empty list is rejected on the
                // next line as invalid.
                List<long> scheduleIdList = scanScheduledIds.ToObject<List<long>>();
                if(scheduleIdList.Count==0)
                    throw new BaseApiError(CMEFErrorCode.REQUEST_PARAMETER_INVALID, "Empty scanScheduledIds.");
                List<ParmDictionary> serverInfoDictList = m_scanScheduleUtil.GetServerInfoListByScanScheduleIdList(scheduleIdList);
                AppendDeleteScanInfoIntoPayload(ref request, serverInfoDictList);
                ReplaceURL(ref request, ref url);
                // The rewritten request and the delete-scan URL replace the originals in the
                // parameters the director receives.
                parms.SetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST, request)
                    .SetString(ConstItem.V1_HTTP_PARM_KEY_URL, url);
                return director.Process(parms);
            }
        }

    }
}
