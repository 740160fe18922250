/*
 * Static helpers that run SQL Server stored procedures for a policy management server, plus one
 * string reformatting routine. Read methods fill a DataTable or a SystemInfo from a procedure's
 * result set, and update methods send parameters and read the procedure's integer return value.
 * Each database method opens its own SqlConnection from the caller's connection string and
 * disposes it before returning, so the methods can be called in any order and share only the
 * static logger and decrypter. WSIAssignDDAnMaster also writes to the system configuration XML.
 * WSIGetServer merges proxy settings from ProxyList, then either decrypts or masks every password
 * field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Globalization;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility
{
	/// <summary>
	/// Holds no instance state. Every member is static, and the database methods take the
	/// connection string on each call rather than keeping one.
	/// </summary>
	public class ServerCommonUtility
	{
		/// <summary>
		/// One logger for the whole class. Most error paths log through it before they rethrow or
		/// swallow the exception.
		/// </summary>
		private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(ServerCommonUtility));
		/// <summary>
		/// A single shared instance that WSIGetServer uses for every NewDecryptStr call on stored
		/// passwords.
		/// </summary>
		private static AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt m_endecrypter = new AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt();

		/// <summary>
		/// Returns the rows of sp_Policy_GetConnectionInfo for one target in a table named
		/// "ConnectionInfo". If nothing matches, the table is empty rather than null. Only
		/// SqlException is logged here; any other exception passes up unlogged.
		/// </summary>
		public static System.Data.DataTable GetConnectionInfo(string connStr, string targetGuid)
		{
			System.Data.DataTable dt = new System.Data.DataTable("ConnectionInfo");
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_Policy_GetConnectionInfo", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						// Size 36 fits a GUID written as text with hyphens, for example
						// "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".
						cmd.Parameters.Add("@TargetGuid", System.Data.SqlDbType.VarChar, 36).Value = targetGuid;
                        // The connection is opened before Fill, so the adapter leaves it open, and
                        // the enclosing using block closes it.
                        conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							adapter.Fill(dt);
						}
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					// The error is logged with its exception and then rethrown, so the caller
					// still sees the failure.
					m_logger.Error(string.Format(" SQL Exception : GetConnectionInfo : sp_Policy_GetConnectionInfo"), ex);
					throw ex;
				}
			}

			return dt;
		}

		/// <summary>
		/// Regroups a hyphenated GUID string into 12-8-4-4-4 groups. Any string whose first hyphen
		/// is not at index 8 comes back unchanged, and that includes a string with no hyphen at
		/// all.
		/// </summary>
		public static string GUIDConvertToTUID(string strID)
		{
			string strTUID = string.Empty;
			// All hyphens are stripped first. A standard 36-character GUID gives 32 characters,
			// which are enough for the substrings below.
			strTUID = strID.Replace("-", "");
			// The check runs on the original string, not on the stripped copy. A null input has
			// already thrown on Replace above.
			if (strID.IndexOf('-', 0) != 8)
				return strID;
			// For example, "12345678-9abc-def0-1234-56789abcdef0" strips to
			// "123456789abcdef0123456789abcdef0" and becomes
			// "123456789abc-def01234-5678-9abc-def0". A stripped string shorter than 32 characters
			// makes Substring throw.
			strTUID = strTUID.Substring(0, 12) + "-" + strTUID.Substring(12, 8) + "-" + strTUID.Substring(20, 4) + "-" + strTUID.Substring(24, 4) + "-" + strTUID.Substring(28, 4);
			return strTUID;
		}


		/// <summary>
		/// Get management server system information
		/// </summary>
		/// <param name="connStr"></param>
		/// <returns></returns>
		public static SystemInfo GetSystemInfo(string connStr)
		{
			// Builds SystemInfo from the first row of sp_Policy_GetSystemInfo. Any exception,
			// including an empty result, is logged with its full text and rethrown.
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);
			SystemInfo systemInfo = new SystemInfo();

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_Policy_GetSystemInfo", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							using (System.Data.DataTable dt = new System.Data.DataTable())
							{
								sda.Fill(dt);
								// Rows[0] assumes the procedure returns at least one row. If it
								// returns none, the indexer throws, and the catch below logs and
								// rethrows that.
								systemInfo.Guid = dt.Rows[0]["SYS_SystemID"].ToString();
								// The display name comes from the local machine's host name, not
								// from the database row.
								systemInfo.DisplayName = IPGlobalProperties.GetIPGlobalProperties().HostName;
								systemInfo.ConsoleURL = string.Format("{0}://{1}:{2}/WebApp/Login.aspx",
									dt.Rows[0]["SYS_Protocol"].ToString(),
									dt.Rows[0]["SYS_HostName"].ToString(),
									dt.Rows[0]["SYS_Port"].ToString());
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
					throw ex;
				}
			}

			return systemInfo;
		}

		/// <summary>
		/// WSISetScheduleTaskHeartBeatFreqSaas
		///   update the interval for checking online status every five seconds before users log Deep Security manager in.
		/// </summary>
		/// <param name="connStr">db connection string</param>
		///  <param name="iTypeChange">interval type</param>
		public static int WSISetScheduleTaskHeartBeatFreqSaas(string connStr, SAASHEARTBEAT iTypeChange)
		{
			// Starts at 0, and that value is what the caller gets back when any exception is
			// caught below.
			int iResult = 0;

			m_logger.DebugFormat("WSISetScheduleTaskHeartBeatFreqSaas iTypeChange Info:{0} ", iTypeChange.ToString());
			try
			{
				System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);
				using (conn)
				{
					try
					{
						using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_WSI_UpdateScheduleTaskFreqHeartBeatSaas", conn))
						{
							cmd.CommandType = System.Data.CommandType.StoredProcedure;
							// The enum goes to the procedure as its underlying integer value.
							cmd.Parameters.Add("@TypeChange",System.Data.SqlDbType.Int).Value = (int)iTypeChange;
							
							
							// A return-value parameter. It receives the procedure's RETURN status
							// after ExecuteNonQuery, so the -1 assigned here is only a
							// placeholder.
							System.Data.SqlClient.SqlParameter prmResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
							prmResult.Value = -1;
							prmResult.Direction = System.Data.ParameterDirection.ReturnValue;

							conn.Open();
							cmd.ExecuteNonQuery();
							// The method reports 6 once the procedure has run without an
							// exception. The return-value parameter is not consulted.
							iResult = 6;
						}
					}
					catch (System.Data.SqlClient.SqlException ex)
					{
						// The SqlException is logged and rethrown into the outer catch. There it
						// is logged a second time and swallowed, so a database failure reaches the
						// caller as 0, not as an exception.
						m_logger.ErrorFormat("{0}:WSISetScheduleTaskHeartBeatFreqSaas Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorFormat("{0}: WSISetScheduleTaskHeartBeatFreqSaas Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
			}

			return iResult;
		}

		/// <summary>
		/// ://WSI_UpdateServerDetailStatus
		/// </summary>
		/// <param name="connStr"></param>
		/// <param name="serverID"></param>
		/// <param name="statusInfo"></param>
		/// <returns></returns>
		public static int UpdateServerDetailStatus(string connStr, string serverID, JObject statusInfo)
		{
			// Unlike the other update methods, this one has no try/catch. Parse failures, the
			// ArgumentException for bad metrics and SQL errors all propagate to the caller.
			int result = 0;
			// One variable is reused as the TryParse output for every metric, so it only holds the
			// value of the metric currently being read.
			float checknum = 0.00f;
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			// The current culture is logged because the metric strings are parsed with the
			// invariant culture, whatever culture the server runs under.
			m_logger.InfoFormat("__UpdateServerDetailStatus__: CultureInfo= {0}", CultureInfo.CurrentCulture.Name);

			using (conn)
			{
				using (SqlCommand cmd = new SqlCommand("sp_UpdateServerDetailStatus", conn))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// The JSON must contain a "status" member that parses as an int. Without it,
					// the first metric check below throws before anything is sent.
					cmd.Parameters.Add("@ServerID", System.Data.SqlDbType.VarChar, 36).Value = serverID;
					
					// A metric key may be left out only when status is 101, and the column is then
					// sent as NULL. For any other status a missing key or a non-numeric value raises
					// the ArgumentException. A JSON number is read as text in the invariant culture,
					// as the string conversion of a token gives it.
					if ((statusInfo["disk_now"] == null) && (int.Parse(statusInfo["status"].ToString()) == 101))
					{
						cmd.Parameters.Add("@DiskUsage", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
					}
					else if (float.TryParse((string)statusInfo["disk_now"], NumberStyles.Float, CultureInfo.InvariantCulture, out checknum))
					{
                        // Incoming numbers are parsed and written back with the invariant culture,
                        // so "12.5" is stored as "12.5" on a comma-decimal server too. The
                        // VarChar(10) size limits the text to ten characters.
                        string diskUsage = checknum.ToString(CultureInfo.InvariantCulture);
                        cmd.Parameters.Add("@DiskUsage", System.Data.SqlDbType.VarChar, 10).Value = diskUsage;
						m_logger.DebugFormat("__UpdateServerDetailStatus__: checknum(disk_now) = {0}", diskUsage);
					}
					else
					{
						throw new ArgumentException("Invalid data format. It should be floating point.");
					}

					// Each remaining metric follows the same rule as disk_now: it may be NULL only
					// when status is 101, it is parsed as an invariant float, and it is sent back
					// as invariant text.
					if ((statusInfo["disk_total"] == null) && (int.Parse(statusInfo["status"].ToString()) == 101))
					{
						cmd.Parameters.Add("@DiskTotal", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
					}
					else if (float.TryParse((string)statusInfo["disk_total"], NumberStyles.Float, CultureInfo.InvariantCulture, out checknum))
					{
						cmd.Parameters.Add("@DiskTotal", System.Data.SqlDbType.VarChar, 10).Value = checknum.ToString(CultureInfo.InvariantCulture);
                    }
					else
					{
						throw new ArgumentException("Invalid data format. It should be floating point.");
					}

					if ((statusInfo["disk_percent"] == null) && (int.Parse(statusInfo["status"].ToString()) == 101))
					{
						cmd.Parameters.Add("@DiskPercent", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
					}
					else if (float.TryParse((string)statusInfo["disk_percent"], NumberStyles.Float, CultureInfo.InvariantCulture, out checknum))
					{
						cmd.Parameters.Add("@DiskPercent", System.Data.SqlDbType.VarChar, 10).Value = checknum.ToString(CultureInfo.InvariantCulture);
                    }
					else
					{
						throw new ArgumentException("Invalid data format. It should be floating point.");
					}

					if ((statusInfo["cpu_average"] == null) && (int.Parse(statusInfo["status"].ToString()) == 101))
					{
						cmd.Parameters.Add("@CPUUsage", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
					}
					else if (float.TryParse((string)statusInfo["cpu_average"], NumberStyles.Float, CultureInfo.InvariantCulture, out checknum))
					{
						cmd.Parameters.Add("@CPUUsage", System.Data.SqlDbType.VarChar, 10).Value = checknum.ToString(CultureInfo.InvariantCulture);
                    }
					else
					{
						throw new ArgumentException("Invalid data format. It should be floating point.");
					}

					if ((statusInfo["memory_now"] == null) && (int.Parse(statusInfo["status"].ToString()) == 101))
					{
						cmd.Parameters.Add("@MemoryUsage", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
					}
					else if (float.TryParse((string)statusInfo["memory_now"], NumberStyles.Float, CultureInfo.InvariantCulture, out checknum))
					{
						cmd.Parameters.Add("@MemoryUsage", System.Data.SqlDbType.VarChar, 10).Value = checknum.ToString(CultureInfo.InvariantCulture);
                    }
					else
					{
						throw new ArgumentException("Invalid data format. It should be floating point.");
					}

					if ((statusInfo["memory_total"] == null) && (int.Parse(statusInfo["status"].ToString()) == 101))
					{
						cmd.Parameters.Add("@MemoryTotal", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
					}
					else if (float.TryParse((string)statusInfo["memory_total"], NumberStyles.Float, CultureInfo.InvariantCulture, out checknum))
					{
						cmd.Parameters.Add("@MemoryTotal", System.Data.SqlDbType.VarChar, 10).Value = checknum.ToString(CultureInfo.InvariantCulture);
                    }
					else
					{
						throw new ArgumentException("Invalid data format. It should be floating point.");
					}

					if ((statusInfo["memory_percent"] == null) && (int.Parse(statusInfo["status"].ToString()) == 101))
					{
						cmd.Parameters.Add("@MemoryPercent", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
					}
					else if (float.TryParse((string)statusInfo["memory_percent"], NumberStyles.Float, CultureInfo.InvariantCulture, out checknum))
					{
						cmd.Parameters.Add("@MemoryPercent", System.Data.SqlDbType.VarChar, 10).Value = checknum.ToString(CultureInfo.InvariantCulture);
                    }
					else
					{
						throw new ArgumentException("Invalid data format. It should be floating point.");
					}

					// The unit, level and queue fields are read only when status is 100. In that
					// case every one of those keys must be present, and the level and queue values
					// must parse as integers, or the call throws before the procedure runs.
					if (int.Parse(statusInfo["status"].ToString()) == 100)
					{
						cmd.Parameters.Add("@DiskUnit", System.Data.SqlDbType.VarChar, 10).Value = statusInfo["disk_unit"].ToString();
						// Level values are parsed to int to validate them, but they are bound to
						// VarChar parameters, so the provider sends them as text.
						cmd.Parameters.Add("@DiskLevel", System.Data.SqlDbType.VarChar, 10).Value = int.Parse(statusInfo["disk_level"].ToString());
						cmd.Parameters.Add("@CPULevel", System.Data.SqlDbType.VarChar, 10).Value = int.Parse(statusInfo["cpu_level"].ToString());
						cmd.Parameters.Add("@MemoryUnit", System.Data.SqlDbType.VarChar, 10).Value = statusInfo["memory_unit"].ToString();
						cmd.Parameters.Add("@MemoryLevel", System.Data.SqlDbType.VarChar, 10).Value = int.Parse(statusInfo["memory_level"].ToString());
						// va_queue_status is the only one of these fields bound as an Int
						// parameter.
						cmd.Parameters.Add("@Samples", System.Data.SqlDbType.Int).Value = int.Parse(statusInfo["va_queue_status"].ToString());
						cmd.Parameters.Add("@SamplesLevel", System.Data.SqlDbType.VarChar, 10).Value = int.Parse(statusInfo["va_queue_status_level"].ToString());

					}
					else
					{
						// For any status other than 100, including 101, all seven of these
						// parameters are sent as NULL.
						cmd.Parameters.Add("@DiskUnit", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
						cmd.Parameters.Add("@DiskLevel", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
						cmd.Parameters.Add("@CPULevel", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
						cmd.Parameters.Add("@MemoryUnit", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
						cmd.Parameters.Add("@MemoryLevel", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;
						cmd.Parameters.Add("@Samples", System.Data.SqlDbType.Int).Value = DBNull.Value;
						cmd.Parameters.Add("@SamplesLevel", System.Data.SqlDbType.VarChar, 10).Value = DBNull.Value;

					}

					// status is parsed again here and sent as the row's server status. The same
					// value decided above whether metrics may be NULL.
					cmd.Parameters.Add("@ServerStatus", System.Data.SqlDbType.Int).Value = int.Parse(statusInfo["status"].ToString());

					// The initial value 1 is overwritten by the procedure's RETURN status once
					// ExecuteNonQuery completes.
					SqlParameter prmResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
					prmResult.Value = 1;
					prmResult.Direction = System.Data.ParameterDirection.ReturnValue;

					conn.Open();
					cmd.ExecuteNonQuery();
					// The unboxing cast assumes the return value is an int. SQL Server stored
					// procedures always return an integer status.
					result = (int)prmResult.Value;
					m_logger.DebugFormat("__UpdateServerDetailStatus__: iResult={0}",result);
				}
				m_logger.DebugFormat("<--UpdateServerDetailStatus result:{0}", result.ToString());
			}

			return result;
		}

		/// <summary>
		/// Convenience overload that passes a null API key.
		/// </summary>
		public static int WSIUpdateServerStatus(string connStr, string serverID, string status)
		{
			return WSIUpdateServerStatus(connStr, serverID, status, null);
		}

		/// <summary>
		/// Sends a server's status text and optional API key to sp_WSI_UpdateServerStatus and
		/// returns the procedure's RETURN value. Any exception leaves the result at 0.
		/// </summary>
		public static int WSIUpdateServerStatus(string connStr, string serverID, string status, string apiKey)
		{
			// A non-empty key is logged as "*****". A null or empty key is logged as it is.
			m_logger.DebugFormat("-->WSIUpdateServerStatus Info:{0} status:{1}, ApiKey:{2}", serverID, status, string.IsNullOrEmpty(apiKey) ? apiKey : "*****");
			int iResult = 0;
			try
			{
				System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);
				using (conn)
				{
					try
					{
						using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_WSI_UpdateServerStatus", conn))
						{
							cmd.CommandType = System.Data.CommandType.StoredProcedure;
							cmd.Parameters.Add("@ServerID", System.Data.SqlDbType.VarChar, 36).Value = serverID;
							// A null status throws here. That is not a SqlException, so only the
							// outer catch handles it, and the method returns 0.
							cmd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 2048).Value = status.ToString();
							// Char(36) is a fixed-length type, so a key shorter than 36 characters
							// is sent padded to that length.
							cmd.Parameters.Add("@ApiKey", System.Data.SqlDbType.Char, 36).Value = apiKey;

							System.Data.SqlClient.SqlParameter prmResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
							prmResult.Value = -1;
							prmResult.Direction = System.Data.ParameterDirection.ReturnValue;

							conn.Open();
							cmd.ExecuteNonQuery();
							// The procedure's RETURN status becomes the method's result. If
							// execution fails before this line, the result stays at 0.
							iResult = (int)prmResult.Value;
						}
					}
					catch (System.Data.SqlClient.SqlException ex)
					{
						m_logger.ErrorFormat("{0}: WSIUpdateServerStatus Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception ends here, whether thrown by the inner catch or raised outside
				// it. It is logged and not rethrown.
				m_logger.ErrorFormat("{0}:  WSIUpdateServerStatus Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
			}

			m_logger.DebugFormat("<-- WSIUpdateServerStatus result:{0}", iResult.ToString());
			return iResult;
		}

		/// <summary>
		/// get support exception list change key from db.
		/// </summary>
		/// <param name="connStr"></param>
		/// <returns></returns>
		public static string GetSOExceptionListChangeKey(string connStr)
		{
			// Reads SYS_SOExceptionChangeKey from the first row that
			// sp_GetSOExceptionListChangeKey returns. Every failure path yields string.Empty,
			// never null or an exception.
			string changekey = string.Empty;
			try
			{
				System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

				using (conn)
				{
					try
					{
						using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_GetSOExceptionListChangeKey", conn))
						{
							cmd.CommandType = System.Data.CommandType.StoredProcedure;
							conn.Open();
							// The procedure runs once here and again inside sda.Fill below. Only
							// the Fill result set is read.
							cmd.ExecuteNonQuery();

							using (System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter(cmd))
							{
								using (System.Data.DataTable dt = new System.Data.DataTable())
								{
									sda.Fill(dt);
									// A DBNull column converts to an empty string. No rows at all
									// makes Rows[0] throw, and the outer catch turns that into the
									// empty result.
									changekey = dt.Rows[0]["SYS_SOExceptionChangeKey"].ToString();
									m_logger.DebugFormat("GetSOExceptionListChangeKey: {0}", changekey.ToString());
								}
							}
						}
					}
					catch (System.Data.SqlClient.SqlException ex)
					{
						m_logger.ErrorFormat("{0}: GetSOExceptionListChangeKey Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				// Non-SQL errors, such as the missing-row case, are caught only here. SQL errors
				// arrive rethrown from the inner catch and are swallowed here too.
				m_logger.ErrorFormat("{0}:  GetSOExceptionListChangeKey Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
			}
			// changekey already cannot be null at this point, so both branches end up returning
			// the same empty or read value.
			if (string.IsNullOrEmpty(changekey))
				return string.Empty;
			return changekey;
		}
		
		/// <summary>
		/// -------- Smart Agent
		/// </summary>
		/// <param name="connStr"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		public static int WSISASSUpdateServerStatusAll(string connStr,string status)
		{
			// Sets one status value on all servers through sp_WSI_SAAS_UpdateAllServerStatus and
			// returns the procedure's RETURN value. Any exception is logged and turned into 0.
			m_logger.DebugFormat("-->WSISASSUpdateServerStatusAll Info: status:{0}", status);
			int iResult = 0;
			try
			{
				System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);
				using (conn)
				{
					try
					{
						using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_WSI_SAAS_UpdateAllServerStatus", conn))
						{
							cmd.CommandType = System.Data.CommandType.StoredProcedure;
							// A null status throws here, outside the SqlException catch, and
							// results in 0.
							cmd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 2048).Value = status.ToString();

							System.Data.SqlClient.SqlParameter prmResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
							prmResult.Value = -1;
							prmResult.Direction = System.Data.ParameterDirection.ReturnValue;

							conn.Open();
							cmd.ExecuteNonQuery();
							// The cast reads the RETURN status written by the procedure. The -1
							// set above is only the value bound before execution.
							iResult = (int)prmResult.Value;
						}
					}
					catch (System.Data.SqlClient.SqlException ex)
					{
						m_logger.ErrorFormat("{0}:WSISASSUpdateServerStatusAll Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				// SQL errors reach this catch after being logged once already, so they appear
				// twice in the log before being swallowed.
				m_logger.ErrorFormat("{0}: WSISASSUpdateServerStatusAll Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
			}

			m_logger.DebugFormat("<--WSISASSUpdateServerStatusAll result:{0}", iResult.ToString());
			return iResult;
		}


		#region WSI_Get_DDES_Paramter

		/// <summary>
		/// Returns all rows of sp_DDES_QueryScanTask. The table is empty when there are none.
		/// SqlException is logged and rethrown, and other exceptions pass up unlogged.
		/// </summary>
		public static System.Data.DataTable DDESQueryScanTask(string connStr)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_DDES_QueryScanTask", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							adapter.Fill(dt);
						}
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					// The message names the method, while the exception object carries the SQL
					// details.
					m_logger.Error(string.Format("DDESQueryScanTask SQL Exception"), ex);
					throw ex;
				}
			}

			return dt;
		}

		#endregion
		
		#region WSIAssignDDAnMaster
		/// <summary>
		/// Calls sp_AssignVAMaster for a server and action, then mirrors a non-negative RETURN
		/// value into the m_DDAnMaster setting. Every exception, from SQL or from the XML wrapper,
		/// is logged and swallowed, so the caller gets no sign of failure.
		/// </summary>
		public static void WSIAssignDDAnMaster(string connStr, string serverID, int action)
		{
			// -1 means no result has been read. The configuration is touched only for a value of 0
			// or more.
			int reuslt = -1;
			m_logger.DebugFormat("WSIAssignDDAnMaster serverID:{0}, action:{1} ", serverID, action.ToString());
			try
			{
				System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);
				using (conn)
				{
					try
					{
						using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_AssignVAMaster", conn))
						{
							cmd.CommandType = System.Data.CommandType.StoredProcedure;
							cmd.Parameters.Add("@ServerID", System.Data.SqlDbType.VarChar, 36).Value = serverID;
							cmd.Parameters.Add("@action", System.Data.SqlDbType.Int).Value = action;

							System.Data.SqlClient.SqlParameter prmResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
							prmResult.Value = -1;
							prmResult.Direction = System.Data.ParameterDirection.ReturnValue;

							conn.Open();
							cmd.ExecuteNonQuery();
							reuslt = (int)prmResult.Value;
							// A negative RETURN value leaves the configuration untouched.
							if (reuslt >= 0)
							{
								m_logger.DebugFormat("WSIAssignDDAnMaster, Update m_DDAnMaster to {0} in SystemConfiguration.xml", reuslt);
								SystemConfigurationXmlWrapper xmlConfigWrapper = new SystemConfigurationXmlWrapper();
								// The wrapper is loaded fresh on each call, and its loading
								// happens inside the same try as the SQL work.
								xmlConfigWrapper.LoadFromFile(string.Empty);
								// 0 clears the setting to an empty string. Any positive value is
								// stored as its decimal text, so 3 becomes "3".
								if (reuslt == 0)
								{
									xmlConfigWrapper.SetValueByName("m_DDAnMaster", string.Empty);
								}
								else
								{
									xmlConfigWrapper.SetValueByName("m_DDAnMaster", reuslt.ToString());
								}
							}
						}
					}
					catch (System.Data.SqlClient.SqlException ex)
					{
						m_logger.ErrorFormat("{0}:WSIAssignDDAnMaster Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				// Also catches exceptions from the XML wrapper, not only SQL errors rethrown by
				// the inner catch.
				m_logger.ErrorFormat("{0}: WSIAssignDDAnMaster Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
			}
		}

		/// <summary>
		/// Returns the rows of sp_GetSupportExceptionListCommandServerInfo unchanged. An empty
		/// table means no rows.
		/// </summary>
		public static System.Data.DataTable WSIGetDDAnServer(string connStr)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_GetSupportExceptionListCommandServerInfo", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							adapter.Fill(dt);
						}
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					// The log text is fixed. The procedure name in it identifies which query
					// failed.
					m_logger.Error(string.Format(" SQL Exception : GetConnectionInfo : sp_GetSupportExceptionListCommandServerInfo"), ex);
					throw ex;
				}
			}

			return dt;
		}

		#endregion

		#region WSIAutoAssignVASource
		/// <summary>
		/// Runs sp_AutoAssignVASource with no parameters and no result. SqlException is logged with
		/// its full text and rethrown, and other exceptions propagate unlogged.
		/// </summary>
		public static void WSIAutoAssignVASource(string connStr)
		{
			try
			{
				using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr))
				using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_AutoAssignVASource", conn))
				{
					// Opening before CommandType is set is harmless, because the command is
					// configured before ExecuteNonQuery.
					conn.Open();
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					cmd.ExecuteNonQuery();
				}
			}
			catch (System.Data.SqlClient.SqlException ex)
			{
				// ex.ToString() includes the stack trace and any inner SQL error details in the
				// log.
				m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
				throw ex;
			}
		}
		#endregion

		#region WSIGetVAMasterServerInfo
		/// <summary>
		/// Returns the rows of sp_GetVAMasterServerInfo. An empty table means no rows, and only
		/// SqlException is logged before rethrowing.
		/// </summary>
		public static System.Data.DataTable WSIGetVAMasterServerInfo(string connStr)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_GetVAMasterServerInfo", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							adapter.Fill(dt);
						}
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					m_logger.Error(string.Format(" SQL Exception : GetConnectionInfo : WSIGetVAMasterServerInfo"), ex);
					throw ex;
				}
			}

			return dt;
		}
		#endregion

		#region WSIUpdateVADeployedServerList
		/// <summary>
		/// Update VA deployed serve list.
		/// </summary>
		/// <param name="connStr"></param>
		/// <param name="strServerList"></param>
		/// <param name="strVASourceList"></param>
		public static void WSIUpdateVADeployedServerList(string connStr, string strServerList, string strVASourceList)
		{
			// Sends two list strings to sp_UpdateVADeployedServerList. It returns nothing, logs
			// SqlException and rethrows it.
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);
			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_UpdateVADeployedServerList", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						// Both lists go over as single VarChar parameters of size 4096. How they
						// are split into items is up to the procedure.
						cmd.Parameters.Add("@ServerList", System.Data.SqlDbType.VarChar, 4096).Value = strServerList;
						cmd.Parameters.Add("@VASourceList", System.Data.SqlDbType.VarChar, 4096).Value = strVASourceList;

						conn.Open();
						cmd.ExecuteNonQuery();
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
					throw ex;
				}
			}
		}
		#endregion

		#region WSIGetVASourceServerListToDeploy
		/// <summary>
		/// Returns the rows of sp_GetVASourceServerListToDeploy, or an empty table when there are
		/// none.
		/// </summary>
		public static System.Data.DataTable WSIGetVASourceServerListToDeploy(string connStr)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_GetVASourceServerListToDeploy", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							adapter.Fill(dt);
						}
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					m_logger.Error(string.Format(" SQL Exception : GetConnectionInfo : WSIGetVASourceServerListToDeploy"), ex);
					throw ex;
				}
			}

			return dt;
		}
		#endregion

		#region WSIGetSOSubscriptedServerInfo
		/// <summary>
		/// Returns the rows of sp_GetSOSubscriptionCommandServerInfo, or an empty table when there
		/// are none.
		/// </summary>
		public static System.Data.DataTable WSIGetSOSubscriptedServerInfo(string connStr)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_GetSOSubscriptionCommandServerInfo", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							adapter.Fill(dt);
						}
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					m_logger.Error(string.Format(" SQL Exception : GetConnectionInfo : WSIGetSOSubscriptedServerInfo"), ex);
					throw ex;
				}
			}

			return dt;
		}
		#endregion
		
		#region WSIGetServer
		/// <summary>
		/// Reads server rows from sp_Policy_GetServer. For an empty ID or an SCOSEP server, it
		/// first overlays the first row's proxy fields with the internet proxy settings. Passwords
		/// in Password, ProxyPassword and under Others.password are then either decrypted or
		/// replaced with "*****". Both SQL and other errors are logged and rethrown.
		/// </summary>
		public static System.Data.DataTable WSIGetServer(string connStr, string serverID, bool isWithPassword)
		{
			System.Data.DataTable dtServer = new System.Data.DataTable("Server");
			System.Data.DataTable dtProxy = new System.Data.DataTable("Proxy");
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStr);

			using (conn)
			{
				try
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_Policy_GetServer", conn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						cmd.Parameters.Add("@ServerID", System.Data.SqlDbType.VarChar, 36).Value = serverID;
						conn.Open();

						using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
						{
							adapter.Fill(dtServer);
						}

						// With no rows, the table is returned as filled, with no proxy overlay and
						// no password handling.
						if (dtServer.Rows.Count > 0)
						{
							m_logger.DebugFormat("[{0}] ServerID = {1}, ProductType = {2}",
								System.Reflection.MethodBase.GetCurrentMethod().Name, serverID, dtServer.Rows[0]["ServerType"].ToString());
							// This condition uses the first row's ServerType and is repeated in
							// the password loop, so one decision covers every row.
							if ((serverID == string.Empty) || (int.Parse(dtServer.Rows[0]["ServerType"].ToString()) == (int)SERVER_PRODUCTTYPE.SCOSEP))
							{
								// The proxy table must have at least one row. Otherwise Rows[0]
								// below throws, and the general catch logs and rethrows it.
								dtProxy = ProxyList.GetSCOProxy(connStr, (int)Proxy_Server_Type.Policy_Management_Internet);

								m_logger.DebugFormat("[{0}] Get external proxy", 
									System.Reflection.MethodBase.GetCurrentMethod().Name);
								
								#region Modify for external proxy
								// Only the first server row gets the proxy values. Each value is
								// copied as text, including the password exactly as the proxy
								// table holds it.
								dtServer.Rows[0]["ProxyEnable"] = dtProxy.Rows[0]["ProxyEnable"].ToString();
								dtServer.Rows[0]["ProxyServerName"] = dtProxy.Rows[0]["Host"].ToString();
								dtServer.Rows[0]["ProxyPort"] = dtProxy.Rows[0]["Port"].ToString();
								dtServer.Rows[0]["ProxyProtocol"] = dtProxy.Rows[0]["Protocol"].ToString();
								dtServer.Rows[0]["ProxyUserID"] = dtProxy.Rows[0]["UserName"].ToString();
								dtServer.Rows[0]["ProxyPassword"] = dtProxy.Rows[0]["Password"].ToString();
								m_logger.DebugFormat("[{0}] External proxy server: {1}, port: {2}",
									System.Reflection.MethodBase.GetCurrentMethod().Name, 
									dtServer.Rows[0]["ProxyServerName"].ToString(),
									dtServer.Rows[0]["ProxyPort"].ToString());
								#endregion
							}
							// true decrypts every non-empty password field in every row, and false
							// masks each of them instead.
							if (isWithPassword)
							{
								foreach (System.Data.DataRow row in dtServer.Rows)
								{
									string password = row["Password"].ToString();
									string proxyPassword = row["ProxyPassword"].ToString();

									if (password != string.Empty)
									{
										// Empty passwords are skipped, so a blank stays blank
										// rather than going through NewDecryptStr.
										row["Password"] = m_endecrypter.NewDecryptStr(password);
									}

									if (proxyPassword != string.Empty)
									{
										// In the external-proxy case the proxy password came from
										// ProxyList above, so it is kept as it is rather than
										// decrypted again.
										if ((serverID == string.Empty) || (int.Parse(dtServer.Rows[0]["ServerType"].ToString()) == (int)SERVER_PRODUCTTYPE.SCOSEP))
										{
											#region External proxy
											// The value written back is the same one read into
											// proxyPassword.
											row["ProxyPassword"] = proxyPassword;
											m_logger.DebugFormat("[{0}] ProxyPassword external end.", System.Reflection.MethodBase.GetCurrentMethod().Name);
											#endregion
										}
										else
										{
											#region Internal proxy
											// The internal proxy password is stored in the server
											// row in encrypted form, and it is decrypted with the
											// shared decrypter.
											row["ProxyPassword"] = m_endecrypter.NewDecryptStr(proxyPassword);
											m_logger.DebugFormat("[{0}] ProxyPassword internal decrypt end.", System.Reflection.MethodBase.GetCurrentMethod().Name);
											#endregion
										}
									}
									// Others is expected to be a JSON object. A "password" member,
									// if present, must itself be an object whose property values
									// are the encrypted strings.
									string others = row["Others"].ToString();
									if (others != string.Empty)
									{
										// Json.NET deserializes nested objects into JObject, which
										// is why the cast below works. A non-object "password"
										// value makes the cast throw, and the error is rethrown.
										var othersDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(others);
										if (othersDictionary.ContainsKey("password"))
										{
											// The JProperty values are changed in place inside
											// this JObject, and the whole dictionary is then
											// serialized back.
											var passwordDictionary = (JObject)(othersDictionary["password"]);
											foreach (JProperty pwd in passwordDictionary.Properties())
											{
												string sourcePwd = pwd.Value.ToString();
												if (sourcePwd != string.Empty)
												{
													pwd.Value = m_endecrypter.NewDecryptStr(sourcePwd);
												}
											}
											// The column is rewritten only when a "password"
											// member exists. Otherwise it keeps its original text.
											row["Others"] = JsonConvert.SerializeObject(othersDictionary);
										}
									}
								}
							}
							else
							{
								// The masking path uses the same fields as the decrypting path but
								// never calls the decrypter.
								foreach (System.Data.DataRow row in dtServer.Rows)
								{
									if (row["Password"].ToString() != string.Empty)
									{
										// Any non-empty password becomes the fixed string "*****",
										// so its length and content are hidden. An empty password
										// stays empty, so callers can still tell whether one is
										// set.
										row["Password"] = "*****";
									}
									if (row["ProxyPassword"].ToString() != string.Empty)
									{
										row["ProxyPassword"] = "*****";
									}
									string others = row["Others"].ToString();
									if (others != string.Empty)
									{
										var othersDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(others);
										if (othersDictionary.ContainsKey("password"))
										{
											var passwordDictionary = (JObject)(othersDictionary["password"]);
											foreach (JProperty pwd in passwordDictionary.Properties())
											{
												// A property whose value converts to an empty
												// string, including JSON null, is left as it is.
												if (pwd.Value != null && pwd.Value.ToString() != string.Empty)
												{
													pwd.Value = "*****";
												}
											}
											row["Others"] = JsonConvert.SerializeObject(othersDictionary);
										}
									}
								}

							}
						}
					}
				}
				catch (System.Data.SqlClient.SqlException ex)
				{
					// SQL errors and all other errors are both logged with the method name and
					// rethrown.
					m_logger.ErrorFormat("[{0}]: DB Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
					throw ex;
				}
				catch (System.Exception ex)
				{
					m_logger.ErrorFormat("[{0}]: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
					throw ex;
				}
			}

			// The same table that was filled is returned, with the proxy overlay and the decrypted
			// or masked passwords applied in place.
			return dtServer;
		}
		#endregion
	}
}
