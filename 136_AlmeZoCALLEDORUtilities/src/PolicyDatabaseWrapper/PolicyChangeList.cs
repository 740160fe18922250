/*
 * Wraps SQL Server stored procedures in static methods; each one opens its own connection, binds
 * the caller's strings as typed parameters, runs one procedure and, in most cases, returns its
 * rows as a DataTable. Every call except the one in DeleteChangeList also binds a return-value
 * parameter. Once the rows are read, a nonzero status (for the entity check, a negative one)
 * becomes a PolicyDatabaseWrapperException carrying that code. A SqlException is logged and
 * rethrown unchanged. The logger is the only state the methods share, so they keep nothing between
 * calls and need no call order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public static class PolicyChangeList
    {
        /// <summary>
        /// Only SqlExceptions are written to this log, and each is rethrown afterwards.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PolicyChangeList));

        /// <summary>
        /// Returns every row that sp_Policy_CreateChangeList selects; CreateChangeListByID runs the
        /// same procedure but keeps only one value.
        /// </summary>
        public static DataTable CreateChangeList(string connStr, string userID, string productID)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateChangeList", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // new Guid throws FormatException for malformed text and ArgumentNullException
                    // for null; neither is a SqlException, so it leaves the method without being
                    // logged.
                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    // The explicit size of 12 caps what is sent, so a longer productID is cut to
                    // 12 characters rather than rejected.
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;

                    // With ReturnValue direction this receives the procedure's RETURN status; it
                    // is not matched by name to any procedure parameter, and the -1 seed is
                    // replaced when the call completes.
                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    // Opened before Fill so the adapter uses this connection and leaves it open;
                    // the using block closes it afterwards.
                    aConn.Open();

                    dataTable = new DataTable();
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        // Fill reads every row and closes the reader, and only then is the return
                        // status in pResult available to the check below.
                        dataAdapter.Fill(dataTable);

                        // Any nonzero status, positive or negative, counts as failure; for example
                        // RETURN 2 throws with ErrorCode 2, and the filled table is never
                        // returned.
                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_CreateChangeList 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // ToString logs the stack trace as well as the message, where the other methods
                // log only ex.Message.
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }

            return dataTable;
        }        

        /// <summary>
        /// Returns the changeID column of the first row that sp_Policy_CreateChangeList selects, in
        /// place of the whole table.
        /// </summary>
        public static string CreateChangeListByID(string connStr, string userID, string productID)
        {
            string changeID = string.Empty;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateChangeList", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    // The table can be disposed at the end of this block because the one string
                    // needed is copied out of it first.
                    using (DataTable dataTable = new DataTable())
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataAdapter.Fill(dataTable);

                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_CreateChangeList 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }

                        // Needs at least one row, or Rows[0] throws IndexOutOfRangeException, and
                        // a value that casts to string; DBNull or a Guid-typed column throws
                        // InvalidCastException.
                        changeID = (string)dataTable.Rows[0]["changeID"];
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return changeID;
        }

        /// <summary>
        /// Reads one change list page by page; changeID is required, and the four paging and
        /// sorting arguments are optional.
        /// </summary>
        public static DataTable GetChangeList(string connStr, string userID, string productID, string changeID, int startIndex, int pageCount, string sortByField, string sortDirection)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_GetChangeList", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;
                    // Unlike in GetEvaluatedScope, changeID is always parsed here, so null or
                    // empty text throws rather than being left out.
                    cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    // A zero or negative value leaves the parameter out entirely. The procedure
                    // must then declare a default for it, or the call fails with a SqlException.
                    // For example, startIndex 0 with pageCount 25 sends only @pageCount.
                    if (startIndex > 0)
                    {
                        cmd.Parameters.Add("@startIndex", SqlDbType.Int).Value = startIndex;
                    }
                    if (pageCount > 0)
                    {
                        cmd.Parameters.Add("@pageCount", SqlDbType.Int).Value = pageCount;
                    }
                    // Null and empty strings are both skipped; otherwise the text goes as a
                    // parameter value of up to 32 characters, and longer text is cut.
                    if (sortByField != null && sortByField.Length > 0)
                    {
                        cmd.Parameters.Add("@sortByField", SqlDbType.VarChar, 32).Value = sortByField;
                    }
                    if (sortDirection != null && sortDirection.Length > 0)
                    {
                        // The 8-character size caps the direction text sent.
                        cmd.Parameters.Add("@sortDirection", SqlDbType.VarChar, 8).Value = sortDirection;
                    }

                    // Bound last, after the optional parameters, and read only after Fill below.
                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    // Created before the adapter so that the reference returned at the end is the
                    // filled table.
                    dataTable = new DataTable();
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataAdapter.Fill(dataTable);

                        // A nonzero status throws, and the rows already filled are dropped with
                        // the table.
                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_GetChangeList 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }
        /// <summary>
        /// Binds no productID: only the user and change GUIDs are sent, and both are required.
        /// </summary>
        public static DataTable GetChangeListTotalCount(string connStr, string userID, string changeID)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_GetChangeListTotalCount", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    // changeID is parsed unconditionally, so an empty string throws
                    // FormatException before the connection opens.
                    cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    dataTable = new DataTable();
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        // Whatever rows the procedure selects are returned as they are, with no
                        // check on how many there are.
                        dataAdapter.Fill(dataTable);

                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_GetChangeListTotalCount 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }
        /// <summary>
        /// changeID and policyID may each be null or empty, in which case that parameter is not
        /// sent; the paging and sorting rules match GetChangeList.
        /// </summary>
        public static DataTable GetEvaluatedScope(string connStr, string userID, string productID, string changeID, string policyID, int startIndex, int pageCount, string sortByField, string sortDirection)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_GetEvaluatedScope", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;
                    // Only non-empty text is parsed, so only a value that is actually supplied has
                    // to be valid GUID text.
                    if (changeID != null && changeID.Length > 0)
                    {
                        cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    }
                    // A non-empty policyID is parsed the same way, and malformed text throws
                    // FormatException.
                    if (policyID != null && policyID.Length > 0)
                    {
                        cmd.Parameters.Add("@policyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                    }
                    if (startIndex > 0)
                    {
                        cmd.Parameters.Add("@startIndex", SqlDbType.Int).Value = startIndex;
                    }
                    if (pageCount > 0)
                    {
                        cmd.Parameters.Add("@pageCount", SqlDbType.Int).Value = pageCount;
                    }
                    // The 32- and 8-character caps and the skip on null or empty text are the same
                    // as in GetChangeList.
                    if (sortByField != null && sortByField.Length > 0)
                    {
                        cmd.Parameters.Add("@sortByField", SqlDbType.VarChar, 32).Value = sortByField;
                    }
                    if (sortDirection != null && sortDirection.Length > 0)
                    {
                        cmd.Parameters.Add("@sortDirection", SqlDbType.VarChar, 8).Value = sortDirection;
                    }

                    // The status check below treats any nonzero RETURN as failure.
                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    dataTable = new DataTable();
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataAdapter.Fill(dataTable);

                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_GetEvaluatedScope 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }
        /// <summary>
        /// Binds the same user, product, change and policy parameters as GetEvaluatedScope, with
        /// the same optional handling, but with no paging or sorting.
        /// </summary>
        public static DataTable GetEvaluatedScopeTotalCount(string connStr, string userID, string productID, string changeID, string policyID)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_GetEvaluatedScopeTotalCount", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;
                    // Empty or null changeID is left out rather than parsed.
                    if (changeID != null && changeID.Length > 0)
                    {
                        cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    }
                    if (policyID != null && policyID.Length > 0)
                    {
                        cmd.Parameters.Add("@policyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                    }

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    dataTable = new DataTable();
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        // The rows are returned untouched, with no single count value taken from
                        // them.
                        dataAdapter.Fill(dataTable);

                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_GetEvaluatedScopeTotalCount 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }
        /// <summary>
        /// Passes entityValues as one string and treeType as a plain int. userID, productID and
        /// changeID are required, and policyID is optional.
        /// </summary>
        public static DataTable AddEntityByChangeID(string connStr, string userID, string productID, string changeID, int treeType, string entityValues, string policyID)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_AddEntityByChangeID", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;
                    cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    // treeType goes through unchecked, so zero and negative values reach the
                    // procedure as they are.
                    cmd.Parameters.Add("@treeType", SqlDbType.Int).Value = treeType;
                    // Size -1 maps to varchar(max), so entityValues is sent whole with no length
                    // cap.
                    cmd.Parameters.Add("@entityValue", SqlDbType.VarChar, -1).Value = entityValues;
                    if (policyID != null && policyID.Length > 0)
                    {
                        cmd.Parameters.Add("@policyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                    }

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    // Here the table is created inside the adapter block; a nonzero status still
                    // throws and the partly filled table is dropped.
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataTable = new DataTable();
                        dataAdapter.Fill(dataTable);

                        // Positive and negative codes are handled alike here; only the entity
                        // check below tells them apart.
                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_AddEntityByChangeID 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }

        /// <summary>
        /// Binds only the user, the change and the entity text; no product or policy is sent, and
        /// all three values are required.
        /// </summary>
        public static DataTable RemoveChangeRequest(string connStr, string userID, string changeID, string entityValues)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_RemoveChangeRequest", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    // Sent as varchar(max), like in AddEntityByChangeID, with null passed through
                    // as given.
                    cmd.Parameters.Add("@entityValue", SqlDbType.VarChar, -1).Value = entityValues;

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataTable = new DataTable();
                        dataAdapter.Fill(dataTable);

                        // Any nonzero status becomes the thrown ErrorCode, for example -1 gives
                        // ErrorCode -1.
                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_RemoveChangeRequest 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }

        /// <summary>
        /// Takes the same parameters as AddEntityByChangeID without treeType; policyID is optional
        /// and the other IDs are required.
        /// </summary>
        public static DataTable RemoveEntityByChangeID(string connStr, string userID, string productID, string changeID, string entityValues, string policyID)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_RemoveEntityByChangeID", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;
                    cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    cmd.Parameters.Add("@entityValue", SqlDbType.VarChar, -1).Value = entityValues;
                    // A null or empty policyID is simply not sent, while malformed text throws
                    // before the connection opens.
                    if (policyID != null && policyID.Length > 0)
                    {
                        cmd.Parameters.Add("@policyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                    }

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        dataTable = new DataTable();
                        dataAdapter.Fill(dataTable);

                        // Rows filled before the check are returned only when the status is
                        // exactly 0.
                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_RemoveEntityByChangeID 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }

        /// <summary>
        /// No return-value parameter is bound, so the outcome depends only on whether a
        /// SqlException is raised; the method returns 0 whenever the call completes.
        /// </summary>
        public static int DeleteChangeList(string connStr, string userID, string changeID)
        {
            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_DeleteChangeList", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    // Both IDs are required; an empty or malformed string throws FormatException
                    // before any database work.
                    cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);

                    aConn.Open();

                    // The affected-row count from ExecuteNonQuery is not used.
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return 0;
        }

        /// <summary>
        /// Maps the return status to a result object instead of a table: a positive status sets
        /// Result to 1, zero returns the object built with ActionResult(0) unchanged, and a
        /// negative status throws.
        /// </summary>
        public static PolicyDatabaseCommonUtility.ActionResult CheckEntityByChangeID(string connStr, string userID, string productID, string changeID, int treeType, string entityValues, string policyID)
        {
            PolicyDatabaseCommonUtility.ActionResult retObj = new ActionResult(0);
            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_CheckEntityByChangeID", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;
                    cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    cmd.Parameters.Add("@treeType", SqlDbType.Int).Value = treeType;
                    cmd.Parameters.Add("@entityValue", SqlDbType.VarChar, -1).Value = entityValues;
                    if (policyID != null && policyID.Length > 0)
                    {
                        cmd.Parameters.Add("@policyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                    }

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    // No rows are read; the return status is in pResult as soon as ExecuteNonQuery
                    // returns.
                    cmd.ExecuteNonQuery();                    

                    // For example, RETURN 3 gives Result 1, RETURN 0 leaves retObj untouched, and
                    // RETURN -2 throws with ErrorCode -2.
                    if ((int)pResult.Value > 0)
                    {
                        retObj.Result = 1;
                    }
                    else if ((int)pResult.Value < 0)
                    {
                        throw new PolicyDatabaseWrapperException(
                                    String.Format("{0}: sp_Policy_AddEntityByChangeID 'Invalid parameter' failure. Error code: {1}",
                                        MethodBase.GetCurrentMethod().Name,
                                        pResult.Value),
                                    (int)pResult.Value);
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return retObj;
        }

        /// <summary>
        /// userID and productID are required, while changeID and policyID are optional, as in
        /// GetEvaluatedScopeTotalCount.
        /// </summary>
        public static DataTable GetTargetURLList(string connStr, string userID, string productID, string changeID, string policyID)
        {
            DataTable dataTable = null;

            try
            {
                using (SqlConnection aConn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand("sp_Policy_GetTargetUrlList", aConn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                    cmd.Parameters.Add("@productID", SqlDbType.VarChar, 12).Value = productID;
                    // Left out when empty, so the procedure must have a default for @changeID.
                    if (changeID != null && changeID.Length > 0)
                    {
                        cmd.Parameters.Add("@changeID", SqlDbType.UniqueIdentifier).Value = new Guid(changeID);
                    }
                    if (policyID != null && policyID.Length > 0)
                    {
                        cmd.Parameters.Add("@policyID", SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                    }

                    SqlParameter pResult = cmd.Parameters.Add("@result", SqlDbType.Int);
                    pResult.Value = -1;
                    pResult.Direction = ParameterDirection.ReturnValue;

                    aConn.Open();

                    dataTable = new DataTable();
                    using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                    {
                        // The adapter fills the table with whatever result set the procedure
                        // selects.
                        dataAdapter.Fill(dataTable);

                        if ((int)pResult.Value != 0)
                        {
                            throw new PolicyDatabaseWrapperException(
                                String.Format("{0}: sp_Policy_GetTargetUrlList 'Invalid parameter' failure. Error code: {1}",
                                    MethodBase.GetCurrentMethod().Name,
                                    pResult.Value),
                                (int)pResult.Value);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught, so the wrapper exception thrown above passes
                // through without being logged.
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }

            return dataTable;
        }
    }
}
