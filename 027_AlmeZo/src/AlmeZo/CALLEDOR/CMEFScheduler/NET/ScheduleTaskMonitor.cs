/*
 * Keeps the job engine in step with the job table. Each Poll reads the whole table and compares
 * its IDs with a kept copy. Rows that vanished are marked Deleted and new rows are imported as
 * Added; the matching jobs are then registered or removed, and the changes are accepted. The kept
 * table and its ID-to-row index persist between polls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using NCrontab;
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
	internal class ScheduleTaskMonitor
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ScheduleTaskMonitor));
		private readonly TmConnectionPool _connPool;
		private readonly CALLEDORJobEngine    _jobEngine;
		private DataTable _oriScheJobTable;
		private Dictionary<long, int> _oriID;
		private readonly databaseUtil _dbUtil;

		public ScheduleTaskMonitor(TmConnectionPool connPool, CALLEDORJobEngine jobEngine)
		{
			_connPool = connPool;
			_jobEngine = jobEngine;
			_dbUtil = new databaseUtil(_connPool);
		}

		public void Poll()
		{
			Logger.DebugFormat("[TaskMonitor] Poll {0}", DateTime.Now);
			try
			{
				DataTable newScheJobTable = _dbUtil.GetCMEFScheduleTask();
							
				if(_oriScheJobTable == null)
				{
					// Without an ID column nothing is stored, and the next poll starts again from
					// scratch.
					if (!newScheJobTable.Columns.Contains("ID"))
					{
						return;
					}
					// Clone copies only the schema, so the first poll starts from an empty table
					// and treats every fetched row as new.
					_oriScheJobTable = newScheJobTable.Clone();
					_oriID = new Dictionary<long, int>();

					for (int i=0;i<_oriScheJobTable.Rows.Count;i++)
					{
                        _oriID.Add((long)_oriScheJobTable.Rows[i]["ID"], i);
					}
				}

				var newID = new Dictionary<long, int>();
				for (int i=0;i<newScheJobTable.Rows.Count;i++)
				{
                    // Dictionary.Add throws on a repeated ID, and the cast needs a 64-bit ID
                    // column; either exception is logged by the catch below and the poll is
                    // abandoned.
                    newID.Add((long)newScheJobTable.Rows[i]["ID"], i);
				}
				
				foreach(KeyValuePair<long, int> pair in _oriID)
				{
					if(!newID.ContainsKey(pair.Key))
					{
						Logger.DebugFormat("task ({0}) removed", pair.Key.ToString());
						// Delete only marks the row, so the indices in _oriID stay valid until
						// AcceptChanges removes it.
						_oriScheJobTable.Rows[pair.Value].Delete();
					}
				}
				
				foreach(KeyValuePair<long, int> pair in newID)
				{
					if(!_oriID.ContainsKey(pair.Key))
					{
						Logger.DebugFormat("{0}, newed:({1})", MethodInfo.GetCurrentMethod().Name, pair.Key.ToString());

						_oriScheJobTable.ImportRow(newScheJobTable.Rows[pair.Value]);
						// AcceptChanges makes the imported row Unchanged, the state SetAdded
						// requires, so the row then appears in GetChanges(Added).
						_oriScheJobTable.Select(string.Format("ID={0}", pair.Key))[0].AcceptChanges();
						_oriScheJobTable.Select(string.Format("ID={0}", pair.Key))[0].SetAdded();
					}
				}
				AddNewJobs();
				RemoveDeletedJobs();
				// Deleted rows are dropped and Added rows become Unchanged, so the next poll sees
				// only new differences; the index is rebuilt because removals shift row positions.
				_oriScheJobTable.AcceptChanges();
				_oriID = new Dictionary<long,int>();
				for (int i=0; i<_oriScheJobTable.Rows.Count; i++)
				{
                    _oriID.Add((long)_oriScheJobTable.Rows[i]["ID"], i);
				}
			}
			catch(Exception e)
			{
				Logger.ErrorFormat("[Poll] Exception: {0}", e.ToString());
			}
		}

		private void RemoveDeletedJobs()
		{
			DataTable deletedTable = _oriScheJobTable.GetChanges(DataRowState.Deleted);
			if (deletedTable != null)
			{
				foreach (DataRow row in deletedTable.Rows)
				{
					// A deleted row has no current version, so the GUID is read from its original
					// values.
					var jobGuid = row["JobGUID", DataRowVersion.Original].ToString();
					
					_jobEngine.JobInfo.RemoveJob(jobGuid);
					Logger.DebugFormat("Task Removed: {0}", jobGuid);
				}
			}
		}

		private void AddNewJobs()
		{
			DataTable newTable = _oriScheJobTable.GetChanges(DataRowState.Added);
			if (newTable != null)
			{
				foreach (DataRow row in newTable.Rows)
				{
					// A database NULL arrives as DBNull, whose ToString is empty, so it also
					// becomes an empty string.
					string cronExpression = row["CronExpression"] == null ? String.Empty : row["CronExpression"].ToString();
					string dllName        = row["DllName"]        == null ? String.Empty : row["DllName"].ToString();
					string commandText    = row["CommandText"]    == null ? String.Empty : row["CommandText"].ToString();
					string jobGuid        = row["JobGUID"]        == null ? String.Empty : row["JobGUID"].ToString();
					string jobDescription = row["JobDescription"] == null ? String.Empty : row["JobDescription"].ToString();
					string creator        = row["Creator"]        == null ? String.Empty : row["Creator"].ToString();

					var jobParameter = new Dictionary<string, string>
					{
						["JobGUID"]        = jobGuid,
						["JobDescription"] = jobDescription,
						["CreatorGUID"]    = creator
					};

					// An unparsable expression is logged and the job is skipped, but the row is
					// still accepted, so it is not retried unless its ID disappears and later
					// returns.
					if (CrontabSchedule.TryParse(cronExpression) == null)
					{
						Logger.ErrorFormat("Job:{0} -> Invalid cron expression: {1}", jobGuid, cronExpression);
					}
					else
					{
                        _jobEngine.JobInfo.AddCronJob(jobGuid, dllName, commandText, cronExpression, new object[] { jobParameter }).ScheduleRun();
					}
				}
			}
		}
	}
}
