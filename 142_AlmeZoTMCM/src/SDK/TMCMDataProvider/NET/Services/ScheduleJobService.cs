// Written from its callers (127 MyScheduleJobService, via CmServiceFactory in 132/134): schedule jobs
// of the job engine, kept in the console database.
using System.Data;
using System.Data.SqlClient;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    public class ScheduleJobService
    {
        /// <summary>dbo.sp_TMCMSDK_AddScheduleJob; the new job's GUID comes back in JobGUID. A return value of 0 is success.</summary>
        public bool AddScheduleJob(TMCMScheduleJobEntity job, ref string JobGUID)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionStringService.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_TMCMSDK_AddScheduleJob", conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                cmd.Parameters.AddWithValue("@JobDescription", job.JobDescription ?? "");
                cmd.Parameters.AddWithValue("@CreatorGUID", job.CreatorGUID ?? "");
                cmd.Parameters.AddWithValue("@DllName", job.DllName ?? "");
                cmd.Parameters.AddWithValue("@CommandText", job.CommandText ?? "");
                cmd.Parameters.AddWithValue("@CronExpression", job.CronExpression ?? "");
                SqlParameter guid = cmd.Parameters.Add("@JobGUID", SqlDbType.VarChar, 64);
                guid.Direction = ParameterDirection.Output;
                SqlParameter ret = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                ret.Direction = ParameterDirection.ReturnValue;
                conn.Open();
                cmd.ExecuteNonQuery();
                JobGUID = guid.Value as string;
                return (ret.Value as int? ?? 0) == 0;
            }
        }

        /// <summary>dbo.sp_TMCMSDK_DeleteScheduleJob; a return value of 0 is success.</summary>
        public bool DeleteScheduleJob(string JobGUID)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionStringService.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_TMCMSDK_DeleteScheduleJob", conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                cmd.Parameters.AddWithValue("@JobGUID", JobGUID);
                SqlParameter ret = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                ret.Direction = ParameterDirection.ReturnValue;
                conn.Open();
                cmd.ExecuteNonQuery();
                return (ret.Value as int? ?? 0) == 0;
            }
        }
    }
}
