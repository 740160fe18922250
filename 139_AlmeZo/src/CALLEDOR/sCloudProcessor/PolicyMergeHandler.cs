/*
 * Watches the parent policies in the database and, for each changed parent, pushes its managed
 * settings down into its child profiles. MergeChildPolicy compares the fresh parent list with a
 * cached copy keyed by ID and marks changed cached rows Modified. MergeSettingToChild works on the
 * Modified rows only. For each one it loads the policies, then each policy's child profiles, and
 * merges the settings locally. It then asks a product proxy over the network for the final
 * settings and writes them back with UpdateChildProfile. The cache and oriParentID_ persist
 * between calls and are rebuilt after each pass.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper;
using System.Data;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;

namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    class PolicyMergeHandler
    {
        private TmConnectionPool connPool_ = null;
        /// <summary>
        /// Maps a parent ID to its row index in oriParentPolicyList_; valid only until rows are
        /// added or removed.
        /// </summary>
        Dictionary<int, int> oriParentID_ = null;   // result of process data row index
        System.Data.DataTable oriParentPolicyList_ = null;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(PolicyMergeHandler));

        public PolicyMergeHandler(TmConnectionPool connPool)
        {
            connPool_ = connPool;
        }

        public void MergeChildPolicy()
        {
            DataTable parentPolicyList = Policy.GetParentPolicyTable(this.connPool_.EffectiveConnectionString, string.Empty);

            if (parentPolicyList == null)
            {
                // When nothing has been cached yet, a null read does nothing.
                if (this.oriParentID_ != null && this.oriParentPolicyList_ != null)
                {
                    foreach (var ele in this.oriParentID_)
                    {
                        Logger.DebugFormat("{0}, removed ID:({1})", MethodBase.GetCurrentMethod().Name, ele.Key.ToString());
                        // Marks each cached row; the AcceptChanges that follows removes them,
                        // leaving an empty table rather than null.
                        this.oriParentPolicyList_.Rows[ele.Value].Delete();
                    }
                    this.oriParentPolicyList_.AcceptChanges();

                    this.oriParentID_ = new Dictionary<int, int>();
                }
            }
            else
            {
                if (this.oriParentPolicyList_ == null)
                {
                    // A second query, separate from parentPolicyList. It becomes the cache on the
                    // first non-null pass.
                    this.oriParentPolicyList_ = AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.Policy.GetParentPolicyTable(this.connPool_.EffectiveConnectionString, string.Empty);

                    for (int i = 0; i < this.oriParentPolicyList_.Rows.Count; i++)
                    {
                        Logger.InfoFormat("{0}, in case of oriParentPolicyList_ is null, newed ID:({1})", MethodBase.GetCurrentMethod().Name, parentPolicyList.Rows[i]["ID"].ToString());
                        int id = (int)this.oriParentPolicyList_.Rows[i]["ID"];
                        // AcceptChanges followed by SetModified marks every parent Modified. On
                        // the first pass this makes MergeSettingToChild treat each parent as
                        // changed and merge all of them.
                        this.oriParentPolicyList_.Select(string.Format("ID={0}", id))[0].AcceptChanges();
                        this.oriParentPolicyList_.Select(string.Format("ID={0}", id))[0].SetModified();
                    }

                    MergeSettingToChild();
                }
                else
                {
                    // 2-1. process data check by policy original data
                    // e.g. Deleted/Modified/New
                    Dictionary<int, int> newParentID = new Dictionary<int, int>();    // result of process data row index
                    for (int i = 0; i < parentPolicyList.Rows.Count; i++)
                    {
                        newParentID.Add((int)parentPolicyList.Rows[i]["ID"], i);
                    }

                    foreach (var ele in this.oriParentID_)
                    {
                        if (!newParentID.ContainsKey(ele.Key))
                        {
                            // removed
                            Logger.DebugFormat("{0}, removed ID:({1})", MethodBase.GetCurrentMethod().Name, ele.Key.ToString());
                            this.oriParentPolicyList_.Rows[ele.Value].Delete();
                        }
                        else
                        {
                            System.Data.DataRow drNew = parentPolicyList.Rows[newParentID[ele.Key]];
                            System.Data.DataRow drOri = this.oriParentPolicyList_.Rows[ele.Value];

                            // judge whether IsActivated, RepeatCycleInMins or LastUpdateTime has been modified
                            if ((short)drNew["IsActivated"] != (short)drOri["IsActivated"]
                                || (int)drNew["RepeatCycleInMins"] != (int)drOri["RepeatCycleInMins"]
                                || (DateTime)drNew["LastUpdateTime"] != (DateTime)drOri["LastUpdateTime"])
                            {
                                Logger.DebugFormat("{0}, modified ID:({1})", MethodBase.GetCurrentMethod().Name, ele.Key.ToString());
                                drOri.SetModified();
                                drOri["DisplayName"] = drNew["DisplayName"];
                                drOri["Context"] = drNew["Context"];
                                drOri["IsActivated"] = (short)drNew["IsActivated"];
                                drOri["RepeatCycleInMins"] = (int)drNew["RepeatCycleInMins"];
                                drOri["LastUpdateTime"] = drNew["LastUpdateTime"];
                                drOri["LastApplyUTCTime"] = drNew["LastApplyUTCTime"];
                                drOri["LastApplyTimeSpan"] = drNew["LastApplyTimeSpan"];
                            }
                        }
                    }

                    foreach (var ele in newParentID)
                    {
                        if (!this.oriParentID_.ContainsKey(ele.Key))
                        {
                            Logger.InfoFormat("{0}, newed ID:({1})", MethodBase.GetCurrentMethod().Name, ele.Key.ToString());
                            this.oriParentPolicyList_.ImportRow(parentPolicyList.Rows[ele.Value]);
                            this.oriParentPolicyList_.Select(string.Format("ID={0}", ele.Key))[0].AcceptChanges();
                            // These rows are marked Added. MergeSettingToChild reads only Modified
                            // rows, so a parent that appears after the first pass is cached
                            // without being merged on this pass.
                            this.oriParentPolicyList_.Select(string.Format("ID={0}", ele.Key))[0].SetAdded();
                        }
                    }

                    MergeSettingToChild();
                }

                // Removes the Deleted rows and resets the rest to Unchanged, so the next pass
                // starts with no pending states.
                this.oriParentPolicyList_.AcceptChanges();

                // Rebuilt from the final row order, because deletions shift the indexes.
                this.oriParentID_ = new Dictionary<int, int>();
                for (int i = 0; i < this.oriParentPolicyList_.Rows.Count; i++)
                {
                    this.oriParentID_.Add((int)this.oriParentPolicyList_.Rows[i]["ID"], i);
                }
            }
        }

        private void MergeSettingToChild()
        {
            // Returns null when no parent is marked Modified, and then nothing is merged.
            DataTable changedData = this.oriParentPolicyList_.GetChanges(DataRowState.Modified);
            if (changedData != null)
            {
                changedData.TableName = "ChangedParentPolicyJob";
                Logger.DebugFormat("{0}, Changed:({1})", MethodBase.GetCurrentMethod().Name, changedData.ConvertToJSON(false));
                foreach (DataRow dr in changedData.Rows)
                {
                    string policyID = dr["PolicyID"].ToString();
                    // The parent row's PolicyID selects the policies. Each policy's own PolicyID
                    // then selects its child profiles.
                    DataTable policyList = Policy.GetPolicy(connPool_.EffectiveConnectionString, policyID, string.Empty);
                    foreach (DataRow policy in policyList.Rows)
                    {
                        string _policyID = policy["PolicyID"].ToString();
                        DataTable profileList = PolicyProfile.GetChildProfileList(connPool_.EffectiveConnectionString, _policyID, string.Empty);
                        foreach (DataRow profile in profileList.Rows)
                        {
                            int curUsedVersion = 0;
                            string originalSettings, parentManagedSettings, childManagedSettings;
                            string extendedSettings = "";

                            // The merge takes the policy's ManagedSettings as the base and the
                            // profile's ManagedSettings as the child side.
                            originalSettings = policy["ManagedSettings"].ToString();
                            childManagedSettings = profile["ManagedSettings"].ToString();

                            //Do the actual merge. The new settings will be stored in extendedSettings
                            childManagedSettings = PolicyProfile.MergePolicyManagedSettings(originalSettings, childManagedSettings);
                            // Computed from the merged child settings. curUsedVersion starts at 0
                            // and is filled in through ref.
                            parentManagedSettings = PolicyProfile.GetSettingDeviations(childManagedSettings, ref curUsedVersion);

                            // The product proxy gets the policy's ProductID, the policy's Settings
                            // and the merged child settings. On success, extendedSettings is
                            // stored both as the extended settings and as the parent settings.
                            if (MergeFromProductProxy(connPool_.EffectiveConnectionString, policy["ProductID"].ToString(), policy["Settings"].ToString(), childManagedSettings, out extendedSettings))
                            {
                                string PolicyID = profile["PolicyID"].ToString();
                                string ProfiledID = profile["ProfileID"].ToString();
                                string ParentSettings = extendedSettings;
                                PolicyProfile.UpdateChildProfile(connPool_.EffectiveConnectionString, PolicyID, ProfiledID, extendedSettings, ParentSettings, childManagedSettings,
                                  parentManagedSettings, curUsedVersion);
                            }
                            else
                            {
                                // The profile is not updated, and the loop moves on to the next
                                // profile.
                                Logger.ErrorFormat("{0}, Failed to merge Settings by MergeFromProductProxy", MethodBase.GetCurrentMethod().Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a cmd_merge_policy command to the product proxy and returns true only when the
        /// reply's errCode is "0". In every other case MergedSettings stays "".
        /// </summary>
        private bool MergeFromProductProxy(string connStr, string productID, string OriSettings, string ManagedSettings, out string MergedSettings)
        {
            MergedSettings = "";
            CommonSender.TaskDispatcher task = new CommonSender.TaskDispatcher();
            task.AddOrUpdate("act", "command").AddOrUpdate("commandtype", "cmd_merge_policy");
            task.AddOrUpdate("ProductID", productID);
            task.AddOrUpdate("OriSettings", OriSettings);
            task.AddOrUpdate("ManagedSettings", ManagedSettings);

            // Only the first row is used. The server fields go both into the task and into the
            // Send call.
            DataTable tbConn = ServerCommonUtility.GetConnectionInfo(connStr, string.Empty);
            // sCloud
            string host = "127.0.0.1";
            string port = "443";
            // webport travels only inside the task; Send does not use it.
            string webport = "80";
            string protocol = "https";
            if (tbConn.Rows.Count > 0)
            {
                DataRow dr = tbConn.Rows[0];
                protocol = dr["sCloudProtocol"].ToString();
                host = dr["sCloudServer"].ToString();
                webport = dr["sCloudWebPort"].ToString();
                port = dr["sCloudPort"].ToString();
                string productBuild = dr["ProductBuild"].ToString();
                string productVersion = dr["ProductVersion"].ToString();
                task.AddOrUpdate("sCloudProtocol", protocol).AddOrUpdate("sCloudPort", port)
                    .AddOrUpdate("sCloudServer", host).AddOrUpdate("sCloudWebPort", webport)
                    .AddOrUpdate("ProductBuild", productBuild).AddOrUpdate("ProductVersion", productVersion);
            }
            else
                Logger.ErrorFormat("{0}, Could not find server connection information. ", MethodBase.GetCurrentMethod().Name);

            SystemInfo sInfo = ServerCommonUtility.GetSystemInfo(connStr);
            task.AddOrUpdate("CMID", sInfo.Guid);
            // post
            try
            {
                string res = task.Send(protocol, host, port, 1);
                // The reply is converted before the "-1" check, so the failure marker is converted
                // too. If that conversion throws, the catch below returns false.
                ProductServerResult result = ServerList.ConvertServerResult(res);
                if (res == "-1")
                {
                    Logger.ErrorFormat("{0}, Failed to send command to product proxy", MethodBase.GetCurrentMethod().Name);
                    return false;
                }
                else if (result.errCode == "0") //Successfully merged
                {
                    MergedSettings = result.settings;
                    return true;
                }
                else
                {
                    Logger.ErrorFormat("{0}, result from product proxy is not successful, errcode: {1}", MethodBase.GetCurrentMethod().Name, result.errCode.ToString());
                    return false;
                }
            }
            catch (Exception)
            {
                Logger.ErrorFormat("{0}, Failed to send command to product proxy", MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }
    }
}
