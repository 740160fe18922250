/*
 * Builds the scan list for a set of scan summary GUIDs. The JSON request is deserialized into a
 * typed payload, and its first filter item decides whether endpoint criteria apply. Those criteria
 * select the agent info and the Windows servers to use. Scan summaries for the user are fetched
 * with scan-type and filter options, then narrowed case-insensitively to the requested GUIDs when
 * any are given. All gathered values are written back into parms before
 * TsShowScanListByScanSummaryGuidCmdDirector produces the returned result.
 */
using System;
using System.Collections.Generic;

using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowScanListByScanSummaryGuidCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly TsShowScanListByScanSummaryGuidCmdDirector director = new TsShowScanListByScanSummaryGuidCmdDirector();
        private TMCM_UserInfo m_userInfo;
        /// <summary>
        /// Stored under "URLForShowCount" for the director; this handler never sends to it.
        /// </summary>
        private const string URL_FOR_SHOW_DATA_COUNT = "V1/Task/ShowScanCountByScanSummaryGuid";
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            List<TMCMServerEntity> servers = new List<TMCMServerEntity>();
            List<ParmDictionary> tmpscanSummaryList = new List<ParmDictionary>();
            List<ParmDictionary> scanSummaryList = new List<ParmDictionary>();

            // Get the input information from the parms
            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");
            // The request JObject is turned back into text so it can be deserialized into the
            // typed payload class.
            var requestInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<V1TaskShowScanListByScanSummaryGuidPayloadRequestJson>(parms.GetJObject("Request").ToString());

            // The ?. and ?? pair turns a missing Payload or list into an empty list, so the later
            // Count checks and SetIntList never see null.
            List<int> scanTypeIntList = requestInfo.Payload ?.scanType ?? new List<int>();
            List<string> scanSummaryGuidList = requestInfo.Payload ?.scanSummaryGuid ?? new List<string>();
            // Unlike the lines above, these dereference Payload and pagination directly, so a
            // request lacking either throws here.
            int offset = requestInfo.Payload.pagination.offset;
            int limit = requestInfo.Payload.pagination.limit;

            int filterType = -1;
            string filterValue = "";
            // filterType stays -1 and filterValue stays empty unless the first filter item sets
            // them.
            requestInfo.GetFilterByFirstItem(ref filterType, ref filterValue);

            // Only a positive filter type counts as criteria; both the initial -1 and 0 mean no
            // criteria.
            bool hasCriteria = (filterType > 0) ? true : false;
            List<string> serverTuidList4Criteria = new List<string>();
            MyDictionary<string, List<EndpointEntity>> agentInfoDict;
            // Fills serverTuidList4Criteria and agentInfoDict from the filter; both are used below
            // whether or not criteria apply.
            requestInfo.GetAgentInfoListDictByCriteria(hasCriteria, filterType, filterValue , ref serverTuidList4Criteria, out agentInfoDict);

            // The TUID list and the criteria flag from the previous step are passed to decide
            // which Windows servers come back.
            servers = m_serverUtil.GetWinServerEntityListWithStatusCheckingWithFilter(serverTuidList4Criteria, parms, hasCriteria);

            // Options for the summary query: recent data only, newest first, purged data hidden,
            // no user check, an empty task type list, and the filter type and value from the
            // request.
            ParmDictionary newParms4ScanType = new ParmDictionary();
            newParms4ScanType.SetIntList("scanTypeIntList", scanTypeIntList);
            newParms4ScanType.SetIntList("taskTypeIntList", new List<int>());
            newParms4ScanType.SetBool("onlyRecentData", true);
            newParms4ScanType.SetBool("isDesc", true);
            newParms4ScanType.SetBool("showPurgedData", false);
            newParms4ScanType.SetBool("shouldCheckUser", false);
            newParms4ScanType.SetInt("FilterType", filterType);
            newParms4ScanType.SetString("FilterValue", filterValue);

            
            // Fetches the summaries for the user first; GUID filtering then happens in memory
            // below.
            scanSummaryList = m_scanSummaryUtil.GetScanSummaryByUserGuidByQueryKVP(m_userInfo.userGuid, newParms4ScanType);

            m_log.Debug(string.Format("<< [scanSummaryGuidList.Count]={0}, [scanSummaryList.Count]={1}", scanSummaryGuidList.Count, scanSummaryList.Count));

            // An empty GUID list means no GUID filter, so every fetched summary is kept.
            if (scanSummaryGuidList.Count > 0) 
            {
                // convert to upper-character ScanSummaryGuid for case-insensitive filtering of ScanSummaryGuid
                scanSummaryGuidList = scanSummaryGuidList.ConvertAll(delegate (string d) { return d.ToUpper(); });
                
                foreach (ParmDictionary oneScanInfo in scanSummaryList)
                {
                    // Both sides are upper-cased, so a requested "ab12" matches a stored "AB12" or
                    // "ab12". Matches keep the order of the fetched list.
                    if (scanSummaryGuidList.Contains((oneScanInfo.GetString("ScanSummaryGuid")).ToUpper()))
                    {
                        tmpscanSummaryList.Add(oneScanInfo);
                    }
                }
                scanSummaryList = tmpscanSummaryList;
            }

            // Each setter returns the dictionary, which allows the chain. The director reads these
            // keys, so their names must stay as they are.
            parms.SetString("URLForShowCount", URL_FOR_SHOW_DATA_COUNT)
                 .SetInt("Limit", limit)
                 .SetInt("Offset", offset)
                 .SetIntList("ScanType", scanTypeIntList)
                 .SetTMCMServerEntityList("Servers", servers)
                 .SetParmDictionaryList("ScanSummary", scanSummaryList)
                 .SetBool("HasCriteria", hasCriteria)
                 .SetTMCMEndpointEntityListDictionary("AgentInfo", agentInfoDict)
                 ;

            // The director's dictionary is returned as is.
            ParmDictionary result = director.Process(parms);

            m_log.Debug(string.Format("<< [result]={0}", string.Join(",", result)));
            return result;
        }

    }
}
