namespace Core.Utility.CommandUtil.Util.Interface
{
    using System.Collections.Generic;
    using Core.Common.CommonDefinition.Entity;
    using Core.Common.CommonDefinition.Paramter;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

    /// <summary>
    /// Agent queries and conversions between the tuid and guid identifier formats.
    /// </summary>
    public interface IAgentUtil
    {
        /// <summary>
        /// hasFullRbac is passed by reference, so the implementation can report back whether the
        /// caller has full RBAC.
        /// </summary>
        Dictionary<string, ParmDictionary> GetAgentInfo(List<EndpointEntity> agentEntityList, ref bool hasFullRbac, bool isRBAC = true);

        int GetAgentCount();

        string ConvertTuidToGuid(string tuid);

        List<string> ConvertTuidListToGuidList(List<string> tuidList);

        string ConvertGuidToTuid(string guid);

        List<string> ConvertGuidListToTuidList(List<string> guidList);

        /// <summary>
        /// offset and limit page the result; the matching Count method takes the same filters
        /// without paging.
        /// </summary>
        List<ParmDictionary> GetFilteredAgentInfoList(List<string> accessibleAgentGuidList, int agentFilterType, string agentFilterValue, int offset, int limit);

        int GetFilteredAgentInfoListCount(List<string> accessibleAgentGuidList, int agentFilterType, string agentFilterValue);

        MyDictionary<string, List<string>> GetFilteredServerTuid2AgentGuidListDic(MyDictionary<string, List<EndpointEntity>> serverTuid2EndpointEntityListDic, int agentFilterType, string agentFilterValue);

        List<EndpointInfo> GetEndpointInfoByGuidList(List<EndpointEntity> GuidList, int iProductType, int iProductPluginID, TMCM_UserInfo user = null, bool isRBAC = true);

        /// <summary>
        /// Get related agent entity guid list by scanSummaryId(then query)
        /// </summary>
        /// <param name="scanSummaryId">task id</param>
        /// <param name="agentFilterType">0 means agent filter type:no filter; 1 means agent filter type is computer name; 2 means agent filter type is domain name</param>
        /// <param name="agentFilterValue">filter endpoint value</param>
        /// <param name="offset">sql query use</param>
        /// <param name="limit">sql query use</param>
        /// <param name="userInfo">current user's account info used for getting filtered agent guid</param>
        /// <returns>related agent entity guid list</returns>
        List<ParmDictionary> GetFilteredAgentInfoListByScanSummaryId(long scanSummaryId, int agentFilterType, string agentFilterValue, int offset, int limit, TMCM_UserInfo userInfo);

        /// <summary>
        /// Counterpart of the paged query above; give it the same filter arguments so that totals
        /// match pages.
        /// </summary>
        int GetFilteredAgentInfoListCountByScanSummaryId(long scanSummaryId, int agentFilterType, string agentFilterValue, TMCM_UserInfo userInfo);

        /// <summary>
        /// Get related agent entity guid list by scanScheduleId(then query)
        /// </summary>
        /// <param name="scanScheduleId">task id</param>
        /// <param name="agentFilterType">0: all agent; 1:computer name; 2:domain name</param>
        /// <param name="agentFilterValue">filter endpoint value</param>
        /// <param name="offset">sql query use</param>
        /// <param name="limit">sql query use</param>
        /// <param name="userInfo">current user's account info used for getting filtered agent guid</param>
        /// <returns>related agent entity guid list</returns>
        List<ParmDictionary> GetFilteredAgentInfoListByScanScheduleId(long scanScheduleId, int agentFilterType, string agentFilterValue, int offset, int limit, TMCM_UserInfo userInfo);

        /// <summary>
        /// Counterpart of the paged query above; give it the same filter arguments so that totals
        /// match pages.
        /// </summary>
        int GetFilteredAgentInfoListCountByScanScheduleId(long scanScheduleId, int agentFilterType, string agentFilterValue, TMCM_UserInfo userInfo);

        List<ParmDictionary> GetAgentInfoListByADObjectGuidList(string CMAccountGuid, int offset, int limit, List<string> adObjectGuidList);

        Dictionary<string, List<string>> GetServerTuid2AgentGuidListDictByADObjectGuidList(string CMAccountGuid, List<string> adObjectGuidList);

        /// <summary>
        /// Returns the total for GetAgentInfoListByADObjectGuidList when given the same account and
        /// guid list.
        /// </summary>
        int GetAgentInfoListCountByADObjectGuidList(string CMAccountGuid, List<string> adObjectGuidList);

        MyDictionary<string, List<EndpointEntity>> GetServer2AgentEntityListByCriteria(MyDictionary<string, List<EndpointEntity>> serverTuid2AgentEntityList, int filterType, string filterValue);

        MyDictionary<string, string> GetAgentGuid2ServerTuidDictByCriteria(int filterType, string filterValue);

        /// <summary>
        /// serverTuidList is passed by reference and receives the server tuids found while
        /// grouping.
        /// </summary>
        MyDictionary<string, List<EndpointEntity>> GroupAgentInfoListByServerTuid(List<EndpointInfo> agentInfoList, ref List<string> serverTuidList);

        /// <summary>
        /// 获取筛选后的关联栏位为“启用”的agent
        /// </summary>
        bool GetFilteredEnableAgentByAgentGuidList(Dictionary<string, List<string>> userInputServerTuid2AgentTuidListDict, out Dictionary<string, List<string>> filteredServerTuid2AgentTuidListDict);

        /// <summary>
        /// 获取满足当前账号权限的agent&&server列表、之前筛选后的关联栏位为“启用”的agent的交集
        /// </summary>
        bool GetFilteredValidAgentByAgentGuidList(List<string> validAgentList, List<string> validServerList, Dictionary<string, List<string>> userInputServerTuid2AgentTuidListDict, out Dictionary<string, List<string>> filteredServerTuid2AgentTuidListDict);

        /// <summary>
        /// 获取userInputServerTuid2AgentTuidListDict中filteredServerTuid2AgentTuidListDict所不具有的部分
        /// </summary>
        Dictionary<string, List<string>> GetExceptServerTuid2AgentTuidListDict(Dictionary<string, List<string>> userInputServerTuid2AgentTuidListDict, Dictionary<string, List<string>> filteredServerTuid2AgentTuidListDict);
    }
}
