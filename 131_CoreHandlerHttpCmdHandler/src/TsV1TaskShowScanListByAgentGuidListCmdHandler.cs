/*
 * Collects a user's recent scan summaries, together with the accessible agents on supported
 * Windows servers, and hands both to TsShowScanListByAgentGuidListCmdDirector. The request
 * supplies scan and task type lists, paging values and an optional first filter item. A positive
 * filter type narrows the server TUIDs and their agent lists. Scan summaries are fetched by user
 * GUID with a query ParmDictionary. All collected values are then set on the incoming parms, which
 * the director processes into the returned result.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowScanListByAgentGuidListCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly TsShowScanListByAgentGuidListCmdDirector director = new TsShowScanListByAgentGuidListCmdDirector();
        private const string URL_FOR_SHOW_DATA_COUNT = "V1/Task/ShowScanCountByAgentGuidList";
        /// <summary>
        /// Both fields are overwritten on each Process call before use.
        /// </summary>
        private TMCM_UserInfo userInfo;
        private IUserUtil m_userUtil;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            userInfo = parms.GetTMCM_UserInfo("UserInfo");
            var payload = parms.GetJObject("Request");

            V1TaskShowScanListByAgentGuidListPayloadRequestJson param = JsonConvert.DeserializeObject<V1TaskShowScanListByAgentGuidListPayloadRequestJson>(payload.ToString());

            // A missing Payload or type list becomes an empty list, so the query and the director
            // always receive a list object.
            List<int> scanTypeIntList = param.Payload?.scanType ?? new List<int>();
            List<int> taskTypeIntList = param.Payload?.taskType ?? new List<int>();

            int offset = param.Payload.pagination.offset;
            int limit = param.Payload.pagination.limit;

            int filterType = -1;
            string filterValue = "";
            param.GetFilterByFirstItem(ref filterType, ref filterValue);

            // Only a positive filter type counts as a filter. The default -1 and a type of 0 both
            // mean none.
            bool hasFilter = (filterType > 0 ? true : false);

            List<string> serverTuidList = new List<string>();
            m_userUtil = CommandUtilFactory.CreateUserUtil(userInfo);

            // An empty serverTuidList is passed, with supported-only and exception-server
            // inclusion both set.
            var serverList = serverUtil.GetWinServerEntityListWithStatusChecking(serverTuidList, parms, includeOnlySupportServer: true, includeHasExceptionServer: true);

            // Server entities are reduced to TUIDs, and GetAccessibleAgentInfo maps each
            // accessible TUID to its endpoint list for this user.
            List<string> serverTuids = m_userUtil.GetServerTuidListByTMCMServerEntityList(serverList);

            MyDictionary<string, List<EndpointEntity>> serverTuid2AgentList = m_userUtil.GetAccessibleAgentInfo(serverTuids.ToArray());

            if (hasFilter)
            {
                // The filter rewrites the TUID list and the mapping in place through ref
                // parameters. Only the mapping is used afterwards, as "AgentInfo".
                param.GetAgentInfoListDictByCriteria(filterType, filterValue, ref serverTuids, ref serverTuid2AgentList);
            }

            m_log.Debug(string.Format("[serverList.Count]={0}, [serverTuid2AgentList.Count]={1}", serverList.Count, serverTuid2AgentList.Count));

            //only the top recent data
            ParmDictionary parmDictionary = new ParmDictionary();
            // The type lists and filter go into the query as well. onlyRecentData and isDesc are
            // set to true, and showPurgedData and shouldCheckUser to false.
            parmDictionary.SetIntList("scanTypeIntList", scanTypeIntList);
            parmDictionary.SetIntList("taskTypeIntList", taskTypeIntList);
            parmDictionary.SetBool("onlyRecentData", true);
            parmDictionary.SetBool("isDesc", true);
            parmDictionary.SetBool("showPurgedData", false);
            parmDictionary.SetBool("shouldCheckUser", false);
            parmDictionary.SetInt("FilterType", filterType);
            parmDictionary.SetString("FilterValue", filterValue);

            // Summaries are fetched by user GUID only. The query does not receive the agent
            // mapping, which travels separately to the director.
            List<ParmDictionary> scanSummary = m_scanSummaryUtil.GetScanSummaryByUserGuidByQueryKVP(userInfo.userGuid, parmDictionary);

            // These entries are set on the incoming parms itself rather than on a new dictionary,
            // and that dictionary is what the director receives. HasCriteria carries the same
            // positive-type test used above.
            parms.SetString("URLForShowCount", URL_FOR_SHOW_DATA_COUNT)
            .SetInt("Limit", limit)
            .SetInt("Offset", offset)
            .SetIntList("ScanType", scanTypeIntList)
            .SetTMCMServerEntityList("Servers", serverList)
            .SetParmDictionaryList("ScanSummary", scanSummary)
            .SetBool("HasCriteria", hasFilter)
            .SetTMCMEndpointEntityListDictionary("AgentInfo", serverTuid2AgentList);

            var result = director.Process(parms);

            m_log.Debug(string.Format("<< [result]={0}", string.Join(",", new object[] { result })));
            return result;
        }
    }
}
