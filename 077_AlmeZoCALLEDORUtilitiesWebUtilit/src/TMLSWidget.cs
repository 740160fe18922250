/*
 * Handles the TMLS CnC log widget request. CncLog checks that the datarange and criteria
 * parameters are present and finds the member user in application state under the session cookie's
 * value. It then returns the JSON produced by TMLSDatabaseUtil. Missing parameters give
 * IncorrectParameter and any exception gives UnknownError, so a JSON string is always returned.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
	using log4net;
	using System;
	using System.Web;
	using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

	public class TMLSWidget
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(TMLSWidget));
		private CALLEDOR_MembershipUser m_objUser;
		private HttpContext m_ctx;

		public TMLSWidget()
		{
			m_ctx = HttpContext.Current;
			m_objUser = ConnectionInfo.GetLoginUserInfo();
		}

		public string CncLog()
		{
			string strResponse = "";

			string strDataRange = string.Empty;
			string strCriteria = string.Empty;

			try
			{
				//Read parameters
				if ((m_ctx.Request.Params["datarange"] != null) && (m_ctx.Request.Params["criteria"] != null))
				{
					strDataRange = m_ctx.Request.Params["datarange"];
					strCriteria = m_ctx.Request.Params["criteria"];
					//Read the HttpContext
					HttpCookie cookie = m_ctx.Request.Cookies["ASP_NET_SessionId"];
					HttpApplicationState application = m_ctx.ApplicationInstance.Application;
					// Replaces the user found by the constructor with a new lookup; a missing
					// cookie or entry makes this or the UserGuid access below throw, ending as
					// UnknownError.
					m_objUser = (CALLEDOR_MembershipUser)application[cookie.Value];

					m_log.DebugFormat("__WidgetRestful__: {0}: datarange:{1}, criteria: {2}, UserGuid: {3}" ,
						System.Reflection.MethodBase.GetCurrentMethod().ToString(),
									strDataRange, strCriteria, m_objUser.UserGuid);

					//Read parameters
					TMLSDatabaseUtil dbUtil = new TMLSDatabaseUtil(m_objUser.UserGuid, strCriteria, strDataRange);
					// Parse failures come back from this call as an error-code string, not as an
					// exception.
					strResponse = dbUtil.QueryCnCLogByCriteria();
				}
				else
				{
					m_log.ErrorFormat("__WidgetRestful__: {0}: Incorrect parameter.", System.Reflection.MethodBase.GetCurrentMethod().ToString());
					strResponse = WidgetReturnCode.ConvertReturnCode(WidgetGenericError.IncorrectParameter);
				}
			}
			catch (Exception e)
			{
				m_log.ErrorFormat("__WidgetRestful: {0}: Exception = {1}", System.Reflection.MethodBase.GetCurrentMethod().ToString(), e.Message);
				strResponse = WidgetReturnCode.ConvertReturnCode(WidgetGenericError.UnknownError);
			}
			return strResponse;
		}
	}
}
