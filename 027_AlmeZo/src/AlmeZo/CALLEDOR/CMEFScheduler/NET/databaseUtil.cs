using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
	internal class databaseUtil
	{
		private readonly IConnectionPool _dbConnPool;

		public databaseUtil(IConnectionPool dbConnPool)
		{
			_dbConnPool = dbConnPool;
		}

		/// <summary>
		/// Returns every row of the job table; on any error it logs and rethrows the exception,
		/// so that Poll does not read a failed query as every job having been removed.
		/// </summary>
		public DataTable GetCMEFScheduleTask()
		{
		    var scheduleJobs = new DataTable();

		    try
		    {
		        using (IAutoConn conn = _dbConnPool.GetConnection())
		        {
		            using (SqlCommand cmd = new SqlCommand("SELECT * FROM tb_CMEFScheduleJob WITH(NOLOCK)", conn.SqlConn))
		            {
		                cmd.CommandType = CommandType.Text;
		                using (SqlDataAdapter adap = new SqlDataAdapter(cmd))
		                {
		                    adap.Fill(scheduleJobs);
		                }
		            }
		        }

		    }
		    catch (Exception e)
		    {
		        Logger.Instance.ErrorFormat("Exception: {0}", e.ToString());
		        throw;
		    }

		    return scheduleJobs;
		}
	}
}
