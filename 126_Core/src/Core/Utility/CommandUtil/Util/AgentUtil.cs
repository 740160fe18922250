/*
 * Looks up agents for command handling. Endpoint details come from the endpoint service, while
 * counts, filtered pages and server-to-agent groupings come from AgentDao, most of them after the
 * caller's ids are loaded into a GuidListBulkInsertDataTable that is handed to the DAO. Agent ids
 * appear in two text layouts: the dashed 12-8-4-4-4 form that ConvertGuidToTuid builds, and the
 * standard 8-4-4-4-12 Guid form; the Convert methods turn one into the other. Several filters take
 * and return dictionaries keyed by server id, where the keys "array" and "string" instead mark a
 * flat agent list, and they report whether any input agent was dropped. Wherever a method tests a
 * DAO error code with IsFailed, it throws BaseApiError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using CommandUtil.MyDataTable;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.CmService;
using Core.Utility.BaseUtil.SqlDao;
namespace Core.Utility.CommandUtil.Util
{
    /// <summary>
    /// Holds no state of its own beyond the objects its fields get from factories when an instance
    /// is built; every DAO and bulk table is created and disposed inside the single call that uses
    /// it.
    /// </summary>
    public class AgentUtil : Interface.IAgentUtil
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Source of endpoint details for GetEndpointInfoByGuidList, and through it for
        /// GetAgentInfo.
        /// </summary>
        private readonly IEndpointService m_endpointService = CmServiceFactory.CreateEndpointService();
        private readonly Interface.IAccountUtil m_accountUtil = CommandUtilFactory.CreateAccountUtil();
        private readonly ITMCMUserInfoService m_tmcmUserInfoService = CmServiceFactory.CreateTMCMUserInfoService();

        /// <summary>
        /// Builds a per-agent detail dictionary for the given ids and reports through hasFullRbac
        /// whether every requested id came back with a machine id. The dictionary is keyed by
        /// lower-cased ClientGuid.
        /// </summary>
        public virtual Dictionary<string, ParmDictionary> GetAgentInfo(List<EndpointEntity> agentEntityList, ref bool hasFullRbac, bool isRBAC = true)
        {
            m_log.Debug($">> agentEntityList.count={agentEntityList.Count}");

            // Windows and Mac endpoints are fetched in two calls with the same id list and a null
            // user. The Mac results are appended to the Windows list, which then serves as the
            // merged list.
            List<EndpointInfo> endpointInfoListFromWin = GetEndpointInfoByGuidList(agentEntityList, (int)ProductType.Win, (int)ProductVersion.Win, null, isRBAC);
            m_log.Debug($" [endpointInfoListFromWin.Count = {endpointInfoListFromWin.Count}]");
            List<EndpointInfo> endpointInfoListFromMac = GetEndpointInfoByGuidList(agentEntityList, (int)ProductType.Mac, (int)ProductVersion.Mac, null, isRBAC);
            m_log.Debug($" [endpointInfoListFromMac.Count = {endpointInfoListFromMac.Count}]");
            endpointInfoListFromWin.AddRange(endpointInfoListFromMac);

            // Entries without a MachineGuid are dropped before the count check, so they count as
            // missing. Example: 5 ids in, 3 Windows and 1 Mac endpoint back, one of them with a
            // null MachineGuid; 3 remain, 3 != 5, so hasFullRbac is false.
            endpointInfoListFromWin.RemoveAll((item) => { return item.MachineGuid == null; });
            // hasFullRbac is reset to true on each call, and only a count mismatch lowers it. It
            // compares counts, not which ids came back.
            hasFullRbac = true;
            if(agentEntityList.Count != endpointInfoListFromWin.Count) 
            {
                hasFullRbac = false;                
            }

            return ParseAgentInfoList(endpointInfoListFromWin);
        }

        /// <summary>
        /// Reads the count from the DAO's out parameter; the DAO's return value is not examined.
        /// </summary>
        public int GetAgentCount()
        {
            m_log.Debug($">>");

            using (AgentDao agentDao = new AgentDao())
            {
                agentDao.GetAgentCount(out int agentCount);
                return agentCount;
            }
        }

        /// <summary>
        /// With isRBAC true, the lookup goes straight to the endpoint service and passes the
        /// optional user through. With isRBAC false it throws BaseApiError with
        /// COMMAND_UTIL_PARAM_ERROR, so GetAgentInfo called with isRBAC false throws as well.
        /// </summary>
        public virtual List<EndpointInfo> GetEndpointInfoByGuidList(List<EndpointEntity> GuidList, int iProductType, int iProductPluginID, TMCM_UserInfo user = null, bool isRBAC = true)
        {
            if (isRBAC)
            {
                return m_endpointService.GetEndpointInfoByGuidList(GuidList, iProductType, iProductPluginID, user);
            }
            else
            {
                throw new Common.CommonDefinition.Error.BaseApiError(Common.CommonDefinition.Error.CMEFErrorCode.COMMAND_UTIL_PARAM_ERROR, "GetEndpointInfoByGuidList not support isRBAC=false.");
            }
        }

        /// <summary>
        /// Returns the dictionary the DAO fills through its out parameter, mapping agent ids to
        /// server ids for the given filter. The value from IsSucceed is not used, so this method
        /// raises no error of its own.
        /// </summary>
        public Core.Common.CommonDefinition.Entity.MyDictionary<string, string> GetAgentGuid2ServerTuidDictByCriteria(int filterType, string filterValue)
        {
            m_log.Debug($">> [filterType]={filterType};[filterValue]={filterValue}");

            using (AgentDao agentDao = new AgentDao())
            {
                CMEFErrorResult.IsSucceed(
                    agentDao.GetAgentGuid2ServerTuidListByCriteria(filterType, filterValue, out Core.Common.CommonDefinition.Entity.MyDictionary<string, string> agentGuid2ServerTuidDict)
                );
                return agentGuid2ServerTuidDict;
            }
        }

        /// <summary>
        /// Groups agents by upper-cased ServerGuid and stores only each agent's ClientGuid in a new
        /// EndpointEntity. serverTuidList is both input and output: when non-empty it limits which
        /// servers are kept, and on return it holds the keys actually found.
        /// </summary>
        public Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>> GroupAgentInfoListByServerTuid(List<EndpointInfo> agentInfoList, ref List<string> serverTuidList)
        {
            m_log.Debug($">>");

            Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>> serverTuid2AgentEntityList = new Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>>();

            bool isFilterWithSeverTuid = (serverTuidList.Count > 0);
            string serverTuid = "";

            foreach (EndpointInfo agentInfo in agentInfoList)
            {
                // Upper-casing merges one server's agents whatever their case, but the Contains
                // check is case-sensitive, so filter entries must be upper case to match. Example:
                // with filter ["AB"] and agents on "ab" and "cd", only "AB" is kept and the list
                // ends as ["AB"].
                serverTuid = agentInfo.ServerGuid.ToUpper();
                if (!isFilterWithSeverTuid || serverTuidList.Contains(serverTuid))
                {
                    if (!serverTuid2AgentEntityList.ContainsKey(serverTuid))
                    {
                        serverTuid2AgentEntityList.Add(serverTuid, new List<EndpointEntity>());
                    }
                    serverTuid2AgentEntityList[serverTuid].Add(new EndpointEntity() { Guid = agentInfo.ClientGuid });
                }
            }

            // Clearing and refilling rewrites the caller's list. A filter naming servers that have
            // no agents here shrinks to those that do, and an empty filter becomes every server
            // seen.
            serverTuidList.Clear();
            foreach (string serverTuidKey in serverTuid2AgentEntityList.Keys)
            {
                serverTuidList.Add(serverTuidKey);
            }

            return serverTuid2AgentEntityList;
        }

        /// <summary>
        /// Runs the DAO's criteria filter separately on each server's agent ids, all within one DAO
        /// instance. It builds a new dictionary that holds only servers keeping at least one agent,
        /// keyed by upper-cased server id.
        /// </summary>
        public Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>> GetServer2AgentEntityListByCriteria(Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>> serverTuid2AgentEntityList, int filterType, string filterValue)
        {
            m_log.Debug($">> [filterType]={filterType};[filterValue]={filterValue}");

            var result = new Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>>();

            using (AgentDao agentDao = new AgentDao())
            {
                List<EndpointEntity> oriData_Endpoints = new List<EndpointEntity>();
                foreach (string serverTuid in serverTuid2AgentEntityList.Keys)
                {
                    List<string> oriData_AgentTuidList = serverTuid2AgentEntityList[serverTuid].Select(x => x.Guid).ToList();
                    List<string> filteredData_AgentGuidList = new List<string>();
                    // Reset for each server, so a failed DAO call yields an empty list rather than
                    // the previous server's result, and that server is then left out.
                    oriData_Endpoints = new List<EndpointEntity>();
                    if (CMEFErrorResult.IsSucceed(
                        agentDao.GetAgentGuidListByCriteria(filterType, filterValue, oriData_AgentTuidList, out filteredData_AgentGuidList)
                    ))
                    {
                        // Only Guid is set on the returned entities, taken exactly as the DAO
                        // returned it.
                        oriData_Endpoints = filteredData_AgentGuidList.Select(x => new EndpointEntity() { Guid = x }).ToList();
                    }

                    if (oriData_Endpoints.Count > 0)
                    {
                        result[serverTuid.ToUpper()] = oriData_Endpoints;
                    }
                }
                return result;
            }

        }

        /// <summary>
        /// Strips every dash, lower-cases, parses the 32 hex digits into a Guid and prints it in
        /// the 8-4-4-4-12 form. Example: "0123456789AB-CDEF0123-4567-89AB-CDEF" becomes
        /// "01234567-89ab-cdef-0123-456789abcdef". Input that is not 32 hex digits once the dashes
        /// are removed makes the Guid constructor throw FormatException.
        /// </summary>
        public string ConvertTuidToGuid(string tuid)
        {
            System.Guid newGuid = new System.Guid(tuid.Replace("-", System.String.Empty).ToLower());
            return newGuid.ToString("D");
        }

        /// <summary>
        /// Applies the ConvertTuidToGuid steps to each element and keeps their order; one malformed
        /// entry throws, and no list is returned.
        /// </summary>
        public List<string> ConvertTuidListToGuidList(List<string> tuidList)
        {
            var purseTuidList = tuidList.Select(agentGuid => agentGuid.Replace(@"-", System.String.Empty).ToLower()).ToList();

            List<string> guidList = new List<string>();
            foreach (var tuid in purseTuidList)
            {
                var guid = new System.Guid(tuid).ToString("D");
                guidList.Add(guid);
            }

            return guidList;
        }

        /// <summary>
        /// Rebuilds the 12-8-4-4-4 layout. Each insert position counts the dashes already added, so
        /// 12, 21, 26 and 31 fall after 12, 8, 4 and 4 hex digits, leaving the last 4. Example:
        /// "01234567-89ab-cdef-0123-456789abcdef" becomes "0123456789ab-cdef0123-4567-89ab-cdef".
        /// Nothing checks that the input is hex, and fewer than 28 characters after dash removal
        /// makes Insert throw ArgumentOutOfRangeException.
        /// </summary>
        public string ConvertGuidToTuid(string guid)
        {
            int[] splitPos = { 12, 21, 26, 31 };

            var purseGuid = guid.Replace("-", System.String.Empty).ToLower();
            foreach (int pos in splitPos)
            {
                purseGuid = purseGuid.Insert(pos, "-");
            }

            return purseGuid;
        }

        /// <summary>
        /// Applies the ConvertGuidToTuid steps to each element in order. No Guid parsing is
        /// involved, so output is lower case whatever the input case.
        /// </summary>
        public List<string> ConvertGuidListToTuidList(List<string> guidList)
        {
            int[] splitPos = { 12, 21, 26, 31 };

            var purseGuidList = guidList.Select(agentGuid => agentGuid.Replace(@"-", System.String.Empty).ToLower()).ToList();

            List<string> tuidList = new List<string>();
            foreach (var guid in purseGuidList)
            {
                var tuid = guid;
                foreach (int pos in splitPos)
                {
                    tuid = tuid.Insert(pos, "-");
                }
                tuidList.Add(tuid);
            }

            return tuidList;
        }

        /// <summary>
        /// Loads the accessible agent ids into a one-column bulk table and asks the DAO for one
        /// page (offset, limit) of matching agent rows. A failure code becomes BaseApiError.
        /// </summary>
        public List<ParmDictionary> GetFilteredAgentInfoList(List<string> accessibleAgentGuidList, int agentFilterType, string agentFilterValue, int offset, int limit)
        {
            m_log.Debug($">> [offset]={offset} [limit]={limit}");

            using (AgentDao agentDao = new AgentDao())
            using (GuidListBulkInsertDataTable bulkInsertAccessibleAgentGuidListColumns = new GuidListBulkInsertDataTable("string"))
            {
                foreach (var accessibleAgentGuid in accessibleAgentGuidList)
                {
                    // Each id goes in as given, with no layout conversion or de-duplication in
                    // this method.
                    bulkInsertAccessibleAgentGuidListColumns.AddRow(accessibleAgentGuid, "string");
                }

                bool needBulkInsert = false;
                bool needDeleteNonRBACData = true;
                // Passes needBulkInsert false and needDeleteNonRBACData true, the reverse of the
                // flags GetFilteredServerTuid2AgentGuidListDic passes.
                CMEFErrorCode bulkInsertResult = agentDao.GetFilteredAgentInfoList(bulkInsertAccessibleAgentGuidListColumns.Table, agentFilterType, agentFilterValue, offset, limit, out List<ParmDictionary> resultList, needBulkInsert, needDeleteNonRBACData);

                if (CMEFErrorResult.IsFailed(bulkInsertResult))
                {
                    throw new BaseApiError(bulkInsertResult, "Failed to BulkInsertAgentGuidList.");
                }

                return resultList;
            }
        }

        /// <summary>
        /// Flattens every server's agent ids into one bulk table and runs the same DAO filter with
        /// offset and limit both 0. It then regroups the returned rows by their serverGuid field,
        /// using keys exactly as the DAO returns them, not upper-cased.
        /// </summary>
        public Core.Common.CommonDefinition.Entity.MyDictionary<string, List<string>> GetFilteredServerTuid2AgentGuidListDic(Core.Common.CommonDefinition.Entity.MyDictionary<string, List<EndpointEntity>> serverTuid2EndpointEntityListDic, int agentFilterType, string agentFilterValue)
        {
            m_log.Debug($">> [agentFilterType]={agentFilterType} [agentFilterValue]={agentFilterValue}");

            using (AgentDao agentDao = new AgentDao())
            using (GuidListBulkInsertDataTable bulkInsertAccessibleAgentGuidListColumns = new GuidListBulkInsertDataTable("string"))
            {
                foreach (var serverTuid2EndpointEntity in serverTuid2EndpointEntityListDic)
                {
                    foreach (var accessibleAgentGuid in serverTuid2EndpointEntity.Value.Select(y => y.Guid).ToList())
                    {
                        bulkInsertAccessibleAgentGuidListColumns.AddRow(accessibleAgentGuid, "string");
                    }
                }

                bool needBulkInsert = true;
                CMEFErrorCode bulkInsertResult = agentDao.GetFilteredAgentInfoList(bulkInsertAccessibleAgentGuidListColumns.Table, agentFilterType, agentFilterValue, 0, 0, out List<ParmDictionary> agentInfoResultList, needBulkInsert, false);
                if (CMEFErrorResult.IsFailed(bulkInsertResult))
                {
                    throw new BaseApiError(bulkInsertResult, "Failed to BulkInsertAgentGuidList.");
                }

                var filteredServerTuid2AgentTuids = new Core.Common.CommonDefinition.Entity.MyDictionary<string, List<string>>();
                foreach (ParmDictionary agentInfo in agentInfoResultList)
                {
                    string serverTuid = agentInfo.GetString("serverGuid");
                    // Agent ids are converted to the 8-4-4-4-12 form, so a malformed agentGuid in
                    // any row throws FormatException and no dictionary is returned.
                    string agentGuid = ConvertTuidToGuid(agentInfo.GetString("agentGuid"));

                    if (!filteredServerTuid2AgentTuids.ContainsKey(serverTuid))
                    {
                        filteredServerTuid2AgentTuids.Add(serverTuid, new List<string> { agentGuid });
                    }
                    else
                    {
                        filteredServerTuid2AgentTuids[serverTuid].Add(agentGuid);
                    }
                }
                return filteredServerTuid2AgentTuids;
            }
        }

        /// <summary>
        /// Counts, rather than pages, the same filtered set. The count stays 0 until the DAO sets
        /// it, and a failure code throws instead of returning.
        /// </summary>
        public int GetFilteredAgentInfoListCount(List<string> accessibleAgentGuidList, int agentFilterType, string agentFilterValue)
        {
            m_log.Debug($">> [agentFilterType]={agentFilterType} [agentFilterValue]={agentFilterValue} [accessibleAgentGuidListCount]={accessibleAgentGuidList.Count}");
            int agentInfoCount = 0;
            using (AgentDao agentDao = new AgentDao())
            using (GuidListBulkInsertDataTable bulkInsertAccessibleAgentGuidListColumns = new GuidListBulkInsertDataTable("string"))
            {
                foreach (var accessibleAgentGuid in accessibleAgentGuidList)
                {
                    bulkInsertAccessibleAgentGuidListColumns.AddRow(accessibleAgentGuid, "string");
                }
                bool needBulkInsert = true;
                CMEFErrorCode bulkInsertResult = agentDao.GetFilteredAgentInfoListCount(bulkInsertAccessibleAgentGuidListColumns.Table, agentFilterType, agentFilterValue, out agentInfoCount, needBulkInsert);
                if (CMEFErrorResult.IsFailed(bulkInsertResult))
                {
                    throw new BaseApiError(bulkInsertResult, "Failed to BulkInsertAgentGuidList.");
                }
            }
            return agentInfoCount;
        }

        /// <summary>
        /// Hands paging to the DAO by scan summary id and caller user. The DAO's return code is not
        /// checked, so resultList is whatever the DAO left in its out parameter.
        /// </summary>
        public List<ParmDictionary> GetFilteredAgentInfoListByScanSummaryId(long scanSummaryId, int agentFilterType, string agentFilterValue, int offset, int limit, TMCM_UserInfo userInfo)
        {
            m_log.Debug($">>");
            using (AgentDao accountDao = new AgentDao())
            {
                m_log.Debug($">> [scanSummaryId]={scanSummaryId} [offset]={offset},[limit]={limit} [agentFilterType]={agentFilterType} [agentFilterValue]={agentFilterValue}");
                accountDao.GetFilteredAgentInfoListByScanSummaryId(scanSummaryId, agentFilterType, agentFilterValue, offset, limit, userInfo, out List<ParmDictionary> resultList);
                return resultList;
            }
        }

        /// <summary>
        /// Count counterpart of the scan summary lookup; the DAO's return code is likewise not
        /// checked.
        /// </summary>
        public int GetFilteredAgentInfoListCountByScanSummaryId(long scanSummaryId, int agentFilterType, string agentFilterValue, TMCM_UserInfo userInfo)
        {
            m_log.Debug($">>");
            using (AgentDao accountDao = new AgentDao())
            {
                m_log.Debug($">> [scanSummaryId]={scanSummaryId} [agentFilterType]={agentFilterType} [agentFilterValue]={agentFilterValue}");
                accountDao.GetFilteredAgentInfoListCountByScanSummaryId(scanSummaryId, agentFilterType, agentFilterValue, userInfo, out int agentCount);
                return agentCount;
            }
        }

        /// <summary>
        /// Same shape as the scan summary lookup, keyed by scan schedule id.
        /// </summary>
        public List<ParmDictionary> GetFilteredAgentInfoListByScanScheduleId(long scanScheduleId, int agentFilterType, string agentFilterValue, int offset, int limit, TMCM_UserInfo userInfo)
        {
            m_log.Debug($">>");
            using (AgentDao accountDao = new AgentDao())
            {
                m_log.Debug($">> [scanScheduleId]={scanScheduleId} [offset]={offset},[limit]={limit} [agentFilterType]={agentFilterType} [agentFilterValue]={agentFilterValue}");
                accountDao.GetFilteredAgentInfoListByScanScheduleId(scanScheduleId, agentFilterType, agentFilterValue, offset, limit, userInfo, out List<ParmDictionary> resultList);
                return resultList;
            }
        }

        /// <summary>
        /// Count counterpart of the scan schedule lookup, with the DAO's return code unchecked.
        /// </summary>
        public int GetFilteredAgentInfoListCountByScanScheduleId(long scanScheduleId, int agentFilterType, string agentFilterValue, TMCM_UserInfo userInfo)
        {
            m_log.Debug($">>");
            using (AgentDao accountDao = new AgentDao())
            {
                m_log.Debug($">> [scanScheduleId]={scanScheduleId} [agentFilterType]={agentFilterType} [agentFilterValue]={agentFilterValue}");
                accountDao.GetFilteredAgentInfoListCountByScanScheduleId(scanScheduleId, agentFilterType, agentFilterValue, userInfo, out int agentCount);
                return agentCount;
            }
        }

        /// <summary>
        /// Checks the user's agents against the database and returns true when any of them was
        /// dropped. All lists are flattened into the 12-8-4-4-4 layout for the bulk table. The
        /// enabled ids the DAO returns are turned back into the lower-case 8-4-4-4-12 form before
        /// comparison.
        /// </summary>
        public bool GetFilteredEnableAgentByAgentGuidList(Dictionary<string, List<string>> userInputServerTuid2AgentTuidListDict, out Dictionary<string, List<string>> filteredServerTuid2AgentTuidListDict)
        {
            m_log.Debug($">>");
            bool hasFiltered = false;
            filteredServerTuid2AgentTuidListDict = new Dictionary<string, List<string>>();

            List<string> userInputAgentList = userInputServerTuid2AgentTuidListDict.Values.SelectMany(x => ConvertGuidListToTuidList(x)).ToList();
            // With no agents in any list, the output is the input dictionary itself, not a copy,
            // so later changes to one show in the other; hasFiltered stays false.
            if (userInputAgentList.Count == 0)
            {
                // Nothing to check
                filteredServerTuid2AgentTuidListDict = userInputServerTuid2AgentTuidListDict;
                return hasFiltered;
            }

            List<string> filteredEnableAgentList;
            using (AgentDao agentDao = new AgentDao())
            using (var bulkInsertTargetColumns = new GuidListBulkInsertDataTable("string"))
            {
                foreach (var targetGuid in userInputAgentList)
                {
                    bulkInsertTargetColumns.AddRow(targetGuid, "string");
                }
                CMEFErrorCode filterResult = agentDao.GetFilteredEnableAgentByAgentGuidList(bulkInsertTargetColumns.Table, out filteredEnableAgentList);
                // Conversion runs before the failure check, so a malformed id from the DAO throws
                // FormatException ahead of the BaseApiError.
                filteredEnableAgentList = ConvertTuidListToGuidList(filteredEnableAgentList);
                m_log.Debug($">>userInputAgentList.Count={userInputAgentList.Count}, filteredEnableAgentList.Count={filteredEnableAgentList.Count}");
                // This first value compares flattened counts. The array/string branch overwrites
                // it, while the per-server branch can only raise it to true, so a count mismatch
                // here stays in the result.
                hasFiltered = (userInputAgentList.Count != filteredEnableAgentList.Count) ? true : false;
                if (CMEFErrorResult.IsFailed(filterResult))
                {
                    throw new BaseApiError(filterResult, "Failed to BulkInsertAgentGuidList.");
                }
            }
            // The keys "array" and "string" mark a flat agent list instead of server keys; when
            // both exist, only "array" is read.
            bool containsArrayType = userInputServerTuid2AgentTuidListDict.ContainsKey("array");
            bool containsStringType = userInputServerTuid2AgentTuidListDict.ContainsKey("string");

            if (containsArrayType || containsStringType)
            {
                List<string> userInputAgentTuidList = userInputServerTuid2AgentTuidListDict[containsArrayType ? "array" : "string"];

                if (userInputAgentTuidList.Count == 0)
                {
                    // Nothing to check
                    filteredServerTuid2AgentTuidListDict = userInputServerTuid2AgentTuidListDict;
                    return hasFiltered;
                }
                if (filteredEnableAgentList.Count > 0)
                {
                    // The whole enabled list is stored under the flat key. It is in the DAO's
                    // order and the converted lower-case form, not intersected with the input
                    // list.
                    filteredServerTuid2AgentTuidListDict.Add((containsArrayType ? "array" : "string"), filteredEnableAgentList);
                }
                hasFiltered = (filteredEnableAgentList.Count != userInputAgentTuidList.Count) ? true : false;
            }
            else
            {
                foreach (KeyValuePair<string, List<string>> entry in userInputServerTuid2AgentTuidListDict)
                {
                    // Intersect compares case-insensitively and yields distinct values in the
                    // order of the enabled list. Example: enabled [a, b] and server S1 asking for
                    // [A, C] give [a]; 1 != 2, so hasFiltered is true and S1 maps to [a].
                    var finalValidTargetList = filteredEnableAgentList.Intersect(entry.Value, StringComparer.OrdinalIgnoreCase).ToList();
                    if (finalValidTargetList.Count != entry.Value.Count)
                    {
                        hasFiltered = true;
                    }

                    if (finalValidTargetList.Count > 0)
                    {
                        // Keys are upper-cased and servers left with no agents are omitted;
                        // GetExceptServerTuid2AgentTuidListDict still matches them because it
                        // ignores case.
                        filteredServerTuid2AgentTuidListDict.Add(entry.Key.ToUpper(), finalValidTargetList);
                    }
                }
            }

            return hasFiltered;
        }

        /// <summary>
        /// Filters like GetFilteredEnableAgentByAgentGuidList but against lists the caller
        /// supplies, with no database call. The flat array/string form checks only validAgentList,
        /// while server keys must also appear in validServerList.
        /// </summary>
        public bool GetFilteredValidAgentByAgentGuidList(List<string> validAgentList, List<string> validServerList, Dictionary<string, List<string>> userInputServerTuid2AgentTuidListDict, out Dictionary<string, List<string>> filteredServerTuid2AgentTuidListDict)
        {
            m_log.Debug($">>");

            bool hasFiltered = false;
            filteredServerTuid2AgentTuidListDict = new Dictionary<string, List<string>>();

            // For array [] or string
            bool containsArrayType = userInputServerTuid2AgentTuidListDict.ContainsKey("array");
            bool containsStringType = userInputServerTuid2AgentTuidListDict.ContainsKey("string");

            if (containsArrayType || containsStringType)
            {
                List<string> userInputAgentTuidList = userInputServerTuid2AgentTuidListDict[containsArrayType ? "array" : "string"];

                if (userInputAgentTuidList.Count == 0)
                {
                    // Nothing to check
                    filteredServerTuid2AgentTuidListDict = userInputServerTuid2AgentTuidListDict;
                    return hasFiltered;
                }
                // Intersect keeps distinct matches in validAgentList's order, so duplicates in the
                // input make the counts differ. Example: valid [x, y] and input [X, X] give [x]; 1
                // != 2, so hasFiltered is true.
                var finalValidTargetList = validAgentList.Intersect(userInputAgentTuidList, StringComparer.OrdinalIgnoreCase).ToList();
                if (finalValidTargetList.Count > 0)
                {
                    filteredServerTuid2AgentTuidListDict.Add((containsArrayType ? "array" : "string"), finalValidTargetList);
                }
                hasFiltered = (finalValidTargetList.Count != userInputAgentTuidList.Count) ? true : false;
            }
            else
            {
                foreach (KeyValuePair<string, List<string>> entry in userInputServerTuid2AgentTuidListDict)
                {
                    // Server ids compare case-insensitively. An unknown server drops all of its
                    // agents and is left out of the output.
                    if (validServerList.Contains(entry.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        var finalValidTargetList = validAgentList.Intersect(entry.Value, StringComparer.OrdinalIgnoreCase).ToList();
                        if (finalValidTargetList.Count != entry.Value.Count)
                        {
                            hasFiltered = true;
                        }
                        if (finalValidTargetList.Count > 0)
                        {
                            filteredServerTuid2AgentTuidListDict.Add(entry.Key.ToUpper(), finalValidTargetList);
                        }
                    }
                    else
                    {
                        //Can not find any valid agent
                        hasFiltered = true;
                    }
                }
            }
            return hasFiltered;
        }

        /// <summary>
        /// Returns, per server, the user-supplied agents that are absent from the filtered result.
        /// Keys and agent ids ignore case (the filters upper-case the keys). A server missing
        /// entirely from the filtered dictionary is reported with all its agents.
        /// </summary>
        public Dictionary<string, List<string>> GetExceptServerTuid2AgentTuidListDict(Dictionary<string, List<string>> userInputServerTuid2AgentTuidListDict, Dictionary<string, List<string>> filteredServerTuid2AgentTuidListDict)
        {
            Dictionary<string, List<string>> exceptServerTipleKeyList = new Dictionary<string, List<string>>();
            foreach (KeyValuePair<string, List<string>> entry in userInputServerTuid2AgentTuidListDict)
            {
                // Get value by key; a server left out of the filtered result keeps no agent
                var oriServerValueList = filteredServerTuid2AgentTuidListDict.FirstOrDefault(x => string.Equals(x.Key, entry.Key, StringComparison.OrdinalIgnoreCase)).Value ?? new List<string>();
                // Except also removes duplicates, so an agent listed twice in the input is
                // reported once.
                List<string> curentExceptServerValueList = entry.Value.Except(oriServerValueList, StringComparer.OrdinalIgnoreCase).ToList();
                if (curentExceptServerValueList.Count > 0)
                {
                    // Keys keep the user's original casing, not the upper-cased form the filters
                    // produce.
                    exceptServerTipleKeyList.Add(entry.Key, curentExceptServerValueList);
                }
            }
            return exceptServerTipleKeyList;
        }

        /// <summary>
        /// Loads the AD object ids into a bulk table built with the type argument "guid" and asks
        /// the DAO for one page of agents under the given account. A failure code throws
        /// BaseApiError.
        /// </summary>
        public List<ParmDictionary> GetAgentInfoListByADObjectGuidList(string CMAccountGuid, int offset, int limit, List<string> adObjectGuidList)
        {
            m_log.Debug($">>");
            using (AgentDao agentDao = new AgentDao())
            using (GuidListBulkInsertDataTable bulkInsertColumns = new GuidListBulkInsertDataTable("guid"))
            {
                foreach (var guid in adObjectGuidList)
                {
                    bulkInsertColumns.AddRow(guid, "string");
                }
                CMEFErrorCode result = agentDao.GetAgentInfoListByADObjectGuidList(CMAccountGuid, offset, limit, bulkInsertColumns.Table, out List<ParmDictionary> resultList);
                if (CMEFErrorResult.IsFailed(result))
                {
                    throw new BaseApiError(result, "Failed to BulkInsertAgentGuidList.");
                }
                return resultList;
            }
        }

        /// <summary>
        /// Counts the set the paged AD lookup covers, with the same "guid" table setup and failure
        /// handling.
        /// </summary>
        public int GetAgentInfoListCountByADObjectGuidList(string CMAccountGuid, List<string> adObjectGuidList)
        {
            m_log.Debug($">>");
            using (AgentDao agentDao = new AgentDao())
            using (GuidListBulkInsertDataTable bulkInsertColumns = new GuidListBulkInsertDataTable("guid"))
            {
                foreach (var guid in adObjectGuidList)
                {
                    bulkInsertColumns.AddRow(guid, "string");
                }
                CMEFErrorCode result = agentDao.GetAgentInfoListCountByADObjectGuidList(CMAccountGuid, bulkInsertColumns.Table, out int agentCount);
                if (CMEFErrorResult.IsFailed(result))
                {
                    throw new BaseApiError(result, "Failed to BulkInsertAgentGuidList.");
                }
                return agentCount;
            }
        }

        /// <summary>
        /// Uses a "string" bulk table and returns the DAO's server-to-agent dictionary unchanged,
        /// so key casing and id layout are exactly as the DAO produces them.
        /// </summary>
        public Dictionary<string, List<string>> GetServerTuid2AgentGuidListDictByADObjectGuidList(string CMAccountGuid, List<string> adObjectGuidList)
        {
            m_log.Debug($">>");
            using (AgentDao agentDao = new AgentDao())
            using (GuidListBulkInsertDataTable bulkInsertColumns = new GuidListBulkInsertDataTable("string"))
            {
                foreach (var guid in adObjectGuidList)
                {
                    bulkInsertColumns.AddRow(guid, "string");
                }
                CMEFErrorCode result = agentDao.GetServerTuid2AgentGuidListDictByADObjectGuidList(CMAccountGuid, bulkInsertColumns.Table, out Dictionary<string, List<string>> resultList);
                if (CMEFErrorResult.IsFailed(result))
                {
                    throw new BaseApiError(result, "Failed to BulkInsertAgentGuidList.");
                }
                return resultList;
            }
        }

        /// <summary>
        /// Keys the result by lower-cased ClientGuid. When two endpoints share a ClientGuid, the
        /// later one replaces the earlier, so in GetAgentInfo's merged list a Mac entry replaces a
        /// Windows one. GetAgentInfo's count check has already run on the list before duplicates
        /// collapse.
        /// </summary>
        private Dictionary<string, ParmDictionary> ParseAgentInfoList(List<EndpointInfo> endpointInfoList)
        {
            Dictionary<string, ParmDictionary> agentInfoList = new Dictionary<string, ParmDictionary>();

            foreach (EndpointInfo ep in endpointInfoList)
            {
                string epGuid = ep.ClientGuid.ToLower(); // DTO data all convert to lower
                agentInfoList[epGuid] = new ParmDictionary();
                // agentGuid holds the 8-4-4-4-12 form while the key keeps the client id's own
                // layout, lower-cased. A ClientGuid that is not 32 hex digits once dashes are
                // removed throws FormatException.
                agentInfoList[epGuid].SetString("agentGuid", ConvertTuidToGuid(epGuid));
                // The remaining fields are copied as the endpoint service returned them, without
                // case changes.
                agentInfoList[epGuid].SetString("serverGuid", ep.ServerGuid);
                agentInfoList[epGuid].SetString("ip", ep.IPAddressList);
                agentInfoList[epGuid].SetString("machineName", ep.MachineName);
                agentInfoList[epGuid].SetString("machineGuid", ep.MachineGuid);
                agentInfoList[epGuid].SetString("machineOS", ep.OSTypeDisplayName);
                agentInfoList[epGuid].SetString("machineType", ep.MachineTypeDisplayName);
                agentInfoList[epGuid].SetString("userName", ep.UserName);
                agentInfoList[epGuid].SetString("userGuid", ep.UserGuid);
                agentInfoList[epGuid].SetString("userProxyMail", ep.UserProxyMail);
                agentInfoList[epGuid].SetInt("isolateStatus", ep.IsolateStatus);
                agentInfoList[epGuid].SetBool("isOnline", ep.IsOnline);
                agentInfoList[epGuid].SetBool("isImportant", ep.IsImportant);
                agentInfoList[epGuid].SetBool("isEnable", ep.IsEnable);
            }
            return agentInfoList;
        }
    }
}
