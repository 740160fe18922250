/*
 * Keeps the job engine's scheduled resort jobs in step with the sorting-state rows stored in the
 * policy database. Each ApplyPolicySorting pass reads the current rows and matches them by ID
 * against a cached copy. It marks cached rows Deleted, Modified or Added, then removes, replaces
 * or adds one job per policy type to match. The cached table and the oriID_ map from ID to row
 * index persist between passes and are rebuilt at the end of each one. A lock stops two passes
 * from overlapping. Each job ID is SortingTaskHeader followed by the row's PolicyType.
 */
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Data;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    class PolicyAssigner
    {
        AlmeZo.CALLEDOR.Utilities.DB.TmConnectionPool connPool_ = null;
        private AlmeZo.CALLEDOR.JobEngine.CALLEDORJobEngine jobEngine_ = null;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(PolicyAssigner));
        /// <summary>
        /// The RowState of each row carries the diff result from the comparison step to the job
        /// steps. AcceptChanges clears it at the end of the pass.
        /// </summary>
        private System.Data.DataTable oriSortingStateTable_ = null;
        private Dictionary<int, int> oriID_ = null;   // result of process data row index
        private object sortingLock_ = new object();
        private const string SortingTaskHeader = "tb_sCloudPolicySortingState+";

        public PolicyAssigner(TmConnectionPool connPool, CALLEDORJobEngine jobEngine)
        {
            connPool_ = connPool;
            jobEngine_ = jobEngine;
        }


        public void ApplyPolicySorting()
        {
            lock (sortingLock_)
            {
                // 1. get information
                DataTable sortingStateTableNew = AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicySorting.GetSortingState(this.connPool_.EffectiveConnectionString, string.Empty);

                // 2. review the data
                if (sortingStateTableNew == null)
                {
                    // A null read leaves the cache and all jobs as they were.
                    return;
                }
                if (this.oriSortingStateTable_ == null)
                {
                    if (sortingStateTableNew == null)
                    {
                        return;
                    }
                    // Clone copies the schema only, so the cache starts empty and oriID_ gets no
                    // entries. Every current row then counts as new below, and the first pass adds
                    // one job per row.
                    this.oriSortingStateTable_ = sortingStateTableNew.Clone();
                    this.oriID_ = new Dictionary<int, int>();

                    for (int i = 0; i < this.oriSortingStateTable_.Rows.Count; i++)
                    {
                        // A duplicate ID makes Dictionary.Add throw.
                        this.oriID_.Add((int)this.oriSortingStateTable_.Rows[i]["ID"], i);
                    }
                }

                // 2-1. process data check by policy original data
                // e.g. Deleted/Modified/New
                Dictionary<int, int> newID = new Dictionary<int, int>();    // result of process data row index
                for (int i = 0; i < sortingStateTableNew.Rows.Count; i++)
                {
                    newID.Add((int)sortingStateTableNew.Rows[i]["ID"], i);
                }

                foreach (var ele in this.oriID_)
                {
                    if (!newID.ContainsKey(ele.Key))
                    {
                        // removed
                        Logger.DebugFormat("{0}, removed:({1})", MethodBase.GetCurrentMethod().Name, ele.Key.ToString());
                        // Delete on an Unchanged row only marks it. The row keeps its index, so
                        // the oriID_ positions stay valid for the rest of this loop.
                        this.oriSortingStateTable_.Rows[ele.Value].Delete();
                    }
                    else
                    {
                        System.Data.DataRow drNew = sortingStateTableNew.Rows[newID[ele.Key]];
                        System.Data.DataRow drOri = this.oriSortingStateTable_.Rows[ele.Value];

                        // judge whether TriggerResortFlag or RepeatCycleInSecs has been modified
                        if ((short)drOri["TriggerResortFlag"] != (short)drNew["TriggerResortFlag"]
                            || (int)drOri["RepeatCycleInSecs"] != (int)drNew["RepeatCycleInSecs"])
                        {
                            // A change is detected only from TriggerResortFlag or
                            // RepeatCycleInSecs. LastResortUTCTime is copied only when one of
                            // those two differs.
                            drOri.SetModified();
                            drOri["TriggerResortFlag"] = (short)drNew["TriggerResortFlag"];
                            drOri["RepeatCycleInSecs"] = (int)drNew["RepeatCycleInSecs"];
                            drOri["LastResortUTCTime"] = drNew["LastResortUTCTime"];
                        }
                    }
                }

                foreach (var ele in newID)
                {
                    if (!this.oriID_.ContainsKey(ele.Key))
                    {
                        Logger.DebugFormat("{0}, newed:({1})", MethodBase.GetCurrentMethod().Name, ele.Key.ToString());
                        // ImportRow keeps the source row's state. AcceptChanges followed by
                        // SetAdded forces the copy to Added, so that GetChanges(Added) picks it
                        // up.
                        this.oriSortingStateTable_.ImportRow(sortingStateTableNew.Rows[ele.Value]);
                        this.oriSortingStateTable_.Select(string.Format("ID={0}", ele.Key))[0].AcceptChanges();
                        this.oriSortingStateTable_.Select(string.Format("ID={0}", ele.Key))[0].SetAdded();
                    }
                }

                // 3. update the job
                // 3-1. create a new job
                AddNewJobs();
                RemoveDeletedJobs();
                UpdateChangedJobs();

                // Drops the Deleted rows and resets every remaining row to Unchanged.
                this.oriSortingStateTable_.AcceptChanges();

                // Indexes shift after deletions. For example, IDs 5, 7 and 9 sit at rows 0, 1 and
                // 2; once 7 is removed, 9 moves to row 1, so the map is rebuilt.
                this.oriID_ = new Dictionary<int, int>();
                for (int i = 0; i < this.oriSortingStateTable_.Rows.Count; i++)
                {
                    this.oriID_.Add((int)this.oriSortingStateTable_.Rows[i]["ID"], i);
                }
            }
        }

        private void UpdateChangedJobs()
        {
            // Returns null when no row is Modified.
            DataTable changedData = this.oriSortingStateTable_.GetChanges(DataRowState.Modified);
            if (changedData != null)
            {
                changedData.TableName = "ChangedPolicyJob";
                Logger.DebugFormat("{0}, Changed: {1}", MethodBase.GetCurrentMethod().Name, changedData.ConvertToJSON(false));
                // remove old job
                foreach (DataRow dr in changedData.Rows)
                {
                    short triggerResortFlag = (short)dr["TriggerResortFlag"];
                    string sortingTaskID = SortingTaskHeader + dr["PolicyType"].ToString();
                    // With a flag of 0 or less, the new values are kept in the cache but the job
                    // is left alone. For example, an interval change from 60 to 120 with the flag
                    // at 0 leaves the old job running every 60 seconds.
                    if (triggerResortFlag > 0)
                    {
                        int scheduledInterval = (int)dr["RepeatCycleInSecs"];
                        jobEngine_.JobInfo.RemoveJob(sortingTaskID);
                        AddJob(sortingTaskID, scheduledInterval, dr["PolicyType"].ToString());
                    }
                }
            }
        }

        private void RemoveDeletedJobs()
        {
            DataTable deletedData = this.oriSortingStateTable_.GetChanges(DataRowState.Deleted);
            if (deletedData != null)
            {
                foreach (DataRow dr in deletedData.Rows)
                {
                    Logger.DebugFormat("{0}, Removed: {1}", MethodBase.GetCurrentMethod().Name, SortingTaskHeader + dr["PolicyType", DataRowVersion.Original].ToString());
                    // A Deleted row's current values can't be read, so the Original version
                    // supplies the policy type.
                    jobEngine_.JobInfo.RemoveJob(SortingTaskHeader + dr["PolicyType", DataRowVersion.Original].ToString());
                }
            }
        }

        private void AddNewJobs()
        {
            DataTable newData = this.oriSortingStateTable_.GetChanges(DataRowState.Added);
            if (newData != null)
            {
                newData.TableName = "NewPolicyJob";
                Logger.DebugFormat("{0}, Added: {1}", MethodBase.GetCurrentMethod().Name, newData.ConvertToJSON(false));
                foreach (DataRow dr in newData.Rows)
                {
                    string sortingTaskID = SortingTaskHeader + dr["PolicyType"].ToString();
                    int scheduledInterval = (int)dr["RepeatCycleInSecs"];
                    AddJob(sortingTaskID, scheduledInterval, dr["PolicyType"].ToString());
                }
            }
        }

        /// <summary>
        /// Registers a job under sortingTaskID that names PolicyResorter.Run, using the given
        /// interval. It passes the pool, the task ID and the policy type as further arguments, then
        /// calls ScheduleRunAtOnce on the returned job.
        /// </summary>
        public void AddJob(string sortingTaskID, int repeatCycleInSeconds, string policyType)
        {
            Job tmpJob =
                jobEngine_.JobInfo.AddJob(
                sortingTaskID,
                "AlmeZo.CALLEDOR.sCloudProcessor::PolicyResorter.Run",
                repeatCycleInSeconds,
                connPool_,
                sortingTaskID,
                policyType
                );

            tmpJob.ScheduleRunAtOnce();
        }
    }
}
