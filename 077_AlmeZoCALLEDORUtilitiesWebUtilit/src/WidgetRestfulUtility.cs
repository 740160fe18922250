/*
 * Shared parts of the widget REST layer: the error-code enum, the parser for criteria and
 * data-range JSON, lookup of the connection string and logged-in user, and JSON builders for error
 * codes and result tables. Both database helpers feed the parser's values into stored procedure
 * parameters and pass their DataTable and total count to ResponseFormatter. Both widget classes
 * map failures to WidgetReturnCode strings. WidgetRequestParser keeps state between calls: each
 * read overwrites only the fields it reaches, and the getters return whatever the last read left.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
	using log4net;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Collections;
	using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
	using AlmeZo.CALLEDOR.Utilities.Web;
	using Newtonsoft.Json;
	using System.Reflection;

	/// <summary>
	/// The numeric values reach clients as the errorcode field, so renumbering a member changes
	/// responses.
	/// </summary>
	public enum WidgetGenericError
	{
		Success = 0,
		HttpBadRequest = -400,
		UnSupportAction = -1000,
		UnknownError = -1001,
		DBError = -1002,
		DBException = -1003,
		SystemInternalException = -1004,
		IncorrectParameter = -1101,
		SessionTimeout = -1103,
		NoPrivilege = -1201,
		IncorrectInput = -1202,
		DBQueryTimeout = -2001
	}

	public class WidgetRequestParser
	{
		private string m_strStartUTC;
		private string m_strEndUTC;
		private string m_strFilterType;
		private ArrayList m_alFilter;
		/// <summary>
		/// -1 marks a range that was never read or failed to convert.
		/// </summary>
		private int m_nDataRangeTop = -1;
		private int m_nDataRangeBottom = -1;

		public string StartUTC
		{
			get { return m_strStartUTC;}
		}

		public string EndUTC
		{
			get { return m_strEndUTC;}
		}

		public string FilterType
		{
			get { return m_strFilterType;}
		}

		public ArrayList Filter
		{
			get { return m_alFilter;}
		}

		/// <summary>
		/// Returns false when the text does not decode to an object or a present key has the wrong
		/// shape, such as a timerange without start; on false the time range and filter are cleared
		/// but the filter type keeps its last value. Absent keys leave earlier values untouched.
		/// </summary>
		public bool ReadCriteria(string strCriteria)
		{
			bool fRet = true;
			Hashtable jsonHT = null;
			try
			{
				// Any decoded value that is not a Hashtable becomes null here and makes the read
				// fail.
				jsonHT = JSON.JsonDecode(strCriteria) as Hashtable;
				if (jsonHT != null)
				{
					if (jsonHT.ContainsKey("timerange"))
					{
						m_strStartUTC = ((Hashtable)jsonHT["timerange"])["start"].ToString();
						m_strEndUTC = ((Hashtable)jsonHT["timerange"])["end"].ToString();
					}
					if (jsonHT.ContainsKey("filtertype"))
					{
						m_strFilterType = jsonHT["filtertype"].ToString();
					}
					if(jsonHT.ContainsKey("filter"))
					{
						m_alFilter = (ArrayList)jsonHT["filter"];
					}
				}
				else
				{
					fRet = false;
				}
			}
			catch(Exception e)
			{
				fRet = false;
				// The finally block still runs after this return and clears the fields.
				return fRet;
			}
			finally
			{
				if (fRet == false)
				{
					m_strStartUTC = null;
					m_strEndUTC = null;
					m_alFilter = null;
				}
			}

			return fRet;
		}

		public int DataRangeTop
		{
			get { return m_nDataRangeTop;}
		}

		public int DataRangeBottom
		{
			get { return m_nDataRangeBottom;}
		}

		/// <summary>
		/// Succeeds only when top and bottom both exist and convert to Int32, e.g.
		/// {"top":1,"bottom":20} gives Top 1 and Bottom 20. A missing key returns false and keeps
		/// the previous values, while a conversion error resets both to -1.
		/// </summary>
		public bool ReadDataRange(string strDataRange)
		{
			bool fRet = false;

			try
			{
				Hashtable jsonHT = JSON.JsonDecode(strDataRange) as Hashtable;
				if ((jsonHT != null) && jsonHT.ContainsKey("top") && jsonHT.ContainsKey("bottom"))
				{
					m_nDataRangeTop = Convert.ToInt32(jsonHT["top"].ToString());
					m_nDataRangeBottom = Convert.ToInt32(jsonHT["bottom"].ToString());
					fRet = true;
				}
			}
			catch (Exception e)
			{
				m_nDataRangeTop = -1;
				m_nDataRangeBottom = -1;
			}

			return fRet;
		}

		public WidgetRequestParser()
		{

		}
	}

	public class ConnectionInfo
	{
		/// <summary>
		/// Builds a new WebConnectionStrings for the db_CMConnectionString entry on every call;
		/// nothing is cached here.
		/// </summary>
		public static string GetSqlConnString()
		{
			WebConnectionStrings sqlConnInfo = new WebConnectionStrings("db_CMConnectionString");
			return sqlConnInfo.GetConnectionString();
		}

		/// <summary>
		/// Returns null when the session cookie is absent or the application-state entry under its
		/// value is not a CALLEDOR_MembershipUser.
		/// </summary>
		public static CALLEDOR_MembershipUser GetLoginUserInfo()
		{
			HttpContext ctx = HttpContext.Current;
			CALLEDOR_MembershipUser loginUser = null;
			HttpCookie cookie = ctx.Request.Cookies["ASP_NET_SessionId"];
			HttpApplicationState application = ctx.ApplicationInstance.Application;

			if (cookie != null && application[cookie.Value] is CALLEDOR_MembershipUser)
			{
				loginUser = application[cookie.Value] as CALLEDOR_MembershipUser;
			}

			return loginUser;
		}
	}

	public class WidgetReturnCode
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(WidgetReturnCode));
		private static readonly string m_strWidgetUIMsgCategory = string.Empty;

		/// <summary>
		/// Produces {"errormsg": name}; for a number with no enum member GetName returns null
		/// without throwing, so the field is written as null.
		/// </summary>
		public static string ConvertReturnCodeToMsg(WidgetGenericError nReturnCode)
		{
			string strMsg = string.Empty;

			try
			{
				strMsg = Enum.GetName(typeof(WidgetGenericError), nReturnCode);
			}
			catch (Exception e)
			{
				m_log.ErrorFormat("__WidgetRestful__: {1}: Exception = {2}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
				nReturnCode = WidgetGenericError.UnknownError;
				strMsg = Enum.GetName(typeof(WidgetGenericError), nReturnCode);
			}

			JObject jsonRoot = new JObject();
			jsonRoot.Add("errormsg", strMsg);
			return jsonRoot.ToString();
		}

		public static string ConvertReturnCode(WidgetGenericError nReturnCode)
		{
			JObject jsonRoot = new JObject();
			// The code is written as a string, e.g. IncorrectParameter gives {"errorcode":
			// "-1101"}.
			jsonRoot.Add("errorcode", ((int)nReturnCode).ToString());
			return jsonRoot.ToString();
		}

		public static string ConvertSuccessCode()
		{
			JObject jsonRoot = new JObject();
			// Success uses a result key holding "0" rather than errorcode.
			jsonRoot.Add("result", ((int)(WidgetGenericError.Success)).ToString());
			return jsonRoot.ToString();
		}
	}

	public class ResponseFormatter
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(ResponseFormatter));

		/// <summary>
		/// Builds an object with totalRecords (the caller's count), rowRecords (rows actually in
		/// the table) and data, one object per row mapping each column name to the cell's ToString
		/// text, so numbers become strings and DBNull an empty string. A null table gives
		/// rowRecords 0 and an empty data array; any exception is logged and an empty string is
		/// returned.
		/// </summary>
		private static string ConvertRowRecordToJSON(DataTable dbData, int nTotalCount)
		{
			JObject jsonRoot = new JObject();
			JObject jsonRecord = null;
			string strRet = string.Empty;
			int nRowCount = 0;

			m_log.InfoFormat("__WidgetRestful__: Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				if (dbData != null)
				{
					nRowCount = dbData.Rows.Count;			
				}
				m_log.DebugFormat("__WidgetRestful__: totalRecords {0}, rowRecords {1}", nTotalCount, nRowCount);

				jsonRoot.Add("totalRecords", nTotalCount);
				jsonRoot.Add("rowRecords", nRowCount);
				jsonRoot.Add("data", new JArray());
				//Append JSON data
				if (dbData != null)
				{
					
					for (int i = 0; i < nRowCount; i++)
					{
						jsonRecord = new JObject();
						for (int j = 0; j < dbData.Columns.Count; j++)
						{
							jsonRecord.Add(dbData.Columns[j].ColumnName, dbData.Rows[i][j].ToString());
						}
						((JArray)jsonRoot["data"]).Add(jsonRecord);
					}
				}

				strRet = jsonRoot.ToString();
			}
			catch (Exception e)
			{
				m_log.ErrorFormat("__WidgetRestful__: {0}: Exception = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
			}

			m_log.InfoFormat("__WidgetRestful__: Leave {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);

			return strRet;
		}

		/// <summary>
		/// Callers pass the stored procedure's total count here, and it becomes totalRecords.
		/// </summary>
		public static string ResultToJson(DataTable dbData, int nRowCount)
		{
			return ConvertRowRecordToJSON(dbData, nRowCount);
		}
	}
}
