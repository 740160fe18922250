// Written from its callers (131/132 scan schedule handlers, 134 jobs) over 125's ScanScheduleDao:
// each call goes to the DAO method of the same name; a failed call (other than "no rows") throws.
using System.Collections.Generic;
using System.Data;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.BaseUtil.SqlDao.Interface;
using Core.Utility.CommandUtil.MyDataTable;
using Core.Utility.CommandUtil.Util.Interface;

namespace Core.Utility.CommandUtil.Util
{
    public class ScanScheduleUtil : IScanScheduleUtil
    {
        // The scheduled scan job of the console's job engine (100 ClassFunctionStep: "Namespace::Class.Method"):
        // 134's ScheduleTaskJobHandler.Process in Security.dll.
        private const string JOB_DLL_NAME = "Security.dll";
        private const string JOB_COMMAND_TEXT = "SchedulerHandler.Task::ScheduleTaskJobHandler.Process";

        private static IScanScheduleDao Dao() { return SqlDaoFactory.CreateScanScheduleDao(); }

        public List<ParmDictionary> GetScanScheduleListByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList, int offset, int limit)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetScanScheduleListByUserGuid(cmAccountGuid, scanTypeList, offset, limit, out var list), "Failed to get scan schedules"); return list; }
        }

        public List<ParmDictionary> GetScanScheduleListByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetScanScheduleListByQueryKVP(cmAccountGuid, queryKVP, out var list), "Failed to get scan schedules"); return list; }
        }

        public void GetScanScheduleCountByUserGuid(string cmAccountGuid, List<ScanType> scanTypeList, out int totalCount, out int enableCount)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetScanScheduleCountByUserGuid(cmAccountGuid, scanTypeList, out totalCount, out enableCount), "Failed to count scan schedules"); }
        }

        public void GetScanScheduleCountByQueryKVP(string cmAccountGuid, ParmDictionary queryKVP, out int totalCount, out int enableCount)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetScanScheduleCountByQueryKVP(cmAccountGuid, queryKVP, out totalCount, out enableCount), "Failed to count scan schedules"); }
        }

        public ParmDictionary GetScanScheduleByCmJobGuid(string cmJobGuid, string cmAccountGuid)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetScanScheduleByCmJobGuid(cmJobGuid, cmAccountGuid, out var dic), "Failed to get scan schedule"); return dic; }
        }

        public ParmDictionary GetScanScheduleByScanScheduleId(long scanScheduleId, string cmAccountGuid)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetScanScheduleByScanScheduleId(scanScheduleId, cmAccountGuid, out var dic), "Failed to get scan schedule"); return dic; }
        }

        public List<string> GetServerTuidListByScanScheduleId(long scanScheduleId)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetServerTuidListByScanScheduleId(scanScheduleId, out var list), "Failed to get servers of scan schedule"); return list; }
        }

        public List<ParmDictionary> GetServerInfoListByScanScheduleIdList(List<long> scanScheduleId)
        {
            using (var dao = Dao())
            using (var dt = new ScanScheduleIdDataTable())
            {
                dt.AddRows(scanScheduleId);
                DaoCall.Check(dao.GetServerInfoListByScanScheduleIdList(dt.Table, out var list), "Failed to get servers of scan schedules");
                return list;
            }
        }

        public List<string> GetUnregisteredServerTuidList()
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetUnregisteredServerTuidList(out var list), "Failed to get unregistered servers"); return list; }
        }

        public List<long> GetScanScheduleIdListByServerTuidList(List<string> serverTuidList)
        {
            using (var dao = Dao())
            using (var dt = new ServerGuidDataTable())
            {
                dt.AddRows(serverTuidList);
                DaoCall.Check(dao.GetScanScheduleIdListByServerTuidList(dt.Table, serverTuidList, out var list), "Failed to get scan schedules of servers");
                return list;
            }
        }

        public int GetAgentCountByScanScheduleId(long scanScheduleId)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetAgentCountByScanScheduleId(scanScheduleId, out int count), "Failed to count agents of scan schedule"); return count; }
        }

        public List<string> GetAgentGuidListByScanScheduleId(long scanScheduleId)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetAgentGuidListByScanScheduleId(scanScheduleId, out var list), "Failed to get agents of scan schedule"); return list; }
        }

        public List<ParmDictionary> GetAgentListByScanScheduleId(long scanScheduleId)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.GetAgentListByScanScheduleId(scanScheduleId, out var list), "Failed to get agents of scan schedule"); return list; }
        }

        public void SetScanScheduleStatusByScanScheduleId(TMCM_UserInfo userInfo, long scanScheduleId, int status, out int iAffectedRowCount)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.SetScanScheduleStatusByScanScheduleId(userInfo, scanScheduleId, status, out iAffectedRowCount), "Failed to set scan schedule status"); }
        }

        public void SetScanSchedule4CmJobByScanScheduleId(string cmAccountGuid, long scanScheduleId, ParmDictionary updatedKVP)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.SetScanSchedule4CmJobByScanScheduleId(cmAccountGuid, scanScheduleId, updatedKVP), "Failed to update scan schedule"); }
        }

        public ParmDictionary CreateScanSchedule(TMCM_UserInfo userInfo, string scanScheduleGuid, string cmJobGuid, string cmCronExpression, string name,
            int userTimezone, string scanCriteria, int repeatType, string repeatValue, int endpointType, int startDate, int endDate,
            int scanType, int timeout, long criteriaId = 0, int status = 1)
        {
            using (var dao = Dao())
            {
                DaoCall.Check(dao.CreateScanSchedule(userInfo, scanScheduleGuid, cmJobGuid, cmCronExpression, name, userTimezone, scanCriteria, repeatType, repeatValue,
                    endpointType, startDate, endDate, scanType, criteriaId, status, timeout, out var info), "Failed to create scan schedule");
                return info;
            }
        }

        public void CreateBulkAgentGuidScanSchedule(List<string> agentGuids, int serverListId, long scanScheduleId)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ScanScheduleId", typeof(long));
            dt.Columns.Add("ServerListId", typeof(int));
            dt.Columns.Add("AgentGuid", typeof(string));
            agentGuids.ForEach(guid => dt.Rows.Add(scanScheduleId, serverListId, guid));
            using (dt)
            using (var dao = Dao()) { DaoCall.Check(dao.CreateBulkAgentGuidScanSchedule(ref dt), "Failed to bulk create AgentGuidScanSchedule"); }
        }

        public void CreateBulkServerTuidScanSchedule(List<string> serverTuidList, long scanScheduleId)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ScanScheduleId", typeof(long));
            dt.Columns.Add("ServerGuid", typeof(string));
            serverTuidList.ForEach(tuid => dt.Rows.Add(scanScheduleId, tuid));
            using (dt)
            using (var dao = Dao()) { DaoCall.Check(dao.CreateBulkServerTuidScanSchedule(ref dt), "Failed to bulk create ServerGuidScanSchedule"); }
        }

        public void DeleteScanScheduleByIds(TMCM_UserInfo userInfo, List<long> scanScheduleIds, out int deletedRowsCnt, out List<ParmDictionary> scanScheduleDicList)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.DeleteScanScheduleByIds(userInfo, scanScheduleIds, out deletedRowsCnt, out scanScheduleDicList), "Failed to delete scan schedules"); }
        }

        public void DeleteScanScheduleByDeleteKVP(List<long> scanScheduleIds, ParmDictionary deleteKVP, out int deletedRowsCnt)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.DeleteScanScheduleByDeleteKVP(scanScheduleIds, deleteKVP, out deletedRowsCnt), "Failed to delete scan schedules"); }
        }

        public void PurgeScanScheduleByPurgeKVP(string unregisteredServerTuid, ParmDictionary purgeKVP, out int deletedRowsCnt)
        {
            using (var dao = Dao()) { DaoCall.Check(dao.PurgeScanScheduleByPurgeKVP(unregisteredServerTuid, purgeKVP, out deletedRowsCnt), "Failed to purge scan schedules"); }
        }

        /// <summary>Registers the scheduled scan job (cron expression) with the console's job engine.</summary>
        public void AddCMScheduleJob(string cmAccountGuid, string cmCronExpression, out string jobGuid, out bool resultAddScheduleJob)
        {
            jobGuid = "";
            TMCMScheduleJobEntity job = new TMCMScheduleJobEntity { JobDescription = "Scheduled investigation", CreatorGUID = cmAccountGuid,
                DllName = JOB_DLL_NAME, CommandText = JOB_COMMAND_TEXT, CronExpression = cmCronExpression };
            resultAddScheduleJob = CmServiceFactory.CreateScheduleJobService().AddScheduleJob(job, ref jobGuid);
        }

        public void DeleteCMScheduleJob(string jobGuid, out bool resultDeleteScheduleJob)
        {
            resultDeleteScheduleJob = CmServiceFactory.CreateScheduleJobService().DeleteScheduleJob(jobGuid);
        }
    }
}
