/*
 * Scheduled job that builds a fixed POST request for the
 * UpdateScheduledCmdTrackingAgentProcessTermination task and passes it to the matching command
 * handler. GetPayloadForUpdateFromRemoteServers assembles the method, a user info with a fixed
 * userGuid constant, the JSON request and the URL. Process always returns true: errors from
 * building or processing the request are logged and swallowed.
 */
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdHandler;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json.Linq;
using SchedulerHandler.Interface;
using System;

namespace SchedulerHandler.Task
{
    public class ScheduleUpdateCmdTrackingAgentProcessTermination : JobHandler, IStaticJob
    {
        private static readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        public bool Process()
        {
            m_log.Debug($@">>");
            try
            {
                ParmDictionary processParms = GetPayloadForUpdateFromRemoteServers();
                var cmdHandler = new TsV1TaskUpdateScheduledCmdTrackingAgentProcessTerminationCmdHandler();
                cmdHandler.Process(processParms);
            }
            catch (Exception e)
            {
                m_log.Error($@"<< [msg]={e}");
            }

            // True is returned whether or not an exception was caught above.
            return true;
        }

        public ParmDictionary GetPayloadForUpdateFromRemoteServers()
        {
            m_log.Debug($@">>");
            try
            {
                string nobodyGuid = "00000000-0000-0000-0000-000000000000";
                AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo newBase = new AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo()
                {
                    userGuid = nobodyGuid
                };

                var httpMethod = "POST";
                var payloadUrl = "V1/Task/UpdateScheduledCmdTrackingAgentProcessTermination";

                // Json.NET accepts the single-quoted property names and strings. Because the URL
                // is concatenated into the literal, a quote inside payloadUrl would break parsing.
                // TaskType is a fixed value and Payload is an empty object.
                JObject parms2 = JObject.Parse(@"{
                                              'IsSync': true,
                                              'Url': '" + payloadUrl + @"',
                                              'TaskType': 4,
                                              'Payload': {}
                                            }");

                        // The same URL is stored both as the URL entry and inside the request's
                        // Url field.
                        return new ParmDictionary()
                            .SetString("HttpMethod", httpMethod)
                            .SetTMCM_UserInfo("UserInfo", newBase)
                            .SetJObject("Request", parms2)
                            .SetString("URL", payloadUrl);

            }
            catch (Exception e)
            {
                m_log.Error($@"<< [msg]={e}");
                // The rethrow keeps the original stack. Process catches it and still returns true.
                throw;
            }
        }
    }
}
