using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using System;
using System.Collections.Generic;
using System.Data;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// Contract for scan summaries. A summary is identified by a numeric ID and by a GUID, and many
    /// members convert between the two or filter on either one.
    /// </summary>
    public interface IScanSummaryUtil
    {
        #region ScanSummary CRUD
        /// @RBAC
        #region GetScanSummary
        /// <summary>
        /// Get a scanSummaryList via specified cmAccountGuid and scanStatusEnum that agentGuidList
        /// @default_way
        /// (1)onlyRecentData==true : is used for getting ScanHistory Rows (show only one row per scanSummaryGuid)
        ///     otherwise              is used for getting ScanSchedule    (show all rows per scanSummaryGuid)
        /// </summary>	
        List<ParmDictionary> GetScanSummaryByUserGuid(string userGuid, List<ScanType> scanTypeList, List<int> taskTypeList, bool onlyRecentData = true, bool isDesc = true, bool showPurgedData = true, bool shouldCheckUser = true);
        /// <summary>
        /// Variant of GetScanSummaryByUserGuid whose filters, ordering and paging come from
        /// queryKVP.
        /// </summary>
        List<ParmDictionary> GetScanSummaryByUserGuidByQueryKVP(string userGuid, ParmDictionary queryKVP);
        /// <summary>
        /// Returns the summaries still running for one schedule, limited to what cmAccountGuid may
        /// see.
        /// </summary>
        List<ParmDictionary> GetRunningScanSummaryListByScanScheduleId(string cmAccountGuid, long scanScheduleId);
        /// <summary>
        /// Returns summaries joined with their server TUIDs. Offset and limit are meant to apply
        /// only when isOffsetFetch is true.
        /// </summary>
        List<ParmDictionary> GetScanSummaryWithServerTuidByUserGuid(string userGuid, List<ScanType> scanTypeList, bool isDesc,
        bool isOffsetFetch, int offset, int limit);
        /// <summary>
        /// Paged variant of the server-TUID join, with filters taken from queryKVP.
        /// </summary>
        List<ParmDictionary> GetScanSummaryWithServerTuidByQueryKVP(string userGuid, int offset, int limit, ParmDictionary queryKVP);
        /// <summary>
        /// Paged summary list with no user argument, so no per-user filter is passed in.
        /// </summary>
        List<ParmDictionary> GetScanSummaryListByQueryKVP(int offset, int limit, ParmDictionary queryKVP);
        /// <summary>
        /// Returns completed summaries for one server, paged by offset and limit.
        /// </summary>
        List<ParmDictionary> GetCompletedScanSummaryList(int offset, int limit, string serverTuid);
        #endregion
        #region GetScanSummaryCount
        /// <summary>
        /// Get a ScanSummaryCount via specified userAccountGuid and scanTypeList
        /// </summary>	
        int GetScanSummaryCountByUserGuid(string userGuid, List<ScanType> scanTypeList);
        /// <summary>
        /// Count that pairs with GetScanSummaryByUserGuidByQueryKVP. Pass the same queryKVP so the
        /// total matches the page contents.
        /// </summary>
        int GetScanSummaryCountByQueryKVP(string userGuid, ParmDictionary queryKVP);
        #endregion
        #region Cross Record

        /// <summary>
        /// Get a agentCount via specified scanSummaryId
        /// </summary>	
        int GetAgentCountByScanSummaryId(long scanSummaryId);

        /// <summary>
        /// Get ScanSummaryCreatorInfo via specified scanSummaryGuid
        /// </summary>	
        List<ParmDictionary> GetScanSummaryCreatorInfoAndScanSummaryIdByScanSummaryGuid(string scanSummaryGuid);

        /// <summary>
        /// Get serverTuidList via specified scanSummaryGuid
        /// </summary>	
        List<String> GetServerListByScanSummaryGuid(string scanSummaryGuid, string agentGuid);

        /// <summary>
        /// Returns the server TUIDs used by any of the given summary GUIDs.
        /// </summary>
        List<string> GetServerListByScanSummaryGuidList(List<string> scanSummaryGuidList);

        /// <summary>
        /// Get unregisteredServerTuidList
        /// </summary>	
        List<String> GetUnregisteredServerTuidList();

        /// <summary>
        /// Get scanSummaryIdList by serverTuidList
        /// </summary>	
        List<long> GetScanSummaryIdListByServerTuidList(List<string> serverTuidList);

        /// <summary>
        /// Get ScanSummaryGuidList via specified scanSummaryIdList
        /// </summary>	
        List<String> GetScanSummaryGuidListByScanSummaryIdList(List<long> scanSummaryIdList);

        /// @RBAC
        /// <summary>
        /// Get a scanSummaryInfoList via specified scanSummaryIdList
        /// </summary>	
        List<ParmDictionary> GetScanSummaryInIdList(List<string> scanSummaryIdList, string userGuid);

        /// @RBAC
        /// <summary>
        /// Get a scanSummaryInfoList via specified scanSummaryGuidList
        /// </summary>	
        List<ParmDictionary> GetScanSummaryInGuidList(List<string> scanSummaryGuidList, string userGuid);
        #endregion
        
        #region SetScanSummaryStatus

        /// <summary>
        /// Update ScanSummary ScanStatus via specified scanSummaryIdList
        /// </summary>
        List<ParmDictionary> UpdateScanSummaryScanStatusById(TMCM_UserInfo userInfo, List<long> scanSummaryIdList, int scanStatus);


        /// <summary>    
        /// Update ScanSummary ScanStatus
        /// @condition :
        ///   (1)same accessMgGuidList or onwership && SpecifiedScanSummaryGuid
        /// </summary>		
        void UpdateScanSummaryStatusByScanSummaryGuid(TMCM_UserInfo userInfo, string scanSummaryGuid, int scanStatus);
        #endregion

        #region CreateScanSummary

        /// <summary>
        /// Create a ScanSummary Data
        /// @way : (1)insert a scan report
        ///        (2)decrement  ScanSchedule's queueRemaining
        /// </summary>		
        ParmDictionary CreateScanSummary(TMCM_UserInfo userInfo, string scanSummaryGuid, string name, int scanType, int taskType, int endpointType, int timeout,
                                                     long criteriaId = 0, long scanScheduleId = 0, int status = 0, string errorServers = "[]");
        /// <summary>
        /// Stores the API payload and response sent for one summary, keyed by its ID.
        /// </summary>
        void CreateScanSummaryResponse(long scanSummaryId, string apiPayload, string apiResponse);
        /// <summary>
        /// Create a list of endpoint data by ServerListId via specified admin's accessible agentGuidList
        /// @way : (1)insert endpointInfo into already exist ServerListId
        /// </summary>                
        void CreateBulkAgentGuidScanSummary(List<string> agentGuids, int serverListId, long scanSummaryId);
        /// <summary>
        /// Overload with no serverListId.
        /// </summary>
        void CreateBulkAgentGuidScanSummary(List<string> agentGuids, long scanSummaryId);

        /// <summary>
        /// Create a list of endpoint data by ServerListId via specified admin's serverTuidList
        /// @way : (1)insert endpointInfo into already exist ServerListId
        /// </summary>                
        void CreateBulkServerTuidScanSummary(List<string> serverTuidList, long scanSummaryId);
        #endregion

        #region DeleteScanSummary
        /// <summary>
        /// Delete ScanSummary via specified ID
        /// @comment
        ///   It's only used for purge data.
        /// @RBAC
        ///  (1)userGuid : scanSummary.userGuid = accessMgGuidList | scanSummary.userGuid = specifiedUserGuid
        /// </summary>
        void DeleteScanSummaryById(TMCM_UserInfo userInfo, long scanSummaryId);
        /// <summary>
        /// Deletes by summary ID with extra conditions from deleteKVP. It takes no user info.
        /// </summary>
        void DeleteScanSummaryByDeleteKVPByIdList(List<long> scanSummaryIdList, ParmDictionary deleteKVP, out int deletedRowsCnt);
        /// <summary>
        /// Same as the ID-list delete, but keyed by summary GUID.
        /// </summary>
        void DeleteScanSummaryByDeleteKVPByGuidList(List<string> scanSummaryGuidList, ParmDictionary deleteKVP, out int deletedRowsCnt);

        /// <summary>
        /// Delete ScanSummary When User Purge Unregistered Servers
        /// @comment  It's only used for purge data.	
        /// </summary>	
        void PurgeScanSummaryByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out int deletedRowsCnt);


        /// <summary>
        /// Each tuple pairs a scan summary GUID with an agent GUID, in that order, and removes that
        /// one agent from that one summary.
        /// </summary>
        void DeleteScanSummaryAgentByGuid(TMCM_UserInfo userInfo, List<Tuple<string, string>> tupleListOfScanGuidAndAgentGuid);
        /// <summary>
        /// Applies per-server status rows from the DataTable to the server-to-summary link records.
        /// </summary>
        void UpdateServerTuidScanSummaryStatusByDataTable(DataTable dt);
        /// <summary>
        /// Runs before UpdateServerTuidScanSummaryStatusByDataTable for the listed registered
        /// servers.
        /// </summary>
        void PreUpdateServerTuidScanSummaryStatus(List<string> registerServerList);
        #endregion
        #region Summary
        // Update Status
        List<long> GetScanSummaryIdByUncompleteStatus();
        /// <summary>
        /// Reads the incomplete summaries within an ID range. Callers can take the IDs from
        /// GetScanSummaryIdByUncompleteStatus and go through them in batches.
        /// </summary>
        List<ParmDictionary> GetScanSummaryListByUncompleteStatus(long startScanSummaryId, long endScanSummaryId);
        /// <summary>
        /// Recomputes each summary's status from its per-server status rows, for the given GUIDs.
        /// </summary>
        void UpdateScanSummaryStatusFromServerTuidScanSummaryByScanSummaryGuidList(List<string> scanSummaryGuidList);
        /// <summary>
        /// DataTable form of the status recompute.
        /// </summary>
        void UpdateScanSummaryStatusFromServerTuidScanSummary(DataTable dt);
        /// <summary>
        /// Counts how many of the given summaries have the given scanStatus.
        /// </summary>
        int GetStatusCountByScanSummaryId(List<long> scanSummeryIdList, int scanStatus);
        /// <summary>
        /// Counts the stored rows that match a (summary GUID, agent GUID) pair. A result lower than
        /// the tuple count means some pairs were not found.
        /// </summary>
        int GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList(List<Tuple<string, string>> tupleListOfScanSummaryGuidAndAgentGuid);
        /// <summary>
        /// Maps summary GUIDs to their numeric IDs.
        /// </summary>
        List<long> GetScanSummaryIdListByScanSummaryGuidList(List<string> scanSummaryGuidList);
        /// <summary>
        /// Returns the subset of scanSummaryGuidList that is linked to serverGuid.
        /// </summary>
        List<String> SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(List<string> scanSummaryGuidList, string serverGuid);
        #endregion
        #endregion
    }
}
