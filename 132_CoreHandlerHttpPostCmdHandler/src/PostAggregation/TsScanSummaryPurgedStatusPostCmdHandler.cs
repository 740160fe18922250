/*
 * Sets a scan summary to status 5 when the response says it has been purged. The purged flag comes
 * from the response and the scan summary GUID from the request. Each falls back to a default when
 * its path is absent (false and an empty string), so a missing flag means no update. The response
 * is not modified and is stored back under "Response".
 */
using System.Web;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Log;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsScanSummaryPurgedStatusPostCmdHandler : IPostCmdHandler
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        private IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            TMCM_UserInfo accessUser = parms.GetTMCM_UserInfo("UserInfo");
            JObject response = parms.GetJObject("Response");
            JObject request = parms.GetJObject("Request");

            m_log.Debug($" [Payload BEFORE Handling]={response.ToString(Newtonsoft.Json.Formatting.None)}");

            // The GUID is read even when no update follows. If the flag is true but the GUID is
            // missing, the update is called with an empty string.
            bool isPurged = GetResponseIsPurged(response);
            string scanSummaryGuid = GetRequestScanSummaryGuid(request);
            m_log.Debug($" [isPurged]={isPurged.ToString()}");
            if (isPurged)
            {
                m_scanSummaryUtil.UpdateScanSummaryStatusByScanSummaryGuid(accessUser, scanSummaryGuid, 5);
            }

            m_log.Debug($" [Payload AFTER Handling]={response.ToString(Newtonsoft.Json.Formatting.None)};");

            parms.SetJObject("Response", response);

            return parms;
        }

        /// <summary>
        /// Reads Data.content[0].content.isPurged as a bool, and returns false when the path is
        /// absent.
        /// </summary>
        protected bool GetResponseIsPurged(JObject response)
        {
            var isPurged = false;
            var expectedIsPurgedStlPath = "Data.content[0].content.isPurged";
            JToken _isPurgedToken;
            if (m_helper.GetJsonToken(expectedIsPurgedStlPath, response, out _isPurgedToken))
            {
                isPurged = response.SelectToken(expectedIsPurgedStlPath).ToObject<bool>();
            }

            return isPurged;
        }

        /// <summary>
        /// Returns Payload.scanSummaryGuid as a string, or an empty string when the path is absent.
        /// </summary>
        protected string GetRequestScanSummaryGuid(JObject request)
        {
            var isPurged = "";
            var singleScanSummaryGuidStlPath = "Payload.scanSummaryGuid";
            JToken _scanSummaryGuidToken;
            if (m_helper.GetJsonToken(singleScanSummaryGuidStlPath, request, out _scanSummaryGuidToken))
            {
                isPurged = request.SelectToken(singleScanSummaryGuidStlPath).ToObject<string>();
            }

            return isPurged;
        }
    }
}
