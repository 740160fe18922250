using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// IScanScheduleUtil : util interface for format manipulation and processing with ScanSchedule
    /// </summary>
    public interface IScanScheduleUtil
    {
        #region ScanSchedule CRUD

        /// @RBAC
        #region GetScanSchedule
        /// <summary>
        /// Get a scanScheduleList via specified cmAccountGuid
        /// </summary>	
        List<ParmDictionary> GetScanScheduleListByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList, int offset, int limit);
        /// <summary>
        /// Same as the user-GUID overload, but the filter, paging and scan types come from the
        /// key/value pairs in queryKVP rather than from fixed arguments.
        /// </summary>
        List<ParmDictionary> GetScanScheduleListByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP);
        #endregion

        #region GetScanScheduleCount

        /// <summary>
        /// Get a scanScheduleList via specified cmAccountGuid and scanTypeList
        /// </summary>	
        void GetScanScheduleCountByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList, out int totalCount, out int enableCount);
        /// <summary>
        /// Counts with queryKVP as the filter. Both counts are returned together, so a caller gets
        /// the total and the enabled count from one call.
        /// </summary>
        void GetScanScheduleCountByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out int totalCount, out int enableCount);
        #endregion

        #region Cross Record
        /// <summary>
        /// Get a ScanSchedule Info via specified cmJobGuid and cmAccountGuid
        /// </summary>	
        ParmDictionary GetScanScheduleByCmJobGuid(string cmJobGuid, string cmAccountGuid);

        /// @RBAC : user's can be specified ScanScheduleId via ScanSchedule_agentInfo.agentGuid IN accessAgentTuidList
        /// <summary>
        /// Get a ScanSchedule Info via specified scanScheduleId
        /// </summary>	
        ParmDictionary GetScanScheduleByScanScheduleId(long scanScheduleId, string cmAccountGuid);

        /// <summary>
        /// Get a serverTuidList via specified scanScheduleId
        /// </summary>	
        List<string> GetServerTuidListByScanScheduleId(long scanScheduleId);

        /// <summary>
        /// Takes a list of schedule IDs, despite the singular parameter name, and returns one
        /// dictionary of server info per matching row.
        /// </summary>
        List<ParmDictionary> GetServerInfoListByScanScheduleIdList(List<long> scanScheduleId);

        /// <summary>
        /// Get a unregisteredServerTuidList
        /// </summary>	
        List<string> GetUnregisteredServerTuidList();

        /// <summary>
        /// Get a ScanScheduleId list via specified Server Tuid list
        /// </summary>	
        List<long> GetScanScheduleIdListByServerTuidList(List<string> serverTuidList);

        /// <summary>
        /// Get a agentCount list via specified scanScheduleId
        /// </summary>	
        int GetAgentCountByScanScheduleId(long scanScheduleId);

        /// <summary>
        /// Get a AgentGuidList List via specified scanScheduleId
        /// </summary>	
        List<string> GetAgentGuidListByScanScheduleId(long scanScheduleId);

        /// <summary>
        /// Get a AgentInfo List via specified scanScheduleId
        /// </summary>	
        List<ParmDictionary> GetAgentListByScanScheduleId(long scanScheduleId);
        #endregion

        #endregion

        #region ScanSchedule CRUD

        #region SetScanSchedule

        /// <summary>
        /// Set ScanSchedule
        /// </summary>
        void SetScanScheduleStatusByScanScheduleId(TMCM_UserInfo userInfo, long scanScheduleId, int status, out int iAffectedRowCount);

        /// <summary>
        /// Update a record from ScanSchedule table via shceduleJobGuid
        /// @way : 
        ///  1) dictionary parameter updatedKVP 
        /// </summary>
        void SetScanSchedule4CmJobByScanScheduleId(string cmAccountGuid, long scanScheduleId, ParmDictionary updatedKVP);
        #endregion

        #region CreateScanSchedule

        /// <summary>
        /// Create a ScanSchedule Data
        /// @way : (1)insert a scan schedule
        /// </summary>		
        ParmDictionary CreateScanSchedule(TMCM_UserInfo userInfo, string scanScheduleGuid, string cmJobGuid, string cmCronExpression, string name,
            int userTimezone, string scanCriteria, int repeatType, string repeatValue, int endpointType, int startDate, int endDate,
            int scanType, int timeout, long criteriaId = 0, int status = 1);

        /// <summary>
        /// Create a list of endpoint data by ServerListId via specified admin's accessible agentGuidList
        /// @way : (1)insert endpointInfo into already exist ServerListId
        /// </summary>                
        void CreateBulkAgentGuidScanSchedule(List<string> agentGuids, int serverListId, long scanScheduleId);

        /// <summary>
        /// Create a list of endpoint data by ServerListId via specified admin's serverTuidList
        /// @way : (1)insert endpointInfo into already exist ServerListId
        /// </summary>                
        void CreateBulkServerTuidScanSchedule(List<string> serverTuidList, long scanScheduleId);
        #endregion

        #region DeleteScanSchedule
        /// <summary>
        /// Delete ScanSchedule via specified ID
        /// @comment
        ///   It's only used for purge data.
        /// @RBAC
        ///  (1)userGuid : scanSchedule.userGuid = accessMgGuidList | scanSchedule.userGuid = specifiedUserGuid
        /// </summary>
        void DeleteScanScheduleByIds(TMCM_UserInfo userInfo, List<long> scanScheduleIds, out int deletedRowsCnt, out List<ParmDictionary> scanScheduleDicList);
        /// <summary>
        /// Deletes by ID list with extra conditions from deleteKVP. It takes no user info, so
        /// callers must apply any access check before calling.
        /// </summary>
        void DeleteScanScheduleByDeleteKVP(List<long> scanScheduleIds, ParmDictionary deleteKVP, out int deletedRowsCnt);
        /// <summary>
        /// Delete ScanSchedule When User Purge Unregistered Servers
        /// @comment  (1)It's only used for purge data.	
        ///           (2)Can't get user's info	
        /// </summary>
        void PurgeScanScheduleByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out int deletedRowsCnt);

        #endregion

        #region CommandUtility
        /// Command Manager Function
        /// <summary>
        /// AddCMScheduleJob
        /// </summary>
        void AddCMScheduleJob(string cmAccountGuid, string cmCronExpression, out string jobGuid, out bool resultAddScheduleJob);

        /// <summary>
        /// DeleteCMScheduleJob
        /// </summary>
        void DeleteCMScheduleJob(string jobGuid, out bool resultDeleteScheduleJob);
        #endregion

        #endregion

    }
}
