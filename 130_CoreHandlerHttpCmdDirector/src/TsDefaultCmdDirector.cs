/*
 * Runs the default request pipeline for a command. It reads the user, request, method and URL from
 * the input, passes the request through the entry decorator and resolves target servers from the
 * GUIDs in its payload. It then sends the request and runs the connection handler, response
 * aggregator, post-aggregation handler and aggregated-response decorator in turn. One
 * ParmDictionary is threaded through the stages: each stage's result becomes the next stage's
 * input, and values a stage does not carry forward are set back onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Utility.Aggregator;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator;
using Core.Utility.Decorator.Entry;
using Core.Utility.Decorator.AggregatedResponse;
using Core.Utility.ServerMsgSender;
using Core.Utility.ServerMsgSender.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Utility.CommandUtil;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using Core.Common.CommonDefinition.Error;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Handler.HttpPostCmdHandler.PostConnection;

namespace Core.Handler.HttpCmdDirector
{
    public class TsDefaultCmdDirector : IHttpCommandDirector
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger(CommonInfo.CmeSrvLogInstanceName.OSCE_iES);
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly IServerMsgSender m_sender = ServerMsgSenderFactory.CreateDefaultMsgSender();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly HttpCmdDirectorHelper m_helper = new HttpCmdDirectorHelper();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly PostAggCmdHandler m_aggregatedPostCmdHandler = new PostAggCmdHandler();
        private readonly PostConnCmdHandler m_connCmdHandler = new PostConnCmdHandler();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            List<string> serverTuidList;
            TMCM_UserInfo userInfo;
            JObject reqObj;
            ParmDictionary ret;
            List<TMCMServerEntity> finalSvrInfoLst;
            string method = "", url = "";

            userInfo = parms.GetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo);
            reqObj = parms.GetJObject(CommonInfo.ParmDictionaryKey.APIRequest);
            method = parms.GetString(CommonInfo.ParmDictionaryKey.HttpMethod);
            url = parms.GetString(CommonInfo.ParmDictionaryKey.URL);

            // This server list goes only to the entry decorator; the servers the message is
            // actually sent to come from the request payload below.
            List<TMCMServerEntity> winSvrInfoLst = m_serverUtil.GetServerListOfMacNWin(parms, true, false, false, true);
            //pretreat input parameters
            ret = m_entryDecorator.Process(
                    new ParmDictionary()
                       .SetJObject(CommonInfo.ParmDictionaryKey.APIRequest, reqObj)
                       .SetString(CommonInfo.ParmDictionaryKey.URL, url)
                       .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers, winSvrInfoLst)
                       .SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo)
            );
            // Server GUIDs are read from the decorated request, not the raw reqObj, so any rewrite
            // the entry decorator makes changes which servers are targeted.
            ParseRequestPayload(ret.GetJObject(CommonInfo.ParmDictionaryKey.APIRequest), out serverTuidList);
            // The upper-cased GUIDs are resolved into server entities, and the same list is later
            // given to the post-aggregation handler.
            finalSvrInfoLst = m_serverUtil.GetWinServerEntityListWithStatusChecking(serverTuidList, parms, true, true, null);

            // The decorator's result dictionary is extended with the method, the user and the
            // resolved servers, and is sent as a whole.
            ret = m_sender.Send(
                        ret.SetString(CommonInfo.ParmDictionaryKey.HttpMethod, method)
                           .SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo)
                           .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers, finalSvrInfoLst)
            );
            // The sender's outputs are saved here because the connection handler's result replaces
            // ret. They are set back onto that result before aggregation, so the aggregator works
            // on the sender's responses whatever the handler returns.
            List<ParmDictionary> respList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.Response);
            List<ParmDictionary> errRespList = ret.GetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse);
            bool isStreamingQuery = ret.GetBool(CommonInfo.ParmDictionaryKey.IsStreamingQuery);

            ret = m_connCmdHandler.ProcessCommand(
                        ret.SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo)
                           .SetString(CommonInfo.ParmDictionaryKey.URL, url)
                           .SetString(CommonInfo.ParmDictionaryKey.HttpMethod, method)
            );

            //aggregate result
            ret = m_aggregator.Process(
                        ret.SetParmDictionaryList(CommonInfo.ParmDictionaryKey.Response, respList)
                           .SetParmDictionaryList(CommonInfo.ParmDictionaryKey.ErrorResponse, errRespList)
                           .SetBool(CommonInfo.ParmDictionaryKey.IsStreamingQuery, isStreamingQuery)
            );

            // This stage gets the original, undecorated reqObj and finalSvrInfoLst rather than
            // winSvrInfoLst.
            ret = m_aggregatedPostCmdHandler.ProcessCommand(
                        ret.SetJObject(CommonInfo.ParmDictionaryKey.APIRequest, reqObj)
                           .SetTMCM_UserInfo(CommonInfo.ParmDictionaryKey.UserInfo, userInfo)
                           .SetString(CommonInfo.ParmDictionaryKey.URL, url)
                           .SetTMCMServerEntityList(CommonInfo.ParmDictionaryKey.Servers, finalSvrInfoLst)
            );
            // Runs last, after post-aggregation, always with an empty ContentId and HasMore set to
            // false.
            ret = m_aggregatedDecorator.Process(
                        ret.SetString(CommonInfo.ParmDictionaryKey.URL, url)
                           .SetString(CommonInfo.ParmDictionaryKey.ContentId, "")
                           .SetBool(CommonInfo.ParmDictionaryKey.HasMore, false)
            );
            return ret;
        }

        /// <summary>
        /// Reads Payload.serverGuid as a string array and upper-cases each item. A missing path
        /// yields an empty list. A non-array value or a null item is wrapped as a BaseApiError with
        /// Internal_API_InvalidPayload.
        /// </summary>
        private void ParseRequestPayload(JObject requestObj, out List<string> serverTuidList)
        {
            // requestObj must be non-null: this log call dereferences it before the try block, so
            // a null throws outside the BaseApiError wrapping.
            m_log.Debug(string.Format(">> [requestObj]={0}", requestObj.ToString(Formatting.None)));
            serverTuidList = new List<string>();
            try
            {
                serverTuidList = m_helper.GetStringListFromJsonObject(requestObj, "Payload.serverGuid",
                                                                      new List<string>());
                serverTuidList = m_helper.ConvertToUpperCaseStringList(serverTuidList);
                this.m_log.Debug(string.Format(">> [serverGuidList]={0}", string.Join(", ", serverTuidList.ToArray())));
            }
            catch (Exception ex)
            {
                throw new BaseApiError(CMEFErrorCode.Internal_API_InvalidPayload, "Can not get server guid list from api request", ex);
            }
        }
    }
}
