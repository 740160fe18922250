/*
 * Sends the incoming request through m_sender, aggregates the returned replies and runs the
 * post-aggregation handler, returning that handler's dictionary. Request, URL and user info are
 * taken from the incoming dictionary before the send. They are set again on the sender's result so
 * the post-aggregation step has them. No access filtering, connection post-handling or final
 * decoration is done here.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using Core.Utility.Aggregator;
using Core.Utility.ServerMsgSender;
using log4net;
using Newtonsoft.Json.Linq;
using Core.Utility.ServerMsgSender.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdDirector
{
    public class TsDefaultCmCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            JObject requestObj = new JObject();
            ParmDictionary entry = new ParmDictionary();
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            string requestURL = "";

            requestObj = parms.GetJObject("Request");
            requestURL = parms.GetString("URL");

            // The sender receives the incoming dictionary unchanged, and its result becomes the
            // working entry for the rest of the method.
            entry = m_sender.Send(parms);
            var response = entry.GetParmDictionaryList("Response");
            var errorResponse = entry.GetParmDictionaryList("ErrorResponse");
            // Always false: this path is never handled as a streaming query.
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
        private readonly AServerMsgSender m_sender = new DefaultCmMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly PostAggCmdHandler m_aggregatedPostCmdHandler = new PostAggCmdHandler();
    }
}
