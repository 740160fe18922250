/*
 * Reads and writes the single settings record kept in tb_MDRSettings and reads a sender identifier
 * from tb_SystemInfo. Each call takes its own connection from the pool passed to the constructor.
 * GetSettings reads only the first row and AddSettings always inserts, so replacing the settings
 * needs DeleteSettings before AddSettings. The database methods catch and log their exceptions
 * instead of throwing. GetProductVersion uses no database and builds a version string from two
 * registry lookups.
 */
using log4net;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.DB;


namespace AlmeZo.CALLEDOR.Utilities.Luwak
{
    public class MDRDBUtility
    {
        private ILog m_log = LogManager.GetLogger(typeof(MDRDBUtility));

        /// <summary>
        /// Set once by the constructor. Every method draws a fresh connection from it and disposes
        /// that connection at the end of its using block, so no connection is held between calls.
        /// </summary>
        private IConnectionPool m_dbConnPool = null;
        public MDRDBUtility(IConnectionPool connPool)
        {
            m_dbConnPool = connPool;
            return;
        }

        /// <summary>
        /// Empties tb_MDRSettings with TRUNCATE, which removes every row at once. The result is 0
        /// whether or not the statement succeeds, so failures show up only in the error log.
        /// </summary>
        public int DeleteSettings()
        {
            m_log.DebugFormat("Enter MDRDBUtiltiy.DeleteSettings >>>");

            string cmd = "TRUNCATE TABLE tb_MDRSettings";

            try
            {
                using (IAutoConn dbc = this.m_dbConnPool.GetConnection())
                {
                    using (SqlCommand sqlCmd = new SqlCommand(cmd, dbc.SqlConn))
                    {
                        sqlCmd.CommandType = System.Data.CommandType.Text;
                        sqlCmd.CommandTimeout = 30;

                        sqlCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("[MDRDBUtiltiy.DeleteSettings] Exception:{0}", exc.ToString());
            }

            m_log.DebugFormat("Leave MDRDBUtiltiy.DeleteSettings <<<");
            return 0;
        }

        /// <summary>
        /// Inserts one row with Enabled fixed at 1 and RegisterTime taken from the local clock.
        /// Returns 0 on success and -1 if the connection or the insert throws. A null Recipients or
        /// a null list is stored as an empty string.
        /// </summary>
        public int AddSettings(RegisterSettings param)
        {
            m_log.DebugFormat("Enter MDRDBUtiltiy.AddSettings >>>");

            string cmd = "INSERT INTO tb_MDRSettings (ServerAddress, AutoApproval, Recipient_Users, Recipient_Groups, RegisterTime, Enabled) " +
                         "VALUES(@serverAddr, @autoApproval, @users, @groups, @registerTime, 1)";
            string strGroups = string.Empty;
            string strUsers = string.Empty;

            // group and user
            if ((null != param.Recipients) && (null != param.Recipients.SelectedContactGroupList))
            {
                strGroups = param.Recipients.SelectedContactGroupList;
            }
            if ((null != param.Recipients) && (null != param.Recipients.SelectedUserAccountList))
            {
                strUsers = param.Recipients.SelectedUserAccountList;
            }

            // convert group string
            char[] splitter = { ';' };
            // Group names are split on ';', blank entries are dropped, and each name gets a '(G)'
            // prefix and a trailing ';'. For example, "Sales;;Ops" becomes "(G)Sales;(G)Ops;", and
            // an empty list stays empty. User names are stored as given, without a prefix.
            string[] strs = strGroups.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sb = new StringBuilder();
            foreach (string item in strs)
            {
                sb.Append("(G)");
                sb.Append(item);
                sb.Append(";");
            }
            strGroups = sb.ToString();

            try
            {
                using (IAutoConn dbc = this.m_dbConnPool.GetConnection())
                {
                    using (SqlCommand sqlCmd = new SqlCommand(cmd, dbc.SqlConn))
                    {
                        sqlCmd.CommandType = System.Data.CommandType.Text;
                        sqlCmd.CommandTimeout = 30;

                        sqlCmd.Parameters.Add(new SqlParameter("@serverAddr", SqlDbType.NVarChar, 256)).Value = param.ServerAddr;
                        // Only a value equal to true is stored as bit 1; anything else is stored
                        // as 0.
                        sqlCmd.Parameters.Add(new SqlParameter("@autoApproval", SqlDbType.Bit, 1025)).Value = ((param.AutoApprove == true) ? 1 : 0);
                        sqlCmd.Parameters.Add(new SqlParameter("@users", SqlDbType.VarChar, 1024)).Value = strUsers;
                        sqlCmd.Parameters.Add(new SqlParameter("@groups", SqlDbType.VarChar, 1024)).Value = strGroups;
                        sqlCmd.Parameters.Add(new SqlParameter("@registerTime", SqlDbType.DateTime)).Value = System.DateTime.Now;

                        sqlCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("[MDRDBUtiltiy.AddSettings] Exception:{0}", exc.ToString());
                return -1;
            }

            m_log.DebugFormat("Leave MDRDBUtiltiy.AddSettings <<<");

            return 0;
        }

        /// <summary>
        /// Resets the three ref outputs to empty or false, then fills them from the first row of
        /// tb_MDRSettings. Returns false only when an exception was caught. An empty table still
        /// returns true with the defaults, which MDRSettings treats as unregistered.
        /// </summary>
        public bool GetSettings(ref string strServerAddress, ref bool bEnabled, ref bool bAutoApproval)
        {
            m_log.DebugFormat("Enter MDRDBUtiltiy.GetSettings >>>");

            strServerAddress = string.Empty;
            bEnabled = false;
            bAutoApproval = false;

            bool isOK = true;
            try
            {
                // NOLOCK reads without waiting on locks held by concurrent writers, such as a
                // truncate followed by an insert. The trade-off is that it may see uncommitted
                // data.
                string cmd = "SELECT * FROM tb_MDRSettings WITH(NOLOCK)";
                using (IAutoConn dbc = this.m_dbConnPool.GetConnection())
                {
                    using (SqlCommand sqlCmd = new SqlCommand(cmd, dbc.SqlConn))
                    {
                        sqlCmd.CommandType = System.Data.CommandType.Text;
                        sqlCmd.CommandTimeout = 30;

                        using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
                        {
                            using (DataTable dt = new DataTable())
                            {
                                da.Fill(dt);

                                if (dt.Rows.Count > 0)
                                {
                                    DataRow dr = dt.Rows[0];
                                    // A bit column arrives in the DataTable as a Boolean whose
                                    // string form is "True" or "False", hence the lowercase
                                    // comparison. A NULL becomes an empty string and reads as
                                    // false.
                                    bEnabled = (dr["Enabled"].ToString().ToLower() == "true");
                                    bAutoApproval = (dr["AutoApproval"].ToString().ToLower() == "true");
                                    strServerAddress = dr["ServerAddress"].ToString();

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                isOK = false;
                m_log.ErrorFormat("[MDRDBUtiltiy.GetSettings] Exception:{0}", exc.ToString());
            }

            m_log.DebugFormat("Leave MDRDBUtiltiy.GetSettings <<<");
            return isOK;
        }

        /// <summary>
        /// Reads MDR_SenderGUID from the first row of tb_SystemInfo into the ref argument, which
        /// stays empty when the table has no rows. Returns false only when an exception was caught.
        /// </summary>
        public bool GetSenderGUID(ref string strSenderGUID)
        {
            m_log.DebugFormat("Enter MDRDBUtiltiy.GetSenderGUID >>>");
            strSenderGUID = string.Empty;

            bool isOK = true;
            try
            {
                string cmd = "SELECT * FROM tb_SystemInfo WITH(NOLOCK)";
                using (IAutoConn dbc = this.m_dbConnPool.GetConnection())
                {
                    using (SqlCommand sqlCmd = new SqlCommand(cmd, dbc.SqlConn))
                    {
                        sqlCmd.CommandType = System.Data.CommandType.Text;
                        sqlCmd.CommandTimeout = 30;

                        using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
                        {
                            using (DataTable dt = new DataTable())
                            {
                                da.Fill(dt);

                                if (dt.Rows.Count > 0)
                                {
                                    strSenderGUID = dt.Rows[0]["MDR_SenderGUID"].ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                isOK = false;
                m_log.ErrorFormat("[MDRDBUtiltiy.GetSenderGUID] Exception:{0}", exc.ToString());
            }

            m_log.DebugFormat("Leave MDRDBUtiltiy.GetSenderGUID {0} <<<", strSenderGUID);
            return isOK;
        }

        /// <summary>
        /// Joins the registry's display version and build number with a dot, so "3.2" and "105"
        /// give "3.2.105". The result is always 0. If either lookup throws, the output stays empty
        /// and the error is only logged.
        /// </summary>
        public int GetProductVersion(ref string strProductVersion)
        {
            strProductVersion = string.Empty;
            try
            {
                string strDispVer = CommonRegistry.GetCalledorDisplayVersion();
                string strBuildNum = CommonRegistry.GetCalledorBuildNumber();
                strProductVersion = string.Format("{0}.{1}", strDispVer, strBuildNum);
            }
            catch (Exception exc)
            {
                this.m_log.ErrorFormat("Exception:{0}", exc.ToString());
            }

            return 0;
        }
    } // end class
} // end namespace
