/*
 * Runs the TMLS CnC log query for one request and returns rows as JSON or a JSON error code. Bad
 * criteria or range do not throw in the constructor; it records -1101 in response_error, and
 * QueryCnCLogByCriteria returns that code before touching the database. Otherwise the query takes
 * the time range, filter type and row range from the WidgetRequestParser and joins the first
 * filter entry's channel values into a comma list. It then calls
 * sp_Widget_TMLS_QueryCnCLogByCriteria and hands the table and the procedure's record count to
 * ResponseFormatter. Failures inside the database try block come back as error codes, not
 * exceptions.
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
	using System.Collections.Generic;

	public class TMLSDatabaseUtil
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(TMLSWidget));
		private string m_conn = string.Empty;
		private string m_UserGuid = string.Empty;
		private WidgetRequestParser m_parser = new WidgetRequestParser();
		/// <summary>
		/// Zero unless a read failed; -1101 equals IncorrectParameter, so it casts straight back to
		/// that enum member.
		/// </summary>
		private int response_error;

		public TMLSDatabaseUtil(string UserGuid, string strCriteria, string strDataRange)
		{
			//Read the Connection String
			if (string.IsNullOrEmpty(m_conn))
			{
				m_conn = ConnectionInfo.GetSqlConnString();
			}

			m_UserGuid = UserGuid;
			if (!m_parser.ReadCriteria(strCriteria))
			{
				m_log.ErrorFormat("__WidgetRestful__: {0}: Wrong Criteria format. Criteria: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strCriteria);
				response_error = -1101;
			}

			// Runs even after a criteria failure; both failures set the same code, so only the log
			// shows which one failed.
			if (!m_parser.ReadDataRange(strDataRange))
			{
				m_log.ErrorFormat("__WidgetRestful__: {0}: Wrong datarange format. datarange:{1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strDataRange);
				response_error = -1101;
			}
		}

		public string QueryCnCLogByCriteria()
		{
			SqlParameter sqlParam_RecordCount;
			int nRecordCounts = 0;
			DataTable storedData = null;
			string strConn = string.Empty;
			string strResponse;
			string strChannel = string.Empty;

			// Checked first so no query runs on fields a failed read left cleared.
			if (response_error < 0)
			{
				return WidgetReturnCode.ConvertReturnCode((WidgetGenericError)response_error);
			}

			//Channel filter is a must
			if (((Hashtable)(m_parser.Filter[0]))["channel"] == null)
			{
				// Only the first filter entry is consulted; without a channel key the request ends
				// here without opening a connection.
				return WidgetReturnCode.ConvertReturnCode(WidgetGenericError.IncorrectParameter);
			}
			// E.g. channel values ["a","b"] become "a,b"; an empty list yields an empty string,
			// which is still sent.
			strChannel = ConcatenateArray((ArrayList)((Hashtable)(m_parser.Filter[0]))["channel"]);

			using (SqlConnection conn = new SqlConnection(m_conn))
			{
				try
				{
					m_log.DebugFormat("__WidgetRestful__: {0}: LoginUserGuid:{1}, StartTime:{2}, EndTime:{3}, FilterType:{4}, nStart:{5}, nEnd:{6}, strChannel={7}", 
						                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
										m_UserGuid, 
										m_parser.StartUTC, 
										m_parser.EndUTC, 
										m_parser.FilterType, 
										m_parser.DataRangeTop, 
										m_parser.DataRangeBottom,
										strChannel);

					using (SqlCommand cmd = new SqlCommand("sp_Widget_TMLS_QueryCnCLogByCriteria", conn))
					{
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.CommandTimeout = 180;

						cmd.Parameters.Add("@LoginUserGuid", SqlDbType.VarChar, 36).Value = m_UserGuid;
						// DateTime.Parse reads the text with the server's current culture; text it
						// cannot read throws FormatException, reported as UnknownError.
						cmd.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = DateTime.Parse(m_parser.StartUTC.ToString());
						cmd.Parameters.Add("@EndTime", SqlDbType.DateTime).Value = DateTime.Parse(m_parser.EndUTC.ToString());
						cmd.Parameters.Add("@FilterType", SqlDbType.VarChar, 128).Value = m_parser.FilterType.ToString();
						cmd.Parameters.Add("@nStart", SqlDbType.Int).Value = m_parser.DataRangeTop;
						cmd.Parameters.Add("@nEnd", SqlDbType.Int).Value = m_parser.DataRangeBottom;
						// Size -1 maps to varchar(max), so long channel lists are not truncated.
						cmd.Parameters.Add("@Channel", SqlDbType.VarChar, -1).Value = strChannel;

						sqlParam_RecordCount = new SqlParameter("@nRecordCount", SqlDbType.Int);
						sqlParam_RecordCount.Value = 0;
						sqlParam_RecordCount.Direction = ParameterDirection.Output;
						cmd.Parameters.Add(sqlParam_RecordCount);
						conn.Open();
						storedData = new DataTable();
						using (SqlDataAdapter da = new SqlDataAdapter(cmd))
						{
							da.Fill(storedData);
						}
						//Print the returned records
						if (storedData != null)
						{
							m_log.InfoFormat("__WidgetRestful__: {0}: DB returned records = {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), storedData.Rows.Count);
						}

						// Read after Fill has consumed the result set; this is the total match
						// count, logged apart from the rows in the table.
						nRecordCounts = (int)sqlParam_RecordCount.Value;
						m_log.DebugFormat("__WidgetRestful__: {0}: total count that match the query[RowCount]: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), nRecordCounts);
						m_log.DebugFormat("__WidgetRestful__: {0}: There are [{1}] records in TABLE", System.Reflection.MethodBase.GetCurrentMethod().ToString(), storedData.Rows.Count);
					}
				}
				catch (SqlException sqlError)
				{
					m_log.ErrorFormat("__WidgetRestful__: {0}: SQL Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), sqlError.Message);
					// Returning inside the using block still disposes the connection.
					return WidgetReturnCode.ConvertReturnCode(WidgetGenericError.DBException);
				}
				catch (Exception e)
				{
					m_log.ErrorFormat("__WidgetRestful__: {0}: Unexpected Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), e.Message);
					return WidgetReturnCode.ConvertReturnCode(WidgetGenericError.UnknownError);
				}
			}
			strResponse = ResponseFormatter.ResultToJson(storedData, nRecordCounts);
			return strResponse;
		}

		/// <summary>
		/// Joins the items with commas using each item's ToString; a null or empty list yields an
		/// empty string.
		/// </summary>
		private string ConcatenateArray(ArrayList List)
		{
			string strChannel = string.Empty;

			if ((List != null) && (0 < List.Count))
			{
				strChannel = string.Join(",", List.ToArray());
			}

			m_log.DebugFormat("__WidgetRestful__: {0}: Channel:{1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strChannel);
			return strChannel;
		}
	}
}
