/*
 * Wraps the three SQL Server operations the migration needs: reading policies below version 2
 * together with their profile rows, and updating one policy row or one profile row. Each method
 * builds its own connection from the stored connection string and disposes it before returning, so
 * calls share no connection state. The read logs SQL errors and rethrows them, while both updates
 * log them and return false, leaving the caller to decide whether to go on.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace PolicyMigrationTool
{
    class PolicyDBWrapper
    {
        /// <summary>
        /// Given once at construction and reused by every method to open a fresh connection.
        /// </summary>
        private String m_connString;

        public PolicyDBWrapper(String connString)
        {
            m_connString = connString;
        }

        public DataTable GetPreviousPolicy(String strPolicyName)
        {
            SqlConnection sqlCN = new SqlConnection(m_connString);

            // ISNULL counts a missing PolicyVersion as 0, so policies never migrated and those
            // written as 0 or 1 are returned, while rows at 2 or above are left out. NOLOCK lets
            // the read go ahead without waiting on other writers' locks.
            String sqlCommand = @"SELECT p.DisplayName,
                                    p.PolicyID,
                                    p.ProfileID,
                                    p.UserID,
                                    p.PolicyVersion, 
                                    r.ProductID,
                                    r.ActivatedSettings,
                                    r.Settings
                            FROM tb_sCloudPolicy AS p WITH(NOLOCK)
                            INNER JOIN tb_sCloudPolicyProfile AS r WITH(NOLOCK )
                            ON  ( p.ProfileID = r.ProfileID )
                            WHERE ISNULL(p.PolicyVersion, 0) < 2";

            // An empty name adds no filter and returns every eligible policy; a non-empty name
            // narrows the result to an exact DisplayName match. The argument must not be null,
            // because its Length is read.
            if (strPolicyName.Length > 0)
            {
                sqlCommand += " AND p.DisplayName = @PolicyName";
            }          

            using (sqlCN)
            {
                try
                {                    
                    using (SqlCommand cmd = new SqlCommand(sqlCommand, sqlCN))
                    {
                        // Tested with the same condition as the WHERE clause, so the @PolicyName
                        // placeholder always has a value when it appears in the text.
                        if (strPolicyName.Length > 0)
                        {
                            cmd.Parameters.Add("@PolicyName", SqlDbType.NVarChar).Value = strPolicyName;
                        }

                        sqlCN.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable tbl = new DataTable();
                            // Load reads every row while the reader is still open, so the returned
                            // table can still be used after the connection is disposed.
                            tbl.Load(reader);
                            return tbl;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Logger.Instance.ErrorFormat("SQL Exception: {0}", ex.Message);
                    // After logging, the exception goes up to the caller; Main does not catch it,
                    // so a failed read ends the run before any row is updated.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Writes one policy's migration result. A malformed strPolicyID makes new Guid throw
        /// FormatException, which is not caught here, because only SqlException turns into false.
        /// It returns true even when no row matches, because the affected row count is not checked.
        /// </summary>
        public bool UpdatePolicy(String strPolicyID, int iPolicyVersion, int iDeviations, int isInherited)
        {
            Logger.Instance.DebugFormat("Update policy. PolicyID: {0}, PolicyVersion:{1}, Deviations:{2}, isInherited:{3}", strPolicyID, iPolicyVersion, iDeviations, isInherited);

            SqlConnection sqlCN = new SqlConnection(m_connString);
            String sqlCommand = @"UPDATE tb_sCloudPolicy SET 
                                        PolicyVersion = @policyVersion,
                                        isInherited = @isInherited,
                                        Deviations = @deviations
                                 WHERE PolicyID = @policyID";
            using (sqlCN)
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand(sqlCommand, sqlCN))
                    {
                        cmd.Parameters.Add("@policyID", SqlDbType.UniqueIdentifier).Value = new Guid(strPolicyID);
                        cmd.Parameters.Add("@isInherited", SqlDbType.Int).Value = isInherited;
                        cmd.Parameters.Add("@deviations", SqlDbType.Int).Value = iDeviations;
                        cmd.Parameters.Add("@policyVersion", SqlDbType.Int).Value = iPolicyVersion;

                        sqlCN.Open();
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (SqlException ex)
                {
                    Logger.Instance.ErrorFormat("SQL Exception: {0}", ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Stores the generated managed settings JSON on one profile row. The same rules as
        /// UpdatePolicy apply: a malformed ID throws, a SqlException gives false, and a run that
        /// matches no row still returns true.
        /// </summary>
        public bool UpdateProfile(String strProfileID, String strManagedSettings)
        {
            Logger.Instance.DebugFormat("Update profile. ProfileID: {0}, ManagedSettings:{1}", strProfileID, strManagedSettings);

            SqlConnection sqlCN = new SqlConnection(m_connString);
            String sqlCommand = @"UPDATE tb_sCloudPolicyProfile SET 
                                        ManagedSettings = @managedSetting
                                 WHERE ProfileID = @profileID";
            using (sqlCN)
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand(sqlCommand, sqlCN))
                    {
                        cmd.Parameters.Add("@profileID", SqlDbType.UniqueIdentifier).Value = new Guid(strProfileID);
                        // Size -1 maps the parameter to NVARCHAR(MAX), so long JSON is sent
                        // without a length limit.
                        cmd.Parameters.Add("@managedSetting", SqlDbType.NVarChar, -1).Value = strManagedSettings;

                        sqlCN.Open();
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (SqlException ex)
                {
                    Logger.Instance.ErrorFormat("SQL Exception: {0}", ex.Message);
                    return false;
                }
            }
        }
    }
}
