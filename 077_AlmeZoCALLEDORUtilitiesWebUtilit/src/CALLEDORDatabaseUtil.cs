/*
 * Resolves user records from a prioritized list of lookup criteria and returns them as JSON. The
 * constructor stores the caller's user GUID, loads the connection string and has its
 * WidgetRequestParser read the criteria and data-range JSON, throwing ArgumentException if either
 * read fails. QueryUserInfoByCriteria walks the parsed filter entries in order and builds one
 * SELECT text per entry from its first recognized key. It passes that text to a helper that runs
 * sp_Widget_QueryUserInfo over the parser's row range. The first entry that yields rows ends the
 * loop, and the last table fetched goes to ResponseFormatter.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
	using log4net;
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Collections;
	using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

	public class CALLEDORDatabaseUtil
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(CALLEDORDatabaseUtil));
		/// <summary>
		/// Always null when the constructor starts, so the check there always loads it from
		/// ConnectionInfo.
		/// </summary>
		private string m_strConn;
		private string m_strLoginUserGuid;
		/// <summary>
		/// Filled by the constructor; QueryUserInfoByCriteria later reads FilterType, Filter and
		/// the range bounds from it.
		/// </summary>
		private WidgetRequestParser m_parser = new WidgetRequestParser();

		public CALLEDORDatabaseUtil(string strLoginUserGuid, string strCriteria, string strDataRange)
		{
			m_strLoginUserGuid = strLoginUserGuid;

			//Read the Connection String
			if (string.IsNullOrEmpty(m_strConn))
			{
				m_strConn = ConnectionInfo.GetSqlConnString();
			}

			//Read parameters
			if (false == m_parser.ReadCriteria(strCriteria))
			{
				// CALLEDORWidget turns this ArgumentException into the IncorrectParameter code.
				throw new ArgumentException(string.Format("__WidgetRestful__: {0}: Fail in m_parser.ReadCriteria(), strCriteria: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strCriteria));
			}

			// Runs only after the criteria parsed, so an instance exists only when both inputs
			// were read.
			if (false == m_parser.ReadDataRange(strDataRange))
			{
				throw new ArgumentException(string.Format("__WidgetRestful__: {0}: Fail in m_parser.ReadDataRange(), strDataRange: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strDataRange));
			}
		}

		private void QueryUserInfoByCriteriaHelper(string strQueryStmt, string strQueryBy, ref DataTable dbResult, ref int nTotalRecords)
		{
			SqlParameter sqlParam_TotalRecords;
			try
			{
				using (SqlConnection conn = new SqlConnection(m_strConn))
				using (SqlCommand cmd = new SqlCommand("sp_Widget_QueryUserInfo", conn))
				using (SqlDataAdapter da = new SqlDataAdapter(cmd))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// Raises the limit from the SqlCommand default of 30 seconds to 180.
					cmd.CommandTimeout = 180;

					cmd.Parameters.Add("@LoginUserGuid", SqlDbType.VarChar, 36).Value = m_strLoginUserGuid;					
					// Size -1 maps to nvarchar(max), so the statement text is not truncated.
					cmd.Parameters.Add("@strQueryStmt", SqlDbType.NVarChar, -1).Value = strQueryStmt;
					cmd.Parameters.Add("@strQueryBy", SqlDbType.VarChar, 16).Value = strQueryBy;
					cmd.Parameters.Add("@StartRecord", SqlDbType.Int).Value = m_parser.DataRangeTop;
					cmd.Parameters.Add("@EndRecord", SqlDbType.Int).Value = m_parser.DataRangeBottom;
					sqlParam_TotalRecords = new SqlParameter("@TotalRecords", SqlDbType.Int);
					sqlParam_TotalRecords.Value = 0;
					sqlParam_TotalRecords.Direction = ParameterDirection.Output;
					cmd.Parameters.Add(sqlParam_TotalRecords);

					conn.Open();
					dbResult = new DataTable();
					da.Fill(dbResult);
					// Read after Fill, which has consumed and closed the result set, so the output
					// value is available by now.
					nTotalRecords = (int)sqlParam_TotalRecords.Value;
				}
			}
			catch (SqlException sqlError)
			{
				m_log.ErrorFormat("__WidgetRestful__: {0}: SQL Exception: {1}, strQueryStmt: {2}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), sqlError.Message, strQueryStmt);
				throw sqlError;
			}
			catch (Exception e)
			{
				m_log.ErrorFormat("__WidgetRestful__: {0}: Unexpected Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), e.Message);
				throw e;
			}
		}

		/// <summary>
		/// Returns JSON for the first priority entry that finds rows, or for the last entry tried
		/// if none do.
		/// </summary>
		public string QueryUserInfoByCriteria()
		{
			int nTotalRecords = 0;
			DataTable dbResult = null;
			// Each element is a Hashtable whose keys map to ArrayLists of values.
			ArrayList alPriority = m_parser.Filter;
			string strConn = string.Empty;
			string strResponse;

			//Currently only support "priority" filtertype
			if (false == m_parser.FilterType.Equals("priority"))
			{
				// The comparison is case-sensitive, so "Priority" is rejected too.
				throw new ArgumentException(string.Format("__WidgetRestful__: {0}: Not support filtype = {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), m_parser.FilterType));
			}
			//Return the first queried one
			foreach (Hashtable item in alPriority)
			{
				string strQueryStmt = null;
				string strQueryBy = null;
				// Reset per entry, so when no entry finds rows the result is the last entry's
				// empty table, together with the total count from the last query that ran.
				dbResult = new DataTable();
				// Only one key counts per entry, checked as upn, then localaccount, then
				// hostwithmac.
				if (item.Contains("upn"))
				{
					strQueryBy = "upn";
					string strUpn = ((ArrayList)item["upn"])[0].ToString();
					// Only the first listed value is used, and its single quotes are doubled so it
					// stays inside the SQL literal, e.g. O'Neil becomes O''Neil.
					strQueryStmt = string.Format("SELECT GUID FROM v_AD_ProxyMail WHERE Type = 9 AND Mail = ('{0}')", strUpn.Replace("'", "''"));
				}
				else if (item.Contains("localaccount"))
				{
					strQueryBy = "localaccount";
					string strLocalAccount = ((ArrayList)item["localaccount"])[0].ToString();
					strQueryStmt = string.Format("SELECT GUID FROM tb_AD_VirtualUser WHERE SAMAccountName = ('{0}')", strLocalAccount.Replace("'", "''"));
				}
				else if (item.Contains("hostwithmac"))
				{
					strQueryBy = "hostwithmac";
					ArrayList strHostwithmac = (ArrayList)item["hostwithmac"];
					// Needs exactly two values, hostname then MAC; any other count aborts the
					// whole request.
					if (2 != strHostwithmac.Count)
					{
						throw new ArgumentException(string.Format("__WidgetRestful__: {0}: (hostwithmac)parameters are incorrect!!!", System.Reflection.MethodBase.GetCurrentMethod().ToString()));
					}
					string strHostname = strHostwithmac[0].ToString();
					string strMac = strHostwithmac[1].ToString();
					strQueryStmt = string.Format("SELECT GUID FROM fn_Widget_QueryUserInfoByHostnameAndMac(('{0}'), ('{1}'))", strHostname.Replace("'", "''"), strMac.Replace("'", "''"));
				}
				else
				{
					// No query is made for this entry and the loop moves on.
					m_log.DebugFormat("__WidgetRestful__: {0}: unknown filter", System.Reflection.MethodBase.GetCurrentMethod().ToString());
				}

				//Query this by priority
				if (null != strQueryStmt)
				{
					m_log.DebugFormat("__WidgetRestful__: {0}: strQueryStmt = {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strQueryStmt);
					QueryUserInfoByCriteriaHelper(strQueryStmt, strQueryBy, ref dbResult, ref nTotalRecords);
					if ((null != dbResult) && (dbResult.Rows.Count != 0))
					{
						//It's time to get out
						break;
					}
				}
			}

			// With an empty filter list dbResult stays null and nTotalRecords 0, giving zero
			// records and an empty data array.
			strResponse = ResponseFormatter.ResultToJson(dbResult, nTotalRecords);
			return strResponse;
		}
	}
}
