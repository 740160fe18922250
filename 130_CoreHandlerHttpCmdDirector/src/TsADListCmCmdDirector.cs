/*
 * Sends the incoming request to the servers through m_sender, aggregates the per-server replies
 * and runs the post-aggregation handler on the result. Request, URL and user info are read from
 * the incoming dictionary before the send. They are then set again on the dictionary the sender
 * returns, so the post-aggregation step sees them next to the aggregated response. No user-based
 * server filtering or final response decoration is done here.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using Core.Utility.Aggregator;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender;
using log4net;
using Newtonsoft.Json.Linq;
using Core.Utility.ServerMsgSender.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdDirector
{
    public class TsADListCmCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            JObject requestObj;
            ParmDictionary entry;
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            string requestURL = "";

            requestObj = parms.GetJObject("Request");
            requestURL = parms.GetString("URL");

            // The whole incoming dictionary goes to the sender unchanged, and every later step
            // works on the dictionary the sender returns.
            entry = m_sender.Send(parms);
            var response = entry.GetParmDictionaryList("Response");
            var errorResponse = entry.GetParmDictionaryList("ErrorResponse");
            // Streaming is fixed off, so the aggregator always gets false for this command.
            bool isStreamingQuery = false;

            entry = m_aggregator.Process(entry
                .SetParmDictionaryList("Response", response)
                .SetParmDictionaryList("ErrorResponse", errorResponse)
                .SetBool("IsStreamingQuery", isStreamingQuery)
                );
            entry = m_aggregatedPostCmdHandler.ProcessCommand(entry
                .SetJObject("Request", requestObj)
                .SetString("URL", requestURL)
                .SetTMCM_UserInfo("UserInfo", userInfo)
            );

            return entry;
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly AServerMsgSender m_sender = new ADListCmMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly PostAggCmdHandler m_aggregatedPostCmdHandler = new PostAggCmdHandler();
    }
}
