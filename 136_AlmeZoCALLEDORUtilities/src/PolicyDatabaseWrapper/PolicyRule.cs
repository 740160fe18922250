/*
 * Wraps the database's sorting-rule stored procedures so callers can create, update, list,
 * bulk-delete and reorder rules by passing plain strings. Every method follows the same path:
 * build a stored-procedure command, bind typed parameters, run it, then read the procedure's
 * integer return code and turn any nonzero code into a PolicyDatabaseWrapperException carrying
 * that code. Create and update also pass the UI rule text through
 * PolicyUtility.ConvertRuleFromJSONToSQL and store both the original and the converted text.
 * Overloads taking a SqlConnection reuse the caller's connection, while the connection-string
 * overloads open and dispose their own. SqlExceptions are logged and rethrown unchanged, and no
 * other exception type is caught here.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    /// <summary>
    /// Holds no state besides the logger, and each call builds and disposes its own command.
    /// </summary>
    public static class PolicyRule
    {
        /// <summary>
        /// Receives SqlException messages from every method and, at debug level, the converted
        /// query text from both UpdateRule overloads.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PolicyRule));

        public static string CreateRule(SqlConnection conn, string policyID, string userID, string ruleForUI, string policyType)
        {
            string ruleID = string.Empty;

            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateSortingRule", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // new Guid throws FormatException for malformed text and ArgumentNullException
                    // for null before any database work, and the catch below does not log either
                    // exception.
                    cmd.Parameters.Add("@PolicyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                    cmd.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = userID;
                    cmd.Parameters.Add("@RuleForUI", SqlDbType.NVarChar, -1).Value = ruleForUI;
                    // The converted query is built from the same userID, policyType and ruleForUI,
                    // so both stored forms come from one input. An exception from the conversion
                    // propagates before the command runs.
                    string ruleForQuery = PolicyUtility.ConvertRuleFromJSONToSQL(userID, policyType, ruleForUI);
                    cmd.Parameters.Add("@RuleForQuery", SqlDbType.NVarChar, -1).Value = ruleForQuery;
                    cmd.Parameters.Add("@PolicyType", SqlDbType.VarChar, 32).Value = policyType;
                    // This parameter is bound as the ReturnValue, so the preset 1 is overwritten
                    // by the procedure's RETURN code once the command runs; 0 means success.
                    SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                    result.Value = 1;
                    result.Direction = ParameterDirection.ReturnValue;
                    SqlParameter pRuleID = cmd.Parameters.Add("@RuleID", SqlDbType.UniqueIdentifier);
                    pRuleID.Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // Any nonzero code, for example a procedure returning 2, becomes an exception
                    // whose message and code both carry 2, and no rule ID is returned.
                    if ((int)result.Value != 0)
                    {
                        string errMsg = string.Format("{0}: sp_Policy_CreateSortingRule 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, result.Value);
                        throw new PolicyDatabaseWrapperException(errMsg, (int)result.Value);
                    }
                    // Output parameters are filled only after ExecuteNonQuery. If the procedure
                    // leaves @RuleID unset, its value is DBNull, and DBNull's ToString gives an
                    // empty string, matching the initial ruleID.
                    ruleID = pRuleID.Value.ToString();
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is logged here, with the method name taken by reflection. A
                // bare throw keeps the original stack trace.
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return ruleID;
        }

        /// <summary>
        /// Uses the same procedure, parameters and checks as the connection overload, but opens a
        /// fresh connection from connStr and disposes it on exit, including when an exception is
        /// thrown.
        /// </summary>
        public static string CreateRule(string connStr, string policyID, string userID, string ruleForUI, string policyType)
        {
            string ruleID = string.Empty;

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateSortingRule", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PolicyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                        cmd.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = userID;
                        cmd.Parameters.Add("@RuleForUI", SqlDbType.NVarChar, -1).Value = ruleForUI;
                        string ruleForQuery = PolicyUtility.ConvertRuleFromJSONToSQL(userID, policyType, ruleForUI);
                        cmd.Parameters.Add("@RuleForQuery", SqlDbType.NVarChar, -1).Value = ruleForQuery;
                        cmd.Parameters.Add("@PolicyType", SqlDbType.VarChar, 32).Value = policyType;
                        SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                        pResult.Value = 1;
                        pResult.Direction = ParameterDirection.ReturnValue;
                        SqlParameter pRuleID = cmd.Parameters.Add("@RuleID", SqlDbType.UniqueIdentifier);
                        pRuleID.Direction = ParameterDirection.Output;
                        // The connection is opened only after every parameter is bound, so it
                        // stays open just for the execution.
                        conn.Open();
                        cmd.ExecuteNonQuery();

                        if ((int)pResult.Value != 0)
                        {
                            string errMsg = string.Format("{0}: sp_Policy_CreateSortingRule 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, pResult.Value);
                            throw new PolicyDatabaseWrapperException(errMsg, (int)pResult.Value);
                        }
                        ruleID = pRuleID.Value.ToString();
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return ruleID;
        }

        public static bool UpdateRule(SqlConnection conn, string userID, string ruleID, string ruleForUI, string policyType)
        {
            bool isUpdated = false;

            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Policy_UpdateSortingRule", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@RuleID", SqlDbType.UniqueIdentifier).Value = new Guid(ruleID);
                    cmd.Parameters.Add("@RuleForUI", SqlDbType.NVarChar, -1).Value = ruleForUI;
                    string ruleForQuery = PolicyUtility.ConvertRuleFromJSONToSQL(userID, policyType, ruleForUI);
                    // Logged at debug level only, so the generated text appears only when that
                    // level is enabled for this logger.
                    m_logger.DebugFormat("Query:({0})", ruleForQuery);
                    cmd.Parameters.Add("@RuleForQuery", SqlDbType.NVarChar, -1).Value = ruleForQuery;

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = 1;
                    pResult.Direction = ParameterDirection.ReturnValue;
                    SqlParameter pIsUpdated = cmd.Parameters.Add("@IsUpdated", SqlDbType.Bit);
                    pIsUpdated.Value = 0;
                    pIsUpdated.Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    if ((int)pResult.Value != 0)
                    {
                        string errMsg = string.Format("{0}: sp_Policy_UpdateSortingRule 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, pResult.Value);
                        throw new PolicyDatabaseWrapperException(errMsg, (int)pResult.Value);
                    }
                    // The cast requires the procedure to have set @IsUpdated. A DBNull value would
                    // throw InvalidCastException rather than yield false.
                    isUpdated = (bool)pIsUpdated.Value;
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return isUpdated;
        }

        /// <summary>
        /// Connection-string form of UpdateRule with the same parameters and checks; its own
        /// connection is opened just before execution and disposed on exit.
        /// </summary>
        public static bool UpdateRule(string connStr, string userID, string ruleID, string ruleForUI, string policyType)
        {
            bool isUpdated = false;

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_UpdateSortingRule", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@RuleID", SqlDbType.UniqueIdentifier).Value = new Guid(ruleID);
                        cmd.Parameters.Add("@RuleForUI", SqlDbType.NVarChar, -1).Value = ruleForUI;
                        string ruleForQuery = PolicyUtility.ConvertRuleFromJSONToSQL(userID, policyType, ruleForUI);
                        m_logger.DebugFormat("Query:({0})", ruleForQuery);
                        cmd.Parameters.Add("@RuleForQuery", SqlDbType.NVarChar, -1).Value = ruleForQuery;
                        SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                        pResult.Value = 1;
                        pResult.Direction = ParameterDirection.ReturnValue;
                        SqlParameter pIsUpdated = cmd.Parameters.Add("@IsUpdated", SqlDbType.Bit);
                        pIsUpdated.Value = 0;
                        pIsUpdated.Direction = ParameterDirection.Output;
                        conn.Open();
                        cmd.ExecuteNonQuery();

                        if ((int)pResult.Value != 0)
                        {
                            string errMsg = string.Format("{0}: sp_Policy_UpdateSortingRule 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, pResult.Value);
                            throw new PolicyDatabaseWrapperException(errMsg, (int)pResult.Value);
                        }
                        isUpdated = (bool)pIsUpdated.Value;
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return isUpdated;
        }

        /// <summary>
        /// Lists a policy's rules as the rows of the procedure's result set, in a table named
        /// RuleList whose columns come from that result set.
        /// </summary>
        public static DataTable GetRulesByPolicyID(string connStr, string policyID)
        {
            DataTable ruleTable = new DataTable("RuleList");

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_GetSortingRules", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PolicyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                        SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                        result.Value = 1;
                        result.Direction = ParameterDirection.ReturnValue;
                        conn.Open();
                        // Fill reads the result set through the already-opened connection and
                        // leaves it open; the using block for conn closes it afterwards.
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ruleTable);
                            // The return code is checked after Fill because SQL Server delivers
                            // return and output values only after the result set has been read. If
                            // the code is nonzero, the filled rows are discarded along with the
                            // exception.
                            if ((int)result.Value != 0)
                            {
                                string errMsg = string.Format("{0}: sp_Policy_GetSortingRules 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, result.Value);
                                throw new PolicyDatabaseWrapperException(errMsg, (int)result.Value);
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return ruleTable;
        }

        public static int DeleteRulesByPolicyID(string connStr, string policyIDs, string policyType)
        {
            int deletedRows = 0;

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_DeleteSortingRuleByPolicyID", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The IDs are passed as one varchar(max) string and are not parsed here,
                        // so the separator and any validation are left to the procedure. Unlike
                        // the other methods, malformed IDs raise no FormatException on the client.
                        cmd.Parameters.Add("@PolicyIDs", SqlDbType.VarChar, -1).Value = policyIDs;
                        cmd.Parameters.Add("@PolicyType", SqlDbType.VarChar, 32).Value = policyType;
                        SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                        result.Value = 1;
                        result.Direction = ParameterDirection.ReturnValue;
                        SqlParameter pDeletedRows = cmd.Parameters.Add("@DeletedRows", SqlDbType.Int);
                        pDeletedRows.Value = 0;
                        pDeletedRows.Direction = ParameterDirection.Output;
                        conn.Open();
                        cmd.ExecuteNonQuery();

                        if ((int)result.Value != 0)
                        {
                            string errMsg = string.Format("{0}: sp_Policy_DeleteSortingRuleByPolicyID 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, result.Value);
                            throw new PolicyDatabaseWrapperException(errMsg, (int)result.Value);
                        }
                        // The cast to int requires the procedure to set @DeletedRows; 0 means the
                        // call succeeded but matched no rules.
                        deletedRows = (int)pDeletedRows.Value;
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return deletedRows;
        }

        /// <summary>
        /// Sends a list of rule IDs to the reorder procedure and returns the result set it produces
        /// as a table named RuleList.
        /// </summary>
        public static DataTable ReorderRules(string connStr, string ruleIDs, string policyType)
        {
            DataTable ruleTable = new DataTable("RuleList");

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_ReorderSortingRule", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The ID list is one string, and the procedure interprets its order and
                        // format; nothing here checks it.
                        cmd.Parameters.Add("@RuleIDs", SqlDbType.VarChar, -1).Value = ruleIDs;
                        cmd.Parameters.Add("@PolicyType", SqlDbType.VarChar, 32).Value = policyType;
                        SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                        result.Value = 1;
                        result.Direction = ParameterDirection.ReturnValue;
                        conn.Open();
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ruleTable);
                            // As in GetRulesByPolicyID, the return code is read only after Fill
                            // has consumed the results, and a nonzero code discards the filled
                            // table.
                            if ((int)result.Value != 0)
                            {
                                string errMsg = string.Format("{0}: sp_Policy_ReorderSortingRule 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, result.Value);
                                throw new PolicyDatabaseWrapperException(errMsg, (int)result.Value);
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return ruleTable;
        }
    }
}
