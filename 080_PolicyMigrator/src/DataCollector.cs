/*
 * Copies cloud policy records between the caller and the SQL Server database named by the
 * connection string. Export runs one query joining profiles to policies for a product type and
 * returns their settings and display names. Import takes one dictionary per policy and, on a
 * single open connection, renames it if its display name is taken, refuses it while the sorting
 * task runs, looks up a super-user GUID, creates the profile, then the policy pointing at that
 * profile, and for dynamic lock flags a sorting rule pointing at the policy. The caller's
 * dictionary is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PolicyMigrator
{
    public class DataCollector
    {
        private string m_connString;

        public DataCollector(string connString)
        {
            m_connString = connString;
        }

        public void SetPolicyToDatabase(Dictionary<string, string> policyEntity)
        {
            // Single import: every exception, PolicyRelatedException included, reaches the caller.
            using (SqlConnection conn = new SqlConnection(m_connString))
            {
                conn.Open();
                SetPolicyEntityToDatabase(policyEntity, conn);
            }
        }

        public void SetPoliciesToDatabase(Dictionary<string, string>[] policyEntities)
        {
            using (SqlConnection conn = new SqlConnection(m_connString))
            {
                conn.Open();

                // All policies share one connection. Only PolicyRelatedException is caught, so a
                // rejected policy is logged and the loop moves on; SQL errors, missing dictionary
                // keys or bad GUID text stop the whole batch.
                foreach (Dictionary<string, string> policyEntity in policyEntities)
                {
                    try
                    {
                        SetPolicyEntityToDatabase(policyEntity, conn);
                    }
                    catch (PolicyRelatedException exc)
                    {
                        Console.WriteLine("An policy related error occurred. Check the debug logs for more information.");
                        Logger.Instance.Error(exc.ToString());
                    }
                }
            }
        }

        public PolicySettings[] GetPoliciesFromDatabase(string productType)
        {
            using (SqlConnection conn = new SqlConnection(m_connString))
            {
                conn.Open();
                DataTable dtPolicies;
                // Both sides turn '.' into ',' so a stored ProductID of "1.0" matches a requested
                // "1,0" and the other way round.
                using (SqlCommand cmdSelectPolicy = new SqlCommand(@"SELECT CPP.Settings, CPP.ActivatedSettings, CP.DisplayName 
                                   FROM tb_sCloudPolicyProfile CPP  
                                   INNER JOIN tb_sCloudPolicy CP ON CP.ProfileID = CPP.ProfileID
                                   WHERE replace(CPP.ProductID,'.',',') = CONVERT(VARCHAR, replace(@productType,'.',','))", conn))
                {
                    cmdSelectPolicy.Parameters.Add("@productType", SqlDbType.VarChar, 12).Value = productType;

                    using (SqlDataReader dr = cmdSelectPolicy.ExecuteReader())
                    {
                        var table = new DataTable();
                        // The whole result is loaded into a DataTable so the reader is closed
                        // before the rows are converted.
                        table.Load(dr);
                        dtPolicies = table;
                    }
                }

                return GetPolicySettingsFromDataTable(dtPolicies);
            }
        }
        #region Private Method
        private PolicySettings[] GetPolicySettingsFromDataTable(DataTable dt)
        {
            Logger.Instance.Debug("Policy numbers: " + dt.Rows.Count);
            // No rows give null, not an empty array, so callers must test for null.
            if (dt.Rows.Count == 0)
            {
                Logger.Instance.DebugFormat("{0}: Count=0, return", "GetPolicySettingsFromDataTable");
                return null;
            }
            
            PolicySettings[] settingsList = new PolicySettings[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Array elements of a struct type are assigned in place here; DBNull cells become
                // empty strings through ToString, and the display name is HTML-decoded, so "A
                // &amp; B" becomes "A & B".
                settingsList[i].settings = dt.Rows[i]["Settings"].ToString();
                settingsList[i].displayName = HttpUtility.HtmlDecode(dt.Rows[i]["DisplayName"].ToString());
                settingsList[i].activatedSettings = dt.Rows[i]["ActivatedSettings"].ToString();
            }

            return settingsList;
        }
        #region Set Policy
        private void SetPolicyEntityToDatabase(Dictionary<string,string> policyEntity, SqlConnection conn)
        {
            // Order matters: the final name is fixed before anything is created, the running-state
            // check precedes any insert, userGUID must be in the dictionary before the profile and
            // policy read it, the profile ID feeds the policy, and the policy ID feeds the rule.
            policyEntity["displayName"] = RenamePolicyIfDuplicated(policyEntity["displayName"], conn);

            if (IsRunningSortingState(policyEntity["lockFlag"], policyEntity["policyType"], conn))
            {
                Logger.Instance.Error("The service is in running state. import fail");
                throw new PolicyRelatedException("The service is in running state");
            }
                
            string userGUID = GetUserGuidFromDatabase(conn);
            // Add throws if userGUID is already present, so the same dictionary cannot be imported
            // twice.
            policyEntity.Add("userGUID", userGUID);
                
            string profileGUID = CreatePolicyProfile(policyEntity, conn);
            string policyGUID = CreatePolicy(policyEntity, profileGUID, conn);
            if (IsDynamicMode(policyEntity["lockFlag"]))
            {
                string ruleGUID = CreatePolicySortingRule(policyEntity, policyGUID, conn);
                Logger.Instance.Debug("Rule GUID: " + ruleGUID);
            }

            Logger.Instance.Debug(String.Format("user GUID: {0}, Profile GUID: {1}, Policy GUID: {2}", userGUID, profileGUID, policyGUID));
        }

        private string RenamePolicyIfDuplicated(string displayName, SqlConnection conn)
        {
            string resultDisplayName = displayName;
            // Appends "_COPY" until no policy has the name, one query per try; if "A" and "A_COPY"
            // both exist the result is "A_COPY_COPY".
            while(IsDuplicateDisplayName(resultDisplayName, conn))
            {
                Console.WriteLine("A policy in Control Manager already exists with the same name as the policy that was imported. The imported policy was renamed to {0}_COPY.\n", resultDisplayName);
                resultDisplayName += "_COPY";
            }

            return resultDisplayName;
        }

        private bool IsDuplicateDisplayName(string displayName, SqlConnection conn)
        {
            using (SqlCommand cmdSelect = new SqlCommand(@"SELECT ID FROM tb_sCloudPolicy WHERE DisplayName = @displayName", conn))
            {
                cmdSelect.Parameters.Add("@displayName", SqlDbType.NVarChar, 256).Value = displayName;

                using (SqlDataReader dr = cmdSelect.ExecuteReader())
                {
                    // Any matching row counts as a duplicate; the ID itself is never read.
                    if (dr.HasRows == true)
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        private bool IsRunningSortingState(string lockFlag, string policyType, SqlConnection conn)
        {
            // Only lock flags 3 and 4 query the state; every other flag returns false without
            // touching the database.
            if(IsDynamicMode(lockFlag))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Policy_GetSortingState", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // An empty policy type is sent as NULL rather than as an empty string.
                    if (policyType == string.Empty)
                    {
                        cmd.Parameters.Add("@policyType", SqlDbType.VarChar, 32).Value = System.DBNull.Value;
                    }
                    else
                    {
                        cmd.Parameters.Add("@policyType", SqlDbType.VarChar, 32).Value = policyType;
                    }

                    SqlParameter param = cmd.Parameters.Add("@result", SqlDbType.Int);
                    param.Value = -1;
                    // The -1 is a placeholder: as a ReturnValue parameter it is replaced by the
                    // procedure's return code once Fill has read the results.
                    param.Direction = ParameterDirection.ReturnValue;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        // A non-zero return code throws PolicyRelatedException carrying that code.
                        if (((int)param.Value) != 0)
                        {
                            throw new PolicyRelatedException("sp_Policy_CreatePolicyTask failed, error code: " + param.Value.ToString());
                        }

                        // Only the first row is read, RunningState must arrive as smallint for
                        // this cast, and only the value 1 stops the import.
                        if ((Int16)dt.Rows[0]["RunningState"] == 1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private string GetUserGuidFromDatabase(SqlConnection conn)
        {
            // The first user found in the _SuperUsers role supplies the GUID passed as UserID to
            // every create call.
            using (SqlCommand cmdSelect = new SqlCommand(@"SELECT Top 1 UserGuid FROM v_UserInfo WHERE RoleName = '_SuperUsers'", conn))
            {
                using (SqlDataReader dr = cmdSelect.ExecuteReader())
                {
                    string userGuid = string.Empty;
                    if (dr.Read())
                    {
                        // GetString needs the column to come back as text.
                        userGuid = dr.GetString(0);
                    }

                    // No row or an empty value ends this policy's import with
                    // PolicyRelatedException, which the batch loop catches.
                    if (userGuid == string.Empty)
                    {
                        Logger.Instance.Error("UserGUID is empty in database");
                        throw new PolicyRelatedException("UserGUID is empty in database");
                    }

                    return userGuid;
                }
            }
        }

        private string CreatePolicy(Dictionary<string, string> policyEntity, string profileGUID, SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand("sp_Policy_CreatePolicy", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 256).Value = policyEntity["displayName"];
                cmd.Parameters.Add("@ProfileID", SqlDbType.UniqueIdentifier).Value = new Guid(profileGUID);
                cmd.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = policyEntity["userGUID"];
                // Numeric parameters receive the dictionary's strings; conversion happens when the
                // command executes, so non-numeric text fails there.
                cmd.Parameters.Add("@RepeatCycleInMins", SqlDbType.Int).Value = policyEntity["repeatCycleInMins"];
                cmd.Parameters.Add("@IsActivated", SqlDbType.SmallInt).Value = 1;
                cmd.Parameters.Add("@Context", SqlDbType.NVarChar, 2048).Value = policyEntity["context"];
                cmd.Parameters.Add("@LockFlag", SqlDbType.SmallInt).Value = policyEntity["lockFlag"];
                string changelistId = policyEntity["changelistID"];
                // The indexer throws for a missing key, so changelistID must be present; empty or
                // null sends NULL, and anything else must be GUID text or the Guid constructor
                // throws.
                if (changelistId == string.Empty || changelistId == null)
                {
                    cmd.Parameters.Add("@ScopeID", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("@ScopeID", SqlDbType.UniqueIdentifier).Value = new Guid(changelistId);
                }

                SqlParameter param = cmd.Parameters.Add("@result", SqlDbType.Int);
                param.Value = -1;
                param.Direction = ParameterDirection.ReturnValue;

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    if (((int)param.Value) != 0)
                    {
                        throw new PolicyRelatedException("sp_Policy_CreatePolicy failed, error code: " + param.Value.ToString());
                    }

                    // The new policy's ID is read from the first row of the procedure's result
                    // set.
                    return dt.Rows[0]["PolicyID"].ToString();
                }
            }
        }

        private string CreatePolicyProfile(Dictionary<string, string> policyEntity, SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateProfile", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 256).Value = policyEntity["displayName"];
                // Size -1 declares nvarchar(max), so the settings text has no length cap here.
                cmd.Parameters.Add("@Settings", SqlDbType.NVarChar, -1).Value = policyEntity["settings"];
                cmd.Parameters.Add("@ActivatedSettings", SqlDbType.NVarChar, -1).Value = policyEntity["activatedSettings"];
                string productType = policyEntity["policyType"];
                // Commas become periods, e.g. "1,0" becomes "1.0", the stored form the export
                // query compares against.
                productType = productType.Replace(",", ".");
                cmd.Parameters.Add("@ProductID", SqlDbType.VarChar, 12).Value = productType;
                cmd.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = policyEntity["userGUID"];
                // The template version is always sent as "0.0".
                cmd.Parameters.Add("@TemplateVersion", SqlDbType.VarChar, 48).Value = "0.0";

                SqlParameter param = cmd.Parameters.Add("@result", SqlDbType.Int);
                param.Value = -1;
                param.Direction = ParameterDirection.ReturnValue;

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    if(((int)param.Value) != 0)
                    {
                        throw new PolicyRelatedException("sp_Policy_CreateProfile failed, error code: " + param.Value.ToString());
                    }

                    return dt.Rows[0]["ProfileID"].ToString();
                }
            }
        }

        private string CreatePolicySortingRule(Dictionary<string, string> policyEntity, string policyId, SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateSortingRule", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PolicyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyId);
                cmd.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = policyEntity["userGUID"];
                // The UI rule is read from the key ruleForUI while the query text is built from
                // ruleFromUI, so the dictionary needs both keys.
                cmd.Parameters.Add("@RuleForUI", SqlDbType.VarChar, -1).Value = policyEntity["ruleForUI"];
                cmd.Parameters.Add("@PolicyType", SqlDbType.VarChar, 32).Value = policyEntity["policyType"];

                // Invalid JSON makes JObject.Parse throw an exception that is not a
                // PolicyRelatedException, so it stops a batch.
                string ruleForQuery = ConvertRuleFromJsonToSql(policyEntity["userGUID"], policyEntity["policyType"], policyEntity["ruleFromUI"]);
                cmd.Parameters.Add("@RuleForQuery", SqlDbType.VarChar, -1).Value = ruleForQuery;

                SqlParameter resultParam = cmd.Parameters.Add("@result", SqlDbType.Int);
                resultParam.Value = 1;
                resultParam.Direction = ParameterDirection.ReturnValue;

                // The new rule's GUID comes back through this output parameter, not a result set.
                SqlParameter ruleIdParam = cmd.Parameters.Add("@RuleID", SqlDbType.UniqueIdentifier);
                ruleIdParam.Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();

                if (((int)resultParam.Value) != 0)
                {
                    throw new PolicyRelatedException("sp_Policy_CreateSortingRule failed, error code: " + resultParam.Value.ToString());
                }

                return ruleIdParam.Value.ToString();
            }
        }

        private string ConvertRuleFromJsonToSql(string userGUID, string policyType, string rule)
        {
            // Builds, as text, an exec call of sp_SCloudQueryEntityFromRule with two quoted lists;
            // it is stored as a parameter value, not run here. Each top-level property name plus a
            // comma goes into the first list; each child of the property's value adds its last
            // element plus ';' to the second, wrapped per property in doubled quotes. Values sit
            // one literal deeper, so their quotes are quadrupled and others doubled. Example:
            // {"os":[["x","win"]]} with GUID G and type T gives exec
            // [sp_SCloudQueryEntityFromRule]'os,','''win;'',','G','T'.
            JObject ruleObj = JObject.Parse(rule);
            StringBuilder parameterList = new StringBuilder("'");
            StringBuilder parameterValueList = new StringBuilder("'");
            foreach (JProperty condition in ruleObj.Properties())
            {
                var valueNode = condition.Value.First;
                parameterList.Append(condition.Name.Replace("'", "''") + ",");
                parameterValueList.Append("''");

                for (; valueNode != null; valueNode = valueNode.Next)
                {
                    string value = valueNode.Last + ";";
                    parameterValueList.Append(value.Replace("'", "''''"));
                }

                parameterValueList.Append("'',");
            }

            // With no properties both lists end up as just two quote characters.
            parameterValueList.Append("'");
            parameterList.Append("'");

            string strInput = parameterList.ToString();
            string strInputValue = parameterValueList.ToString();
            string strCommand = string.Format(@"exec [sp_SCloudQueryEntityFromRule]{0},{1},'{2}','{3}'", strInput, strInputValue, userGUID.Replace("'", "''"), policyType.Replace("'", "''"));
            Logger.Instance.Debug("Final SQL Command: " + strCommand);

            return strCommand;
        }
        #endregion

        private bool IsDynamicMode(string lockFlag)
        {
            // Only the exact strings "3" and "4" count as dynamic; no trimming or number parsing
            // is done.
            if(lockFlag == "3")
            {
                return true;
            }
            else if (lockFlag == "4")
            {
                return true;
            }

            return false;
        }
        #endregion
        /// <summary>
        /// Row shape returned by the export query; in a new array every field starts as null until
        /// filled.
        /// </summary>
        public struct PolicySettings
        {
            public string settings;
            public string activatedSettings;
            public string displayName;
        }
    }
}
