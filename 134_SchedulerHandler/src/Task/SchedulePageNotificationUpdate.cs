/*
 * Asks the server, through the default HTTP command handler, to update the page notification with
 * a PUT request. If the response's Data reports hasError, the request is sent again, up to three
 * attempts in all, with a configurable pause after each failed attempt. Errors are only logged, so
 * the job always reports success.
 */
using System;
using System.Threading.Tasks;
using SchedulerHandler.Interface;
using log4net;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.CmService;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Request;
using CommonDefinition;
using Core.Common.CommonDefinition.Log;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Core.Handler.HttpCmdHandler;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using System.Threading;

namespace SchedulerHandler.Task
{
    public class SchedulePageNotificationUpdate : JobHandler, IStaticJob
    {

        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private const string CATEGORY = "/SchedulerHandler/Task/PageNotificationUpdate/";
        private const string KEY_SLEEP_MS = "SleepMs";
        /// <summary>
        /// Read once when the object is created; if the config has no value, the pause between
        /// attempts is 5000 ms.
        /// </summary>
        private readonly int m_sleepMs = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY_SLEEP_MS, Convert.ToString(5000)));
        public bool Process()
        {
            m_log.Debug(">>");
            try
            {
                for (int retryTimes = 0; retryTimes < 3; retryTimes++)
                {
                    ParmDictionary responseDictionary = TriggerSchedule();
                    JObject responseJobject = responseDictionary.GetJObject("Response");
                    if (!IsResponseContainsHasError(responseJobject))
                    {
                        break;
                    }
                    // The pause also follows the third failed attempt, before the loop ends.
                    Thread.Sleep(m_sleepMs);
                    m_log.Debug(string.Format("<< ErrorCode found in notification, Retry #{0}", retryTimes.ToString()));
                }
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("<< [msg]={0}", ex));
            }
            return true;
        }
        /// <summary>
        /// Only a hasError token that is present and true counts as an error. A response with no
        /// Data object fails the cast or access and throws, which Process catches, ending the
        /// retries.
        /// </summary>
        public bool IsResponseContainsHasError(JObject responseJobject) {
            JToken hasErrorValue;
            if (((JObject)responseJobject["Data"]).TryGetValue("hasError", out hasErrorValue))
            {
                if ((bool)hasErrorValue)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Serializes an empty page-notification payload and wraps it with an empty user info, the
        /// PUT method and the payload's own URL, in the shape TsDefaultCmdHandler expects.
        /// </summary>
        public ParmDictionary TriggerSchedule()
        {
            m_log.Debug(">>");
            V1TaskShowPageNotificationPayloadRequestJson payload = new V1TaskShowPageNotificationPayloadRequestJson();
            string jsonString = payload.Serialize2String();
            ParmDictionary request = new ParmDictionary();
            JObject jsonObj = JObject.Parse(jsonString);
            request.SetJObject("Request", jsonObj);
            TMCM_UserInfo userInfo = new TMCM_UserInfo();
            request.SetTMCM_UserInfo("UserInfo", userInfo);
            request.SetString("HttpMethod", "PUT");
            request.SetString("URL", payload.Url);
            TsDefaultCmdHandler handler = new TsDefaultCmdHandler();
            return handler.Process(request);
        }
    }//end of class SchedulePageNotificationUpdate
}//end of namespace SchedulerHandler.Task
