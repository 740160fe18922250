/*
 * Returns the command tracking record behind a process termination task. The summary GUID from the
 * request payload is looked up through the process termination utility to find its command
 * tracking GUID. That GUID is then used to fetch the tracking record from the command tracking
 * service, and the record is serialized into the "Response" entry. The two lookups must run in
 * this order because the second needs the GUID found by the first.
 */
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowProcessTerminationAgentResultCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IProcessTerminationUtil m_processTerminationUtil = CommandUtilFactory.CreateProcessTerminationUtil();
        private readonly ICommandTrackingService m_commandTrackingService = CmServiceFactory.CreateCommandTrackingService();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();

            string reqJson = parms.GetJObject("Request").ToString();
            var pyldReq = JsonConvert.DeserializeObject<V1TaskShowProcessTerminationAgentResultPayloadRequestJson>(reqJson);
            string queryPsGuid = pyldReq.Payload.processTerminationSummaryGuid;

            // 1. query ProcessTerminationCmdTracking
            var pyldreqkj = new ParmDictionary();
            pyldreqkj.SetString("ProcessTerminationSummaryGuid", queryPsGuid);
            ParmDictionary retKJ;
            // retKJ is read only after the failure check. A failed result ends the request with an
            // UnknownError API error that carries no detail of the underlying code; the summary
            // GUID is logged instead.
            var rv = m_processTerminationUtil.GetProcessTerminationCmdTrackingRetriever(pyldreqkj, out retKJ);
            if (CMEFErrorResult.IsFailed(rv))
            {
                m_log.Error(string.Format("Failed to query process termination info. [processTerminationSummaryGuid={0}]", queryPsGuid));
                throw new BaseApiError(CMEFErrorCode.UnknownError, "Failed to query process termination info.");
            }
            var cmtGuid = retKJ.GetString("CmdTrackingGuid");

            // 2. query CommandTracking
            var resultData = m_commandTrackingService.GetCommandTrackingByCommandTrackingID(cmtGuid);

            // Whatever the service returned for the tracking GUID is wrapped as is; this handler
            // adds no check of its own on the record.
            string resultDataJson = new V1TaskShowProcessTerminationAgentResultResultDataResponseJson(resultData).Serialize2String();

            var respKJ = m_helper.CreateResponse(resultDataJson);
            // Only the "Response" part of the helper's output is copied into a fresh dictionary,
            // so nothing else the helper produced reaches the caller.
            result.SetJObject("Response", respKJ.GetJObject("Response"));

            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));
            return result;
        }
    }
}
