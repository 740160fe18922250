/*
 * Calls user-favorite stored procedures on SQL Server, opening one short-lived connection per
 * call. The three Get methods send the user's Guid and menu ids, fill a DataTable, and return it
 * only when the procedure's return code is 0. On a non-zero code, or on an exception caught inside
 * the try block, they log and return null. The Add and Delete methods run a non-query procedure
 * and return 0 on success, the procedure's own non-zero code, or -4 for a caught exception. The
 * methods share nothing but the logger, so they can be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    #region MenuFavriteWrapper
    public class MenuFavriteWrapper
    {
        /// <summary>
        /// One logger is shared by all the static methods.
        /// </summary>
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MenuFavriteWrapper));

        /// <summary>
        /// Returns the menu rows the procedure selects for the user under parentMenuId, narrowed by
        /// menuId when one is given. An empty table means success with no rows, while null means
        /// failure.
        /// </summary>
        public static DataTable GetUserMenu(string connStr, string userID, string parentMenuId, string menuId)
        {
            DataTable dt = null;
            // The connection string is parsed here, outside the try block, so a malformed one
            // throws to the caller instead of turning into a null result.
            SqlConnection conn = new SqlConnection(connStr);

            using (conn)
            {
                using (SqlCommand selectCommand = new SqlCommand("sp_UserFavorite_GetMenu", conn))
                {
                    try
                    {
                        // Setting Select Command
                        selectCommand.CommandType = CommandType.StoredProcedure;
                        // userID must be a Guid string of 32 hex digits, optionally with hyphens.
                        // A null or badly formed value throws inside the try, is logged, and gives
                        // null.
                        selectCommand.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                        // The parameter's size is 10, so a longer parentMenuId is cut to its first
                        // 10 characters when sent.
                        selectCommand.Parameters.Add("@parentMenuId", SqlDbType.VarChar, 10).Value = parentMenuId;
                        // @menuId is sent only for a non-empty menuId; null or "" leaves the
                        // parameter out of the call entirely.
                        if (menuId!=null && menuId.Length > 0)
                        {
                            selectCommand.Parameters.Add("@menuId", SqlDbType.VarChar, 10).Value = menuId;
                        }

                        // The ReturnValue direction carries the procedure's RETURN code. The
                        // preset value is replaced once the procedure runs, and 0 is read as
                        // success below.
                        SqlParameter returnParam = selectCommand.Parameters.Add("@result", SqlDbType.Int);
                        returnParam.Value = -1;
                        returnParam.Direction = ParameterDirection.ReturnValue;

                        // With the connection already open, Fill leaves it open, and the using
                        // block closes it.
                        conn.Open();

                        // Open Connection Execute and Get DataSet
                        dt = new DataTable();
                        using (SqlDataAdapter adapter = new SqlDataAdapter(selectCommand))
                        {
                            adapter.Fill(dt);
                            // The return value is set only once the result set has been read to
                            // the end, which Fill does before returning, so it is checked after
                            // Fill. Rows already filled are dropped when the code is not 0.
                            if ((int)returnParam.Value != 0)
                            {
                                m_log.ErrorFormat("{0}: sp_UserFavorite_GetMenu 'Invalid parameter' failure. Error code: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, returnParam.Value);
                                dt = null;
                            }
                        }
                    }
                    catch (SqlException sqlE)
                    {
                        // SQL errors, such as a missing procedure or a timeout, are logged by
                        // message only and give null.
                        m_log.ErrorFormat("{0}: SQL Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, sqlE.Message);
                        dt = null;
                    }
                    catch (Exception e)
                    {
                        // Other failures, including the Guid parse, also give null, so the caller
                        // sees one failure value for every caught error.
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        dt = null;
                    }
                }
            }

            return dt;
        }

        public static DataTable GetUserHelp(string connStr, string userID, string menuId)
        {
            m_log.Debug("MenuListDatabaseWrapper: Enter GetUserHelp()");

            DataTable dt = null;
            SqlConnection conn = new SqlConnection(connStr);

            using (conn)
            {
                using (SqlCommand selectCommand = new SqlCommand("sp_UserFavorite_GetHelp", conn))
                {
                    try
                    {
                        // Setting Select Command
                        selectCommand.CommandType = CommandType.StoredProcedure;
                        selectCommand.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                        selectCommand.Parameters.Add("@menuId", SqlDbType.VarChar, 10).Value = menuId;

                        SqlParameter returnParam = selectCommand.Parameters.Add("@result", SqlDbType.Int);
                        returnParam.Value = -1;
                        returnParam.Direction = ParameterDirection.ReturnValue;

                        conn.Open();

                        // Open Connection Execute and Get DataSet
                        dt = new DataTable(); 
                        using (SqlDataAdapter adapter = new SqlDataAdapter(selectCommand))
                        {
                            adapter.Fill(dt);
                            // Only a return code of 0 keeps the filled table; for example, a
                            // RETURN of 1 logs that code and gives null.
                            if ((int)returnParam.Value != 0)
                            {
                                m_log.ErrorFormat("{0}: sp_UserFavorite_GetHelp 'Invalid parameter' failure. Error code: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, returnParam.Value);
                                dt = null;
                            }
                        }
                    }
                    catch (SqlException sqlE)
                    {
                        m_log.ErrorFormat("{0}: SQL Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, sqlE.Message);
                        dt = null;
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        dt = null;
                    }
                }
            }

            m_log.Debug("MenuListDatabaseWrapper: Leave GetUserHelp()");

            return dt;
        }
        public static DataTable GetUserFavoriteMenu(string connStr, string userID)
        {
            m_log.Debug("MenuListDatabaseWrapper: Enter GetUserFavoriteMenu()");

            DataTable dt = null;
            SqlConnection conn = new SqlConnection(connStr);

            using (conn)
            {
                using (SqlCommand selectCommand = new SqlCommand("sp_UserFavorite_GetFavoriteMenu", conn))
                {
                    try
                    {
                        // Setting Select Command
                        selectCommand.CommandType = CommandType.StoredProcedure;
                        selectCommand.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);

                        SqlParameter returnParam = selectCommand.Parameters.Add("@result", SqlDbType.Int);
                        // The preset here is -4 instead of -1; either way the procedure's RETURN
                        // overwrites it before it is read.
                        returnParam.Value = -4;
                        returnParam.Direction = ParameterDirection.ReturnValue;

                        conn.Open();

                        // Open Connection Execute and Get DataSet
                        dt = new DataTable();
                        using (SqlDataAdapter adapter = new SqlDataAdapter(selectCommand))
                        {
                            adapter.Fill(dt);
                            if ((int)returnParam.Value != 0)
                            {
                                m_log.ErrorFormat("{0}: sp_UserFavorite_GetFavoriteMenu 'Invalid parameter' failure. Error code: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, returnParam.Value);
                                dt = null;
                            }
                        }
                    }
                    catch (SqlException sqlE)
                    {
                        m_log.ErrorFormat("{0}: SQL Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, sqlE.Message);
                        dt = null;
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        dt = null;
                    }
                }
            }

            m_log.Debug("MenuListDatabaseWrapper: Leave GetUserFavoriteMenu()");

            return dt;
        }

        /// <summary>
        /// Returns 0 when the procedure returns 0 and the procedure's own code when that is
        /// non-zero. Any exception caught below gives -4, so a procedure that itself returns -4
        /// looks the same as a caught exception.
        /// </summary>
        public static int AddLinkToFavorite(string connStr, string userID, string menuId)
        {
            m_log.Debug("MenuListDatabaseWrapper: Enter AddLinkToFavorite()");

            // The result starts at 0 and changes only on failure, so success needs no explicit
            // assignment.
            int result = 0;
            SqlConnection conn = new SqlConnection(connStr);

            using (conn)
            {
                using (SqlCommand selectCommand = new SqlCommand("sp_UserFavorite_AddLink", conn))
                {
                    try
                    {
                        // Setting Select Command
                        selectCommand.CommandType = CommandType.StoredProcedure;
                        selectCommand.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                        selectCommand.Parameters.Add("@menuId", SqlDbType.VarChar, 10).Value = menuId;

                        SqlParameter returnParam = selectCommand.Parameters.Add("@result", SqlDbType.Int);
                        returnParam.Value = -4;
                        returnParam.Direction = ParameterDirection.ReturnValue;

                        conn.Open();

                        // Execute Command
                        selectCommand.ExecuteNonQuery();

                        // ExecuteNonQuery returns only after the procedure ends, so the return
                        // code is ready to read here.
                        if ((int)returnParam.Value != 0)
                        {
                            m_log.ErrorFormat("{0}: sp_UserFavorite_AddLink 'Invalid parameter' failure. Error code: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, returnParam.Value);

                            // The non-zero code is passed through unchanged; for example, a RETURN
                            // of 2 makes this method return 2.
                            result = (int)returnParam.Value;
                        }
                    }
                    catch (SqlException sqlE)
                    {
                        m_log.ErrorFormat("{0}: SQL Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, sqlE.Message);
                        // -4 marks a caught exception; the exception itself is only logged.
                        result = -4;
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        result = -4;
                    }
                }
            }

            m_log.Debug("MenuListDatabaseWrapper: Leave AddLinkToFavorite()");

            return result;
        }

        /// <summary>
        /// Mirrors AddLinkToFavorite with the delete procedure, giving the same results: 0, the
        /// procedure's code, or -4.
        /// </summary>
        public static int DeleteLinkFromFavorite(string connStr, string userID, string menuId)
        {
            m_log.Debug("MenuListDatabaseWrapper: Enter DeleteLinkFromFavorite()");

            int result = 0;
            SqlConnection conn = new SqlConnection(connStr);

            using (conn)
            {
                using (SqlCommand selectCommand = new SqlCommand("sp_UserFavorite_DeleteLink", conn))
                {
                    try
                    {
                        // Setting Select Command
                        selectCommand.CommandType = CommandType.StoredProcedure;
                        selectCommand.Parameters.Add("@userID", SqlDbType.UniqueIdentifier).Value = new Guid(userID);
                        selectCommand.Parameters.Add("@menuId", SqlDbType.VarChar, 10).Value = menuId;

                        SqlParameter returnParam = selectCommand.Parameters.Add("@result", SqlDbType.Int);
                        returnParam.Value = -4;
                        returnParam.Direction = ParameterDirection.ReturnValue;

                        conn.Open();

                        // Execute Command
                        selectCommand.ExecuteNonQuery();

                        // A non-zero RETURN is logged and handed back as the result.
                        if ((int)returnParam.Value != 0)
                        {
                            m_log.ErrorFormat("{0}: sp_UserFavorite_DeleteLink 'Invalid parameter' failure. Error code: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, returnParam.Value);

                            result = (int)returnParam.Value;
                        }
                    }
                    catch (SqlException sqlE)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, sqlE.Message);
                        // SQL exceptions and other exceptions alike map to -4.
                        result = -4;
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        result = -4;
                    }
                }
            }

            m_log.Debug("MenuListDatabaseWrapper: Leave DeleteLinkFromFavorite()");

            // 0 here means the procedure ran and returned 0.
            return result;
        }
    }
    #endregion
}
