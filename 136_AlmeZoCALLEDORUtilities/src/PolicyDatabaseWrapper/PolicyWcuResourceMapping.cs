/*
 * Keeps policy-to-resource mappings in the database through stored procedures, one row set per
 * component name of a managed setting. The create and delete methods run over a connection the
 * caller has already opened, issuing one procedure call per setting detail with that detail's
 * resource ids joined into a comma list. Deleting by a policy id list opens its own connection. A
 * last helper turns a JSON string into a PolicyProfileManagedSetting, logging the input and the
 * parsed result.
 */
using System;
using log4net;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using PolicyDatabaseWrapper.Common.PolicyDataModels;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public static class PolicyWcuResourceMapping
    {
        static readonly ILog m_logger = LogManager.GetLogger(typeof(PolicyWcuResourceMapping));

        /// <summary>
        /// conn must already be open; this method neither opens nor closes it, so the caller owns
        /// it. Details are sent in list order, one call each, and if one call fails the earlier
        /// calls have already run and nothing here undoes them.
        /// </summary>
        public static void CreatePolicyWcuResourceMapping(SqlConnection conn, string productId, string policyId, global::PolicyDatabaseWrapper.Common.PolicyDataModels.PolicyProfileManagedSetting managedSettings, short isInherited)
        {
            string resourceIdlist = string.Empty;
            try
            {
                m_logger.DebugFormat("{0}: sp_Policy_CreatePolicyWcuResourceMapping -->>", MethodBase.GetCurrentMethod().Name);
                foreach (global::PolicyDatabaseWrapper.Common.PolicyDataModels.PolicyProfileManagedSettingDetail setting in managedSettings.managedSettingsDetails)
                {
                    if (setting.resourceIds != null && setting.resourceIds.Count > 0)
                    {
                        // For example, resourceIds ["r1","r2"] becomes "r1,r2"; a null or empty
                        // list leaves the empty string.
                        resourceIdlist = string.Join(",", setting.resourceIds.ToArray());
                    }

                    using (SqlCommand cmd = new SqlCommand("sp_Policy_CreatePolicyWcuResourceMapping", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PRODUCTID", SqlDbType.VarChar, 12).Value = productId;
                        cmd.Parameters.Add("@POLICYID", SqlDbType.Char, 36).Value = policyId;
                        cmd.Parameters.Add("@WCUNAME", SqlDbType.VarChar, 50).Value = setting.wcomponent_name;
                        cmd.Parameters.Add("@RESOURCEID_LIST", SqlDbType.VarChar, -1).Value = resourceIdlist;
                        cmd.Parameters.Add("@ISINHERITED", SqlDbType.SmallInt).Value = isInherited;
                        cmd.ExecuteNonQuery();
                    }

                    // The reset makes a following detail with no resource ids send an empty list
                    // instead of repeating this detail's list.
                    resourceIdlist = string.Empty;
                }

                m_logger.DebugFormat("{0}: sp_Policy_CreatePolicyWcuResourceMapping <<--", MethodBase.GetCurrentMethod().Name);
            }
            catch (SqlException sqlex)
            {
                // Only SqlException reaches this log, written with full text and stack. Other
                // exceptions, such as a NullReferenceException from null managedSettingsDetails,
                // pass through unlogged.
                m_logger.ErrorFormat("{0}: sp_Policy_CreatePolicyWcuResourceMapping Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Uses the same loop, parameters and open-connection rule as
        /// CreatePolicyWcuResourceMapping, but sends each detail to
        /// sp_Policy_DeletePolicyWcuResourceMappingByNonExistedResourceIdList. Which rows go is
        /// decided by that procedure.
        /// </summary>
        public static void DeletePolicyWcuResourceMapping(SqlConnection conn, string productId, string policyId, global::PolicyDatabaseWrapper.Common.PolicyDataModels.PolicyProfileManagedSetting managedSettings, short isInherited)
        {
            string resourceIdlist = string.Empty;
            try
            {
                foreach (global::PolicyDatabaseWrapper.Common.PolicyDataModels.PolicyProfileManagedSettingDetail setting in managedSettings.managedSettingsDetails)
                {
                    if (setting.resourceIds != null && setting.resourceIds.Count > 0)
                    {
                        resourceIdlist = string.Join(",", setting.resourceIds.ToArray());
                    }

                    using (SqlCommand cmd = new SqlCommand("sp_Policy_DeletePolicyWcuResourceMappingByNonExistedResourceIdList", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PRODUCTID", SqlDbType.VarChar, 12).Value = productId;
                        cmd.Parameters.Add("@POLICYID", SqlDbType.Char, 36).Value = policyId;
                        cmd.Parameters.Add("@WCUNAME", SqlDbType.VarChar, 50).Value = setting.wcomponent_name;
                        cmd.Parameters.Add("@RESOURCEID_LIST", SqlDbType.VarChar, -1).Value = resourceIdlist;
                        cmd.Parameters.Add("@ISINHERITED", SqlDbType.SmallInt).Value = isInherited;
                        cmd.ExecuteNonQuery();
                    }

                    // The reset has the same reason as in the create method: a later detail
                    // without ids must not reuse this list.
                    resourceIdlist = string.Empty;
                }
            }
            catch (SqlException sqlex)
            {
                m_logger.ErrorFormat("{0}: sp_Policy_DeletePolicyWcuResourceMappingByNonExistedResourceIdList Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Opens and disposes its own connection and makes a single call. policyIdList is passed
        /// unchanged as one VARCHAR(MAX) parameter (size -1), so splitting or parsing the list is
        /// left to the procedure.
        /// </summary>
        public static void DeletePolicyWcuResourceMappingByPolicyId(string connStr, string policyIdList)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_DeletePolicyWcuResourceMappingByPolicyIdList", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@POLICYIDLIST", SqlDbType.VarChar, -1).Value = policyIdList;
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Parses the JSON with Json.NET. The JSON text "null" yields null, which is returned as
        /// is. Any exception, including one for malformed JSON, is logged in full and rethrown.
        /// </summary>
        public static PolicyProfileManagedSetting GetPolicyWcuResourceMappingFromManagedSettings(string managedSetting)
        {
            PolicyProfileManagedSetting retSet = null;
            try
            {
                m_logger.DebugFormat("{0}: managedSetting string: {1}", MethodBase.GetCurrentMethod().Name, managedSetting);
                retSet = JsonConvert.DeserializeObject<PolicyProfileManagedSetting>(managedSetting);
                // The result is re-serialized for this log line even when debug logging is off,
                // because the arguments are evaluated before DebugFormat is called.
                m_logger.DebugFormat("{0}: DeserializeObject PolicyProfileManagedSetting: {1}", MethodBase.GetCurrentMethod().Name, JsonConvert.SerializeObject(retSet));
                return retSet;
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("{0}: PolicyProfileManagedSetting: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
        }
    }
}
