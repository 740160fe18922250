/*
 * Stores and reads one DDCloud settings record in SQL Server through stored procedures, and reads
 * a default server URL from the system configuration XML. The only state is the connection string
 * given to the constructor; each database method opens and disposes its own connection, so the
 * methods can be called in any order. GetSettings, UpsertSettings and DeleteSettings log any
 * exception and rethrow it. UpdateLastSampleAnalysisTime writes only the analysis timestamp and
 * logs failures without rethrowing them.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Net.Sockets;
using SocksSharp;
using System.Web.Security;

using log4net;
using System.Reflection;

namespace AlmeZo.CALLEDOR.Utilities.DDCloud
{
    /// <summary>
    /// The numeric values are set explicitly, so each member keeps its number even if members are
    /// reordered.
    /// </summary>
    public enum PullStatus
    {
        NotStarted = 0,
        Finished = 1,
        Timeout = 2
    };

    public class DDCloudSettingsManager
    {
        /// <summary>
        /// One static logger is shared by every instance of this class.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(DDCloudSettingsManager));
        /// <summary>
        /// Connection string handed to a new SqlConnection in each database method; connections are
        /// never kept between calls.
        /// </summary>
        private string m_conn;

        public DDCloudSettingsManager(string connectionStr)
        {
            m_conn = connectionStr;
        }

        /// <summary>
        /// If the procedure returns no rows, the freshly constructed DDCloudSettings is returned
        /// with none of its fields set here.
        /// </summary>
        public DDCloudSettings GetSettings()
        {
            m_log.DebugFormat(">>>> Enter {0}", MethodBase.GetCurrentMethod().Name);
            DDCloudSettings ddcSetting = new DDCloudSettings();
            try
            {
                using (SqlConnection _conn = new SqlConnection(m_conn))
                {
                    using (SqlCommand _cmd = new SqlCommand("sp_DDCloud_QuerySettings", _conn))
                    {
                        using (DataTable _dt = new DataTable())
                        {
                            _cmd.CommandType = CommandType.StoredProcedure;
                            _conn.Open();

                            // The adapter uses the connection opened just above and fills the
                            // table with the procedure's result set.
                            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
                                _da.Fill(_dt);

                            // The break ends the loop after the first row, so any further rows
                            // returned by the procedure are ignored.
                            foreach (DataRow dr in _dt.Rows)
                            {
                                // A NULL column turns into an empty string through ToString, and
                                // int.Parse then throws FormatException, which the catch below
                                // logs and rethrows.
                                ddcSetting.EnableStatus = int.Parse(dr["EnableStatus"].ToString());
                                ddcSetting.ClientUUID = dr["ClientUUID"].ToString();
                                ddcSetting.ApiKey = dr["ApiKey"].ToString();
                                ddcSetting.ApiServer = dr["ApiServer"].ToString();
                                ddcSetting.FileSandboxQuota = int.Parse(dr["FileSandboxQuota"].ToString());
                                ddcSetting.FileSandboxInstance = int.Parse(dr["FileSandboxInstance"].ToString());
                                ddcSetting.TMCMAC = dr["TMCMAC"].ToString();
                                ddcSetting.DDCloudAC = dr["DDCloudAC"].ToString();
                                // The timestamp stays a string exactly as the database returns it;
                                // UpdateLastSampleAnalysisTime writes it back as a string too.
                                ddcSetting.LastSampleAnalysisTime = dr["LastSampleAnalysisTime"].ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                // A bare throw keeps the original stack trace for the caller after logging.
                throw;
            }
            m_log.DebugFormat("<<<< Leave {0}", MethodBase.GetCurrentMethod().Name);
            return ddcSetting;
        }

        /// <summary>
        /// Returns the same object it was given without changing it. LastSampleAnalysisTime is not
        /// sent here; only UpdateLastSampleAnalysisTime writes that value.
        /// </summary>
        public DDCloudSettings UpsertSettings(DDCloudSettings ddcSetting, bool bUpdateCreateTime = false)
        {
            m_log.DebugFormat(">>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            try
            {
                using (SqlConnection _conn = new SqlConnection(m_conn))
                {
                    using (SqlCommand _cmd = new SqlCommand("sp_DDCloud_UpsertSettings", _conn))
                    {
                        _cmd.CommandType = CommandType.StoredProcedure;
                        // The flag goes to the procedure as a bit, so false is 0 and true is 1.
                        _cmd.Parameters.Add("@bUpdateCreateTime", SqlDbType.Bit).Value = bUpdateCreateTime;
                        _cmd.Parameters.Add("@EnableStatus", SqlDbType.SmallInt).Value = ddcSetting.EnableStatus;
                        // A size of -1 makes the parameter varchar(max), so these strings have no
                        // length limit on the client side.
                        _cmd.Parameters.Add("@ClientUUID", SqlDbType.VarChar, -1).Value = ddcSetting.ClientUUID;
                        _cmd.Parameters.Add("@ApiKey", SqlDbType.VarChar, -1).Value = ddcSetting.ApiKey;
                        _cmd.Parameters.Add("@ApiServer", SqlDbType.VarChar, -1).Value = ddcSetting.ApiServer;
                        _cmd.Parameters.Add("@FileSandboxQuota", SqlDbType.Int).Value = ddcSetting.FileSandboxQuota;
                        _cmd.Parameters.Add("@FileSandboxInstance", SqlDbType.Int).Value = ddcSetting.FileSandboxInstance;
                        _cmd.Parameters.Add("@TMCMAC", SqlDbType.VarChar, -1).Value = ddcSetting.TMCMAC;
                        _cmd.Parameters.Add("@DDCloudAC", SqlDbType.VarChar, -1).Value = ddcSetting.DDCloudAC;
                        _conn.Open();
                        _cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            m_log.DebugFormat("<<<< Leave {0}", MethodBase.GetCurrentMethod().Name);
            return ddcSetting;
        }

        /// <summary>
        /// Takes no parameters; the stored procedure alone decides which rows are removed.
        /// </summary>
        public void DeleteSettings()
        {
            m_log.DebugFormat(">>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            try
            {
                using (SqlConnection _conn = new SqlConnection(m_conn))
                {
                    using (SqlCommand _cmd = new SqlCommand("sp_DDCloud_DeleteSettings", _conn))
                    {
                        _cmd.CommandType = CommandType.StoredProcedure;
                        _conn.Open();
                        _cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            m_log.DebugFormat("<<<< Leave {0}", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Unlike the other database methods, this one catches every exception and only logs it, so
        /// callers get no sign that the update failed.
        /// </summary>
        public void UpdateLastSampleAnalysisTime(String lastSampleAnalysisTime)
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            using (SqlConnection _conn = new SqlConnection(m_conn))
            {
                try
                {
                    // Opening inside the try means a failure to connect is also logged and
                    // swallowed.
                    _conn.Open();
                    using (SqlCommand _cmd = new SqlCommand("sp_DDCloud_UpdateLastSampleAnalysisTime", _conn))
                    {
                        _cmd.CommandType = CommandType.StoredProcedure;

                        // Size 30 caps the text that is sent: a longer value is cut to its first
                        // 30 characters before the procedure sees it.
                        _cmd.Parameters.Add("@LastSampleAnalysisTime", SqlDbType.VarChar, 30).Value = lastSampleAnalysisTime;

                        _cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    m_log.ErrorFormat("[DDCloud SO] {0} >>>> Enter {1} : Execute sp_DDCloud_UpdateLastSampleAnalysisTime, SQL Exception: {2} ", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
                catch (Exception ex)
                {
                    // Any non-SQL exception is logged with its stack trace as well, and the method
                    // still returns normally.
                    m_log.ErrorFormat("[DDCloud SO] {0} >>>> Enter {1} : Exception: {2}\n{3} ", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
                }
            }
            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Loads the configuration file again on every call, with no caching, and returns the value
        /// stored under the m_DDCloud_DefaultServerURL parameter.
        /// </summary>
        public string GetDefaultServerURL()
        {
            AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper _systemCfgXml = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
            _systemCfgXml.LoadFromFile("");
            return _systemCfgXml.GetValueByParameterName("m_DDCloud_DefaultServerURL");
        }
    }
}
