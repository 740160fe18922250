/*
 * Returns one page of agents linked to the AD object GUIDs in a request. Pagination must be
 * present and valid before anything else is read. Offset, limit and the GUID list then feed two
 * agent lookups, one for the page and one for the total count. Those lookups and the paging values
 * are serialized into the response of a new result dictionary. Bad pagination ends the call with
 * an error before any agent lookup.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Handler.HandlerDefinition.Response.ResultData;
using log4net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;

using Newtonsoft.Json.Linq;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowAgentListByADObjectGuidCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
        /// <summary>
        /// Set by each Process call before its user GUID is read for the agent queries.
        /// </summary>
        private TMCM_UserInfo m_userInfo;
        
        /// <summary>
        /// Reports bad input by throwing rather than by return code. A missing pagination path, a
        /// limit below 1 or an offset below 0 all raise a request parameter error, e.g. offset 0
        /// with limit 10 passes, while limit 0 or offset -5 throws. When it returns, the result is
        /// Success.
        /// </summary>
        protected CMEFErrorCode ParseShowAgentListByPaginationRequest(JObject requestObj, ref int offset, ref int limit)
        {
            CMEFErrorCode ret = CMEFErrorCode.Success;
            string path_pagination = ConstItem.PATH_HTTP_REQUEST_PAYLOAD_PAGINATION;
            if (!m_requestUtil.HasKey(requestObj, path_pagination))
            {
                var msg = $"Pagination not specified";
                m_log.Error($"<< {msg}");
                throw new BaseApiError(CMEFErrorCode.REQUEST_PARAMETER_INVALID, "Pagination must be specified");
            }
            offset = m_requestUtil.GetRequestPaginationOffset(requestObj);
            limit = m_requestUtil.GetRequestPaginationLimit(requestObj);
            if (limit < 1 || offset < 0)
            {
                var msg = $"Illegal limit ({limit}) or offset ({offset}) in request payload";
                m_log.Error($"<< {msg}");
                throw new BaseApiError(CMEFErrorCode.REQUEST_PARAMETER_INVALID, msg);
            }
            return ret;
        } 
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            ParmDictionary result = new ParmDictionary();
            var agentUtil = CommandUtilFactory.CreateAgentUtil();

            m_userInfo = parms.GetTMCM_UserInfo(ConstItem.V1_HTTP_PARM_KEY_USER_INFO);

            JObject reqObj = parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST);
            int offset = 0;
            int limit = 0;
            // offset and limit start at 0 and are filled through ref by the parser.
            CMEFErrorCode errRet = ParseShowAgentListByPaginationRequest(reqObj, ref offset, ref limit);
            if (CMEFErrorResult.IsFailed(errRet))
            {
                m_log.Error("<< Invalid parameters");
                throw new BaseApiError(errRet, "Invalid parameters");
            }
            var srvEntityGuids = m_requestUtil.GetRequestADResourceGuidList(reqObj);
            string userGuid = m_userInfo.userGuid;
            // The page and the total use the same user and GUID list, so the count covers all
            // matches, not only the rows on this page.
            var agentInfoDictList = agentUtil.GetAgentInfoListByADObjectGuidList(userGuid, offset, limit, srvEntityGuids);// get agent list
            var agentCount = agentUtil.GetAgentInfoListCountByADObjectGuidList(userGuid, srvEntityGuids); // get agent count


            string responseContent = new V1TaskShowAgentListByADObjectGuidResultDataResponseJson(agentInfoDictList, offset, limit, agentCount).Serialize2String(); ;
            ParmDictionary packedResults = m_helper.CreateResponse(responseContent);
            // Only the response JObject from the helper's dictionary is placed in result.
            result.SetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE, packedResults.GetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE));
            m_log.Debug($"<< [responseContent]={responseContent}");
            return result;
        }

    }    
}
