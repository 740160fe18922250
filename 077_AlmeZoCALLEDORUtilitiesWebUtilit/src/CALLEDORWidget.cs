/*
 * Handles the user-info widget request. The constructor captures the logged-in member user and the
 * current HTTP context, and UserInfo reads the datarange and criteria parameters, runs the
 * CALLEDORDatabaseUtil lookup and returns its JSON. No exception leaves UserInfo: each kind is
 * logged and turned into a JSON error code.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
	using log4net;
	using System;
	using System.Web;
	using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

	public class CALLEDORWidget
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(CALLEDORWidget));
		private CALLEDOR_MembershipUser m_objUser;
		private HttpContext m_ctx;

		public CALLEDORWidget()
		{
			// Null when the session cookie is missing or application state holds no member user
			// under it; UserInfo then fails on UserGuid and answers UnknownError.
			this.m_objUser = ConnectionInfo.GetLoginUserInfo();
			this.m_ctx = HttpContext.Current;
		}

		public string UserInfo()
		{
			string strResponse = string.Empty;
			try
			{
				string strCurHttpAction = m_ctx.Request.HttpMethod;
				m_log.DebugFormat("__WidgetRestful__: {0}: Http method = {1}, LoginUser = {2}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strCurHttpAction, m_objUser.UserGuid);

				string strDataRange = string.Empty;
				string strCriteria = string.Empty;
				// Request.Params also searches the query string, form, cookies and server
				// variables, so either value may come from any of them.
				if ((m_ctx.Request.Params["datarange"] == null) || (m_ctx.Request.Params["criteria"] == null))
				{
					throw new ArgumentException("datarange is null or criteria is null");
				}
				else
				{
					strDataRange = m_ctx.Request.Params["datarange"];
					strCriteria = m_ctx.Request.Params["criteria"];
				}
				m_log.DebugFormat("__WidgetRestful__: {0}: datarange = {1} criteria = {2}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), strDataRange, strCriteria);

				//Read parameters
				CALLEDORDatabaseUtil dbUtil = new CALLEDORDatabaseUtil(m_objUser.UserGuid, strCriteria, strDataRange);
				strResponse = dbUtil.QueryUserInfoByCriteria();
			}
			catch (ArgumentException  e)
			{
				// Covers missing parameters, unparsable criteria or range, an unsupported filter
				// type and a bad hostwithmac list.
				m_log.DebugFormat("__WidgetRestful__: {0}: Incorrect parameter. {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), e.Message);
				strResponse = WidgetReturnCode.ConvertReturnCode(WidgetGenericError.IncorrectParameter);
			}
			catch (System.Data.SqlClient.SqlException sqlError)
			{
				// SQL errors rethrown by the database helper end here as DBException (-1003).
				m_log.ErrorFormat("__WidgetRestful__: {0}: SQL Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), sqlError.Message);
				strResponse = WidgetReturnCode.ConvertReturnCode(WidgetGenericError.DBException);
			}
			catch (Exception e)
			{
				m_log.ErrorFormat("__WidgetRestful__: {0}: Exception = {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), e.Message);
				strResponse = WidgetReturnCode.ConvertReturnCode(WidgetGenericError.UnknownError);
			}
			return strResponse;
		}
	}
}
