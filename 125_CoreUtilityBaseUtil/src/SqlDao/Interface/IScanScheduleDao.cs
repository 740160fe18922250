// Written from its callers: the public methods of ScanScheduleDao, as SqlDaoFactory hands it out (replaceable in tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Common.CommonDefinition.Log;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.BaseUtil.SqlDao.Interface
{
    public interface IScanScheduleDao : IDisposable
    {
        CMEFErrorCode GetScanScheduleListByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList, int offset, int limit, out List<ParmDictionary> scanSchedules);
        CMEFErrorCode GetScanScheduleListByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out List<ParmDictionary> scanScheduleDicList);
        CMEFErrorCode GetScanScheduleCountByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out int totalCount, out int enableCount);
        CMEFErrorCode GetScanScheduleCountByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList, out int totalCount, out int enableCount);
        CMEFErrorCode GetScanScheduleByScanScheduleId(long scanScheduleId, string cmAccountGuid, out ParmDictionary scanScheduleDic);
        CMEFErrorCode GetScanScheduleByCmJobGuid(string cmJobGuid, string cmAccountGuid, out ParmDictionary scanScheduleDic);
        CMEFErrorCode GetServerTuidListByScanScheduleId(long scanScheduleId, out List<string> serverList);
        CMEFErrorCode GetServerInfoListByScanScheduleIdList(DataTable scanScheduleIdTable, out List<ParmDictionary> serverInfoDictList);
        CMEFErrorCode GetUnregisteredServerTuidList(out List<string> serverList);
        CMEFErrorCode GetScanScheduleIdListByServerTuidList(DataTable serverGuidTable, List<string> serverTuidList, out List<long> scanScheduleIdList);
        CMEFErrorCode GetAgentCountByScanScheduleId(long scanScheduleId, out int agentCount);
        CMEFErrorCode GetAgentGuidListByScanScheduleId(long scanScheduleId, out List<string> agentGuidList);
        CMEFErrorCode GetAgentListByScanScheduleId(long scanScheduleId, out List<ParmDictionary> agentDicList);
        CMEFErrorCode SetScanScheduleStatusByScanScheduleId(TMCM_UserInfo userInfo, long scanScheduleId, int status, out int iAffectedRowCount);
        CMEFErrorCode SetScanSchedule4CmJobByScanScheduleId(string cmAccountGuid, long scanScheduleId, ParmDictionary updatedKVP);
        CMEFErrorCode CreateScanSchedule(TMCM_UserInfo userInfo, string scanScheduleGuid, string cmJobGuid, string cmCronExpression, string name, int userTimezone, string scanCriteria, int repeatType, string repeatValue, int endpointType, int startDate, int endDate, int scanType, long criteriaId, int status, int timeout, out ParmDictionary scanScheduleInsertedInfo);
        CMEFErrorCode CreateBulkAgentGuidScanSchedule(ref DataTable dt);
        CMEFErrorCode CreateBulkServerTuidScanSchedule(ref DataTable dt);
        CMEFErrorCode DeleteScanScheduleByIds(TMCM_UserInfo userInfo, List<long> scanScheduleIds, out int deletedRowsCnt, out List<ParmDictionary> scanScheduleDicList);
        CMEFErrorCode DeleteScanScheduleByDeleteKVP(List<long> scanScheduleIds, ParmDictionary deleteKVP, out int deletedRowsCnt);
        CMEFErrorCode PurgeScanScheduleByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out int deletedRowsCnt);
    }
}
