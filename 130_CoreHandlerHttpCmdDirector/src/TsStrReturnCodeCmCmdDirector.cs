/*
 * Runs a command through StrReturnCodeCmMsgSender with the incoming parameters unchanged. It then
 * aggregates the sender's responses and hands the aggregate to the post-aggregation handler,
 * together with the original request, URL and user. No entry or aggregated-response decorator is
 * applied, and IsStreamingQuery is always false.
 */
using System.Collections.Generic;
using log4net;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Utility.Aggregator;
using Core.Utility.ServerMsgSender;
using Core.Utility.ServerMsgSender.Interface;
using Newtonsoft.Json.Linq;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdDirector
{
    public class TsStrReturnCodeCmCmdDirector : IHttpCommandDirector
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger(CommonInfo.CmeSrvLogInstanceName.OSCE_iES);

        private readonly AServerMsgSender m_sender = new StrReturnCodeCmMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly PostAggCmdHandler m_aggregatedPostCmdHandler = new PostAggCmdHandler();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            // This empty JObject is replaced by the request read from parms below.
            JObject reqObj = new JObject();
            ParmDictionary ret = new ParmDictionary();
            TMCM_UserInfo userInfo;
            string url = "";

            userInfo = parms.GetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo);
            reqObj = parms.GetJObject(CommonInfo.ParmDictionaryKey.APIRequest);
            url = parms.GetString(CommonInfo.ParmDictionaryKey.URL);

            // The whole incoming dictionary goes to the sender. User, request and URL are read
            // beforehand so they can be set on the result for the post-aggregation handler.
            ret = m_sender.Send(parms);
            // Response and ErrorResponse are read here and set back under the same keys of the
            // same dictionary, alongside IsStreamingQuery.
            List<ParmDictionary> respList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.Response);
            List<ParmDictionary> errRespList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse);
            // Set to false before aggregation, whatever the sender reports.
            bool isStreamingQuery = false;
            ret = m_aggregator.Process(
                        ret.SetParmDictionaryList(CommonInfo.ParmDictionaryKey.Response, respList)
                           .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse, errRespList)
                           .SetBool(CommonInfo.ParmDictionaryKey.IsStreamingQuery, isStreamingQuery));
            ret = m_aggregatedPostCmdHandler.ProcessCommand(
                        ret.SetJObject(CommonInfo.ParmDictionaryKey.APIRequest, reqObj)
                           .SetString(CommonInfo.ParmDictionaryKey.URL, url)
                           .SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo));
            return ret;
        }
    }
}
