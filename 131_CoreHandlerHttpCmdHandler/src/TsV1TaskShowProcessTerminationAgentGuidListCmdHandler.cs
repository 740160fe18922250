/*
 * Gathers what is needed for a paged list of agents for process termination and hands the work to
 * TsShowProcessTerminationAgentGuidListCmdDirector. It reads the user info, HTTP method, URL and
 * request. The request is deserialized for the first filter item, paging values, the metadata
 * agent query GUID and the first-query flag. The supported Windows server list, including servers
 * flagged with exceptions, is loaded too. Everything is packed into a new ParmDictionary, and the
 * director's result is returned unchanged.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowProcessTerminationAgentGuidListCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly TsShowProcessTerminationAgentGuidListCmdDirector director = new TsShowProcessTerminationAgentGuidListCmdDirector();
        /// <summary>
        /// This route reaches the director under "URLForShowCount", alongside the request's own
        /// URL.
        /// </summary>
        private const string URL_FOR_SHOW_DATA_COUNT = "V1/Task/ShowMetadataAgentCountList";

        /// <summary>
        /// Overwritten on every Process call, so it holds the user info from the latest call.
        /// </summary>
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            List<TMCMServerEntity> serverList;

            int filterType = -1;
            string filterValue = "";
            string httpMethod = "";
            string url = "";

            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");

            var payload = parms.GetJObject("Request");
            httpMethod = parms.GetString("HttpMethod");
            url = parms.GetString("URL");

            var requestParam = JsonConvert.DeserializeObject<V1TaskShowProcessTerminationAgentGuidListPayloadRequestJson>(payload.ToString());
            requestParam.GetFilterByFirstItem(ref filterType, ref filterValue);

            List<string> serverTuidList = new List<string>();
            // An empty serverTuidList is passed, with includeOnlySupportServer and
            // includeHasExceptionServer both set.
            serverList = serverUtil.GetWinServerEntityListWithStatusChecking(serverTuidList, parms, includeOnlySupportServer: true, includeHasExceptionServer: true);

            var directorParam = new ParmDictionary()
            .SetString("HttpMethod", httpMethod)
            .SetTMCM_UserInfo("UserInfo", m_userInfo)
            .SetJObject("Request", payload)
            .SetString("URL", url)
            .SetString("URLForShowCount", URL_FOR_SHOW_DATA_COUNT)
            .SetString("MetaDataAgentQueryGuid", requestParam.Payload.metadataAgentQueryGuid)
            .SetInt("Limit", requestParam.Payload.pagination.limit)
            .SetInt("Offset", requestParam.Payload.pagination.offset)
            .SetBool("IsFirstQuery", requestParam.Payload.isFirstQuery)

            .SetBool("HasFilter", (filterType > 0 ? true : false))
            .SetInt("FilterType", filterType)
            .SetString("FilterValue", filterValue)
            .SetTMCMServerEntityList("Servers", serverList);

            // No response wrapping happens here; the director's output is the handler's result.
            return director.Process(directorParam);
        }
    }
}
